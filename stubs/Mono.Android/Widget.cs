// Stand-in for Android.Widget: text views, buttons, images, progress and seek bars, and the plain layouts.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Testing;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget;

public class TextView : View
{
    string _text = "";

    public TextView(Context context) : base(context) { }
    public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

    internal override void Apply(XmlAttrs a)
    {
        base.Apply(a);
        _text = a.Text("text") ?? "";
        Hint = a.Text("hint");
        InputType = a["inputType"] switch
        {
            "textPassword" => InputTypes.ClassText | InputTypes.TextVariationPassword,
            "textEmailAddress" => InputTypes.ClassText | InputTypes.TextVariationEmailAddress,
                _ => InputType
        };
    }

    public string Text
    {
        get => _text;
        set
        {
            var old = _text;
            _text = value ?? "";
            // Listeners hear only real changes here, so setting the same text again raises no
            // TextChanged. Android's setText notifies its text watchers on every call, even when
            // the text is unchanged.
            if (old != _text)
                TextChanged?.Invoke(this, new TextChangedEventArgs(_text, 0, old.Length, _text.Length));
        }
    }

    public string Hint { get; set; }
    public InputTypes InputType { get; set; }
    public Typeface Typeface { get; set; }
    public event EventHandler<TextChangedEventArgs> TextChanged;
    /// <summary>
    /// This stub's body is empty, so the colour is dropped and nothing later sees it. Android's
    /// TextView applies the colour to the text it draws.
    /// </summary>
    public void SetTextColor(Color color) { }
}

public class Button : TextView
{
    public Button(Context context) : base(context) { Clickable = true; }
    public Button(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
    public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Clickable = true; }
}

public class EditText : TextView
{
    public EditText(Context context) : base(context) { Clickable = true; }
    public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
    public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Clickable = true; }
}

public abstract class CompoundButton : Button
{
    bool _checked;
    protected CompoundButton(Context context) : base(context) { }
    protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

    internal override void Apply(XmlAttrs a)
    {
        base.Apply(a);
        _checked = a.Bool("checked", false);
    }

    public bool Checked
    {
        get => _checked;
        set
        {
            if (_checked == value)
                return;
            _checked = value;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
        }
    }

    public event EventHandler<CheckedChangeEventArgs> CheckedChange;
    public void Toggle() => Checked = !Checked;

    public override bool PerformClick()
    {
        Toggle();
        base.PerformClick();
        // This stub always reports the click as handled. Android's CompoundButton returns what the
        // base View.performClick returned, which is false when no click listener ran.
        return true;
    }

    public class CheckedChangeEventArgs : EventArgs
    {
        public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
        public bool IsChecked { get; }
    }
}

public class CheckBox : CompoundButton
{
    public CheckBox(Context context) : base(context) { }
    public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
}

public class ImageView : View
{
    public ImageView(Context context) : base(context) { }
    public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

    internal override void Apply(XmlAttrs a)
    {
        base.Apply(a);
        if (Device.Res.Ref(a["src"]) is int id && id != 0)
            Drawable = Device.Res.Drawable(id);
    }

    public Drawable Drawable { get; private set; }
    public void SetImageDrawable(Drawable drawable) => Drawable = drawable;
    public void SetImageBitmap(Bitmap bm) => Drawable = bm == null ? null : new BitmapDrawable(Context?.Resources, bm);
    public void SetImageResource(int resId) => Drawable = Device.Res.Drawable(resId);

    /// <summary>Draws the image centred and scaled to fit (FIT_CENTER).</summary>
    protected override void OnDraw(Canvas canvas)
    {
        var d = Drawable;
        int w = d?.IntrinsicWidth ?? -1, h = d?.IntrinsicHeight ?? -1;
        if (d == null)
            return;
        if (w <= 0 || h <= 0)
            d.SetBounds(0, 0, Width, Height);
        else
        {
            var scale = Math.Min((float)Width / w, (float)Height / h);
            int sw = (int)(w * scale), sh = (int)(h * scale), left = (Width - sw) / 2, top = (Height - sh) / 2;
            d.SetBounds(left, top, left + sw, top + sh);
        }
        d.Draw(canvas);
    }
}

public class ImageButton : ImageView
{
    public ImageButton(Context context) : base(context) { Clickable = true; }
    public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
    public ImageButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Clickable = true; }
}

public class ProgressBar : View
{
    int _progress, _max = 100;

    public ProgressBar(Context context) : base(context) { }
    public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
    public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    protected ProgressBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

    internal override void Apply(XmlAttrs a)
    {
        base.Apply(a);
        Max = (int)a.Float("max", 100);
        _progress = Math.Clamp((int)a.Float("progress", 0), 0, _max);
        Indeterminate = a.Bool("indeterminate", false);
    }

    public int Max
    {
        get => _max;
        set { _max = Math.Max(0, value); _progress = Math.Min(_progress, _max); }
    }

    public int Progress
    {
        get => _progress;
        set => SetProgress(value, false);
    }

    public bool Indeterminate { get; set; }
    public Drawable IndeterminateDrawable { get; set; } = new Drawable();

    internal void SetProgress(int value, bool fromUser)
    {
        value = Math.Clamp(value, 0, _max);
        if (value == _progress)
            return;
        _progress = value;
        ProgressChanged(fromUser);
    }

    internal virtual void ProgressChanged(bool fromUser) { }
}

public abstract class AbsSeekBar : ProgressBar
{
    Drawable _thumb;
    bool _tracking;

    protected AbsSeekBar(Context context) : base(context) { SetThumb(new Drawable()); }
    protected AbsSeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { SetThumb(new Drawable()); }
    protected AbsSeekBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { SetThumb(new Drawable()); }
    protected AbsSeekBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { SetThumb(new Drawable()); }

    int ThumbWidth => (int)(32 * Device.Metrics.Density);
    public int ThumbOffset { get; set; }

    public virtual void SetThumb(Drawable thumb)
    {
        _thumb = thumb;
        // The offset is always half of a fixed 32 dp width, whatever drawable is passed, and
        // ThumbWidth ignores the thumb's size in the same way. Android sets the offset to half the
        // new thumb drawable's intrinsic width.
        ThumbOffset = ThumbWidth / 2;
        PlaceThumb();
    }

    /// <summary>The touch x (view coordinates) that stands for <paramref name="progress"/>: the thumb's left edge.</summary>
    internal float ThumbX(int progress) => Max <= 0 ? 0 : Math.Max(0, Width - ThumbWidth) * (float)progress / Max;

    void PlaceThumb()
    {
        var left = (int)ThumbX(Progress);
        _thumb?.SetBounds(left, 0, left + ThumbWidth, Height);
    }

    protected override void OnSizeChanged(int w, int h, int oldw, int oldh) => PlaceThumb();

    internal override void ProgressChanged(bool fromUser) => PlaceThumb();

    public override bool OnTouchEvent(MotionEvent e)
    {
        if (!Enabled)
            return false;
        switch (e.ActionMasked)
        {
            case MotionEventActions.Down:
                _tracking = true;
                Tracking(true);
                Seek(e.GetX());
                break;
            case MotionEventActions.Move:
                if (_tracking)
                    Seek(e.GetX());
                break;
            case MotionEventActions.Up:
            case MotionEventActions.Cancel:
                if (!_tracking)
                    break;
                if (e.ActionMasked == MotionEventActions.Up)
                    Seek(e.GetX());
                _tracking = false;
                Tracking(false);
                break;
        }
        return true;
    }

    void Seek(float x)
    {
        var available = Width - ThumbWidth;
        SetProgress(available <= 0 ? 0 : (int)Math.Round(x / available * Max), true);
    }

    internal virtual void Tracking(bool start) { }
}

public class SeekBar : AbsSeekBar
{
    IOnSeekBarChangeListener _listener;

    public SeekBar(Context context) : base(context) { }
    public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
    public SeekBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    protected SeekBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

    public void SetOnSeekBarChangeListener(IOnSeekBarChangeListener l) => _listener = l;

    internal override void ProgressChanged(bool fromUser)
    {
        base.ProgressChanged(fromUser);
        _listener?.OnProgressChanged(this, Progress, fromUser);
    }

    internal override void Tracking(bool start)
    {
        if (start)
            _listener?.OnStartTrackingTouch(this);
        else
            _listener?.OnStopTrackingTouch(this);
    }

    public interface IOnSeekBarChangeListener
    {
        void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser);
        void OnStartTrackingTouch(SeekBar seekBar);
        void OnStopTrackingTouch(SeekBar seekBar);
    }
}

public class FrameLayout : ViewGroup
{
    public FrameLayout(Context context) : base(context) { }
    public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
}

public class ScrollView : FrameLayout
{
    public ScrollView(Context context) : base(context) { }
    public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
}

public class LinearLayout : ViewGroup
{
    public LinearLayout(Context context) : base(context) { }
    public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
}

public class RelativeLayout : ViewGroup
{
    public RelativeLayout(Context context) : base(context) { }
    public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
}

