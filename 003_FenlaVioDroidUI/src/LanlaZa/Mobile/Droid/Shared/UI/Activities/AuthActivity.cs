using System;
using Android.Content;
using Android.OS;
using AndroidX.Fragment.App;
using LanlaZa.Mobile.Droid.Shared.UI.Fragments.Login;
using LanlaZa.Mobile.Managers;

namespace LanlaZa.Mobile.Droid.Shared.UI.Activities
{
    public interface ICurrentActivityContainer
    {
        FragmentActivity CurrentActivity { get; set; }

        void StartMasterActivity(Bundle extras);
    }

    /// <summary>
    /// The login screen's activity. It takes the identity server's redirect links (login: the code
    /// finishes the login; logout: the logout finishes) and keeps the container's CurrentActivity. A
    /// user who is still signed in goes on to the main screen.
    /// </summary>
    public abstract class AuthActivity : FragmentActivity
    {
        private ILoginFragment _loginFragment;
        private ICurrentActivityContainer _container;
        private bool _started;

        protected UserManager UserManager => UserManager.Instance;

        protected abstract IAuthenticationSettings GetAuthenticationSettings();

        protected void Setup(ILoginFragment loginFragment, ICurrentActivityContainer container)
        {
            _loginFragment = loginFragment;
            _container = container;
            _started = HandleRedirect(Intent);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            HandleRedirect(intent);
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_container == null)
                return;
            _container.CurrentActivity = this;
            if (!_started && UserManager.IsAuthenticated)
                _container.StartMasterActivity(Intent?.Extras);
            _started = true;
        }

        public void OnPreLogin() => (_loginFragment as LoginFragment)?.SetLoginInProgress(true);

        public void OnPostLogin() => (_loginFragment as LoginFragment)?.SetLoginInProgress(false);

        public void OnLoginFailed() => (_loginFragment as LoginFragment)?.SetLoginInProgress(false);

        /// <summary>True when the intent was one of the redirect links.</summary>
        private bool HandleRedirect(Intent intent)
        {
            var data = intent?.Data;
            var settings = GetAuthenticationSettings();
            if (data == null || !string.Equals(data.Scheme, settings.DataScheme, StringComparison.OrdinalIgnoreCase))
                return false;
            var link = $"{data.Scheme}://{data.Host}{data.Path}".TrimEnd('/');
            if (string.Equals(link, settings.AuthenticationRedirectUri.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
            {
                var code = data.GetQueryParameter("code");
                UserManager.FinishLogin(string.IsNullOrEmpty(code) ? AuthResponse.Canceled : AuthResponse.Success, code);
                return true;
            }
            if (string.Equals(link, settings.LogoutRedirectUri.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
            {
                UserManager.FinishLogout();
                return true;
            }
            return false;
        }
    }
}
