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
        /// Puts the fragment over the whole activity content, on the back stack under its class name,
        /// so back (or PopBackStack) removes it again.
        /// </summary>
        public static void ShowFullScreen(this Fragment fragment, FragmentActivity activity, FragmentTransition transition)
        {
            var transaction = activity.SupportFragmentManager.BeginTransaction();
            if (transition != FragmentTransition.None)
                transaction.SetTransition(transition == FragmentTransition.Animated
                    ? FragmentTransaction.TransitFragmentFade
                    : FragmentTransaction.TransitFragmentOpen);
            transaction.Add(Android.Resource.Id.Content, fragment)
                .AddToBackStack(fragment.GetType().Name)
                .Commit();
        }
    }
}
