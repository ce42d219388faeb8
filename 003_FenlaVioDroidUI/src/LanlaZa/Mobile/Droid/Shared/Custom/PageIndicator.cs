/*
 * Draws a horizontally centred row of equal dots, reusing one drawable for each dot and giving the
 * active one the selected state; every setter redraws.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;

namespace LanlaZa.Mobile.Droid.Shared.Custom
{
    /// <summary>A centred row of DotCount dots drawn with DotDrawable; the active one in the selected state.</summary>
    public class PageIndicator : View
    {
        private const int StateSelected = 0x010100a1; // android.R.attr.state_selected
        private int _activeDot;
        private int _dotCount;
        private int _dotSpacing;
        private Drawable _dotDrawable;

        public PageIndicator(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int ActiveDot { set { _activeDot = value; Invalidate(); } }
        public int DotCount { set { _dotCount = value; Invalidate(); } }
        public int DotSpacing { set { _dotSpacing = value; Invalidate(); } }
        public Drawable DotDrawable { set { _dotDrawable = value; Invalidate(); } }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            if (_dotDrawable == null || _dotCount == 0)
                return;
            var size = Math.Max(1, Math.Min(_dotDrawable.IntrinsicWidth, Height));
            // Centres the row: for 3 dots of size 10 with spacing 6 in a view 100 pixels wide,
            // left is (100 - 30 - 12) / 2 = 29.
            var left = (Width - _dotCount * size - (_dotCount - 1) * _dotSpacing) / 2;
            for (var i = 0; i < _dotCount; i++)
            {
                var x = left + i * (size + _dotSpacing);
                _dotDrawable.SetBounds(x, (Height - size) / 2, x + size, (Height + size) / 2);
                // The same drawable serves every dot, so an empty state array clears the selection
                // left over from the active dot.
                _dotDrawable.SetState(i == _activeDot ? new[] { StateSelected } : new int[0]);
                _dotDrawable.Draw(canvas);
            }
        }
    }
}
