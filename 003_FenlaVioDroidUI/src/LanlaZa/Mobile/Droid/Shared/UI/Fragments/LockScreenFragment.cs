using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;

namespace LanlaZa.Mobile.Droid.Shared.UI.Fragments
{
    /// <summary>Covers the main screen while a re-login runs.</summary>
    public class LockScreenFragment : Fragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) =>
            inflater.Inflate(Resource.Layout.lock_screen_view, container, false);

        /// <summary>Takes the lock screen off; does nothing when it is not shown.</summary>
        public void Dismiss()
        {
            if (IsAdded)
                FragmentManager.BeginTransaction().Remove(this).Commit();
        }
    }
}
