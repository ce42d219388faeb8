using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Widget;

namespace LanlaZa.Mobile.Droid.Shared.Custom
{
    /// <summary>A row of DotCount dots; the active one is selected.</summary>
    public class PageIndicator : LinearLayout
    {
        private int _activeDot;
        private int _dotCount;
        private int _dotSpacing;
        private Drawable _dotDrawable;

        public PageIndicator(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int ActiveDot { set { _activeDot = value; Update(); } }
        public int DotCount { set { _dotCount = value; Update(); } }
        public int DotSpacing { set { _dotSpacing = value; Update(); } }
        public Drawable DotDrawable { set { _dotDrawable = value; Update(); } }

        private void Update()
        {
            RemoveAllViews();
            for (var i = 0; i < _dotCount; i++)
            {
                var dot = new ImageView(Context) { Selected = i == _activeDot };
                dot.SetImageDrawable(_dotDrawable);
                dot.SetPadding(_dotSpacing / 2, 0, _dotSpacing / 2, 0);
                AddView(dot);
            }
        }
    }
}
