using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace FenlaVio.Droid.UI.Custom
{
    /// <summary>
    /// Seek bar that ignores touches unless they land on the thumb horizontally widened by 75 px on
    /// each side.
    /// </summary>
    public class SeekBarLimitedTouchArea : SeekBar
    {

        public SeekBarLimitedTouchArea(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public SeekBarLimitedTouchArea(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }
		
        public SeekBarLimitedTouchArea(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        #region Properties
        
        private Drawable _thumb;
        
        #endregion
        
        public override void SetThumb(Drawable thumb)
        {
            base.SetThumb(thumb);
            // The thumb is kept here because the touch test needs its bounds. SetThumb must have
            // been called before the first touch.
            _thumb = thumb;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // The bounds are copied so that widening them does not change the drawable's real
            // bounds.
            var thumbBounds = new Rect(_thumb.Bounds);

            // Increase touch area for pointer, so the knob of our Seekbar can be clicked even if it is out of proper bounds.
            thumbBounds.Left -= 75;
            thumbBounds.Right += 75;

            // The thumb is drawn shifted by the padding less ThumbOffset, so the touch point is
            // shifted back into the same coordinate space as the thumb bounds.
            bool isTouchInRect = thumbBounds.Contains((int) e.GetX() - PaddingLeft + ThumbOffset, (int) e.GetY() - PaddingTop);

            // A touch down outside the area returns false, so the seek bar does not react to that
            // gesture. A drag that started on the thumb gets all its events, wherever the finger goes.
            return (e.ActionMasked != MotionEventActions.Down || isTouchInRect) && base.OnTouchEvent(e);
        }
    }
}
