/*
 * Runs an OpenID Connect authorization-code login and keeps its access token fresh. SetupNewAsync
 * fetches the discovery document and exchanges the code for a token, or Setup accepts a ready
 * token; one of them must run before Token(), which throws otherwise. Token() holds a one-slot
 * semaphore so only one caller at a time checks and refreshes the token. It swaps in a refreshed
 * token and reports it through TokenWasRefreshedDelegate. When a refresh yields no access token,
 * the expiration action fires at most once per 15-second window.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Flurl;
using IdentityModel.Client;
using LanlaZa.Mobile.HttpHandling.Exceptions;
using LanlaZa.Mobile.Managers.Models.User;

namespace LanlaZa.Mobile.Users.Handlers
{
	public class TokenHandler
	{
		private const int ReLoginBlockTime = 15;	//In seconds
		private readonly string _clientId;
		private readonly string _clientSecret;
		private readonly string _identityServiceEndpoint;
		private readonly string _authRedirectUri;
		private readonly string _logoutRedirectUri;

		/// <summary>
		/// One client serves the discovery, code exchange and refresh requests for the handler's
		/// lifetime.
		/// </summary>
		private readonly HttpClient _client = new HttpClient();
		/// <summary>
		/// An initial count and maximum of 1 make this a mutual-exclusion lock around the expiry
		/// check and refresh in Token().
		/// </summary>
		private readonly SemaphoreSlim _tokenLock = new SemaphoreSlim(1, 1);
		private Token _token;
		/// <summary>
		/// Time of the last expiration notification; its default DateTime.MinValue lets the first
		/// failed refresh notify at once.
		/// </summary>
		private DateTime _tokenRefreshStartedAt;
		private Action _authExpirationAction;
		/// <summary>
		/// Called from Setup and after each successful refresh, with the new token.
		/// </summary>
		protected TokenWasRefreshedDelegate TokenWasRefreshedDelegate;

		public bool IsInitialized { get; private set; }

		/// <summary>
		/// Builds the authorize URL for the code flow; the offline_access scope asks for a refresh
		/// token, which RefreshAuthentication later needs. Null values such as a missing redirect
		/// URI are dropped from the query rather than sent empty.
		/// </summary>
		public string AuthorizationFlowEndpoint => _identityServiceEndpoint
			.AppendPathSegments("connect/authorize")
			.SetQueryParams(new
			                {
				                client_id = _clientId,
				                redirect_uri = _authRedirectUri,
				                response_type = "code",
				                scope = "api openid offline_access communicate.connections.read_only data.companies.read_only data.users.read_only"
			                },
			                NullValueHandling.Remove);

		/// <summary>
		/// Uses the identity token of the current session as the logout hint, so it depends on a
		/// token having been set.
		/// </summary>
		public string LogoutFlowEndpoint => _identityServiceEndpoint
			.AppendPathSegments("/connect/endsession")
			.SetQueryParams(new
			                {
				                id_token_hint = _token.IdentityToken,
				                post_logout_redirect_uri = _logoutRedirectUri
			                },
			                NullValueHandling.Remove);

		protected TokenHandler(string clientApplicationID,
		                       string clientApplicationSecret,
		                       string identityServiceEndpoint,
		                       string authRedirectUri,
		                       string logoutRedirectUri)
		{
			_clientId = clientApplicationID;
			_clientSecret = clientApplicationSecret;
			_identityServiceEndpoint = identityServiceEndpoint;
			_authRedirectUri = authRedirectUri;
			_logoutRedirectUri = logoutRedirectUri;
		}

		/// <summary>
		/// A discovery failure throws with the server's error text before any code exchange is
		/// tried.
		/// </summary>
		protected async Task<Token> SetupNewAsync(string code, Action authExpirationAction)
		{
			DiscoveryDocumentResponse discoveryDocument =
				await _client.GetDiscoveryDocumentAsync(_identityServiceEndpoint);

			if (discoveryDocument.IsError)
			{
				throw new Exception(discoveryDocument.Error);
			}

			Token token = await AuthenticateUser(_client, _clientId, _clientSecret, code, discoveryDocument.TokenEndpoint, _authRedirectUri);
			Setup(token, authExpirationAction);
			return _token;
		}

		/// <summary>
		/// Replaces any earlier token and expiration action, so calling it again re-initializes the
		/// handler.
		/// </summary>
		protected void Setup(Token token, Action authExpirationAction)
		{
			_token = token;
			_authExpirationAction = authExpirationAction;
			IsInitialized = true;

			TokenWasRefreshedDelegate?.Invoke(_token);
		}

		protected async Task<Token> Token()
		{
			try
			{
				await _tokenLock.WaitAsync();

				if (!IsInitialized)
				{
					throw new Exception("Internal error: User not logged in - call SetupNewAsync(..) or SetupCached(..) prior to this call");
				}

				// Expiration is compared with UtcNow, so it has to be in UTC; a token that is
				// still valid is returned unchanged.
				if (_token.Expiration < DateTime.UtcNow)
				{
					//Token has expired
					Token newToken = await RefreshAuthentication();

					// A blank access token is how RefreshAuthentication signals a rejected
					// refresh. Within 15 seconds of the last notification, for example at t = 10 s
					// after one at t = 0 s, the inner branch is skipped and the expired token is
					// returned without an exception.
					if (string.IsNullOrWhiteSpace(newToken.AccessToken))
					{
						//Didn't get a refreshed token, user is not authenticated
						if (_tokenRefreshStartedAt.AddSeconds(ReLoginBlockTime) <= DateTime.UtcNow)
						{
							//User login isn't blocked, notify user
							_tokenRefreshStartedAt = DateTime.UtcNow;

							_authExpirationAction?.Invoke();

							throw new RequestFailedException();
						}
					}
					else
					{
						// Only a token that has an access token replaces the stored one, and
						// subscribers are told while the lock is still held.
						_token = newToken;
						TokenWasRefreshedDelegate?.Invoke(_token);
					}
				}
			}
			finally
			{
				// Released on every path, including the thrown RequestFailedException and failed
				// refresh requests.
				_tokenLock.Release();
			}

			return _token;
		}


		/// <summary>
		/// Exchanges the authorization code at the token endpoint from discovery; that address is
		/// stored in the token so later refreshes go to the same endpoint.
		/// </summary>
		static async Task<Token> AuthenticateUser(HttpMessageInvoker client,
		                                          string clientId,
		                                          string clientSecret,
		                                          string code,
		                                          string tokenAddress,
		                                          string authRedirectUri)
		{
			AuthorizationCodeTokenRequest authorizationCodeTokenRequest = new AuthorizationCodeTokenRequest()
			                                                              {
				                                                              Address = tokenAddress,
				                                                              ClientId = clientId,
				                                                              ClientSecret = clientSecret,
				                                                              Code = code,
				                                                              RedirectUri = authRedirectUri
			                                                              };

			TokenResponse tokenResponse = await client.RequestAuthorizationCodeTokenAsync(authorizationCodeTokenRequest);

			if (tokenResponse.IsError)
			{
				throw new TokenException($"Requesting authorization code failed ({tokenResponse.Error}).");
			}

			return new Token(tokenResponse.AccessToken,
			                 tokenResponse.IdentityToken,
			                 tokenResponse.TokenType,
			                 tokenResponse.RefreshToken,
			                 tokenResponse.ExpiresIn,
			                 tokenAddress);
		}


		async Task<Token> RefreshAuthentication()
		{
			RefreshTokenRequest refreshRequest = new RefreshTokenRequest()
			                                     {
				                                     Address = _token.TokenAddress,
				                                     ClientId = _clientId,
				                                     ClientSecret = _clientSecret,
				                                     RefreshToken = _token.RefreshToken
			                                     };

			TokenResponse tokenResponse = await _client.RequestRefreshTokenAsync(refreshRequest);

			if (tokenResponse.IsError)
			{
				// A transport failure surfaces as the original HttpRequestException rather than
				// being treated as a rejected login.
				if (tokenResponse.Exception is HttpRequestException)
				{
					throw tokenResponse.Exception;
				}

				// The condition groups as (protocol error and invalid_client) or invalid_grant, so
				// invalid_grant yields the empty token whatever its error type; other errors throw
				// TokenException.
				if (tokenResponse.ErrorType==ResponseErrorType.Protocol && tokenResponse.Error == "invalid_client" || tokenResponse.Error == "invalid_grant")
				{
					//Sets invalid tokens
					return new Token();
				}

				throw new TokenException(tokenResponse.Error);
			}

			//Keep the current identity token
			return new Token(tokenResponse.AccessToken, _token.IdentityToken, tokenResponse.TokenType, tokenResponse.RefreshToken, tokenResponse.ExpiresIn, _token.TokenAddress);
		}
	}
}
