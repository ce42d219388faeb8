/*
 * Authenticates a real user through the inherited token handler, then loads that user's profile
 * from the user service and reports it to a listener. SetupAsync exchanges an authorization code
 * for a token, fetches the user with it, rejects restricted user types, then notifies the listener
 * of user data and then of authentication. SetupCached reuses a stored token without calling the
 * user service. Both setup methods call the listener without a null check, so it must be assigned
 * first.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Flurl;
using IdentityModel.Client;
using Newtonsoft.Json;
using LanlaZa.Mobile.Users.Handlers;
using LanlaZa.Mobile.Managers;
using LanlaZa.Mobile.HttpHandling.Users;
using LanlaZa.Mobile.Managers.Models.User;
using LanlaZa.Mobile.HttpHandling.Authentication.Dto;
using LanlaZa.Communicate.UserService.Client;

namespace LanlaZa.Mobile.HttpHandling.Authentication
{
    public class Authenticator : TokenHandler, IAuthenticator
    {
        private readonly string _userServiceEndpoint;
        private readonly HashSet<UserType> _restrictedUsers;
        private IAuthenticatorListener _authenticatorListener;


        public IAuthenticatorListener AuthenticatorListener
        {
            get => _authenticatorListener;
            // The lambda reads the field when it runs, so later listener changes take effect and a
            // null listener just skips the refresh notification.
            set { _authenticatorListener = value; TokenWasRefreshedDelegate = t => _authenticatorListener?.TokenWasRefreshed(t); }
        }

        public Authenticator(string clientAppId, string clientAppSecret, string identityServiceEndpoint,
            string userServiceEndpoint, string authRedirectUri, string logoutRedirectUri, params UserType[] restrictedUsers)
            : base(clientAppId, clientAppSecret, identityServiceEndpoint, authRedirectUri, logoutRedirectUri)
        {
            _userServiceEndpoint = userServiceEndpoint;
            // Duplicate types collapse; with no arguments the set is empty and every user type is
            // allowed.
            _restrictedUsers = new HashSet<UserType>(restrictedUsers);
        }

        public async Task SetupAsync(string code, Action authExpirationAction)
        {
            var token = await SetupNewAsync(code, authExpirationAction);
            var user = await UserHttpRequests.GetUserAsync(_userServiceEndpoint, token.AccessToken);
            user.Token = token;
            user.IsDemoUser = false;
            // The check runs after the user request, so a restricted user costs one user-service
            // call and the listener is never notified.
            if (_restrictedUsers.Contains(user.UserType))
            {
                throw new UserTypeNotAllowedException();
            }
            AuthenticatorListener.UserDataUpdated(user);
            AuthenticatorListener.UserAuthenticated();
        }

        public void SetupCached(Token token, Action authExpirationAction)
        {
            Setup(token, authExpirationAction);
            // Inform app that user has been authenticated
            AuthenticatorListener.UserAuthenticated();
        }

        public async Task<string> GetToken()
        {
            var token = await Token();
            return token.AccessToken;
        }
    }
}
