/*
 * Authenticates a demo user without an authorization-code flow by requesting a token from a proxy
 * service, using a client secret and a showcase user name as query parameters. SetupAsync or
 * SetupCached must run first: they store the token, notify the listener and set IsInitialized,
 * which GetToken requires. GetToken serializes callers through a single-slot lock, fetches a new
 * token from the proxy once the stored one has expired and reports it to the listener. The
 * HttpClient is created per instance and disposed in the finalizer.
 */
using System;
using System.Threading;
using System.Net.Http;
using System.Threading.Tasks;
using Flurl;
using Newtonsoft.Json;
using LanlaZa.Mobile.Managers;
using LanlaZa.Mobile.HttpHandling.Users;
using LanlaZa.Mobile.Managers.Models;
using LanlaZa.Mobile.Managers.Models.User;
using LanlaZa.Mobile.HttpHandling.Authentication.Dto;

namespace LanlaZa.Mobile.HttpHandling.Authentication
{
    public class ShowcaseAuthenticator : IAuthenticator
    {
        private readonly string _user;

        private readonly string _proxyServiceEndpoint;
        private readonly string _userServiceEndpoint;
        private readonly string _clientSecret;
        private readonly HttpClient _httpClient = HttpClientFactory.CreateDefaultHttpClient(90);

        /// <summary>
        /// One slot, so concurrent GetToken calls on an expired token cause one refresh; later
        /// waiters find the new token unexpired.
        /// </summary>
        private readonly SemaphoreSlim _tokenLock = new SemaphoreSlim(1, 1);

        private Token _token;

        // For ShowCaseAuthenticator this method is not used
        public string AuthorizationFlowEndpoint => "<not_available_for_showcase_auth>";

        // For ShowCaseAuthenticator this method is not used
        public string LogoutFlowEndpoint => "<not_available_for_showcase_auth>";

        public IAuthenticatorListener AuthenticatorListener { get; set; }

        public bool IsInitialized { get; private set; }

        public ShowcaseAuthenticator(ShowcaseUserType user, string clientSecret, string proxyServiceEndpoint, string userServiceEndpoint)
        {
            // Maps the enum to the query value the proxy expects; any other value throws
            // NotSupportedException.
            switch (user)
            {
                case ShowcaseUserType.Communicate:
                    _user = "communicate";
                    break;
                case ShowcaseUserType.FenlaVio:
                    _user = "fenlavio";
                    break;
                default:
                    throw new NotSupportedException();
            }

            _clientSecret = clientSecret;
            _proxyServiceEndpoint = proxyServiceEndpoint;
            _userServiceEndpoint = userServiceEndpoint;
        }

        ~ShowcaseAuthenticator()
        {
            _httpClient.Dispose();
        }

        /// <summary>
        /// The code and action parameters are ignored; a token is always fetched from the proxy.
        /// </summary>
        public async Task SetupAsync(string code, Action authorizationFlowNeededAction)
        {
            _token = await RefreshToken();
            AuthenticatorListener.TokenWasRefreshed(_token);

            var user = await UserHttpRequests.GetUserAsync(_userServiceEndpoint, _token.AccessToken);
            user.Token = _token;
            user.IsDemoUser = true;
            AuthenticatorListener.UserDataUpdated(user);
            AuthenticatorListener.UserAuthenticated();

            // Set last, so if any request above throws, GetToken keeps refusing to run.
            IsInitialized = true;
        }

        /// <summary>
        /// The cached token is stored as is; its expiry is only checked later in GetToken.
        /// </summary>
        public void SetupCached(Token token, Action authorizationFlowNeededAction)
        {
            _token = token;
            AuthenticatorListener.TokenWasRefreshed(token);
            AuthenticatorListener.UserAuthenticated();
            IsInitialized = true;
        }

        public async Task<string> GetToken()
        {
            try
            {
                await _tokenLock.WaitAsync();
                if (!IsInitialized)
                {
                    throw new Exception("Internal error: User not logged in - call SetupNewAsync(..) or SetupCached(..) prior to this call");
                }

                // A token whose Expiration lies before the current UTC time is replaced by a fresh
                // proxy request.
                if (_token.Expiration < DateTime.UtcNow)
                {
                    _token = await RefreshToken();
                    AuthenticatorListener.TokenWasRefreshed(_token);
                }
            }
            finally
            {
                _tokenLock.Release();
            }
            return _token.AccessToken;
        }

        private async Task<Token> RefreshToken()
        {
            // Remove handling drops a parameter whose value is null instead of sending it empty.
            var tokenUri = _proxyServiceEndpoint
                .SetQueryParam("code", _clientSecret, nullValueHandling: Flurl.NullValueHandling.Remove)
                .SetQueryParam("showcaseUser", _user, nullValueHandling: Flurl.NullValueHandling.Remove);
            var json = await _httpClient.GetStringAsync(tokenUri);
            var tokenResult = JsonConvert.DeserializeObject<TokenResult>(json);
            // No refresh token is kept (null is passed in two slots), so every renewal repeats
            // this proxy request.
            return new Token(tokenResult.AccessToken, null, tokenResult.TokenType, null, tokenResult.ExpiresIn, _proxyServiceEndpoint);
        }
    }
}
