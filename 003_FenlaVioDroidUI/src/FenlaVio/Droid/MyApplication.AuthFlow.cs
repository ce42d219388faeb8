/*
 * Sets the showcase sign-in's proxy address and secret once, in the static constructor, and
 * supplies the regular sign-in flow. That flow opens identity-server pages in the browser, except
 * re-login, which goes to FenlaVioAuthActivity. It builds its authenticator lazily from the
 * current user settings and keeps it, so later settings changes don't reach that authenticator.
 */
using System;
using System.Linq;
using Android.Content;
using FenlaVio.Droid.UI.Activities;
using LanlaZa.Mobile.Apps.Shared;
using LanlaZa.Mobile.Droid.Shared.UI.Activities;
using LanlaZa.Mobile.HttpHandling.Authentication;
using LanlaZa.Mobile.Managers;
using LanlaZa.Mobile.Managers.Models.User;

namespace FenlaVio.Droid
{
    public partial class MyApplication
    {
        /// <summary>Request code of the re-login page; MainActivity takes its result.</summary>
        internal const int ReLoginRequestCode = 101;

        static MyApplication()
        {
            ShowcaseAuthFlow.ProxyEndPoint = ApplicationSettings.ShowcaseProxyEndPoint;
            ShowcaseAuthFlow.ClientSecret = ApplicationSettings.ShowcaseClientSecret;
        }

        /// <summary>
        /// Each call makes a new flow, with its own authenticator not yet built.
        /// </summary>
        private IAuthFlow AddInternalAuthFlow() => new InternalAuthFlow(this);

        /// <summary>
        /// The regular sign-in: the identity server's pages open in the browser, and their redirect
        /// links come back to FenlaVioAuthActivity. Only patients may sign in.
        /// </summary>
        private class InternalAuthFlow : IAuthFlow
        {
            private readonly MyApplication _app;
            private Authenticator _authenticator;

            public InternalAuthFlow(MyApplication app) => _app = app;

            public bool UnlockSupported => true;

            public IAuthenticator GetAuthenticator()
            {
                // Built on the first request and reused for the life of this flow, so it uses the
                // settings and links as they are at that moment.
                if (_authenticator == null)
                {
                    var settings = UserSettingsManager.Instance;
                    var links = _app.GetAuthenticationSettings();
                    var notForPatients = Enum.GetValues<UserType>().Where(t => t != UserType.Patient).ToArray();
                    _authenticator = new Authenticator(settings.ClientApplicationId, settings.ClientApplicationSecret,
                        settings.IdentityApiEndPoint, settings.UserApiEndPoint, links.AuthenticationRedirectUri,
                        links.LogoutRedirectUri, notForPatients);
                }
                return _authenticator;
            }

            public void StartLoginFlow(string uri) => Open(uri);

            /// <summary>The login screen opens the page as the re-login page, for MainActivity's result.</summary>
            public void StartReLoginFlow(string uri) => _app.CurrentActivity?.StartActivityForResult(
                new Intent(_app, typeof(FenlaVioAuthActivity)).PutExtra(AuthActivity.ReLoginUriExtra, uri), ReLoginRequestCode);

            /// <summary>
            /// Expiration and logout go the same way as the first login: straight to the browser,
            /// with no result expected.
            /// </summary>
            public void StartExpirationFlow(string uri) => Open(uri);

            public void StartLogoutFlow(string uri) => Open(uri);

            /// <summary>
            /// With no current activity, the app context starts the browser; Android needs the
            /// NewTask flag to start an activity from outside an activity.
            /// </summary>
            private void Open(string uri)
            {
                if (_app.CurrentActivity != null)
                    _app.CurrentActivity.StartActivity(Browse(uri));
                else
                    _app.StartActivity(Browse(uri).AddFlags(ActivityFlags.NewTask));
            }

            private static Intent Browse(string uri) => new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri));
        }
    }
}
