/*
 * Boots the app process and turns user-session events into screen changes. OnCreate sets up
 * logging, configuration, fonts, Firebase and AppCenter, registers the authentication flows and
 * subscribes five handlers to UserManager events, which OnAppDestroyed later removes. Process
 * lifecycle callbacks keep UserManager.InBackground in step with whether the app is visible. Each
 * handler acts on CurrentActivity, which is set from outside through ICurrentActivityContainer, so
 * the handlers check its type before calling into it. MainActivity is started with request code 1,
 * which lets logout close it from the activity that launched it.
 */
using System;
using System.Net;
using System.Security.Authentication;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.Lifecycle;
using FenlaVio.Droid.UI.Activities;
using Firebase;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using NLog;
using LanlaZa.Communicate.UserService.Client;
using LanlaZa.Mobile.Apps.Shared;
using LanlaZa.Mobile.Apps.Shared.AppSetup;
using LanlaZa.Mobile.Managers;
using LanlaZa.Mobile.Droid.Shared;
using LanlaZa.Mobile.Droid.Shared.AppSetup;
using LanlaZa.Mobile.Droid.Shared.Dialogs;
using LanlaZa.Mobile.Droid.Shared.UI.Activities;
using LanlaZa.Mobile.Droid.Shared.Utils;
using LanlaZa.Mobile.Managers.Logging;
using LanlaZa.Mobile.Managers.Models;
using Localization = LanlaZa.Mobile.Droid.Shared.Localization;

namespace FenlaVio.Droid
{
	[Application(Icon = "@mipmap/ic_launcher", RoundIcon = "@mipmap/ic_launcher_round", Label = "fenlaVio", Theme = "@style/MyCustomTheme", LargeHeap = true, HardwareAccelerated = true)]
	public partial class MyApplication : Application, LanlaZa.Mobile.Droid.Shared.UI.Activities.ICurrentActivityContainer
		,ILifecycleObserver
	{
		/// <summary>
		/// Assigned in OnCreate, so OnException can log only after startup has run.
		/// </summary>
		private ILogger _logger;

		/// <summary>
		/// Reads the shared singleton on every access rather than storing it.
		/// </summary>
		private UserManager UserManager => UserManager.Instance;
		
		private CaseManager CaseManager => CaseManager.Instance;

		public static MyApplication Instance { get; private set; }

		/// <summary>
		/// The login handlers act on whichever activity this holds when their event fires.
		/// </summary>
		public AndroidX.Fragment.App.FragmentActivity CurrentActivity { get; set; }

		public MyApplication(IntPtr handle, JniHandleOwnership ownerShip)
			: base(handle, ownerShip)
		{
		}

		public override void OnCreate()
		{
			base.OnCreate();
			
			_logger = LogManager.GetCurrentClassLogger();

			// Instance stays null until this point in OnCreate.
			Instance = this;
			// A zero refresh timeout stops .NET from reusing a cached DNS result, so each new
			// connection looks the host up again.
			System.Net.ServicePointManager.DnsRefreshTimeout = 0;
			// Registers this object so the annotated methods below run when the whole app, not a
			// single activity, starts or stops.
			ProcessLifecycleOwner.Get().Lifecycle.AddObserver(this);
			// Logging is set up before the first log line is written below.
			LogsService.Instance.Setup();
			_logger.Info("--------------------------------------Application Started--------------------------------------");
			AppInitSetup.SetupAppOnStartup(this, "00000000-0000-0000-0000-000000000000", ApplicationSettings.ProductionConfiguration);
			ApplicationUISetup.SetupFonts(this);

			FirebaseApp.InitializeApp(this);
			AppCenter.Start("00000000-0000-0000-0000-000000000000", typeof(Analytics), typeof(Crashes));

			// Registers two flow factories under the true and false keys; the true one builds a
			// ShowcaseAuthFlow for the FenlaVio user type.
			UserManager.AddAuthFlow(true, () => new ShowcaseAuthFlow(UserManager, ShowcaseUserType.FenlaVio));
			UserManager.AddAuthFlow(false, AddInternalAuthFlow);

			// These five subscriptions must match the five removals in OnAppDestroyed.
			UserManager.PreStartReLogin += OnPreStartReLogin;
			UserManager.PreLogin += OnPreLogin;
			UserManager.PostLogin += OnUserLogin;
			UserManager.PostLogout += OnUserLogout;
			UserManager.LoginError += OnLoginError;
		}

		/// <summary>
		/// Export exposes the method to Java so the lifecycle library can call it for the annotated
		/// event.
		/// </summary>
		[Java.Interop.Export]
		[Lifecycle.Event.OnDestroy]
		public void OnAppDestroyed()
		{
			UserManager.PreStartReLogin -= OnPreStartReLogin;
			UserManager.PreLogin -= OnPreLogin;
			UserManager.PostLogin -= OnUserLogin;
			UserManager.PostLogout -= OnUserLogout;
			UserManager.LoginError -= OnLoginError;
		}

		[Java.Interop.Export]
		[Lifecycle.Event.OnStart]
		public void OnAppForegrounded()
		{
			UserManager.InBackground = false;
		}

		[Java.Interop.Export]
		[Lifecycle.Event.OnStop]
		public void OnAppBackgrounded()
		{
			UserManager.InBackground = true;
		}

		private void OnPreStartReLogin(object sender, EventArgs args)
		{
			// Shows the lock screen while a re-login runs; OnUserLogin hides it again after
			// success.
			if (CurrentActivity is MainActivity mainActivity)
				mainActivity.ShowLockScreen(true);
		}

		private void OnPreLogin(object sender, bool newLogin)
		{
			if (CurrentActivity is FenlaVioAuthActivity authActivity)
				authActivity.OnPreLogin();
		}

		private void OnUserLogin(object sender, bool newLogin)
		{
			// The user type is tracked only for fresh logins, not when newLogin is false.
			if (newLogin)
			{
				Events.TrackUserType(UserManager.User.UserType, UserManager.IsDemoUser);
			}
			// Errors during post-login setup go to OnException, which logs them.
			AuthorizedSetup.Setup(UserManager, UserSettingsManager.Instance, CaseManager, newLogin, OnException);

			// From the auth screen, notify it and then open MainActivity with request code 1.
			if (CurrentActivity is FenlaVioAuthActivity authActivity)
			{
				authActivity.OnPostLogin();
				StartMasterActivity();
			}
			if (CurrentActivity is MainActivity mainActivity)
				mainActivity.ShowLockScreen(false);

		}

		private void OnUserLogout(object sender, EventArgs args)
		{
			// From MainActivity, clear the case data and close it; from any other activity, close
			// the child started with request code 1 by StartMasterActivity.
			if (CurrentActivity is MainActivity)
			{
				CaseManager.Reset();
				CurrentActivity.Finish();
			}
			else
			{
				CurrentActivity?.FinishActivity(1);
			}
		}

		private void OnLoginError(object sender, Exception e)
		{
			if (CurrentActivity is AuthActivity authActivity)
				authActivity.OnLoginFailed();

			// Wrong credentials and a wrong user type get fixed messages; any other error is
			// turned into text by Localization.Parse.
			if (e is InvalidCredentialException)
				ShowMessage(Resources?.GetString(Resource.String.error_login_title), Resources?.GetString(Resource.String.error_login_message));
			else if (e is UserTypeNotAllowedException)
			{
				ShowMessage(Resources?.GetString(Resource.String.error_login_title), Resources?.GetString(Resource.String.wrong_user_type_message));
				// A user of the wrong type has already logged in, so the session is also ended
				// after the message.
				UserManager.StartLogout();
			}
			else
				ShowMessage(Resources?.GetString(Resource.String.error_login_title), Localization.Parse(e, this));
		}

		private void ShowMessage(string title, string message) =>
			CurrentActivity.ShowMessageError(title, message);

		public void OnException(Exception e)
		{
			_logger.Error(e, "Setup after login failed");
		}

		/// <summary>
		/// Extras are copied only when given, and nothing starts if there is no current activity.
		/// </summary>
		public void StartMasterActivity(Bundle extras = null)
		{
			var intent = new Intent(this, typeof(MainActivity));
			if (extras != null)
				intent.PutExtras(extras);
			CurrentActivity?.StartActivityForResult(intent, 1);
		}

		public IAuthenticationSettings GetAuthenticationSettings()
		{
			return new AuthenticationSettings();
		}

		public IEnvironmentSettings GetEnvironmentSettings()
		{
			// Builds a new object on each call, filled from ApplicationSettings for all three
			// environments.
			return new EnvironmentConfigurations()
			{
				ShowcaseUserType = ShowcaseUserType.FenlaVio,
				ProductionConfiguration = ApplicationSettings.ProductionConfiguration,
				StagingConfiguration = ApplicationSettings.StagingConfiguration,
				TestingConfiguration = ApplicationSettings.TestingConfiguration
			};
		}

		/// <summary>
		/// Uses a fixed https scheme and reads both redirect URIs from ApplicationSettings on each
		/// access.
		/// </summary>
		private class AuthenticationSettings : IAuthenticationSettings
		{
			public string DataScheme => "https";
			public string AuthenticationRedirectUri => ApplicationSettings.AuthenticationRedirectUri;
			public string LogoutRedirectUri => ApplicationSettings.LogoutRedirectUri;
		}
	}
}
