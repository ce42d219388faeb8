/*
 * Clips an image horizontally so that only a left-hand strip of it is drawn, with the strip's
 * width set through SetMaskWidth. OnDraw restricts the canvas to that width before the ImageView
 * draws its content.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace FenlaVio.Droid.UI.Custom
{
    public class MaskView : ImageView
    {
        /// <summary>
        /// Starts at 0, so nothing is drawn until SetMaskWidth is called.
        /// </summary>
        private float _maskWidth;
        
        public void SetMaskWidth(float percentage, float offset, float scaleFactor)
        {
            var fraction = percentage / 100;
            // For example, percentage 50, offset 10, scaleFactor 2 and a Width of 800 give 10 +
            // 800 × 0.5 / 2 = 210 pixels. Width is 0 before layout, which leaves only the offset.
            _maskWidth = offset + Width * fraction / scaleFactor;
            // Requests a redraw so that OnDraw applies the new width.
            Invalidate();
        }
        
        public MaskView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public MaskView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }
        
        protected override void OnDraw(Canvas canvas)
        {
            var rect = new RectF(0, 0, _maskWidth, Height);
            
            // Everything the base ImageView draws outside the rectangle from x = 0 to _maskWidth
            // is discarded.
            canvas.ClipRect(rect);
            base.OnDraw(canvas);
        }
    }
}
