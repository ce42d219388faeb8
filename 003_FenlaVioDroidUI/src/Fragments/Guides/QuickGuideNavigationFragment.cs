using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;

namespace FenlaVio.Droid.UI.Fragments.Guides
{
    /// <summary>
    /// Fixed-layout guide page with no bindings.
    /// </summary>
    public class QuickGuideNavigationFragment : Fragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(
                Resource.Layout.quick_guide_nav_fragment_view, container, false);
        }
    }
}
