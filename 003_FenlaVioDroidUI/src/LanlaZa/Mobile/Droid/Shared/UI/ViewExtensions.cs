using Android.Views;
using Android.Views.Animations;

namespace LanlaZa.Mobile.Droid.Shared.UI
{
    public static class ViewExtensions
    {
        /// <summary>
        /// Sets the visibility at once (a hidden view takes no more touches) and fades between the
        /// states; the running fade still draws a view that was just hidden.
        /// </summary>
        public static void AnimateVisibility(this View view, ViewStates visibility, int duration = 300)
        {
            if (view.Visibility == visibility)
                return;
            var show = visibility == ViewStates.Visible;
            view.StartAnimation(new AlphaAnimation(show ? 0f : 1f, show ? 1f : 0f) { Duration = duration });
            view.Visibility = visibility;
        }
    }
}
