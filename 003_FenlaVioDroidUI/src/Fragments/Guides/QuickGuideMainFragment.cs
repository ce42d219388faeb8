/*
 * Runs the welcome guide as a form sheet containing a ViewPager of seven child pages, with
 * previous and next buttons, a "current/total" label and page indicator dots. OnCreateView builds
 * the adapter and page count that OnViewCreated then uses for the dots and the label, so the two
 * must run in that order. Pager swipes and button taps both end in OnPositionChange, which keeps
 * the buttons, label and dots in step with the current page. The last page and the close button
 * both dismiss the sheet through Close.
 */
using System;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using LanlaZa.Droid.Extensions;
using LanlaZa.Mobile.Droid.Shared.Custom;
using LanlaZa.Mobile.Droid.Shared.Dialogs;
using LanlaZa.Mobile.Droid.Shared.UI.Fragments;
using ViewPager = AndroidX.ViewPager.Widget.ViewPager;

namespace FenlaVio.Droid.UI.Fragments.Guides
{
    public class QuickGuideMainFragment : FormSheetFragment
    {
        public GuideType GuideType { get; set; }
        /// <summary>
        /// The setter updates the buttons, label and dots but does not move the pager;
        /// OnPositionChangeWithClick does that.
        /// </summary>
        public int Position
        {
            get => _position;
            set => OnPositionChange(value);
        }      
        
        //UI
        private int _position;
        /// <summary>
        /// Count of pages in the adapter; it stays 0 when no adapter is built.
        /// </summary>
        private int _numItems;
        private TextView _tvPosition;
        private ImageButton _ibPrevious;
        private ImageButton _ibNext;
        private ImageButton _ibClose;
        
        private PageIndicator _pageIndicator;
        private ViewPager _vpGuide;

        public override void OnResume()
        {
            base.OnResume();
            // Phones are locked to portrait on every resume; tablets keep the current orientation.
            if (!Activity.IsTablet())
            {
                Activity.RequestedOrientation = ScreenOrientation.Portrait;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var inflatedView = inflater.Inflate(
                Resource.Layout.quick_guide_view, container, false);
            
            _vpGuide = inflatedView.FindViewById<ViewPager>(Resource.Id.vpGuide);

            // Pages the child fragment manager restored after a configuration change have lost
            // their texts, images and CloseGuide, so they are dropped and the pager gets the pages
            // built below.
            if (savedInstanceState != null)
            {
                var transaction = ChildFragmentManager.BeginTransaction();
                foreach (var page in ChildFragmentManager.Fragments)
                {
                    transaction.Remove(page);
                }
                transaction.CommitNow();
            }

            // Only WelcomeView builds pages. Any other GuideType leaves the pager without an
            // adapter and _numItems at 0.
            if (GuideType == GuideType.WelcomeView)
            {
                var welcomeGuides = SetupWelcomeGuides();
                _vpGuide.Adapter = welcomeGuides.Adapter;
                _numItems = welcomeGuides.numItems;
            }

            return inflatedView;
        }

        public override void OnViewCreated(View inflatedView, Bundle savedInstanceState)
        {
            base.OnViewCreated(inflatedView, savedInstanceState);
            
            _ibClose = inflatedView.FindViewById<ImageButton>(Resource.Id.ib_close);
            _ibPrevious = inflatedView.FindViewById<ImageButton>(Resource.Id.ibPrevious);
            _ibNext = inflatedView.FindViewById<ImageButton>(Resource.Id.ibNext);
            _tvPosition = inflatedView.FindViewById<TextView>(Resource.Id.tvPosition);
            
            // Must come after the adapter is set in OnCreateView, because it reads the pager's
            // CurrentItem and _numItems.
            SetPageIndicator(inflatedView);

            _ibClose.Click += Close;
            _ibPrevious.Click += (s, e) =>
            {
                OnPositionChangeWithClick(Position - 1);
            };
            _ibNext.Click += (s, e) =>
            {
                OnPositionChangeWithClick(Position + 1);
            };
            // A swipe lands here, and so does the smooth scroll started by the previous and next
            // buttons.
            _vpGuide.PageSelected += (s, e) =>
            {
                OnPositionChange(e.Position);
            };
            // With 7 pages at position 0, this reads "1/7".
            _tvPosition.Text = (_position + 1) + "/" + _numItems;
            
            // Applies the starting state; at position 0, for example, the previous button is
            // disabled and drawn at half opacity.
            OnPositionChange(Position);
        }

        private void SetPageIndicator(View inflatedView)
        {
            _pageIndicator = inflatedView.FindViewById<PageIndicator>(Resource.Id.pageIndicator);
            _pageIndicator.ActiveDot = _vpGuide.CurrentItem;
            _pageIndicator.DotCount = _numItems;
            if (Activity.IsTablet())
            {
                _pageIndicator.DotSpacing = 18;
            }
            else
            {
                _pageIndicator.DotSpacing = 20;
            }
            // Dots are 18 units apart on tablets and 20 on phones, as set just above.
            _pageIndicator.DotDrawable = Activity.Resources.GetDrawable(Resource.Drawable.custom_page_indicator, null);
        }
        
        //Adapter       
        private class GuideAdapter : FragmentPagerAdapter
        {
            /// <summary>
            /// Holds preset page instances; GetItem returns them by index instead of creating new
            /// ones.
            /// </summary>
            private Fragment[] _guides;
            private int _numItems;
            
            public GuideAdapter(FragmentManager fm, Fragment[] fragments) : base(fm)
            {
                _guides = fragments;
                _numItems = fragments.Length;

                NotifyDataSetChanged();
            }

            /// <summary>
            /// Fixed at construction to the array length, so the page list cannot grow afterwards.
            /// </summary>
            public override int Count => _numItems;

            public override Fragment GetItem(int position)
            {
                return _guides[position];
            }
        }
        
        /// <summary>
        /// Stores the target and smooth-scrolls the pager. The buttons and label are then updated
        /// when the pager raises PageSelected. For example, tapping next at position 2 moves to 3.
        /// </summary>
        private void OnPositionChangeWithClick(int value)
        {
            // Taps before the pager exists are ignored.
            if (_vpGuide == null)
            {
                return;
            }
            
            _position = value;
            _vpGuide.SetCurrentItem(value, true);
        }
        
        /// <summary>
        /// Both buttons are first reset to enabled and opaque, and then the one at an edge is
        /// dimmed. With 7 pages, value 0 disables previous, value 6 disables next, and value 3
        /// leaves both active and shows "4/7".
        /// </summary>
        private void OnPositionChange(int value)
        {
            _ibNext.Enabled = true;
            _ibPrevious.Enabled = true;
            
            _ibNext.Alpha = 1.0f;
            _ibPrevious.Alpha = 1.0f;
            
            if (value <= 0)
            {
                _ibPrevious.Enabled = false;
                _ibPrevious.Alpha = 0.5f;
            }
            else if (value >= _numItems - 1)
            {
                _ibNext.Enabled = false;
                _ibNext.Alpha = 0.5f;
            }
            
            _position = value;
            _tvPosition.Text = (_position + 1) + "/" + _numItems;
            _pageIndicator.ActiveDot = _position;
        }
        
        /// <summary>
        /// Builds the seven pages in display order. The last page receives Close, so tapping it
        /// dismisses this sheet. The adapter uses ChildFragmentManager, so the pages are nested
        /// inside this fragment.
        /// </summary>
        private (GuideAdapter Adapter, int numItems) SetupWelcomeGuides()
        {
            // Sequence of Guides
            var fragments = new Fragment[]
            {
                SetupIntroFragment(),
                new QuickGuideNavigationFragment(),
                new QuickGuideModelViewFragment(),
                SetupGestureFragment(),
                SetupSmileDesignFragment(),
                new QuickGuideShareFragment(),
                new QuickGuideContinueFragment()
                {
                    CloseGuide = Close
                }
            };
            var numItems = fragments.Length;
            var adapter = new GuideAdapter(
                ChildFragmentManager,
                fragments);
            
            return (adapter, numItems);
        }

        private Fragment SetupIntroFragment()
        {
            return new QuickGuideFragment()
            {
                Title = Activity.Resources.GetString(Resource.String.welcome_guide_welcome),
                Subtitle = Activity.Resources.GetString(Resource.String.welcome_guide_intro_subheader),
                Description = Activity.Resources.GetString(Resource.String.welcome_guide_intro),
                Image = Activity.GetDrawable(Resource.Drawable.okular_dot)
            };
        }

        private Fragment SetupGestureFragment()
        {
            // An empty Subtitle makes QuickGuideFragment hide its subtitle view.
            return new QuickGuideFragment()
            {
                Title = Activity.Resources.GetString(Resource.String.welcome_guide_welcome),
                Subtitle = "",
                Description = Activity.Resources.GetString(Resource.String.welcome_guide_gestures),
                Image = Activity.GetDrawable(Resource.Drawable.okular_dot)
            };
        }

        private Fragment SetupSmileDesignFragment()
        {
            return new QuickGuideFragment()
            {
                Title = Activity.Resources.GetString(Resource.String.welcome_guide_smile_design),
                Subtitle = "",
                Description = Activity.Resources.GetString(Resource.String.welcome_guide_smile_design_body),
                Image = Activity.GetDrawable(Resource.Drawable.welcome_wizard_9_lip_retractor)
            };
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // Unregisters this sheet from PopupStateHandler whenever its view is torn down.
            PopupStateHandler.RemovePopup(this);
        }

        public void Close()
        {
            Dismiss();
        }
        
        /// <summary>
        /// Adapts Close to the Click event signature so it can be attached to the close button.
        /// </summary>
        private void Close(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Lets outside code update the buttons, label and dots for a given page without moving the
        /// pager.
        /// </summary>
        public void OnGuidePositionChange(int position)
        {
            OnPositionChange(position);
        }
    }
}
