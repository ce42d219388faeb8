/*
 * Shows a loading overlay inflated from loading_view, with a progress bar, a pulsing text line and
 * a second text line. Begin starts the pulse, shows the bar and fades the whole overlay in. End
 * stops the pulse and hides and resets only the bar, so the overlay stays on screen until
 * HideAnimated fades it out. Progress, Title and Subtitle read and write the inflated child views
 * directly.
 */
using Android.Content;
using Android.Views;
using Android.Views.Animations;
using Android.Util;
using Android.Widget;
using LanlaZa.Mobile.Apps.Shared;
using LanlaZa.Mobile.Droid.Shared.UI;

namespace FenlaVio.Droid.UI.Custom
{
    public class CircularLoadingView : RelativeLayout
    {
        private View _view;

        /// <summary>
        /// Looked up again on every access rather than cached. Inflate with a non-null root returns
        /// that root, so the lookup searches this view's own children.
        /// </summary>
        ProgressBar ProgressBar => _view.FindViewById<ProgressBar>(Resource.Id.loading_indicator);

        public CircularLoadingView(Context context, IAttributeSet attr) : base (context, attr) {
            var inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            // Inflating with this as root attaches the layout as a child of this RelativeLayout,
            // and the return value assigned to _view is this view itself.
            _view = inflater.Inflate(Resource.Layout.loading_view, this);
        }

        //Public Methods
        public void Begin()
        {
            var subtitle = _view.FindViewById<TextView>(Resource.Id.subtitle);
            // Pulses the subtitle view between 30% and 100% opacity: each pass takes 1500 ms, the
            // first starts after a 500 ms delay, and it reverses direction forever until End
            // clears it.
            var animation = new AlphaAnimation(0.3f, 1.0f);
            animation.Duration = 1500;
            animation.StartOffset = 500;
            animation.RepeatCount = Animation.Infinite;
            animation.RepeatMode = RepeatMode.Reverse;
            subtitle.StartAnimation(animation);
            ProgressBar.Visibility = ViewStates.Visible;
            this.AnimateVisibility(ViewStates.Visible, 700);
        }
        
        public void End()
        {
            var subtitle = _view.FindViewById<TextView>(Resource.Id.subtitle);
            subtitle.ClearAnimation();
            // Only the bar is hidden here; the overlay itself is left visible, so callers use
            // HideAnimated to remove it.
            ProgressBar.AnimateVisibility(ViewStates.Gone, 700);
            // Resetting to 0 means the next Begin starts from an empty bar.
            ProgressBar.Progress = 0;
        }
        
        public void HideAnimated()
        {
            this.AnimateVisibility(ViewStates.Gone, 700);
        }

        //Properties
        public int Progress
        {
            get => ProgressBar.Progress;
            set => ProgressBar.Progress = value;
        }
        
        public string Title
        {
            // Reads the view with id subtitle, so it returns the text after AddSpacing was applied
            // rather than the raw value that was set.
            get => _view.FindViewById<TextView>(Resource.Id.subtitle).Text;
            set
            {
                var title = _view.FindViewById<TextView>(Resource.Id.subtitle);
                // Cleared first so that setting null leaves the view empty instead of keeping the
                // old text.
                title.Text = null;
                if (value != null)
                {
                    title.Text = value.AddSpacing();
                }
            }
        }
        
        public string Subtitle
        {
            // Backed by the view with id description, unlike Title, which uses the view with id
            // subtitle.
            get => _view.FindViewById<TextView>(Resource.Id.description).Text;
            set => _view.FindViewById<TextView>(Resource.Id.description).Text = value;
        }
    }
}
