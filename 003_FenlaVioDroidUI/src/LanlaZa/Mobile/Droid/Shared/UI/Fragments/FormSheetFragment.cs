using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;

namespace LanlaZa.Mobile.Droid.Shared.UI.Fragments
{
    /// <summary>
    /// A sheet: a dialog on tablets, full screen on phones (see FragmentPresenterExtensions.Show). The
    /// screen orientation it finds is restored when it goes.
    /// </summary>
    public class FormSheetFragment : DialogFragment
    {
        private ScreenOrientation _orientation;

        public View PresenterButton { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _orientation = Activity.RequestedOrientation;
        }

        /// <summary>Full screen, the sheet is the top back stack entry, so it is popped.</summary>
        public override void Dismiss()
        {
            if (ShowsDialog)
                base.Dismiss();
            else if (IsAdded)
                FragmentManager.PopBackStack();
        }

        public override void OnDestroy()
        {
            Activity.RequestedOrientation = _orientation;
            base.OnDestroy();
        }
    }
}
