/*
 * Runs the first sign-up step: it collects an email and a PIN or sender ID, checks only the
 * email's format, and passes both to a password screen. The buttons fade in when the base class
 * reports that its open animation has finished, and they fade out before every close. Back pops
 * this fragment after its close animation. The password screen either reopens this screen when it
 * is dismissed, or pops it and forwards success to UserSuccesfullySignedUpAction, which the
 * presenting screen sets.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Fragment.App;
using LanlaZa.Mobile.Apps.Shared;
using LanlaZa.Mobile.Droid.Shared.Custom;
using LanlaZa.Mobile.Droid.Shared.Dialogs;
using LanlaZa.Mobile.Droid.Shared.UI.Activities;
using LanlaZa.Mobile.Droid.Shared.UI.Fragments;
using LanlaZa.Mobile.Droid.Shared.UI.Fragments.Login;

#nullable disable
namespace FenlaVio.Droid.UI.Fragments.Login
{
    public class SignupEmailPinFragment : LoginAnimationFragment
    {
        private ClearLoginText _emailClearLoginText;
        private ClearLoginText _pinClearLoginText;
        private Button _backButton;
        private Button _actionButton;
        private InputMethodManager _inputMethodManager;
        /// <summary>
        /// Set by whoever presents this fragment. It is invoked after the password step succeeds,
        /// right after this fragment's removal is requested.
        /// </summary>
        public Action UserSuccesfullySignedUpAction { get; set; }

        public override View OnCreateView(LayoutInflater inflater,
            ViewGroup container,
            Bundle savedInstanceState)
        {
            // Kept so that both Continue and Back can dismiss the soft keyboard before animating.
            _inputMethodManager =
                (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
            var view = inflater.Inflate(Resource.Layout.fragment_signup, container, false);
            SetupUI(view);
            // These three views go to the base class's cover animation, so fragment_signup must
            // contain all three IDs.
            var topCoverView = view.FindViewById<View>(Resource.Id.listItem_case_topCoverView);
            var bottomCoverView = view.FindViewById<View>(Resource.Id.listItem_case_bottomCoverView);
            var coverDoctorImagesView = view.FindViewById<RelativeLayout>(Resource.Id.listItem_case_doctorImagesView);
            SetupCoverViews(topCoverView, bottomCoverView, coverDoctorImagesView);
            return view;
        }

        private void SetupUI(View inflatedView)
        {
            _backButton = inflatedView.FindViewById<Button>(Resource.Id.fragment_signup_back_button);
            _actionButton = inflatedView.FindViewById<Button>(Resource.Id.fragment_signup_action_button);
            _emailClearLoginText =
                inflatedView
                    .FindViewById<ClearLoginText>(
                        Resource.Id.fragment_signup_signup_username_clearLogin);
            _pinClearLoginText =
                inflatedView
                    .FindViewById<ClearLoginText>(
                        Resource.Id.fragment_signup_signup_password_clearLogin);
            _actionButton.Text = Resources.GetString(Resource.String.fragment_signup_continue_button);
            _actionButton.Click += (sender, e) =>
            {
                ContinueClick();
            };
            _backButton.Click += (sender, e) =>
            {
                BackClick();
            };
            inflatedView.FindViewById<TextView>(Resource.Id.fragment_signup_title)
                .Text = Resources.GetText(Resource.String.fragment_signup_title);
            _actionButton.Text = Resources.GetText(Resource.String.fragment_signup_continue_button);
            _emailClearLoginText.GetEditText().Hint =
                Resources.GetText(Resource.String.activity_login_email_placeholder);
            // The email variation requests an email keyboard, and it is combined with ClassText
            // because variations apply within a text class.
            _emailClearLoginText.GetEditText().InputType = InputTypes.TextVariationEmailAddress | InputTypes.ClassText;
            _emailClearLoginText.GetEditText().ClearFocus();
            _pinClearLoginText.GetEditText().Hint =
                Resources.GetText(Resource.String.fragment_signup_pin_or_sender_id_placeholder);
            // The password variation masks the PIN or sender ID as it is typed.
            _pinClearLoginText.GetEditText().InputType = (InputTypes.TextVariationPassword |
                                                                        InputTypes.ClassText);
            _pinClearLoginText.GetEditText().ClearFocus();
            // The base class runs this once its opening animation is complete. Only then do the
            // buttons fade in and the action button get enabled.
            AnimateDidOpenOnStartup = () => { UpdateUIAnimationDidOpen(); };
        }

        private void ContinueClick()
        {
            // The keyboard is hidden first so it does not cover the close animation or the error
            // message.
            _inputMethodManager.HideSoftInputFromWindow(_actionButton.WindowToken, HideSoftInputFlags.None);
            var email = _emailClearLoginText.GetEditText().Text;
            var pin = _pinClearLoginText.GetEditText().Text;
            // Only the email is checked. The PIN is passed on exactly as typed, with no check even
            // when it is empty.
            if (email.IsValidEmail())
            {
                ShowNextSignupStep(email, pin);
                return;
            }
            
            // An invalid email keeps the user on this screen with an error message, and no
            // animation runs.
            var title = Resources.GetString(Resource.String.activity_login_problem_occurred);
            var message = Resources.GetString(Resource.String.fragment_signup_wrong_email_message);
            Activity.ShowMessageError(title, message);
        }

        private void ShowNextSignupStep(string email, string pin)
        {
            // The order is: fade the buttons out, run the close animation, then present the
            // password screen in its callback.
            ButtonsAnimate(1.0f, 0.0f);
            AnimateClose(() =>
            {
                new SignupPasswordFragment()
                    {
                        Email = email,
                        Pin = pin,
                        DidDismiss = () =>
                        {
                            // When the password screen is dismissed, this screen reverses
                            // ShowNextSignupStep: it reopens and then fades its buttons back in.
                            AnimateOpen(() =>
                            {
                                ButtonsAnimate(0.0f, 1.0f);
                            });
                        },
                        UserSuccesfullySignedUpAction = () =>
                        {
                            // Removal of this email step is requested before the presenter's
                            // success handler runs.
                            Activity.SupportFragmentManager.PopBackStack();
                            UserSuccesfullySignedUpAction?.Invoke();
                        }
                    }
                    .ShowFullScreen(Activity, FragmentPresenterExtensions.FragmentTransition.PresentHorizontal);
            });
        }

        private void ButtonsAnimate(float fromAlpha, float toAlpha)
        {
            // Both buttons share one animation so they fade in step over 1000 ms. FillAfter keeps
            // the final alpha, so buttons faded to 0 stay hidden until they are faded back in.
            var alphaAnimation = new AlphaAnimation(fromAlpha, toAlpha) { Duration = 1000, FillAfter = true };
            _backButton.StartAnimation(alphaAnimation);
            _actionButton.StartAnimation(alphaAnimation);
        }

        private void UpdateUIAnimationDidOpen()
        {
            ButtonsAnimate(0.0f, 1.0f);
            _actionButton.Enabled = true;
            // The progress bar stays visible until the open animation is done, and it is hidden
            // together with enabling the action button.
            IsProgressBarVisible = false;
        }

        private void BackClick()
        {
            // Disabled at once so a second tap cannot start another close. It is not re-enabled,
            // because the fragment is popped afterwards.
            _backButton.Enabled = false;
            _inputMethodManager.HideSoftInputFromWindow(_actionButton.WindowToken, HideSoftInputFlags.None);
            ButtonsAnimate(1.0f, 0.0f);
            AnimateClose(() =>
            {
                Activity.SupportFragmentManager.PopBackStack();
            });
        }
    }
}
