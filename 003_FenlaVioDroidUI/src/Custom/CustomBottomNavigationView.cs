/*
 * Draws a custom bottom bar with two exclusive tabs (3D model and smile design) plus a screenshot
 * button, and reports taps through OnNavigationItemSelected as layout resource ids. Both
 * constructors run Initialize, which inflates the layout, caches the child views and wires the
 * clicks. The select methods keep the two tab buttons mutually exclusive, enable only the active
 * tab's header, and raise the callback only when the selection actually changes. The screenshot
 * button has no selection state and raises the callback on every tap.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using LanlaZa.Mobile.Droid.Shared.UI;

namespace FenlaVio.Droid.UI.Custom
{
    public class CustomBottomNavigationView : LinearLayout
    {
        /// <summary>
        /// Receives Resource.Id.navigation_3dmodel, navigation_smile_design or
        /// navigation_keycard_image. It can be null, in which case taps only change the tab state.
        /// </summary>
        public System.Action<int> OnNavigationItemSelected;
        
        private ImageButton _model3dButton;
        private ImageButton _takeScreenshotButton;
        private ImageButton _smileDesignButton;
        private LinearLayout _scansView;
        private LinearLayout _smileDesignVIew;
        private TextView _scansHeader;
        private TextView _smileDesignHeader;

        public CustomBottomNavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public CustomBottomNavigationView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        public void ShowTakeScreenshotButton(bool isVisible)
        {
            if (isVisible)
            {
                // Gone frees the button's space in the bar, unlike ShowTabs, which uses Invisible
                // so the tab containers keep their space.
                _takeScreenshotButton.AnimateVisibility(ViewStates.Visible, 700);
            }
            else
            {
                _takeScreenshotButton.AnimateVisibility(ViewStates.Gone, 700);
            }
        }

        public void ShowTabs(bool isVisible)
        {
            var visibility = isVisible ? ViewStates.Visible : ViewStates.Invisible;
            _scansView.AnimateVisibility(visibility, 700);
            _smileDesignVIew.AnimateVisibility(visibility, 700);
        }

        public void SelectModelsTab()
        {
            // Returning early means a second tap on the active tab does not raise
            // OnNavigationItemSelected again.
            if (_model3dButton.Selected)
            {
                return;
            }
            
            // Selected is known to be false here, so this sets it to true, and the next line sets
            // the other tab to false.
            _model3dButton.Selected = !_model3dButton.Selected;
            _smileDesignButton.Selected = !_model3dButton.Selected;
            _smileDesignHeader.Enabled = false;
            _scansHeader.Enabled = true;
            OnNavigationItemSelected?.Invoke(Resource.Id.navigation_3dmodel);
        }

        public void SelectSmileDesignTab()
        {
            if (_smileDesignButton.Selected)
            {
                return;
            }
            
            // Mirrors SelectModelsTab: this tab becomes true and the 3D model tab becomes false.
            _smileDesignButton.Selected = !_smileDesignButton.Selected;
            _model3dButton.Selected = !_smileDesignButton.Selected;
            _scansHeader.Enabled = false;
            _smileDesignHeader.Enabled = true;
            OnNavigationItemSelected?.Invoke(Resource.Id.navigation_smile_design);
        }
        
        private void Initialize(Context context)
        {
            var inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            var view = inflater.Inflate(Resource.Layout.custom_viewer_bottom_navigation_view, this);
            _scansView = view.FindViewById<LinearLayout>(Resource.Id.scans_container_view);
            _smileDesignVIew = view.FindViewById<LinearLayout>(Resource.Id.smile_design_container_view);
            _scansHeader = view.FindViewById<TextView>(Resource.Id.scans_header_text_view);
            _smileDesignHeader = view.FindViewById<TextView>(Resource.Id.smile_design_header_text_view);
            
            // Scans
            _model3dButton = view.FindViewById<ImageButton>(Resource.Id.navigation_3dmodel);
            // Tapping goes through the same path as a programmatic SelectModelsTab, so the state
            // and callback rules are identical.
            _model3dButton.Click += (o, e) =>
            {
                SelectModelsTab();
            };
            
            _takeScreenshotButton = view.FindViewById<ImageButton>(Resource.Id.navigation_keycard_image);
            _takeScreenshotButton.Click += (o, e) =>
            {
                OnNavigationItemSelected?.Invoke(Resource.Id.navigation_keycard_image);
            };

            // Smile design
            _smileDesignButton = view.FindViewById<ImageButton>(Resource.Id.navigation_smile_design);
            _smileDesignButton.Click += (o, e) =>
            {
                SelectSmileDesignTab();
            };
        }
    }
}
