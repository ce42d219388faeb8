using Android.Views;
using Android.Views.Animations;
using AndroidX.Fragment.App;

namespace LanlaZa.Mobile.Droid.Shared.UI.Fragments
{
    public static class FragmentPresenterExtensions
    {
        public enum FragmentTransition { None, Animated, PresentHorizontal }

        /// <summary>A sheet shows as a dialog on tablets and full screen on phones.</summary>
        public static void Show(this FormSheetFragment fragment, FragmentActivity activity, bool isTablet,
            FragmentTransition transition = FragmentTransition.None)
        {
            PopupStateHandler.AddPopup(fragment);
            if (isTablet)
                fragment.Show(activity.SupportFragmentManager, fragment.GetType().Name);
            else
                fragment.ShowFullScreen(activity, transition);
        }

        /// <summary>
        /// Puts the fragment over the whole activity content, on the back stack so that back (or
        /// PopBackStack) takes it off again; the lock screen stays off the back stack, so back cannot
        /// leave it. Animated fades it in, PresentHorizontal slides it in from the right.
        /// </summary>
        public static void ShowFullScreen(this Fragment fragment, FragmentActivity activity, FragmentTransition transition)
        {
            var manager = activity.SupportFragmentManager;
            var transaction = manager.BeginTransaction().Add(Android.Resource.Id.Content, fragment);
            if (!(fragment is LockScreenFragment))
                transaction.AddToBackStack(fragment.GetType().Name);
            transaction.Commit();
            if (transition == FragmentTransition.None)
                return;
            manager.ExecutePendingTransactions();
            fragment.View?.StartAnimation(transition == FragmentTransition.Animated
                ? new AlphaAnimation(0f, 1f) { Duration = 300 }
                : (Animation)new TranslateAnimation(activity.Resources.DisplayMetrics.WidthPixels, 0f, 0f, 0f) { Duration = 300 });
        }
    }
}
