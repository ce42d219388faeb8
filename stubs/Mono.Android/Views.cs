// Stand-in for Android.Views: View, ViewGroup, LayoutInflater (builds views from the app's layout XML),
// MotionEvent, the gesture detectors and ViewTreeObserver.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Testing;
using Android.Text;
using Android.Util;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.Fragment.App;
using SkiaSharp;

namespace Android.Views;

/// <summary>
/// Layout here only sizes views. Measure gives each child that is not Gone its dp or px size, or
/// else its parent's whole size, and ignores wrap_content and margins. A view has no Left or Top:
/// its position is the sum of its own and its ancestors' translations. So GetX, GetY,
/// GetLocationOnScreen and touch offsets differ from Android, where a layout pass assigns positions
/// and those translations are added to them.
/// </summary>
public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

[Flags]
public enum SoftInput { StateUnspecified = 0, StateHidden = 2, StateAlwaysHidden = 3, AdjustResize = 0x10, AdjustPan = 0x20, AdjustNothing = 0x30 }

public class ContextThemeWrapper : ContextWrapper
{
    public ContextThemeWrapper() { }
    protected ContextThemeWrapper(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
}

public class View : Java.Lang.Object
{
    public const int NoId = -1;
    internal ViewGroup ParentGroup;
    internal string LayoutWidth, LayoutHeight;
    internal bool IsWindowRoot;
    internal readonly IBinder Token = new WindowBinder();
    internal float FillAlpha = 1;
    ViewStates _visibility;
    IOnTouchListener _touchListener;
    EventHandler _click;
    EventHandler<LongClickEventArgs> _longClick;
    ViewTreeObserver _observer;
    Bitmap _cache;
    bool _pressed, _cacheEnabled;
    long _downTime;

    public View(Context context) { Context = context; }
    public View(Context context, IAttributeSet attrs) : this(context)
    {
        if (attrs is XmlAttrs x)
            Apply(x);
    }
    public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }
    protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Context = Device.Top ?? (Context)Device.Application; }

    internal virtual void Apply(XmlAttrs a)
    {
        if (a["id"] != null)
            Id = Device.Res.Ref(a["id"]);
        _visibility = a["visibility"] switch { "invisible" => ViewStates.Invisible, "gone" => ViewStates.Gone, _ => ViewStates.Visible };
        Enabled = a.Bool("enabled", true);
        Alpha = a.Float("alpha", 1);
        Clickable = a.Bool("clickable", Clickable);
        LayoutWidth = a["layout_width"];
        LayoutHeight = a["layout_height"];
    }

    public Context Context { get; }
    public int Id { get; set; } = NoId;
    public ViewGroup Parent => ParentGroup;
    public View RootView => Root;
    internal View Root { get { var v = this; while (v.ParentGroup != null) v = v.ParentGroup; return v; } }
    public ViewStates Visibility
    {
        get => _visibility;
        set { if (_visibility != value) { _visibility = value; Device.LayoutDirty = true; } }
    }
    public bool Enabled { get; set; } = true;
    public bool Selected { get; set; }
    public bool Clickable { get; set; }
    public bool LongClickable { get; set; }
    public float Alpha { get; set; } = 1;
    public float ScaleX { get; set; } = 1;
    public float ScaleY { get; set; } = 1;
    public float TranslationX { get; set; }
    public float TranslationY { get; set; }
    public int Width { get; private set; }
    public int Height { get; private set; }
    /// <summary>The stand-in lays out no padding: views fill their bounds.</summary>
    public int PaddingLeft => 0;
    public int PaddingTop => 0;
    public float GetX() => TranslationX;
    public float GetY() => TranslationY;
    public void SetX(float x) => TranslationX = x;
    public void SetY(float y) => TranslationY = y;
    public Drawable Background { get; set; }
    public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
    public bool IsAttachedToWindow => Root.IsWindowRoot;
    public bool IsShown
    {
        get
        {
            for (var v = this; v != null; v = v.ParentGroup)
                if (v._visibility != ViewStates.Visible)
                    return false;
            return IsAttachedToWindow;
        }
    }
    public IBinder WindowToken => IsAttachedToWindow ? Root.Token : null;
    public Animation Animation { get; internal set; }
    public ViewTreeObserver ViewTreeObserver => _observer ??= new ViewTreeObserver();
    public Matrix Matrix => new Matrix(SKMatrix.CreateScale(ScaleX, ScaleY, Width / 2f, Height / 2f).PostConcat(SKMatrix.CreateTranslation(TranslationX, TranslationY)));

    public void ClearFocus() { }

    public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
    public View FindViewById(int id) => id == NoId ? null : Descendants(true).FirstOrDefault(v => v.Id == id);

    internal virtual IEnumerable<View> Kids => Enumerable.Empty<View>();

    internal IEnumerable<View> Descendants(bool self = false)
    {
        if (self)
            yield return this;
        foreach (var kid in Kids.ToList())
            foreach (var v in kid.Descendants(true))
                yield return v;
    }

    public event EventHandler Click
    {
        add { _click += value; Clickable = true; }
        remove => _click -= value;
    }

    public event EventHandler<LongClickEventArgs> LongClick
    {
        add { _longClick += value; LongClickable = true; }
        remove => _longClick -= value;
    }

    public event EventHandler<TouchEventArgs> Touch;

    public void SetOnTouchListener(IOnTouchListener l) => _touchListener = l;

    public virtual bool PerformClick()
    {
        if (_click == null)
            return false;
        _click?.Invoke(this, EventArgs.Empty);
        return true;
    }

    public bool PerformLongClick()
    {
        if (_longClick == null)
            return false;
        var args = new LongClickEventArgs(true);
        _longClick(this, args);
        return args.Handled;
    }

    /// <summary>
    /// ViewGroup does not override this, so a call on a group reaches only the group's own
    /// listeners and OnTouchEvent and never its children. Android's ViewGroup routes the event to
    /// the child under the pointer and offers OnInterceptTouchEvent.
    /// </summary>
    public virtual bool DispatchTouchEvent(MotionEvent e)
    {
        if (Enabled && _touchListener != null && _touchListener.OnTouch(this, e))
            return true;
        if (Enabled && Touch != null)
        {
            var args = new TouchEventArgs(true, e);
            Touch(this, args);
            if (args.Handled)
                return true;
        }
        return OnTouchEvent(e);
    }

    public virtual bool OnTouchEvent(MotionEvent e)
    {
        var clickable = Clickable || LongClickable;
        if (!Enabled || !clickable)
            return clickable;
        switch (e.ActionMasked)
        {
            case MotionEventActions.Down:
                _pressed = true;
                _downTime = e.EventTime;
                break;
            case MotionEventActions.Up:
                if (!_pressed)
                    break;
                _pressed = false;
                // The long click is decided only at Up, from the time elapsed since Down. Android
                // fires it while the finger is still down, once the long-press timeout passes.
                if (!(e.EventTime - _downTime >= 500 && PerformLongClick()))
                    PerformClick();
                break;
            case MotionEventActions.Cancel:
                _pressed = false;
                break;
        }
        return true;
    }

    public bool Post(Action action) { Device.Post(action, 0, this); return true; }
    public bool PostDelayed(Action action, long delayMillis) { Device.Post(action, delayMillis, this); return true; }

    public void StartAnimation(Animation animation)
    {
        Animation = animation;
        animation.Begin(this);
    }

    public void ClearAnimation()
    {
        var a = Animation;
        Animation = null;
        FillAlpha = 1;
        a?.Stop(this);
    }

    public void Invalidate() { }
    public void RequestLayout() => Device.LayoutDirty = true;
    protected virtual void OnDraw(Canvas canvas) { }
    protected virtual void DispatchDraw(Canvas canvas) { }
    protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }

    public virtual void Draw(Canvas canvas)
    {
        if (Background != null)
        {
            Background.SetBounds(0, 0, Width, Height);
            Background.Draw(canvas);
        }
        OnDraw(canvas);
        DispatchDraw(canvas);
    }

    public bool DrawingCacheEnabled
    {
        get => _cacheEnabled;
        set { _cacheEnabled = value; if (!value) _cache = null; }
    }
    public void BuildDrawingCache() => BuildDrawingCache(false);
    public void BuildDrawingCache(bool autoScale)
    {
        _cache = null;
        if (Width <= 0 || Height <= 0)
            return;
        _cache = Bitmap.CreateBitmap(Width, Height, Bitmap.Config.Argb8888);
        Draw(new Canvas(_cache));
    }
    public Bitmap DrawingCache
    {
        get
        {
            if (_cache == null && _cacheEnabled)
                BuildDrawingCache(false);
            return _cache;
        }
    }

    /// <summary>
    /// The rect is the translated frame, ignoring scale and not clipped by ancestors; Android clips
    /// it to what the ancestors actually show.
    /// </summary>
    public bool GetGlobalVisibleRect(Rect r)
    {
        var (x, y) = OffsetIn(null);
        r.Set((int)x, (int)y, (int)x + Width, (int)y + Height);
        return IsShown && Width > 0 && Height > 0;
    }

    public void GetLocationOnScreen(int[] location)
    {
        var (x, y) = OffsetIn(null);
        location[0] = (int)x;
        location[1] = (int)y;
    }

    /// <summary>This view's origin in the coordinates of <paramref name="ancestor"/> (null: the window).</summary>
    internal (float, float) OffsetIn(View ancestor)
    {
        float x = 0, y = 0;
        for (var v = this; v != null && v != ancestor; v = v.ParentGroup)
        {
            x += v.TranslationX;
            y += v.TranslationY;
        }
        return (x, y);
    }

    internal void Measure(int w, int h)
    {
        if (w != Width || h != Height)
        {
            int ow = Width, oh = Height;
            Width = w;
            Height = h;
            OnSizeChanged(w, h, ow, oh);
        }
        foreach (var kid in Kids.ToList())
            if (kid._visibility != ViewStates.Gone)
                kid.Measure(Dimension(kid.LayoutWidth, w), Dimension(kid.LayoutHeight, h));
    }

    static int Dimension(string spec, int parent)
    {
        var m = Regex.Match(spec ?? "", @"^([\d.]+)(dp|dip|sp|px)$");
        if (!m.Success)
            return parent;
        var value = float.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
        if (value == 0)
            return parent; // 0dp goes with a weight or constraints: the space it is given
        // sp is scaled by Density like dp here; Android scales sp by ScaledDensity, which follows
        // the user's font size setting.
        return (int)(m.Groups[2].Value == "px" ? value : value * Device.Metrics.Density);
    }

    internal void DispatchGlobalLayout()
    {
        foreach (var v in Descendants(true).ToList())
            v._observer?.Fire();
    }

    /// <summary>One line for Device.Screen(): type, id, text and state; null for views with neither id nor text.</summary>
    internal string Describe()
    {
        var id = Id == NoId ? null : Device.IdName(Id);
        var text = (this as TextView)?.Text;
        if (this is EditText edit && !string.IsNullOrEmpty(text) && (edit.InputType & InputTypes.TextVariationPassword) == InputTypes.TextVariationPassword)
            text = new string('*', text.Length);
        if (id == null && string.IsNullOrEmpty(text))
            return null;
        var sb = new StringBuilder(GetType().Name);
        if (id != null)
            sb.Append(" #").Append(id);
        if (!string.IsNullOrEmpty(text))
            sb.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
        else if (this is TextView { Hint: { Length: > 0 } hint })
            sb.Append(" hint=\"").Append(hint).Append('"');
        if (!Enabled)
            sb.Append(" disabled");
        if (Selected)
            sb.Append(" selected");
        if (this is CompoundButton { Checked: true })
            sb.Append(" checked");
        if (this is ProgressBar { Indeterminate: false } bar)
            sb.Append(" progress=").Append(bar.Progress).Append('/').Append(bar.Max);
        if (Alpha * FillAlpha < 1)
            sb.Append(" alpha=").Append((Alpha * FillAlpha).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture));
        if (ScaleX != 1)
            sb.Append(" scale=").Append(ScaleX.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture));
        if (this is ImageView { Drawable: BitmapDrawable { Bitmap: { } image } })
            sb.Append(" image=").Append(image.Width).Append('x').Append(image.Height).Append(" drawn x=").Append(DrawnColumns());
        return sb.ToString();
    }

    /// <summary>The columns of the view's frame (px) in which it shows something, drawn as its parent draws it at a tenth of the size.</summary>
    string DrawnColumns()
    {
        using var bitmap = Bitmap.CreateBitmap(Math.Max(1, Width / 10), Math.Max(1, Height / 10), Bitmap.Config.Argb8888);
        var canvas = new Canvas(bitmap);
        canvas.Sk.Scale(0.1f);
        canvas.Concat(Matrix);
        canvas.ClipRect(new RectF(0, 0, Width, Height));
        Draw(canvas);
        canvas.Sk.Dispose();
        var pixels = bitmap.Sk.Pixels;
        var drawn = Enumerable.Range(0, bitmap.Width).Where(x => Enumerable.Range(0, bitmap.Height).Any(y => pixels[y * bitmap.Width + x].Alpha > 0)).ToList();
        return drawn.Count == 0 ? "none" : drawn[0] * 10 + "-" + (drawn[^1] + 1) * 10;
    }

    public interface IOnTouchListener
    {
        bool OnTouch(View v, MotionEvent e);
    }

    public class TouchEventArgs : EventArgs
    {
        public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
        public bool Handled { get; set; }
        public MotionEvent Event { get; }
    }

    public class LongClickEventArgs : EventArgs
    {
        public LongClickEventArgs(bool handled) { Handled = handled; }
        public bool Handled { get; set; }
    }
}

public class ViewGroup : View
{
    internal readonly List<View> Children = new List<View>();

    public ViewGroup(Context context) : base(context) { }
    public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
    public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

    internal override IEnumerable<View> Kids => Children;
    public int ChildCount => Children.Count;
    public View GetChildAt(int index) => index >= 0 && index < Children.Count ? Children[index] : null;
    public void AddView(View child) => AddView(child, -1);

    public virtual void AddView(View child, int index)
    {
        if (child.ParentGroup != null)
            throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
        // An index past the end appends here; Android throws IndexOutOfBoundsException.
        Children.Insert(index < 0 || index > Children.Count ? Children.Count : index, child);
        child.ParentGroup = this;
        Device.LayoutDirty = true;
    }

    public virtual void RemoveView(View view)
    {
        if (Children.Remove(view))
        {
            view.ParentGroup = null;
            Device.LayoutDirty = true;
        }
    }

    public virtual void RemoveAllViews()
    {
        foreach (var child in Children)
            child.ParentGroup = null;
        Children.Clear();
        Device.LayoutDirty = true;
    }

    protected override void DispatchDraw(Canvas canvas)
    {
        // The child's Alpha is not applied to the canvas here; Android draws each child with its
        // alpha.
        foreach (var child in Children.Where(c => c.Visibility == ViewStates.Visible).ToList())
        {
            canvas.Save();
            canvas.Concat(child.Matrix);
            canvas.ClipRect(new RectF(0, 0, child.Width, child.Height));
            child.Draw(canvas);
            canvas.Restore();
        }
    }
}

public class InflateException : Exception
{
    public InflateException(string message) : base(message) { }
}

/// <summary>Builds views from the app's layout XML (Resources/layout/*.xml embedded in the app assembly).</summary>
public class LayoutInflater : Java.Lang.Object
{
    static Dictionary<string, Type> _types;
    static int _assemblies;
    readonly Fragment _owner;

    internal LayoutInflater(Context context, Fragment owner = null)
    {
        Context = context;
        _owner = owner;
    }

    public Context Context { get; }
    public static LayoutInflater From(Context context) => new LayoutInflater(context);
    public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

    public View Inflate(int resource, ViewGroup root, bool attachToRoot)
    {
        var element = Device.Res.Layout(resource);
        if (element.Name.LocalName == "merge")
        {
            if (root == null || !attachToRoot)
                throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
            Children(element, root);
            return root;
        }
        var view = Create(element);
        Children(element, view);
        if (root == null || !attachToRoot)
            return view;
        root.AddView(view);
        return root;
    }

    void Children(XElement element, View parent)
    {
        foreach (var child in element.Elements())
        {
            var name = child.Name.LocalName;
            if (name == "requestFocus" || name == "tag")
                continue;
            var group = parent as ViewGroup ?? throw new InflateException(parent.GetType().Name + " cannot hold child views");
            if (name == "include")
                Include(child, group);
            else if (name == "fragment")
                group.AddView(Fragment(child, group));
            else
            {
                var view = Create(child);
                Children(child, view);
                group.AddView(view);
            }
        }
    }

    void Include(XElement include, ViewGroup parent)
    {
        var element = Device.Res.Layout(Device.Res.Ref((string)include.Attribute("layout")));
        if (element.Name.LocalName == "merge")
        {
            Children(element, parent);
            return;
        }
        var view = Create(element);
        Children(element, view);
        var a = new XmlAttrs(include);
        if (a["id"] != null)
            view.Id = Device.Res.Ref(a["id"]);
        if (a["visibility"] != null)
            view.Visibility = a["visibility"] == "gone" ? ViewStates.Gone : a["visibility"] == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
        parent.AddView(view);
    }

    View Create(XElement element)
    {
        var name = element.Name.LocalName == "view" ? (string)element.Attribute("class") : element.Name.LocalName;
        var type = (name.Contains('.') ? FindType(name, typeof(View)) : FindType("Android.Widget." + name, typeof(View)) ?? FindType("Android.Views." + name, typeof(View)))
            ?? throw new InflateException("Unknown view class " + name);
        var ctor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) })
            ?? throw new InflateException(type.FullName + " has no (Context, IAttributeSet) constructor");
        try
        {
            return (View)ctor.Invoke(new object[] { Context, new XmlAttrs(element) });
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            throw;
        }
    }

    View Fragment(XElement element, ViewGroup parent)
    {
        var a = new XmlAttrs(element);
        var name = a["name"] ?? (string)element.Attribute("class");
        var id = Device.Res.Ref(a["id"]);
        var manager = _owner != null ? _owner.ChildFragmentManager
            : (Context as FragmentActivity)?.SupportFragmentManager ?? throw new InflateException("<fragment> needs a FragmentActivity");
        var fragment = (id != 0 ? manager.FindFragmentById(id) : null) is Fragment f && f.View == null ? f
            : (Fragment)Activator.CreateInstance(FindType(name, typeof(Fragment)) ?? throw new InflateException("Unknown fragment class " + name));
        var view = manager.AddFromLayout(fragment, id, a["tag"], parent) ?? throw new InflateException("Fragment " + name + " did not create a view");
        if (view.Id == View.NoId)
            view.Id = id;
        return view;
    }

    /// <summary>A View or Fragment class of any loaded assembly by full name, compared without case
    /// (so Java-style lower-case package names match C# namespaces).</summary>
    internal static Type FindType(string name, Type baseType)
    {
        var assemblies = AppDomain.CurrentDomain.GetAssemblies();
        if (_types == null || assemblies.Length != _assemblies)
        {
            _assemblies = assemblies.Length;
            _types = new Dictionary<string, Type>();
            foreach (var asm in assemblies.Where(a => !a.IsDynamic))
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types.Where(t => typeof(View).IsAssignableFrom(t) || typeof(Fragment).IsAssignableFrom(t)))
                    _types.TryAdd(t.FullName.ToLowerInvariant(), t);
            }
        }
        return _types.TryGetValue(name.ToLowerInvariant(), out var type) && baseType.IsAssignableFrom(type) ? type : null;
    }
}

public enum MotionEventActions
{
    Down = 0, Up = 1, Move = 2, Cancel = 3, Outside = 4, PointerDown = 5, PointerUp = 6,
    Mask = 0xff, PointerIndexMask = 0xff00, PointerIndexShift = 8, Pointer2Down = 0x105, Pointer2Up = 0x106
}

public sealed class MotionEvent : Java.Lang.Object
{
    readonly float[] _x, _y;

    internal MotionEvent(long downTime, long eventTime, MotionEventActions action, float[] x, float[] y)
    {
        DownTime = downTime;
        EventTime = eventTime;
        Action = action;
        _x = x;
        _y = y;
    }

    public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) =>
        new MotionEvent(downTime, eventTime, action, new[] { x }, new[] { y });
    public static MotionEvent Obtain(MotionEvent other) =>
        new MotionEvent(other.DownTime, other.EventTime, other.Action, (float[])other._x.Clone(), (float[])other._y.Clone());

    public MotionEventActions Action { get; }
    public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;
    public int ActionIndex => ((int)Action & 0xff00) >> 8;
    public long DownTime { get; }
    public long EventTime { get; }
    public int PointerCount => _x.Length;
    public float GetX() => _x[0];
    public float GetY() => _y[0];
    public float GetX(int pointerIndex) => _x[pointerIndex];
    public float GetY(int pointerIndex) => _y[pointerIndex];
    public void Recycle() { }

    public void OffsetLocation(float deltaX, float deltaY)
    {
        for (var i = 0; i < _x.Length; i++)
        {
            _x[i] += deltaX;
            _y[i] += deltaY;
        }
    }

    /// <summary>A copy in the coordinates of <paramref name="to"/> for an event given in those of <paramref name="from"/>.</summary>
    internal MotionEvent Offset(View from, View to)
    {
        var copy = Obtain(this);
        var (dx, dy) = from.OffsetIn(to);
        copy.OffsetLocation(dx, dy);
        return copy;
    }
}

public class GestureDetector : Java.Lang.Object
{
    readonly IOnGestureListener _listener;
    readonly IOnDoubleTapListener _doubleTap;
    MotionEvent _down, _previousUp;
    bool _doubleTapping, _scrolling;
    float _lastX, _lastY;

    public GestureDetector(Context context, IOnGestureListener listener)
    {
        _listener = listener;
        _doubleTap = listener as IOnDoubleTapListener;
    }


    public bool OnTouchEvent(MotionEvent e)
    {
        var handled = false;
        // OnFling, OnShowPress and OnSingleTapConfirmed are never called by this detector, though
        // Android's calls each of them.
        switch (e.ActionMasked)
        {
            case MotionEventActions.Down:
                // The slops are fixed pixel counts here: 100 for a double tap and 24 for a scroll.
                // Android scales its slops by screen density.
                if (_doubleTap != null && _down != null && _previousUp != null && e.EventTime - _previousUp.EventTime <= 300 && e.EventTime - _previousUp.EventTime >= 40
                    && Math.Abs(e.GetX() - _down.GetX()) < 100 && Math.Abs(e.GetY() - _down.GetY()) < 100)
                {
                    _doubleTapping = true;
                    handled |= _doubleTap.OnDoubleTap(_down);
                    handled |= _doubleTap.OnDoubleTapEvent(e);
                }
                _down = e;
                _lastX = e.GetX();
                _lastY = e.GetY();
                _scrolling = false;
                handled |= _listener.OnDown(e);
                break;
            case MotionEventActions.PointerDown:
                _doubleTapping = false;
                _scrolling = true;
                break;
            case MotionEventActions.Move:
                if (_down == null)
                    break;
                if (_doubleTapping)
                    handled |= _doubleTap.OnDoubleTapEvent(e);
                else if (_scrolling || Math.Abs(e.GetX() - _down.GetX()) > 24 || Math.Abs(e.GetY() - _down.GetY()) > 24)
                {
                    _scrolling = true;
                    handled = _listener.OnScroll(_down, e, _lastX - e.GetX(), _lastY - e.GetY());
                    _lastX = e.GetX();
                    _lastY = e.GetY();
                }
                break;
            case MotionEventActions.Up:
                if (_down == null)
                    break;
                // Long press is reported only at Up, after 500 ms; Android reports it during the
                // hold.
                if (_doubleTapping)
                    handled |= _doubleTap.OnDoubleTapEvent(e);
                else if (!_scrolling && e.EventTime - _down.EventTime >= 500)
                    _listener.OnLongPress(_down);
                else if (!_scrolling)
                    handled = _listener.OnSingleTapUp(e);
                _previousUp = e;
                _doubleTapping = false;
                break;
            case MotionEventActions.Cancel:
                _doubleTapping = false;
                break;
        }
        return handled;
    }

    public interface IOnGestureListener
    {
        bool OnDown(MotionEvent e);
        bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
        void OnLongPress(MotionEvent e);
        bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
        void OnShowPress(MotionEvent e);
        bool OnSingleTapUp(MotionEvent e);
    }

    public interface IOnDoubleTapListener
    {
        bool OnDoubleTap(MotionEvent e);
        bool OnDoubleTapEvent(MotionEvent e);
        bool OnSingleTapConfirmed(MotionEvent e);
    }
}

public class ScaleGestureDetector : Java.Lang.Object
{
    readonly IOnScaleGestureListener _listener;
    float _previousSpan, _currentSpan;

    public ScaleGestureDetector(Context context, IOnScaleGestureListener listener) { _listener = listener; }

    public bool IsInProgress { get; private set; }
    public float ScaleFactor => _previousSpan > 0 ? _currentSpan / _previousSpan : 1;
    public float FocusX { get; private set; }
    public float FocusY { get; private set; }

    public bool OnTouchEvent(MotionEvent e)
    {
        var action = e.ActionMasked;
        if (action == MotionEventActions.Up || action == MotionEventActions.Cancel || action == MotionEventActions.PointerUp)
        {
            if (IsInProgress)
                _listener.OnScaleEnd(this);
            IsInProgress = false;
            return true;
        }
        if (e.PointerCount < 2)
            return true;
        // Only the first two pointers count here; Android averages focus and span over every
        // pointer that is down.
        FocusX = (e.GetX(0) + e.GetX(1)) / 2;
        FocusY = (e.GetY(0) + e.GetY(1)) / 2;
        var span = (float)Math.Sqrt(Math.Pow(e.GetX(1) - e.GetX(0), 2) + Math.Pow(e.GetY(1) - e.GetY(0), 2));
        if (action == MotionEventActions.PointerDown || !IsInProgress)
        {
            _previousSpan = _currentSpan = span;
            IsInProgress = _listener.OnScaleBegin(this);
        }
        else if (action == MotionEventActions.Move)
        {
            _currentSpan = span;
            if (_listener.OnScale(this))
                _previousSpan = _currentSpan;
        }
        return true;
    }

    public interface IOnScaleGestureListener
    {
        bool OnScale(ScaleGestureDetector detector);
        bool OnScaleBegin(ScaleGestureDetector detector);
        void OnScaleEnd(ScaleGestureDetector detector);
    }

    public class SimpleOnScaleGestureListener : Java.Lang.Object, IOnScaleGestureListener
    {
        public virtual bool OnScale(ScaleGestureDetector detector) => false;
        public virtual bool OnScaleBegin(ScaleGestureDetector detector) => true;
        public virtual void OnScaleEnd(ScaleGestureDetector detector) { }
    }
}

public sealed class ViewTreeObserver : Java.Lang.Object
{
    readonly List<IOnGlobalLayoutListener> _listeners = new List<IOnGlobalLayoutListener>();
    public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => _listeners.Add(listener);
    public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => _listeners.Remove(listener);

    internal void Fire()
    {
        foreach (var l in _listeners.ToList())
            l.OnGlobalLayout();
    }

    public interface IOnGlobalLayoutListener
    {
        void OnGlobalLayout();
    }
}
