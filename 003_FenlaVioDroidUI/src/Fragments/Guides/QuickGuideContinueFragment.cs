/*
 * Final page of the welcome guide. It fills the shared closing layout with the closing title, body
 * text and close label, hides the subtitle, and runs CloseGuide when the close text is tapped.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;

namespace FenlaVio.Droid.UI.Fragments.Guides
{
    public class QuickGuideContinueFragment : Fragment
    {
        public Action CloseGuide { get; set; }
        
        public override View OnCreateView(
            LayoutInflater inflater,
            ViewGroup container,
            Bundle savedInstanceState)
        {
            // The layout comes from the shared library's Resource class, while the view ids and
            // strings below come from this project's Resource.
            return inflater.Inflate(
                LanlaZa.Mobile.Droid.Shared.Resource.Layout.guides_closing_guide_view, container, false);
        }
        
        public override void OnViewCreated(View inflatedView, Bundle savedInstanceState)
        {
            base.OnViewCreated(inflatedView, savedInstanceState);
            
            var title = inflatedView.FindViewById<TextView>(Resource.Id.tvTitle);
            var subtitle = inflatedView.FindViewById<TextView>(Resource.Id.tvSubTitle);
            var body = inflatedView.FindViewById<TextView>(Resource.Id.tvBody);
            var close = inflatedView.FindViewById<TextView>(Resource.Id.tv_close);
            
            title.Text = Resources.GetText(Resource.String.closing_guide_title);
            body.Text = Resources.GetText(Resource.String.closing_guide_subtitle);
            // This page has no subtitle, so the view is hidden rather than left empty.
            subtitle.Visibility = ViewStates.Gone;
            close.Text = Resources.GetText(Resource.String.close_text);
            
            close.Click += (s, e) =>
            {
                // CloseGuide has to be assigned before the tap; QuickGuideMainFragment sets it to
                // its own Close when it builds the page list.
                CloseGuide.Invoke();
            };
        }
    }
}
