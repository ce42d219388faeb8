using LanlaZa.Mobile.HttpHandling.Authentication;
using LanlaZa.Mobile.Managers;
using LanlaZa.Mobile.Managers.Endpoints;
using LanlaZa.Mobile.Managers.Models;

namespace LanlaZa.Mobile.Apps.Shared
{
    /// <summary>
    /// Demo sign-in: the showcase proxy hands out the token, so there is no page to open and every
    /// flow finishes at once.
    /// </summary>
    public class ShowcaseAuthFlow : IAuthFlow
    {
        /// <summary>Token proxy and its secret; the app sets its own before the first login.</summary>
        public static string ProxyEndPoint { get; set; } = WebserviceEndpoints.ProductionMobileAppWebserviceEndPoint;
        public static string ClientSecret { get; set; }

        private readonly UserManager _userManager;
        private readonly ShowcaseUserType _type;
        private ShowcaseAuthenticator _authenticator;

        public ShowcaseAuthFlow(UserManager userManager, ShowcaseUserType type)
        {
            _userManager = userManager;
            _type = type;
        }

        public bool UnlockSupported => true;

        public IAuthenticator GetAuthenticator() => _authenticator ??=
            new ShowcaseAuthenticator(_type, ClientSecret, ProxyEndPoint, UserSettingsManager.Instance.UserApiEndPoint);

        public void StartLoginFlow(string uri) => _userManager.FinishLogin(AuthResponse.Success, null);

        public void StartReLoginFlow(string uri) => _userManager.FinishReLogin(AuthResponse.Success);

        public void StartExpirationFlow(string uri) => _userManager.FinishLogin(AuthResponse.Success, null);

        public void StartLogoutFlow(string uri) => _userManager.FinishLogout();
    }
}
