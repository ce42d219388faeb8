/*
 * Launcher activity that hosts the login fragment and also receives verified https deep links for
 * the auth and logout paths. On creation it closes duplicate launcher copies, sets up the login
 * fragment with the user manager and environment, passes it to the base AuthActivity, and starts
 * App Center analytics and crash reporting. When a running instance gets a new intent with a case
 * update extra and the user is signed in, it opens the master activity with that intent's extras.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using LanlaZa.Mobile.Droid.Shared.UI.Activities;
using LanlaZa.Mobile.Droid.Shared.UI.Fragments.Login;
using LanlaZa.Mobile.Managers;

namespace FenlaVio.Droid.UI.Activities
{
    /// <summary>
    /// SingleTop delivers a relaunch to OnNewIntent on the existing instance instead of stacking a
    /// new one, and orientation or screen size changes don't recreate it.
    /// </summary>
    [Activity(MainLauncher = true, Label = "@string/ApplicationName", Icon = "@mipmap/ic_launcher", RoundIcon = "@mipmap/ic_launcher_round",
        LaunchMode = LaunchMode.SingleTop, WindowSoftInputMode = SoftInput.AdjustNothing,
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ResizeableActivity = false, Theme = "@style/AppTheme.Splash")]
    [IntentFilter(new [] { Intent.ActionView },
        Categories = new [] { Intent.CategoryBrowsable, Intent.CategoryDefault },
        DataScheme = "https",
        DataHost = "mobileapps.example",
        DataPath = "/android/fenlavio/auth",
        AutoVerify = true
    )]
    [IntentFilter(new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault },
        DataScheme = "https",
        DataHost = "mobileapps.example",
        DataPath = "/android/fenlavio/logout",
        AutoVerify = true
    )]
    public class FenlaVioAuthActivity : AuthActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            //http://blog.teamtreehouse.com/prevent-duplicate-launcher-activities-android
            if (!IsTaskRoot && Intent.HasCategory(Intent.CategoryLauncher) && Intent.Action != null && Intent.Action.Equals(Intent.ActionMain))
            {
                // A launcher intent that arrives when this activity isn't the task root means the
                // app is already running, so this extra copy closes and the existing task comes
                // forward.
                Finish();

                return;
            }

            SetContentView(Resource.Layout.activity_auth);

            var loginFragment = SupportFragmentManager.FindFragmentById(Resource.Id.authFragment) as ILoginFragment;

            var app = MyApplication.Instance;
            var environment = app.GetEnvironmentSettings();

            loginFragment.Setup(UserManager, environment);

            // The fragment gets its user manager and environment first, then goes to the base
            // Setup along with the application.
            Setup(loginFragment, app);
            AppCenter.Start("APPCENTER_APP_SECRET", typeof(Analytics), typeof(Crashes));
        }

        protected override void OnNewIntent(Intent newIntent)
        {
            base.OnNewIntent(newIntent);
            if (IsNotificationIntent(newIntent) && UserManager.IsAuthenticated)
            {
                // app opens from notification
                ((MyApplication)Application).StartMasterActivity(newIntent.Extras);
            }

        }

        protected override IAuthenticationSettings GetAuthenticationSettings()
        {
            var app = (MyApplication) Application;
            return app.GetAuthenticationSettings();
        }

        // A notification intent is recognised only by the presence of the case update extra,
        // whatever its value.
        private bool IsNotificationIntent(Intent newIntent)
        {
            return newIntent.HasExtra (ApplicationSettings.UpdateForCaseId);
        }
    }
}
