/*
 * Final sign-up step: the user enters a password twice for the Email and Pin supplied by the
 * caller. On submit the input is validated, the buttons fade out, and the base class's close
 * animation runs. Registration through UserApiClient then runs on a worker thread. On failure an
 * error is shown and the screen animates back open; on success an info message shows for 3 seconds
 * before the fragment pops itself and runs UserSuccesfullySignedUpAction. OnCreateView wires the
 * views, the base cover views and the API client before the view is returned.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Fragment.App;
using LanlaZa.Communicate.UserService.Client;
using LanlaZa.Mobile.Apps.Shared;
using LanlaZa.Mobile.Droid.Shared;
using LanlaZa.Mobile.Droid.Shared.Custom;
using LanlaZa.Mobile.Droid.Shared.Dialogs;
using LanlaZa.Mobile.Droid.Shared.UI.Fragments.Login;
using LanlaZa.Mobile.Managers;
using Exception = System.Exception;

namespace FenlaVio.Droid.UI.Fragments.Login
{
    public class SignupPasswordFragment : LoginAnimationFragment
    {
        //UserApiClient APIService
        private UserApiClient _userApiClient;
        
        //UI
        private ClearLoginText _passwordClearLoginText;
        private ClearLoginText _repeatPasswordClearLoginText;
        private Button _backButton;
        private Button _actionButton;
        private InputMethodManager _inputMethodManager;
        
        //Binding
        public string Pin { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Run after the back stack has been popped on success. It can be null.
        /// </summary>
        public Action UserSuccesfullySignedUpAction { get; set; }

        public override View OnCreateView(
            LayoutInflater inflater,
            ViewGroup container,
            Bundle savedInstanceState)
        {
            _inputMethodManager = (InputMethodManager) Activity.GetSystemService(Context.InputMethodService);
            var inflatedView = inflater.Inflate(
                Resource.Layout.signup_new_password_view, container, false);
            SetupUI(inflatedView);
            SetupBaseFragment(inflatedView);
            InitHttpClient();
            return inflatedView;
        }

        private void InitHttpClient()
        {
            // UriKind.Absolute makes the Uri constructor throw if the configured endpoint is
            // relative.
            var apiService = new ApiServerClient(new Uri(UserSettingsManager.Instance.UserApiEndPoint, UriKind.Absolute));
            _userApiClient = new UserApiClient(apiService);
        }
        
        private void SetupBaseFragment(View inflatedView)
        {
            var coverView = inflatedView.FindViewById<View>(Resource.Id.bg_cover);
            var animationCoverView = inflatedView.FindViewById<View>(Resource.Id.bg_cover_animation);
            var loadingView = inflatedView.FindViewById<RelativeLayout>(Resource.Id.loading_layout);
            var progressBar = inflatedView.FindViewById<ProgressBar>(Resource.Id.loading_bar);
            // SrcIn tints the spinner drawable white while keeping its shape.
            progressBar.IndeterminateDrawable.SetColorFilter(Android.Graphics.Color.White, Android.Graphics.PorterDuff.Mode.SrcIn);
            var companyLogo = inflatedView.FindViewById<ImageView>(Resource.Id.signup_logo);
            SetupCoverViews(coverView, animationCoverView, loadingView, progressBar, companyLogo);
        }
        
        private void SetupUI(View inflatedView)
        {
            _backButton = inflatedView.FindViewById<Button>(Resource.Id.login_back_button);
            _actionButton = inflatedView.FindViewById<Button>(Resource.Id.login_action_button);
            _passwordClearLoginText = inflatedView.FindViewById<ClearLoginText>(Resource.Id.password_clear_password);
            _repeatPasswordClearLoginText = inflatedView.FindViewById<ClearLoginText>(Resource.Id.repeat_password_text_view);
            
            var headlineView = inflatedView.FindViewById<TextView>(Resource.Id.title_text_view);
            headlineView.Text = Resources.GetText(Resource.String.signup_new_title);
            
            _actionButton.Text = Resources.GetText(Resource.String.signup_password_action);
            _passwordClearLoginText.GetEditText().Hint = Resources.GetText(Resource.String.password_hint);
            _passwordClearLoginText.GetEditText().InputType = InputTypes.TextVariationPassword | InputTypes.ClassText;
            _passwordClearLoginText.GetEditText().ClearFocus();
            _repeatPasswordClearLoginText.GetEditText().Hint = Resources.GetText(Resource.String.signup_new_repeat_password_hint);
            _repeatPasswordClearLoginText.GetEditText().InputType = InputTypes.TextVariationPassword | InputTypes.ClassText;
            _repeatPasswordClearLoginText.GetEditText().ClearFocus();
            
            _actionButton.Click += (sender, e) => SignupUserClick();
            _backButton.Click += (sender, e) => BackClick();

            // Run through the base class when its opening animation finishes: it fades the buttons
            // in, enables the action button and hides the progress bar.
            AnimateDidOpenOnStartup = () => UpdateUIAnimationDidOpen();
        }
        
        private void SignupUserClick()
        {
            // The keyboard is hidden before validation, so any error message is not covered by it.
            _inputMethodManager.HideSoftInputFromWindow(_actionButton.WindowToken, HideSoftInputFlags.None);
            if (!ValidateInputForSignup())
            {
                return;
            }
            
            // The buttons fade out alongside the base close animation; the registration call runs
            // inside that animation's callback.
            ButtonsAnimate(1.0f, 0.0f);
            AnimateClose(async () =>
            {
                var password = _passwordClearLoginText.GetText();
                var exception = await SignupUserAsync(Email, password, Pin);
                if (exception != null)
                {
                    var title = Resources.GetString(Resource.String.server_error_title);
                    // exception.Parse turns the failure into a message for the dialog. The screen
                    // then reopens and the buttons fade back in so the user can try again.
                    Activity.ShowMessageError(title, exception.Parse(Activity));
                    AnimateOpen(() => ButtonsAnimate(0.0f, 1.0f));
                }
                else
                {
                    UserSuccesfullySignedUp();
                }
            });
        }

        private void ButtonsAnimate(float fromAlpha, float toAlpha)
        {
            var animation = new AlphaAnimation(fromAlpha, toAlpha);
            animation.Duration = 1000L;
            // FillAfter keeps the final alpha once the animation ends. A view animation only
            // changes how the buttons are drawn, so they stay clickable while faded; the action
            // button is disabled separately in SignupUserAsync and the back button in BackClick.
            animation.FillAfter = true;
            _backButton.StartAnimation(animation);
            _actionButton.StartAnimation(animation);
        }

        private void UpdateUIAnimationDidOpen()
        {
            ButtonsAnimate(0.0f, 1.0f);
            _actionButton.Enabled = true;
            IsProgressBarVisible = false;
        }

        private bool ValidateInputForSignup()
        {
            var enteredPassword = _passwordClearLoginText.GetEditText().Text;
            var repeatedPassword = _repeatPasswordClearLoginText.GetEditText().Text;
            
            // The checks run in order and stop at the first failure, so each attempt shows one
            // message. For example, "abc" fails here before strength or matching is checked.
            if (enteredPassword.Length < 4)
            {
                var errorTitle = Resources.GetString(Resource.String.signup_error_title);
                var errorMessage = Resources.GetString(Resource.String.password_error_message);
                Activity.ShowMessageError(errorTitle, errorMessage);
                
                return false;
            }
            if (!enteredPassword.IsPasswordStrong())
            {
                var errorTitle = Resources.GetString(Resource.String.signup_error_title);
                var errorMessage = Resources.GetString(Resource.String.password_requirement_error_message);
                Activity.ShowMessageError(errorTitle, errorMessage);
                
                return false;
            }
            
            // String.Equals is an ordinal, case-sensitive comparison, so "Secret1" and "secret1"
            // do not match.
            if (!enteredPassword.Equals(repeatedPassword))
            {
                var errorTitle = Resources.GetString(Resource.String.signup_error_title);
                var errorMessage = Resources.GetString(Resource.String.signup_password_error_message);
                Activity.ShowMessageError(errorTitle, errorMessage);
                
                return false;
            }
            
            return true;
        }
        
        private async Task<Exception> SignupUserAsync(string email, string password, string pin)
        {
            // Both changes are made on the calling thread before the work moves to the thread
            // pool.
            IsProgressBarVisible = true;
            _actionButton.Enabled = false;
            
            // A failure is returned rather than thrown, so the caller branches on null to tell
            // success from failure.
            return await Task.Run<Exception>(() =>
            {
                try
                {
                    _userApiClient.RegisterUser(
                        email,
                        password,
                        pin);

                    return null;

                }
                catch (Exception e)
                {
                    // The catch runs on a thread-pool thread, so view changes are posted to the UI
                    // thread.
                    Activity.RunOnUiThread(() =>
                    {
                        _actionButton.Enabled = true;
                        IsProgressBarVisible = false;
                    });
                    return e;
                }
            });
        }
        
        private void BackClick()
        {
            // Disabled immediately so that a second tap during the close animation cannot queue
            // another PopBackStack.
            _backButton.Enabled = false;
            _inputMethodManager.HideSoftInputFromWindow(_actionButton.WindowToken, HideSoftInputFlags.None);
            ButtonsAnimate(1.0f, 0.0f);
            AnimateClose(() =>
            {
                Activity.SupportFragmentManager.PopBackStack();
            });
        }

        private async Task UserSuccesfullySignedUp()
        {
            var title = Resources.GetString(Resource.String.signup_account_created_title);
            var message = Resources.GetString(Resource.String.signup_account_created_message);
            
            Activity.ShowMessageInfo(title, message);

            // Keeps the info message on screen for 3 seconds before leaving the screen.
            await Task.Delay(3000);
            
            Activity.SupportFragmentManager.PopBackStack();
            UserSuccesfullySignedUpAction?.Invoke();
        }
    }
}
