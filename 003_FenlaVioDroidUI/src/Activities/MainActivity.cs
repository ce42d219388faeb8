/*
 * Main signed-in screen that downloads the newest case and shows it in a 3D restoration tab and a
 * smile design tab. A case downloader fragment is shown while loading or when nothing can be
 * displayed. All three fragments are added once and then switched with hide and show transactions.
 * Fragments report progress through StateAction into DetermineOverallState, which turns Ok into
 * Failed unless the last download succeeded, and UpdateUI then toggles the reload and screenshot
 * buttons. Two pending actions carry work across lifecycle callbacks: _onFocused runs on the next
 * window focus to start or finish re-login, and _workToDoOnResume holds a download result that
 * arrived while the app was in the background.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.SwipeRefreshLayout.Widget;
using FenlaVio.Droid.Factories;
using FenlaVio.Droid.UI.Custom;
using FenlaVio.Droid.UI.Fragments;
using FenlaVio.Droid.UI.Fragments.Guides;
using System;
using System.Threading;
using System.Threading.Tasks;
using LanlaZa.Droid.Extensions;
using LanlaZa.Mobile.Droid.Shared;
using LanlaZa.Mobile.Droid.Shared.Dialogs;
using LanlaZa.Mobile.Droid.Shared.UI;
using LanlaZa.Mobile.Droid.Shared.UI.Activities;
using LanlaZa.Mobile.Droid.Shared.UI.Fragments;
using LanlaZa.Mobile.Droid.Shared.UI.Fragments.Login;
using LanlaZa.Mobile.HttpHandling.Cases;
using LanlaZa.Mobile.HttpHandling.Exceptions;
using LanlaZa.Mobile.Managers;
using LanlaZa.Mobile.Managers.Models;
using LanlaZa.Mobile.Managers.Models.Case;
using LanlaZa.Mobile.Managers.Models.User;
using LanlaZa.Mobile.ThreeD.Handlers;
using Timer = System.Timers.Timer;
using ImageType = FenlaVio.Droid.UI.Fragments.ImageType;

namespace FenlaVio.Droid.UI.Activities
{
    /// <summary>
    /// Orientation and screen size changes are handled in OnConfigurationChanged instead of
    /// recreating the activity, so the loaded fragments and models survive rotation.
    /// </summary>
    [Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, WindowSoftInputMode = SoftInput.AdjustNothing)]
    public class MainActivity : FragmentActivity
    {
        private LockScreenFragment _lockScreenFragment;
        /// <summary>
        /// Set from the launch intent. When non-empty, dismissing the lock screen triggers one
        /// refresh, and then it is set to empty.
        /// </summary>
        private string _notificationOrderId;
        /// <summary>
        /// One-shot action run on the next window focus and then cleared. OnPostCreate and OnStop
        /// set it to start re-login, and a re-login result sets it to finish re-login. OnResume
        /// after auth without a notification, permission results and other activity results clear
        /// it.
        /// </summary>
        private Action _onFocused;
        private Model3DFragment _modelFragment;
        private SmileDesignFragment _smileDesignFragment;
        private CaseDownloaderFragment _caseDownloaderFragment;
        private CaseFetchHandler _caseFetchHandler;
        private ModelHandler _modelHandler;
        /// <summary>
        /// Its token is passed to every LoadModels call.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// True between OnStop and OnResume. It decides whether a finished download is applied at
        /// once or deferred to the next resume.
        /// </summary>
        private bool _appIsInBackground;
        /// <summary>
        /// True only after a download succeeded and produced patient data. It gates the Ok state
        /// and the load error messages.
        /// </summary>
        private bool _isOrderUpToDate;
        /// <summary>
        /// Download result handler deferred while in the background. OnResume runs it once and then
        /// clears it.
        /// </summary>
        private Action _workToDoOnResume;
        private readonly string _cannotTakeScreenShot = "Cannot take screenshot - views not visible";
        private UserManager UserManager => UserManager.Instance;
        private CaseManager CaseManager => CaseManager.Instance;
        private TextView _toolbarTitle;
        private CustomBottomNavigationView _tabBar;
        private FrameLayout _screenshotBlitz;
        private Button _reloadButton;
        private Button _menuButton;
        private SwipeRefreshLayout _refreshView;
        /// <summary>
        /// True when there is a case with at least one of restoration models or a smile design.
        /// </summary>
        private bool HasPatientData => Case.HasValue && (Case.Value.HasRestorationModels || Case.Value.HasSmileDesign);
        /// <summary>
        /// Phone in landscape. In that case the bottom tab bar is hidden to save vertical space.
        /// </summary>
        private bool CompactHeight => !this.IsTablet() && Resources.Configuration.Orientation == Android.Content.Res.Orientation.Landscape;
        /// <summary>
        /// Tabs are shown only when both kinds of data exist, so a case with one kind shows a
        /// single view and no tab switcher.
        /// </summary>
        private bool Has3DAndSmileDesign => Case.HasValue && Case.Value.HasSmileDesign && Case.Value.HasRestorationModels;

        /// <summary>
        /// The first case held by the case manager, or null when it holds none.
        /// </summary>
        public Case? Case => CaseManager.Cases.Count > 0 ? CaseManager.Cases[0] : (Case?)null;

        public bool IsUserAuthenticated => UserManager.Instance.User.IsAuthenticated;

        /// <summary>
        /// Checked in the order model, smile design, downloader. The first visible fragment wins,
        /// and None comes back when none is visible.
        /// </summary>
        private ActiveView CurrentActiveView
        {
            get
            {
                if (_modelFragment.IsVisible) return ActiveView.Model3D;
                if (_smileDesignFragment.IsVisible) return ActiveView.SmileDesign;
                if (_caseDownloaderFragment.IsVisible) return ActiveView.CaseLoader;

                return ActiveView.None;
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_mainview);
            // The layout must be set before Initialize looks up its views.
            Initialize();
        }

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);

            // Null when the activity was started without extras, which ShowLockScreen treats the
            // same as empty.
            _notificationOrderId = Intent?.Extras?.GetString(ApplicationSettings.UpdateForCaseId);
            // Re-login starts on the first window focus after creation rather than during it.
            _onFocused = () => UserManager.StartReLogin();

            // Not awaited. The result is applied through the done function inside the method,
            // possibly later in OnResume.
            GetNewestCaseFromServer();
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // A re-login result turns into a pending FinishReLogin for the next focus. Result.Ok
            // maps to Success and anything else to Canceled.
            if (requestCode == MyApplication.ReLoginRequestCode)
            {
                _onFocused = async () => await UserManager.FinishReLogin(ResultToAuthResponse(resultCode));
                return;
            }

            // Any other activity result drops the pending focus action.
            _onFocused = null;
        }

        protected override void OnResume()
        {
            base.OnResume();
            _appIsInBackground = false;

            // Arriving straight from the auth activity with no notification pending means the user
            // has just signed in, so the pending re-login is dropped.
            if (MyApplication.Instance.CurrentActivity is AuthActivity && string.IsNullOrEmpty(_notificationOrderId)){
                _onFocused = null;
            }

            MyApplication.Instance.CurrentActivity = this;
            // Applies a download result that completed while the activity was stopped, then clears
            // it so it runs only once.
            _workToDoOnResume?.Invoke();
            _workToDoOnResume = null;

            // Show welcome guide
            if (UserSettingsManager.Instance.ShowWelcomeGuide)
            {
                var quickGuideMainFragment = new QuickGuideMainFragment { GuideType = GuideType.WelcomeView };
                quickGuideMainFragment.Show(this, this.IsTablet(), FragmentPresenterExtensions.FragmentTransition.None);
                UserSettingsManager.Instance.ShowWelcomeGuide = false;
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            _appIsInBackground = true;
            // After the activity stops, the next window focus starts re-login.
            _onFocused = () => UserManager.StartReLogin();
        }

        protected override void OnDestroy()
        {
            // The model handler is cleared before the base teardown. It may be null if Initialize
            // never ran.
            _modelHandler?.Clear();
            base.OnDestroy();
        }

        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);

            if (hasFocus)
            {
                // Clearing right after invoking makes each pending action run at most once, even
                // when focus toggles repeatedly.
                _onFocused?.Invoke();
                _onFocused = null;
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // A permission dialog takes and returns window focus, so the pending action is cleared
            // and nothing runs when that focus comes back.
            _onFocused = null;
        }

        public override void OnBackPressed()
        {
            // With an empty back stack, Back moves the whole task to the background instead of
            // finishing the activity, which keeps the loaded case in memory.
            if (CurrentFragmentId == -1)
            {
                MoveTaskToBack(true);
                return;
            }

            base.OnBackPressed();
        }

        public override void OnUserInteraction()
        {
            base.OnUserInteraction();
            // Every touch or key event is reported to the user manager.
            UserManager.UpdateUserInteraction();
        }

        /// <summary>
        /// Creates the fragments and the fetch handler, looks up the layout views, sets the
        /// starting visibility and attaches handlers. The fragments must exist before
        /// InitTabBarFragments adds them and before the tab handler can show them.
        /// </summary>
        private void Initialize()
        {
            _modelHandler = new ModelHandler();
            _cancellationTokenSource = new CancellationTokenSource();
            _lockScreenFragment = new LockScreenFragment();
            _modelFragment = new Model3DFragment();
            _smileDesignFragment = new SmileDesignFragment();
            _caseDownloaderFragment = new CaseDownloaderFragment();
            _caseFetchHandler = CaseHandlersFactory.CreateCaseFetchHandler();

            // Select elements from the layout:
            _toolbarTitle = FindViewById<TextView>(Resource.Id.title);
            _tabBar = FindViewById<CustomBottomNavigationView>(Resource.Id.bottom_layout);
            _screenshotBlitz = FindViewById<FrameLayout>(Resource.Id.screenshot_blitz);
            _reloadButton = FindViewById<Button>(Resource.Id.buttonReload);
            _menuButton = FindViewById<Button>(Resource.Id.menu_button);
            _refreshView = FindViewById<SwipeRefreshLayout>(Resource.Id.refresh_view);
            _refreshView.SetColorSchemeResources(Resource.Color.ts_orange);

            // Set initial layout visibility
            _tabBar.ShowTakeScreenshotButton(false);
            // Tabs stay hidden until a download shows the case has both restorations and a smile
            // design.
            _tabBar.ShowTabs(false);
            SetBottomLayoutVisibility();

            // Register handlers:
            _modelFragment.StateAction = DetermineOverallState;
            _smileDesignFragment.StateAction = DetermineOverallState;

            InitTabBarFragments();

            // Reload shows the downloader fragment first so the loading text is visible, then
            // fetches.
            _reloadButton.Click += delegate
            {
                ShowCaseDownloaderFragment();
                GetNewestCaseFromServer();
            };

            // Pull to refresh fetches again. GetNewestCaseFromServer turns the spinner off when a
            // load is already running.
            _refreshView.Refresh += delegate {
                GetNewestCaseFromServer();
            };

            // Toolbar
            _menuButton.Click += MenuButtonClick;
            // The keycard item does not switch views. It takes a screenshot of whichever view is
            // currently visible.
            _tabBar.OnNavigationItemSelected = itemId =>
            {

                switch (itemId)
                {
                    case Resource.Id.navigation_3dmodel:
                    {
                        ShowModelFragment();
                        _toolbarTitle.Text = Resources.GetString(Resource.String.Restorations);
                        break;
                    }
                    case Resource.Id.navigation_smile_design:
                    {
                        ShowSmileDesignFragment();
                        _toolbarTitle.Text = Resources.GetString(Resource.String.SmileDesign);
                        break;
                    }
                    case Resource.Id.navigation_keycard_image:
                    {
                        TakeScreenshot();
                        break;
                    }
                }
            };
        }

        // Determine the overall state based on both of the views
        private void DetermineOverallState(ProgressState state)
        {
            if (state == ProgressState.Ok)
            {
                UpdateUI(_isOrderUpToDate ? state : ProgressState.Failed);
                return;
            }

            UpdateUI(state);
        }

        /// <summary>
        /// Reload is visible only for Failed, and the screenshot button only for Ok. Every call
        /// then re-applies the tab bar visibility for the current orientation.
        /// </summary>
        private void UpdateUI(ProgressState state)
        {
            switch (state)
            {
                case ProgressState.InProgress:
                    _reloadButton.AnimateVisibility(Android.Views.ViewStates.Gone);
                    _tabBar.ShowTakeScreenshotButton(false);
                    break;
                case ProgressState.Ok:
                    _reloadButton.AnimateVisibility(Android.Views.ViewStates.Gone);
                    _tabBar.ShowTakeScreenshotButton(true);
                    break;
                case ProgressState.Failed:
                    _reloadButton.AnimateVisibility(Android.Views.ViewStates.Visible);
                    _tabBar.ShowTakeScreenshotButton(false);
                    break;
                default:
                    break;
            }

            SetBottomLayoutVisibility();
        }

        /// <summary>
        /// Shows Failed only when neither fragment is loading. Otherwise the final button state
        /// waits for the fragments' own StateAction reports.
        /// </summary>
        private void ShowReloadButtonIfNoActiveViewProcessing()
        {
            if (_modelFragment.State != ProgressState.InProgress && _smileDesignFragment.State != ProgressState.InProgress)
            {
                UpdateUI(ProgressState.Failed);
            }
        }

        private void SetBottomLayoutVisibility()
        {
            _tabBar.Visibility = CompactHeight ? Android.Views.ViewStates.Gone : Android.Views.ViewStates.Visible;
        }

        /// <summary>
        /// Logout confirmation. Only the Ok button starts logout, and cancel does nothing.
        /// </summary>
        private void MenuButtonClick(object sender, EventArgs args)
        {
            var title = Resources.GetString(Resource.String.LogoutTitle);
            var message = Resources.GetString(Resource.String.LogoutMessage);
            var negative = Resources.GetString(Resource.String.Cancel);
            var positiveAndDismiss = Resources.GetString(Resource.String.LogoutTitle);
            var dialog = new InteractionDialog(title, message, positiveAndDismiss, negative, type =>
            {
                if (type == InteractionDialog.ButtonActionType.Ok)
                {
                    UserManager.StartLogout();
                }
            });
            dialog.Show(this);
        }

        /// <summary>
        /// Throws when neither content fragment is visible. Otherwise it flashes the overlay for
        /// 100 ms and opens the share fragment 400 ms later on the UI thread. Sharer reads
        /// CurrentActiveView at that later moment, while the image and its type are captured now.
        /// </summary>
        private void TakeScreenshot()
        {
            Bitmap screenshot = null;
            ImageType shareImageType;
            switch (CurrentActiveView)
            {
                case ActiveView.Model3D:
                    screenshot = _modelFragment.TakeScreenshot();
                    shareImageType = ImageType.Model3D;
                    break;
                case ActiveView.SmileDesign:
                    screenshot = _smileDesignFragment.TakeScreenshot();
                    shareImageType = ImageType.SmileDesign;
                    break;
                default:
                    throw new Exception(_cannotTakeScreenShot);
            }

            // 25 * 4 = 100 ms for each half of the flash.
            var blitzDurationInMs = 25 * 4;
            ShowBlitz(blitzDurationInMs);

            // 100 * 4 = 400 ms, which starts the share dialog well after the 200 ms flash has
            // ended.
            Task.Delay(new TimeSpan(0, 0, 0, 0, blitzDurationInMs * 4))
                .ContinueWith(t => RunOnUiThread(() =>
                {
                    var shareFragment = new ShareFragment { Image = screenshot, ShareImageType = shareImageType, Sharer = CurrentActiveView };
                    shareFragment.Show(this, this.IsTablet(), FragmentPresenterExtensions.FragmentTransition.None);
                }));
        }

        /// <summary>
        /// The fade from 0 to 1 alpha repeats once in reverse, so the whole flash takes twice the
        /// duration. The overlay is hidden on the UI thread after that, for example after 200 ms
        /// for a duration of 100.
        /// </summary>
        private void ShowBlitz(int duration)
        {
            var alpha = new Android.Views.Animations.AlphaAnimation(0.0f, 1.0f)
            {
                Duration = duration,
                StartOffset = 0,
                RepeatCount = 1,
                RepeatMode = Android.Views.Animations.RepeatMode.Reverse
            };
            _screenshotBlitz.Visibility = Android.Views.ViewStates.Visible;
            _screenshotBlitz.StartAnimation(alpha);

            Task.Delay(new TimeSpan(0, 0, 0, 0, duration * 2))
                .ContinueWith(t => RunOnUiThread(() =>
                {
                    _screenshotBlitz.Visibility = Android.Views.ViewStates.Gone;
                }));
        }

        /// <summary>
        /// This method prepares the app to receive a new case, stops all loading tasks, deletes existting cases and models
        /// and downloads a new case
        /// </summary>
        public async Task GetNewestCaseFromServer()
        {
            // Return if a load is in progress
            if (_modelFragment.State == ProgressState.InProgress || _smileDesignFragment.State == ProgressState.InProgress)
            {
                // A load already in progress keeps running. Only the pull-to-refresh spinner is
                // stopped.
                _refreshView.Refreshing = false;
                return;
            }

            // Marked not up to date for the whole download, so Ok states reported meanwhile show
            // as Failed.
            _isOrderUpToDate = false;

            bool isCaseUpdated;
            try
            {
                (_, isCaseUpdated) = await _caseFetchHandler.DownloadNewestCase(() => RunOnUiThread(_caseDownloaderFragment.ShowCaseLoadingText));
            }
            catch (Exception e)
            {
                // Any exception from the download, including cancellation, ends up here and the
                // done step is skipped.
                OnCaseUpdateFailure(e);
                return;
            }

            // Applies the download result. It runs at once in the foreground, or from OnResume if
            // the app is in the background.
            void done()
            {
                // The spinner stays on while the result is applied and is turned off at the end of
                // both branches.
                _refreshView.Refreshing = true;
                if (HasPatientData)
                {
                    _tabBar.ShowTabs(Has3DAndSmileDesign);
                    _caseDownloaderFragment.Hide();
                    _isOrderUpToDate = true;
                    // The fragments force a reload only when the download reports that the case
                    // changed, otherwise they can reuse what they have.
                    LoadData(isCaseUpdated);
                    ShowActiveOrDefaultTab();
                }
                else
                {
                    // No restoration or smile design data: the view stays on the downloader with a
                    // no-data message.
                    _tabBar.ShowTabs(false);
                    _isOrderUpToDate = false;
                    _caseDownloaderFragment.ShowNoDataAvailableText();
                    ShowReloadButtonIfNoActiveViewProcessing();
                }
                _refreshView.Refreshing = false;
            }

            if (_appIsInBackground)
            {
                // Replaces any earlier deferred result, so only the newest download is applied on
                // resume.
                _workToDoOnResume = done;
            }
            else
            {
                // Applying now also discards an older deferred result so it can't overwrite this
                // one on the next resume.
                _workToDoOnResume = null;
                done();
            }
        }

        /// <summary>
        /// Cancellation returns quietly. Any other error is shown, and then the case already held
        /// by the case manager is displayed without forcing a reload, or the downloader shows an
        /// error text when there is none.
        /// </summary>
        private void OnCaseUpdateFailure(Exception e)
        {
            _isOrderUpToDate = false;
            if (ExceptionExtensions.IsCancelationType(e))
            {
                return;
            }

            this.ShowMessageError(Resources.GetString(Resource.String.UpdatingOrderFailed), Localization.Parse(e, this));

            if (HasPatientData)
            {
                LoadData(false);
                ShowActiveOrDefaultTab();
            }
            else
            {
                _caseDownloaderFragment.ShowErrorText();
            }
            _tabBar.ShowTabs(Has3DAndSmileDesign);
            ShowReloadButtonIfNoActiveViewProcessing();
            _refreshView.Refreshing = false;
        }

        /// <summary>
        /// Starts both loads without awaiting them. Their progress reaches the UI through
        /// StateAction and their errors through continuations.
        /// </summary>
        private void LoadData(bool forceReload)
        {
            if(!HasPatientData)
            {
                return;
            }

            LoadSmileDesignCaseIfAny(forceReload);
            LoadRestorationCaseIfAny(forceReload);
        }

        /// <summary>
        /// Runs only when the case has a smile design. Errors are marshalled to the UI thread, and
        /// the message is shown only if the order is up to date, so loads of cached data after a
        /// failed download fail silently.
        /// </summary>
        private void LoadSmileDesignCaseIfAny(bool forceReload)
        {
            if (Case.Value.HasSmileDesign)
            {
                ///The task runs and updates the ui - no need to await it.
                _smileDesignFragment.LoadImages(Case.Value, forceReload).ContinueWith((task) =>
                {
                    var e = task.Exception;
                    if (e != null)
                    {
                        RunOnUiThread(() =>
                        {
                            SetBottomLayoutVisibility();
                            if (_isOrderUpToDate)
                            {
                                this.ShowMessageError(this.Resources.GetString(Resource.String.DownloadingSmileDesignFailed), Localization.Parse(e, this));
                            }
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Runs only when the case has restoration models. Errors are handled like the smile design
        /// load, with a dedicated message when no models exist.
        /// </summary>
        private void LoadRestorationCaseIfAny(bool forceReload)
        {
            if (Case.Value.HasRestorationModels)
            {
                ///The task runs and updates the ui - no need to await it.
                _modelFragment.LoadModels(_modelHandler, Case.Value, _cancellationTokenSource.Token, forceReload).ContinueWith((task) =>
                {
                    var e = task.Exception;
                    if (e != null)
                    {
                        RunOnUiThread(() =>
                        {
                            var title = Resources.GetString(Resource.String.LoadingModelsFailed);
                            var message = Localization.Parse(e, this);
                            // task.Exception is an AggregateException, so the NoModelsException is
                            // found as its inner exception.
                            if(e.InnerException is NoModelsException)
                            {
                                message = Resources.GetString(Resource.String.NoModelsAvailable);
                            }

                            SetBottomLayoutVisibility();
                            if (_isOrderUpToDate)
                            {
                                this.ShowMessageError(title, message);
                            }
                        });
                    }
                });
            }
        }

        /// <summary>
        /// When both content fragments are hidden, it selects the models tab if the case has
        /// restorations and the smile design tab otherwise. When one is already shown, it keeps
        /// that tab and only hides the downloader.
        /// </summary>
        private void ShowActiveOrDefaultTab()
        {
            if (!HasPatientData)
            {
                return;
            }

            if (_smileDesignFragment.IsHidden && _modelFragment.IsHidden)
            {
                if (Case.Value.HasRestorationModels)
                {
                    _tabBar.SelectModelsTab();
                }
                else{
                    _tabBar.SelectSmileDesignTab();
                }
            }
            else
            {
                HideCaseDownloaderFragment();
            }
        }

        /// <summary>
        /// Orientation changes come here because of the activity attribute. The tab bar visibility
        /// is re-evaluated only once a case exists.
        /// </summary>
        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            if (Case.HasValue)
            {
                SetBottomLayoutVisibility();
            }
        }

        /// <summary>
        /// Makes all of the tab bar fragments and adds them on top of another.
        /// </summary>
        private void InitTabBarFragments()
        {
            // Each fragment goes into its own container. The model and smile design fragments
            // start hidden, so the downloader is what shows first.
            AndroidX.Fragment.App.FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
            transaction.Add(Resource.Id.nestedScrollableHost, _modelFragment);
            transaction.Add(Resource.Id.ComparisonViewsHost, _smileDesignFragment);
            transaction.Add(Resource.Id.case_downloader_fragment, _caseDownloaderFragment);
            transaction.Hide(_modelFragment);
            transaction.Hide(_smileDesignFragment);
            transaction.Commit();
        }

        private void ShowModelFragment()
        {
            AndroidX.Fragment.App.FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
            transaction.Hide(_caseDownloaderFragment);
            transaction.Hide(_smileDesignFragment);
            transaction.Show(_modelFragment);
            transaction.Commit();

            // Re-applies the shown fragment's current state so the reload and screenshot buttons
            // match the new tab.
            DetermineOverallState(_modelFragment.State);
        }

        private void ShowSmileDesignFragment()
        {
            AndroidX.Fragment.App.FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
            transaction.Hide(_caseDownloaderFragment);
            transaction.Hide(_modelFragment);
            transaction.Show(_smileDesignFragment);
            transaction.Commit();

            // Re-applies the smile design fragment's state for the same reason as the model tab.
            DetermineOverallState(_smileDesignFragment.State);
        }

        /// <summary>
        /// Makes the case downloader fragment visible.
        /// </summary>
        private void ShowCaseDownloaderFragment()
        {
            // The buttons are hidden while the downloader is shown. The content fragments
            // themselves are not hidden here.
            _reloadButton.AnimateVisibility(Android.Views.ViewStates.Gone);
            _tabBar.ShowTakeScreenshotButton(false);

            AndroidX.Fragment.App.FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
            transaction.Show(_caseDownloaderFragment);
            transaction.Commit();
        }

        private void HideCaseDownloaderFragment()
        {
            AndroidX.Fragment.App.FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
            transaction.Hide(_caseDownloaderFragment);
            transaction.Commit();
        }

        /// <summary>
        /// Returns -1 when the back stack is empty, otherwise the id of the top entry.
        /// OnBackPressed uses it.
        /// </summary>
        private int CurrentFragmentId
        {
            get
            {
                var count = SupportFragmentManager.BackStackEntryCount;
                if (count <= 0)
                    return -1;

                return SupportFragmentManager.GetBackStackEntryAt(count - 1).Id;
            }
        }

        /// <summary>
        /// Demo users are never locked. The fragment is dismissed first so showing never stacks a
        /// second copy. Unlocking with a pending notification triggers one refresh and then clears
        /// the id.
        /// </summary>
        public void ShowLockScreen(bool show)
        {
            if (UserManager.IsDemoUser)
                return;

            _lockScreenFragment.Dismiss();

            if(show)
            {
                _lockScreenFragment.ShowFullScreen(this, FragmentPresenterExtensions.FragmentTransition.Animated);
            }
            else
            {
                if(!string.IsNullOrEmpty(_notificationOrderId)) {
                    GetNewestCaseFromServer();
                    _notificationOrderId = string.Empty;
                }
            }
        }

        /// <summary>
        /// Only Result.Ok counts as Success. Every other code, including FirstUser, maps to
        /// Canceled.
        /// </summary>
        private AuthResponse ResultToAuthResponse(Result resultCode)
        {
            return resultCode == Result.Ok ? AuthResponse.Success : AuthResponse.Canceled;
        }
    }
}
