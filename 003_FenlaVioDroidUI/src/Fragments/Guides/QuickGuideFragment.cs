/*
 * Displays one generic guide page: an icon, a title, an optional subtitle and body text. The owner
 * sets the four properties when it creates the fragment, and OnViewCreated copies them into the
 * views each time the view is built.
 */
using LanlaZa.Mobile.Droid.Shared.Custom;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.Fragment.App;
using Android.Graphics.Drawables;
using AndroidX.ViewPager.Widget;

namespace FenlaVio.Droid.UI.Fragments.Guides
{
    public class QuickGuideFragment : Fragment
    {
        //Bindings
        public string Title { get; set; }
        /// <summary>
        /// Null or empty hides the subtitle view, which is how pages without one are built.
        /// </summary>
        public string Subtitle { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Passed to SetImageDrawable as is. A null value leaves the icon without an image.
        /// </summary>
        public Drawable Image { get; set; }
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(
                Resource.Layout.quick_guide_fragment_view, container, false);
        }

        public override void OnViewCreated(View inflatedView, Bundle savedInstanceState)
        {
            base.OnViewCreated(inflatedView, savedInstanceState);
            var ivIcon = inflatedView.FindViewById<ImageView>(Resource.Id.ivIcon);
            var tvTitle = inflatedView.FindViewById<TextView>(Resource.Id.tvTitle);
            var tvSubTitle = inflatedView.FindViewById<TextView>(Resource.Id.tvSubTitle);
            var tvBody = inflatedView.FindViewById<TextView>(Resource.Id.tvBody);
            
            tvTitle.Text = Title;
            tvSubTitle.Text = Subtitle;
            tvBody.Text = Description;
            ivIcon.SetImageDrawable(Image);

            // The text is assigned first, and the view then collapses with Gone, so the body moves
            // up into the subtitle's space.
            if (string.IsNullOrEmpty(Subtitle))
            {
                tvSubTitle.Visibility = ViewStates.Gone;
            }
        }
    }
}
