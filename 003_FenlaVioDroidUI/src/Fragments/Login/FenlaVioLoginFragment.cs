/*
 * Adds a patient sign-up button to the shared login screen and fades it in and out along with the
 * base class's own buttons. OnCreate hands two animation callbacks to the base class. OnCreateView
 * finds the button and wires its click once the base layout exists. A click either asks an
 * authenticated user to log out first, or shows a quick guide whose continue action closes the
 * login screen and presents the email and PIN sign-up screen full screen.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.Fragment.App;
using FenlaVio.Droid.UI.Activities;
using LanlaZa.Droid.Extensions;
using LanlaZa.Mobile.Droid.Shared.Dialogs;
using LanlaZa.Mobile.Droid.Shared.UI.Fragments;
using LanlaZa.Mobile.Droid.Shared.UI.Fragments.Login;
using LanlaZa.Mobile.Managers;
using LanlaZa.Mobile.Managers.Models;
using LanlaZa.Mobile.Managers.Models.Case;
using LanlaZa.Mobile.Apps.Shared;

namespace FenlaVio.Droid.UI.Fragments.Login
{
    public class FenlaVioLoginFragment : LoginFragment
    {
        /// <summary>
        /// Found in the layout that the base class inflates. It starts invisible and only becomes
        /// visible through ButtonsAnimateShow.
        /// </summary>
        private Button _signupPatientButton;
        
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The base class calls these to fade this button with its own buttons. Both callbacks
            // use _signupPatientButton, which is only set in OnCreateView, so they depend on the
            // view having been created.
            ButtonsAnimateHideAction = ButtonsAnimateHide;
            ButtonsAnimateShowAction = ButtonsAnimateShow;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base class inflates the layout here, so the button lookup in InitUI has to come
            // after this call.
            var rootView = base.OnCreateView(inflater, container, savedInstanceState);
            InitUI(rootView);
            InitLoginView();
            
            return rootView;
        }

        private void InitUI(View inflatedView)
        {
            _signupPatientButton = inflatedView.FindViewById<Button>(Resource.Id.activity_login_signup_patient_button);
            _signupPatientButton.Text = Resources.GetText(Resource.String.activity_login_create_account_button);
            // Invisible rather than Gone, so the button keeps its place in the layout until
            // ButtonsAnimateShow reveals it.
            _signupPatientButton.Visibility = ViewStates.Invisible;

            SetLogo(Activity.GetDrawable(Resource.Drawable.ic_appicon));
        }
        
        private void InitLoginView()
        {
            _signupPatientButton.Click += (sender, e) =>
            {
                ShowPatientSignupFlow();
            };
        }

        private void ButtonsAnimateHide(Android.Views.Animations.AlphaAnimation animation)
        {
            // Disabled before the fade starts, so a tap during the hide animation cannot start the
            // sign-up flow again.
            _signupPatientButton.Enabled = false;
            _signupPatientButton.StartAnimation(animation);
        }

        private void ButtonsAnimateShow(Android.Views.Animations.AlphaAnimation animation)
        {
            // The alpha animation alone would not show the button, because InitUI left it
            // invisible.
            _signupPatientButton.Visibility = ViewStates.Visible;
            _signupPatientButton.Enabled = true;
            _signupPatientButton.StartAnimation(animation);
        }

        private void ShowPatientSignupFlow()
        {
            // Sign-up is not offered while a session exists. The user can log out through the
            // dialog, and Cancel simply closes it.
            if (UserManager.Instance.IsAuthenticated)
            {
                var title = Resources.GetString(Resource.String.activity_login_mandatory_logout_title);
                var message = Resources.GetString(Resource.String.activity_login_mandatory_logout_signout_message);
                var okButtonTitle = Resources.GetString(LanlaZa.Mobile.Droid.Shared.Resource.String.Logout);
                var cancelButtonTitle = Resources.GetString(LanlaZa.Mobile.Droid.Shared.Resource.String.Cancel);
                
                var dialog = new InteractionDialog(title, message, okButtonTitle, cancelButtonTitle, clickType =>
                {
                    if(clickType == InteractionDialog.ButtonActionType.Ok)
                        UserManager.Instance.StartLogout();
                });

                dialog.Show(Activity);
            }
            else
            {
                // Runs only from the quick guide's continue action, so the login screen closes
                // only after the user chooses to continue.
                void startFlow()
                {
                    ButtonsAnimateHide();
                    // The sign-up screen is created in the completion callback, so it appears
                    // after the login screen's close animation has finished.
                    AnimateClose(() =>
                    {
                        new SignupEmailPinFragment()
                            {
                                // Dismissing sign-up reopens the cover view, and a successful
                                // sign-up starts a login through _authorization with false.
                                DidDismiss = () => { OpenCoverView(null);},
                                UserSuccesfullySignedUpAction = () => { _authorization.StartLogin(false); }
                            }
                            .ShowFullScreen(Activity, FragmentPresenterExtensions.FragmentTransition.PresentHorizontal);
                    });
                }

                // The guide is anchored to the sign-up button, and IsTablet's result decides how
                // it is presented.
                new SignupQuickGuideFragment()
                {
                    DidContinueAction = () =>
                    {
                        startFlow();
                    },
                    PresenterButton = _signupPatientButton,
                }.Show(Activity, Activity.IsTablet());
            }
        }
    }
}
