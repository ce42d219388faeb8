using System;
using Android.App;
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
    /// finishes the login; logout: the logout finishes) and keeps the container's CurrentActivity; a
    /// user still signed in unlocks the stored session (re-login), then goes on to the main screen. A
    /// copy opened by a link over another screen closes once the link is handled. Started with <see cref="ReLoginUriExtra"/>, it is the re-login
    /// page instead: it opens that page in the browser and returns Ok when the login link brings a code.
    /// </summary>
    public abstract class AuthActivity : FragmentActivity
    {
        public const string ReLoginUriExtra = "ReLoginUri";

        private ILoginFragment _loginFragment;
        private ICurrentActivityContainer _container;
        private bool _started;
        private bool _reLogin;
        private bool _unlocking;

        protected UserManager UserManager => UserManager.Instance;

        protected abstract IAuthenticationSettings GetAuthenticationSettings();

        protected void Setup(ILoginFragment loginFragment, ICurrentActivityContainer container)
        {
            _loginFragment = loginFragment;
            _container = container;
            var reLoginUri = Intent?.GetStringExtra(ReLoginUriExtra);
            _reLogin = reLoginUri != null;
            if (_reLogin)
            {
                StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(reLoginUri)));
                return;
            }
            _started = HandleRedirect(Intent);
            if (_started && !IsTaskRoot)
                Finish();
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            var settings = GetAuthenticationSettings();
            var code = Is(intent.Data, settings.AuthenticationRedirectUri) ? intent.Data.GetQueryParameter("code") : null;
            if (_reLogin)
            {
                SetResult(string.IsNullOrEmpty(code) ? Result.Canceled : Result.Ok);
                Finish();
                return;
            }
            // The re-login page asked for while this single-top screen is on top comes here: it opens in
            // the browser, and its login link finishes the unlock.
            var reLoginUri = intent.GetStringExtra(ReLoginUriExtra);
            if (reLoginUri != null)
            {
                _unlocking = true;
                StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(reLoginUri)));
            }
            else if (_unlocking && Is(intent.Data, settings.AuthenticationRedirectUri))
            {
                _unlocking = false;
                UserManager.FinishReLogin(string.IsNullOrEmpty(code) ? AuthResponse.Canceled : AuthResponse.Success);
            }
            else
                HandleRedirect(intent);
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_container == null || _reLogin || IsFinishing)
                return;
            _container.CurrentActivity = this;
            // A user still signed in unlocks the stored session first; the login's end opens the main screen.
            if (!_started && UserManager.IsAuthenticated)
                UserManager.StartLogin(UserManager.IsDemoUser);
            _started = true;
        }


        public void OnPreLogin() => (_loginFragment as LoginFragment)?.SetLoginInProgress(true);

        public void OnPostLogin() => (_loginFragment as LoginFragment)?.SetLoginInProgress(false);

        public void OnLoginFailed() => (_loginFragment as LoginFragment)?.SetLoginInProgress(false);

        /// <summary>True when the intent was one of the redirect links.</summary>
        private bool HandleRedirect(Intent intent)
        {
            var settings = GetAuthenticationSettings();
            if (Is(intent?.Data, settings.AuthenticationRedirectUri))
            {
                var code = intent.Data.GetQueryParameter("code");
                UserManager.FinishLogin(string.IsNullOrEmpty(code) ? AuthResponse.Canceled : AuthResponse.Success, code);
                return true;
            }
            if (Is(intent?.Data, settings.LogoutRedirectUri))
            {
                UserManager.FinishLogout();
                return true;
            }
            return false;
        }

        private static bool Is(Android.Net.Uri data, string link) =>
            data != null && string.Equals($"{data.Scheme}://{data.Host}{data.Path}".TrimEnd('/'), link.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
    }
}
