/*
 * A base fragment that fades its cover views in or out together and runs a completion when the
 * last fade ends. Subclasses register the covers and an optional loading view. When the view is
 * created, the loading view shows, the covers fade out, and then AnimateDidOpenOnStartup runs.
 * DidDismiss fires when the view is destroyed after the fragment has left its activity.
 */
using System;
using System.Linq;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.Fragment.App;

namespace LanlaZa.Mobile.Droid.Shared.UI.Fragments.Login
{
    /// <summary>
    /// A login screen with cover views: closing fades the covers in over the screen, opening fades them
    /// out. The screen opens once when its view is created.
    /// </summary>
    public class LoginAnimationFragment : Fragment
    {
        private const int CoverDuration = 500;
        /// <summary>
        /// The array starts empty, so animating before any covers are set completes at once.
        /// </summary>
        private View[] _covers = new View[0];
        private View _loadingView;

        /// <summary>Raised when the screen is taken off (back or PopBackStack).</summary>
        public Action DidDismiss { get; set; }

        protected Action AnimateDidOpenOnStartup { get; set; }

        protected bool IsProgressBarVisible
        {
            get => _loadingView?.Visibility == ViewStates.Visible;
            set
            {
                if (_loadingView != null)
                    _loadingView.Visibility = value ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        /// <summary>
        /// Null views are dropped, so a layout may lack some covers.
        /// </summary>
        protected void SetupCoverViews(View topCover, View bottomCover, RelativeLayout doctorImagesView) =>
            _covers = new View[] { topCover, bottomCover, doctorImagesView }.Where(v => v != null).ToArray();

        protected void SetupCoverViews(View cover, View animationCover, RelativeLayout loadingView, ProgressBar progressBar, ImageView logo)
        {
            _covers = new View[] { cover, animationCover, logo }.Where(v => v != null).ToArray();
            _loadingView = (View)loadingView ?? progressBar;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            IsProgressBarVisible = true;
            AnimateOpen(() => AnimateDidOpenOnStartup?.Invoke());
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // This fires only once the fragment is no longer added, not when just its view is torn
            // down.
            if (!IsAdded)
                DidDismiss?.Invoke();
        }

        protected void AnimateOpen(Action completed) => AnimateCovers(false, completed);

        protected void AnimateClose(Action completed) => AnimateCovers(true, completed);

        private void AnimateCovers(bool close, Action completed)
        {
            if (_covers.Length == 0)
            {
                completed?.Invoke();
                return;
            }
            for (var i = 0; i < _covers.Length; i++)
            {
                var animation = new AlphaAnimation(close ? 0f : 1f, close ? 1f : 0f) { Duration = CoverDuration };
                // Only the last cover carries the completion, because all covers start together
                // with the same duration.
                if (i == _covers.Length - 1)
                    animation.AnimationEnd += (s, e) => completed?.Invoke();
                // Visibility is set to the end state first: the fade only shapes the transition,
                // and opened covers stay invisible afterwards.
                _covers[i].Visibility = close ? ViewStates.Visible : ViewStates.Invisible;
                _covers[i].StartAnimation(animation);
            }
        }
    }
}
