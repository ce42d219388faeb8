// Stand-in for Android.Graphics.Drawables.
using Android.Content.Res;

namespace Android.Graphics.Drawables;

public class Drawable : Java.Lang.Object
{
    internal string Name;
    public Rect Bounds { get; set; } = new Rect();
    public virtual int IntrinsicWidth => -1;
    public virtual int IntrinsicHeight => -1;
    public void SetBounds(int left, int top, int right, int bottom) => Bounds = new Rect(left, top, right, bottom);
    /// <summary>
    /// The color filter is ignored in this stub, unlike Android, where it tints everything the
    /// drawable draws afterwards.
    /// </summary>
    public void SetColorFilter(Color color, PorterDuff.Mode mode) { }
    public virtual bool SetState(int[] stateSet) => false;
    public virtual void Draw(Canvas canvas) { }
    public override string ToString() => Name ?? base.ToString();
}

public class BitmapDrawable : Drawable
{
    public BitmapDrawable(Resources res, Bitmap bitmap) { Bitmap = bitmap; }
    public BitmapDrawable(Bitmap bitmap) : this(null, bitmap) { }
    public Bitmap Bitmap { get; }
    public override int IntrinsicWidth => Bitmap?.Width ?? -1;
    public override int IntrinsicHeight => Bitmap?.Height ?? -1;

    public override void Draw(Canvas canvas)
    {
        if (Bitmap != null)
            canvas.DrawBitmap(Bitmap, null, Bounds, null);
    }
}

public class ColorDrawable : Drawable
{
    public ColorDrawable(Color color) { Color = color; }
    public Color Color { get; set; }
    public override void Draw(Canvas canvas) => canvas.DrawRect(Bounds, new Paint { Color = Color });
}
