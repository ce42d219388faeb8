using System;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using LanlaZa.Mobile.Managers;
using LanlaZa.Mobile.Managers.Models;

namespace LanlaZa.Mobile.Droid.Shared.UI.Fragments.Login
{
    /// <summary>
    /// The login screen: "Log in" starts the regular login, "Try the demo" the demo login. The sign-up
    /// button stays hidden unless the app sets the button hooks, which then show it and fade it with
    /// the others.
    /// </summary>
    public class LoginFragment : LoginAnimationFragment, ILoginFragment
    {
        private const int ButtonsDuration = 500;
        protected IUserAuthorization _authorization;
        private ImageView _logo;
        private ProgressBar _progress;
        private Button _loginButton;
        private Button _demoButton;

        protected Action<AlphaAnimation> ButtonsAnimateHideAction { get; set; }
        protected Action<AlphaAnimation> ButtonsAnimateShowAction { get; set; }

        public void Setup(IUserAuthorization authorization, IEnvironmentSettings environment)
        {
            _authorization = authorization;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_login, container, false);
            _logo = view.FindViewById<ImageView>(Resource.Id.login_logo);
            _progress = view.FindViewById<ProgressBar>(Resource.Id.login_progress);
            _loginButton = view.FindViewById<Button>(Resource.Id.login_button);
            _demoButton = view.FindViewById<Button>(Resource.Id.login_demo_button);
            _loginButton.Click += (s, e) => _authorization.StartLogin(false);
            _demoButton.Click += (s, e) => _authorization.StartLogin(true);
            SetupCoverViews(view.FindViewById<View>(Resource.Id.login_cover), null, null);
            AnimateDidOpenOnStartup = ButtonsAnimateShow;
            return view;
        }

        protected void SetLogo(Drawable logo) => _logo.SetImageDrawable(logo);

        protected void ButtonsAnimateHide() => AnimateButtons(false, ButtonsAnimateHideAction);

        protected void ButtonsAnimateShow() => AnimateButtons(true, ButtonsAnimateShowAction);

        /// <summary>Reopens the cover (e.g. when a sign-up flow is left) and fades the buttons in.</summary>
        protected void OpenCoverView(Action completed) => AnimateOpen(() =>
        {
            ButtonsAnimateShow();
            completed?.Invoke();
        });

        /// <summary>While a login runs the buttons are off and the progress shows.</summary>
        internal void SetLoginInProgress(bool inProgress)
        {
            _progress.Visibility = inProgress ? ViewStates.Visible : ViewStates.Gone;
            _loginButton.Enabled = !inProgress;
            _demoButton.Enabled = !inProgress;
        }

        private void AnimateButtons(bool show, Action<AlphaAnimation> hook)
        {
            var animation = new AlphaAnimation(show ? 0f : 1f, show ? 1f : 0f) { Duration = ButtonsDuration, FillAfter = true };
            foreach (var button in new[] { _loginButton, _demoButton })
            {
                button.Enabled = show;
                button.StartAnimation(animation);
            }
            hook?.Invoke(animation);
        }
    }
}
