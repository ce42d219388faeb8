// Stand-in for the Android device itself: the one UI thread and its queue, the app's resources, the
// activity task, configuration, and the input a host injects (taps, text, back, links). See README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Lifecycle;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace Android.Testing;

/// <summary>The device the app runs on, driven by a host program or UI tests.</summary>
public static class Device
{
    sealed class Item { public long Due, Seq; public Action Action; public object Owner; }

    static readonly object Sync = new object();
    static readonly List<Item> Items = new List<Item>();
    static readonly Stopwatch Clock = Stopwatch.StartNew();
    static readonly List<Exception> ErrorList = new List<Exception>();
    static readonly SynchronizationContext UiContext = new UiSync();
    static readonly Thread Ui;
    static bool _busy, _landscape, _tablet, _appliedTablet;
    static long _seq, _posts;
    static int _started;
    static View _touchTarget;
    static long _inputEnd;

    internal static readonly List<Activity> Stack = new List<Activity>();
    internal static readonly List<Dialog> Dialogs = new List<Dialog>();
    internal static readonly Configuration Config = new Configuration();
    internal static readonly DisplayMetrics Metrics = new DisplayMetrics();
    internal static ResTable Res;
    internal static string PackageName = "app";
    internal static bool LayoutDirty;
    internal static bool InForeground = true;

    static Device()
    {
        ApplyConfiguration();
        Ui = new Thread(Loop) { IsBackground = true, Name = "UI" };
        Ui.Start();
        Xamarin.Essentials.MainThread.Dispatcher = a => { if (IsUiThread) a(); else Post(a); };
    }

    internal static long Now => Clock.ElapsedMilliseconds + 1000;
    internal static bool IsUiThread => Thread.CurrentThread == Ui;
    internal static Activity Top => Stack.LastOrDefault();

    // ---- state the host reads

    public static Application Application { get; private set; }
    public static Activity CurrentActivity => Run(() => Top);
    public static bool IsInForeground => InForeground;
    /// <summary>Exceptions thrown by UI-thread work (an Android app would have crashed).</summary>
    public static IReadOnlyList<Exception> Errors { get { lock (ErrorList) return ErrorList.ToList(); } }
    /// <summary>The intent a share sheet got last (the chooser's target, or an ACTION_SEND).</summary>
    public static Intent LastSharedIntent { get; private set; }
    /// <summary>The last http(s) URL the app opened in the browser (a VIEW intent no activity of the app takes).</summary>
    public static string LastBrowserUrl { get; private set; }
    /// <summary>The last intent that left the app (browser, share sheet, anything no activity of the app takes).</summary>
    public static Intent LastIntent { get; private set; }
    public static bool Landscape => Config.Orientation == Orientation.Landscape;

    /// <summary>Large screen (smallest width 800dp) instead of a phone (360dp).</summary>
    public static bool Tablet
    {
        get => _tablet;
        set
        {
            _tablet = value;
            if (!IsUiThread)
                Act(() => { });
        }
    }

    // ---- start

    /// <summary>Starts the app in <paramref name="app"/>: its Application subclass, then the launcher activity.</summary>
    public static void Start(Assembly app) =>
        Start(app.GetTypes().Where(t => typeof(Application).IsAssignableFrom(t) && !t.IsAbstract)
            .OrderByDescending(t => t.IsDefined(typeof(ApplicationAttribute))).First());

    public static void Start(Type applicationType)
    {
        Run(() =>
        {
            var asm = applicationType.Assembly;
            LoadReferences(asm, new HashSet<string>());
            Res = new ResTable(asm, applicationType.Namespace);
            PackageName = asm.GetName().Name.ToLowerInvariant();
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var ctor = applicationType.GetConstructor(flags, null, new[] { typeof(IntPtr), typeof(JniHandleOwnership) }, null);
            Application = (Application)(ctor != null
                ? ctor.Invoke(new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer })
                : Activator.CreateInstance(applicationType, true));
            Application.OnCreate();
            var launcher = asm.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("No activity with MainLauncher = true");
            Launch(null, new Intent(Intent.ActionMain) { Component = launcher }.AddCategory(Intent.CategoryLauncher), -1);
        });
        WaitIdle();
    }

    static void LoadReferences(Assembly asm, HashSet<string> seen)
    {
        foreach (var name in asm.GetReferencedAssemblies())
        {
            if (!seen.Add(name.Name) || name.Name.StartsWith("System") || name.Name.StartsWith("Microsoft.") || name.Name == "netstandard")
                continue;
            try { LoadReferences(Assembly.Load(name), seen); } catch (Exception) { }
        }
    }

    // ---- the UI thread

    public static void Post(Action action) => Post(action, 0, null);

    internal static void Post(Action action, long delayMillis, object owner)
    {
        lock (Sync)
        {
            Items.Add(new Item { Due = Now + Math.Max(0, delayMillis), Seq = ++_seq, Action = action, Owner = owner });
            _posts++;
            Monitor.PulseAll(Sync);
        }
    }

    internal static void RemovePosted(object owner, Action action)
    {
        lock (Sync)
            Items.RemoveAll(i => i.Owner == owner && (action == null || i.Action == action));
    }

    /// <summary>Runs <paramref name="action"/> on the UI thread and waits for it.</summary>
    public static void Run(Action action) => Run<object>(() => { action(); return null; });

    public static T Run<T>(Func<T> func)
    {
        if (IsUiThread)
            return func();
        T result = default;
        Exception error = null;
        using (var done = new ManualResetEventSlim())
        {
            Post(() => { try { result = func(); } catch (Exception e) { error = e; } finally { done.Set(); } });
            done.Wait();
        }
        if (error != null)
            ExceptionDispatchInfo.Capture(error).Throw();
        return result;
    }

    static bool Idle => !_busy && !Items.Any(i => i.Due <= Now);

    /// <summary>Waits until the UI queue is empty and no delayed work is due; with <paramref name="quietMs"/>,
    /// also until nothing was posted for that long (work coming back from background tasks).</summary>
    public static bool WaitIdle(int quietMs = 0, int timeoutMs = 30000)
    {
        if (IsUiThread)
            throw new InvalidOperationException("WaitIdle cannot run on the UI thread");
        var end = Now + timeoutMs;
        while (true)
        {
            long mark;
            lock (Sync)
            {
                while (!Idle)
                {
                    if (Now >= end)
                        return false;
                    Monitor.Wait(Sync, 20);
                }
                mark = _posts;
            }
            if (quietMs <= 0)
                return true;
            Thread.Sleep(quietMs);
            lock (Sync)
                if (_posts == mark && Idle)
                    return true;
            if (Now >= end)
                return false;
        }
    }

    /// <summary>Waits until <paramref name="condition"/> (checked on the UI thread when idle) holds.</summary>
    public static bool WaitFor(Func<bool> condition, int timeoutMs = 30000)
    {
        var end = Now + timeoutMs;
        while (true)
        {
            WaitIdle(0, (int)Math.Max(1, end - Now));
            if (Run(condition))
                return true;
            if (Now >= end)
                return false;
            Thread.Sleep(20);
        }
    }

    static void Loop()
    {
        while (true)
        {
            Action next;
            lock (Sync)
            {
                while ((next = Next()) == null)
                {
                    _busy = false;
                    Monitor.PulseAll(Sync);
                    var wait = Items.Count == 0 ? Timeout.Infinite : (int)Math.Max(1, Items.Min(i => i.Due) - Now);
                    Monitor.Wait(Sync, wait);
                }
                _busy = true;
            }
            Execute(next);
            Execute(AfterItem);
        }
    }

    static Action Next()
    {
        Item first = null;
        var now = Now;
        foreach (var i in Items)
            if (i.Due <= now && (first == null || i.Due < first.Due || (i.Due == first.Due && i.Seq < first.Seq)))
                first = i;
        if (first == null)
            return null;
        Items.Remove(first);
        return first.Action;
    }

    static void Execute(Action action)
    {
        try
        {
            SynchronizationContext.SetSynchronizationContext(UiContext);
            action();
        }
        catch (Exception e)
        {
            lock (ErrorList)
                ErrorList.Add(e);
            Console.Error.WriteLine("[device] unhandled exception on the UI thread: " + e);
        }
    }

    sealed class UiSync : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => Device.Post(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));
        public override SynchronizationContext CreateCopy() => this;
    }

    static void AfterItem()
    {
        for (var i = 0; i < 10; i++)
        {
            ApplyConfiguration();
            if (!LayoutDirty)
                break;
            LayoutDirty = false;
            var roots = Stack.Where(a => a.Decor != null).Select(a => (View)a.Decor)
                .Concat(Dialogs.Select(d => (View)d.Root)).ToList();
            foreach (var root in roots)
                root.Measure(Metrics.WidthPixels, Metrics.HeightPixels);
            foreach (var root in roots)
                root.DispatchGlobalLayout();
        }
        var focused = InForeground && Top?.State == Activity.ActState.Resumed && !Dialogs.Any(d => d.Owner == Top) ? Top : null;
        foreach (var a in Stack.ToList())
            if (a.HasWindowFocus != (a == focused))
            {
                a.HasWindowFocus = a == focused;
                a.OnWindowFocusChanged(a.HasWindowFocus);
            }
    }

    static void ApplyConfiguration()
    {
        var requested = Top?.RequestedOrientation ?? ScreenOrientation.Unspecified;
        var land = requested == ScreenOrientation.Portrait ? false : requested == ScreenOrientation.Landscape || _landscape;
        var orientation = land ? Orientation.Landscape : Orientation.Portrait;
        if (orientation == Config.Orientation && _appliedTablet == _tablet)
            return;
        var first = Config.Orientation == Orientation.Undefined;
        _appliedTablet = _tablet;
        float density = _tablet ? 2f : 3f;
        int small = _tablet ? 1600 : 1080, large = _tablet ? 2560 : 1920;
        Metrics.Density = density;
        Metrics.DensityDpi = (int)(density * 160);
        Metrics.WidthPixels = land ? large : small;
        Metrics.HeightPixels = land ? small : large;
        Config.Orientation = orientation;
        Config.ScreenWidthDp = (int)(Metrics.WidthPixels / density);
        Config.ScreenHeightDp = (int)(Metrics.HeightPixels / density);
        Config.SmallestScreenWidthDp = (int)(small / density);
        Config.ScreenLayout = _tablet ? ScreenLayout.SizeXlarge : ScreenLayout.SizeNormal;
        LayoutDirty = true;
        if (!first)
            foreach (var a in Stack.ToList())
                a.DispatchConfigurationChanged(new Configuration(Config));
    }

    // ---- activities

    internal static void StartActivity(Activity from, Intent intent, int requestCode) =>
        Post(() => Launch(from, intent, requestCode));

    static void Launch(Activity from, Intent intent, int requestCode)
    {
        var type = intent.Component ?? (intent.Component = Resolve(intent));
        if (type == null)
        {
            LeaveApp(intent);
            return;
        }
        var mode = type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode ?? LaunchMode.Multiple;
        var singleTop = mode == LaunchMode.SingleTop || intent.Flags.HasFlag(ActivityFlags.SingleTop);
        if (intent.Flags.HasFlag(ActivityFlags.ClearTask))
            foreach (var a in Stack.AsEnumerable().Reverse().ToList())
                Destroy(a);
        else if (intent.Flags.HasFlag(ActivityFlags.ClearTop) && Stack.LastOrDefault(a => a.GetType() == type) is Activity existing)
        {
            foreach (var a in Stack.SkipWhile(a => a != existing).Skip(1).Reverse().ToList())
                Destroy(a);
        }
        var top = Top;
        if (top != null && singleTop && top.GetType() == type)
        {
            if (top.State == Activity.ActState.Resumed)
                top.PerformPause();
            if (InForeground && top.State == Activity.ActState.Created)
                top.PerformStart();
            top.NewIntent(intent);
            if (InForeground)
                Bring(top);
            return;
        }
        var activity = (Activity)Activator.CreateInstance(type, true);
        activity.Intent = intent;
        activity.Caller = from;
        activity.RequestCode = requestCode;
        if (top?.State == Activity.ActState.Resumed)
            top.PerformPause();
        Stack.Add(activity);
        activity.PerformCreate();
        if (activity.IsFinishing)
            return;
        if (InForeground)
            Bring(activity);
        if (top != null && top.State == Activity.ActState.Started)
            top.PerformStop();
    }

    static Type Resolve(Intent intent)
    {
        if (Res == null)
            return null;
        var types = Res.Assembly.GetTypes().Where(t => typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract);
        if (intent.Action == Intent.ActionMain && intent.HasCategory(Intent.CategoryLauncher))
            return types.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        var uri = intent.Data;
        if (uri == null)
            return null;
        return types.FirstOrDefault(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f =>
            f.Actions.Contains(intent.Action)
            && (f.DataScheme == null || f.DataScheme == uri.Scheme)
            && (f.DataHost == null || string.Equals(f.DataHost, uri.Host, StringComparison.OrdinalIgnoreCase))
            && (f.DataPath == null || f.DataPath == uri.Path)
            && (f.DataPathPrefix == null || (uri.Path ?? "").StartsWith(f.DataPathPrefix))));
    }

    static void LeaveApp(Intent intent)
    {
        LastIntent = intent;
        if (intent.Action == Intent.ActionChooser)
            LastSharedIntent = intent.GetParcelableExtra(Intent.ExtraIntent) as Intent ?? intent;
        else if (intent.Action == Intent.ActionSend)
            LastSharedIntent = intent;
        else if (intent.Action == Intent.ActionView && (intent.Data?.Scheme == "http" || intent.Data?.Scheme == "https"))
        {
            LastBrowserUrl = intent.DataString;
            GoBackground();
        }
    }

    static void Bring(Activity a)
    {
        if (a.State == Activity.ActState.Created)
            a.PerformStart();
        if (a.State == Activity.ActState.Started)
            a.PerformResume();
    }

    static void Destroy(Activity a)
    {
        a.IsFinishing = true;
        Remove(a, false);
    }

    internal static void Finish(Activity a)
    {
        if (a.IsFinishing)
            return;
        a.IsFinishing = true;
        Post(() => Remove(a, true));
    }

    /// <summary>Pause, hand the result to the caller, resume the next one (if asked), stop, destroy: Android's order.</summary>
    static void Remove(Activity a, bool resumeNext)
    {
        if (!Stack.Contains(a))
            return;
        var wasTop = a == Top;
        if (a.State == Activity.ActState.Resumed)
            a.PerformPause();
        Stack.Remove(a);
        if (a.Caller != null && a.RequestCode >= 0 && a.Caller.State != Activity.ActState.Destroyed)
            a.Caller.PendingResults.Add((a.RequestCode, a.ResultCode, a.ResultData));
        if (resumeNext && wasTop && Top != null && InForeground)
            Bring(Top);
        if (a.State == Activity.ActState.Started)
            a.PerformStop();
        if (a.State != Activity.ActState.Destroyed)
            a.PerformDestroy();
    }

    internal static void GoBackground()
    {
        if (!InForeground)
            return;
        InForeground = false;
        var top = Top;
        if (top?.State == Activity.ActState.Resumed)
            top.PerformPause();
        if (top?.State == Activity.ActState.Started)
            top.PerformStop();
    }

    static void GoForeground()
    {
        InForeground = true;
        if (Top != null)
            Bring(Top);
    }

    internal static void ActivityStarted(bool started)
    {
        _started += started ? 1 : -1;
        if (started && _started == 1)
            ProcessLifecycleOwner.Observers.Dispatch(typeof(Lifecycle.Event.OnStartAttribute));
        else if (!started && _started == 0)
            ProcessLifecycleOwner.Observers.Dispatch(typeof(Lifecycle.Event.OnStopAttribute));
    }

    // ---- input

    static void Act(Action action)
    {
        Run(action);
        WaitIdle();
    }

    /// <summary>Touches down and up in the middle of the view, so touch listeners and Click both run.</summary>
    public static void Tap(string idName) => Act(() => Touch(Target(idName), 60));

    public static void LongTap(string idName) => Act(() => Touch(Target(idName), 800));

    public static void DoubleTap(string idName) => Act(() =>
    {
        var v = Target(idName);
        var t = InputStart();
        float x = v.Width / 2f, y = v.Height / 2f;
        Send(v, MotionEvent.Obtain(t, t, MotionEventActions.Down, x, y, 0));
        Send(v, MotionEvent.Obtain(t, t + 50, MotionEventActions.Up, x, y, 0));
        Send(v, MotionEvent.Obtain(t + 150, t + 150, MotionEventActions.Down, x, y, 0));
        Send(v, MotionEvent.Obtain(t + 150, t + 200, MotionEventActions.Up, x, y, 0));
    });

    /// <summary>Two fingers moving apart (<paramref name="scale"/> &gt; 1) or together in the middle of the view.</summary>
    public static void Pinch(string idName, float scale) => Act(() =>
    {
        var v = Target(idName);
        var t = InputStart();
        float cx = v.Width / 2f, cy = v.Height / 2f, d = Math.Max(20, v.Width / 8f);
        MotionEvent Two(MotionEventActions a, long time, float span) =>
            new MotionEvent(t, time, a, new[] { cx - span, cx + span }, new[] { cy, cy });
        Send(v, MotionEvent.Obtain(t, t, MotionEventActions.Down, cx - d, cy, 0));
        Send(v, Two((MotionEventActions)(5 | 1 << 8), t + 10, d));
        for (var i = 1; i <= 5; i++)
            Send(v, Two(MotionEventActions.Move, t + 10 + i * 16, d * (1 + (scale - 1) * i / 5f)));
        Send(v, Two((MotionEventActions)(6 | 1 << 8), t + 120, d * scale));
        Send(v, MotionEvent.Obtain(t, t + 130, MotionEventActions.Up, cx - d * scale, cy, 0));
    });

    /// <summary>Drags a seek bar's thumb to <paramref name="progress"/> in small steps.</summary>
    public static void Slide(string idName, int progress) => Act(() =>
    {
        var bar = Target(idName) as AbsSeekBar ?? throw new InvalidOperationException(idName + " is not a seek bar");
        var t = InputStart();
        float y = bar.Height / 2f, x = bar.ThumbX(bar.Progress), to = bar.ThumbX(progress);
        Send(bar, MotionEvent.Obtain(t, t, MotionEventActions.Down, x, y, 0));
        var steps = Math.Max(1, (int)Math.Ceiling(Math.Abs(to - x) / 30));
        for (var i = 1; i <= steps; i++)
            Send(bar, MotionEvent.Obtain(t, t + i * 16, MotionEventActions.Move, x + (to - x) * i / steps, y, 0));
        Send(bar, MotionEvent.Obtain(t, t + steps * 16 + 16, MotionEventActions.Up, to, y, 0));
    });

    /// <summary>Pull-to-refresh on a SwipeRefreshLayout.</summary>
    public static void Pull(string idName) => Act(() =>
    {
        var v = Target(idName) as AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout
            ?? throw new InvalidOperationException(idName + " is not a SwipeRefreshLayout");
        Top?.OnUserInteraction();
        v.PullToRefresh();
    });

    /// <summary>Replaces the text of the EditText with this id (or the first EditText inside it).</summary>
    public static void Type(string idName, string text) => Act(() =>
    {
        var v = Target(idName);
        var edit = v as EditText ?? v.Descendants().OfType<EditText>().FirstOrDefault()
            ?? throw new InvalidOperationException(idName + " holds no EditText");
        Top?.OnUserInteraction();
        edit.Text = text;
    });

    /// <summary>The back key: cancels the top dialog, else OnBackPressed of the current activity.</summary>
    public static void Back() => Act(() =>
    {
        var top = Top ?? throw new InvalidOperationException("No activity");
        top.OnUserInteraction();
        var dialog = Dialogs.LastOrDefault(d => d.Owner == top);
        if (dialog != null)
        {
            if (dialog.Cancelable)
                dialog.Cancel();
        }
        else
            top.OnBackPressed();
    });

    /// <summary>Opens a link (a VIEW intent) as the browser would: to the app's activity whose intent filter takes it.</summary>
    public static void DeliverLink(string url) => Act(() =>
    {
        var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)).AddCategory(Intent.CategoryBrowsable);
        intent.Component = Resolve(intent) ?? throw new InvalidOperationException("No activity takes " + url);
        InForeground = true;
        Launch(null, intent, -1);
        if (Top != null)
            Bring(Top);
    });

    /// <summary>Home key: the app goes to the background.</summary>
    public static void Background() => Act(GoBackground);

    public static void Foreground() => Act(GoForeground);

    /// <summary>Turns the device between portrait and landscape.</summary>
    public static void Rotate() => Act(() => _landscape = !_landscape);

    /// <summary>Gestures are stamped on an input clock that keeps them a second apart (no double tap across two taps).</summary>
    static long InputStart()
    {
        _inputEnd = Math.Max(Now, _inputEnd + 1000);
        return _inputEnd;
    }

    static void Touch(View v, long duration)
    {
        var t = InputStart();
        float x = v.Width / 2f, y = v.Height / 2f;
        Send(v, MotionEvent.Obtain(t, t, MotionEventActions.Down, x, y, 0));
        Send(v, MotionEvent.Obtain(t, t + duration, MotionEventActions.Up, x, y, 0));
    }

    /// <summary>Sends a touch event (in the view's coordinates) as Android would: a down goes to the view and,
    /// while not consumed, to its parents; the rest of the gesture goes to the view that consumed the down.</summary>
    public static void Send(View view, MotionEvent e)
    {
        if (!IsUiThread)
        {
            Act(() => Send(view, e));
            return;
        }
        if (e.ActionMasked == MotionEventActions.Down)
        {
            if (Top?.Decor != null && view.Root == Top.Decor)
                Top.OnUserInteraction();
            _touchTarget = null;
            for (var v = view; v != null; v = v.Parent)
                if (v.DispatchTouchEvent(e.Offset(view, v)))
                {
                    _touchTarget = v;
                    break;
                }
        }
        else
            _touchTarget?.DispatchTouchEvent(e.Offset(view, _touchTarget));
        _inputEnd = Math.Max(_inputEnd, e.EventTime);
    }

    static View Target(string idName)
    {
        var v = Find(idName) ?? throw new InvalidOperationException("No view " + idName + " on screen");
        if (!v.IsShown)
            throw new InvalidOperationException("View " + idName + " is not shown");
        return v;
    }

    // ---- looking at the screen

    public static string IdName(int id) => Res?.Name(id) is string n && n.StartsWith("id/") ? n.Substring(3) : id == 0 ? null : "0x" + id.ToString("x");

    /// <summary>The view with this id (a name in Resource.Id): in the top dialog first, else in the current activity;
    /// a shown one is preferred.</summary>
    public static View FindView(string idName) => Run(() => Find(idName));

    static View Find(string idName)
    {
        var id = Res.Find("id", idName);
        if (id == 0)
            throw new ArgumentException("Unknown id " + idName);
        var top = Top;
        var roots = Dialogs.Where(d => d.Owner == top).Select(d => (View)d.Root).Reverse().ToList();
        if (top?.Decor != null)
            roots.Add(top.Decor);
        var all = roots.SelectMany(r => r.Descendants(true)).Where(v => v.Id == id).ToList();
        return all.FirstOrDefault(v => v.IsShown) ?? all.FirstOrDefault();
    }

    /// <summary>The current activity's shown views and the dialogs over it, one view a line.</summary>
    public static string Screen() => Run(() =>
    {
        var sb = new StringBuilder();
        var top = Top;
        if (top == null)
            return "(no activity)\n";
        sb.Append("activity ").Append(top.GetType().Name).Append(InForeground ? "" : " (in background)").Append('\n');
        if (top.Decor != null)
            Describe(top.Decor, 1, sb);
        foreach (var d in Dialogs.Where(d => d.Owner == top))
        {
            sb.Append("dialog ").Append(d.Fragment?.GetType().Name ?? d.GetType().Name).Append('\n');
            Describe(d.Root, 1, sb);
        }
        return sb.ToString();
    });

    static void Describe(View v, int depth, StringBuilder sb)
    {
        if (v.Visibility != ViewStates.Visible)
            return;
        var line = v.Describe();
        if (line != null)
        {
            sb.Append(' ', depth * 2).Append(line).Append('\n');
            depth++;
        }
        if (v is ViewGroup g)
            foreach (var child in g.Children.ToList())
                Describe(child, depth, sb);
    }

    /// <summary>The file behind a content:// URI that FileProvider handed out.</summary>
    public static string FileFor(Android.Net.Uri uri) => AndroidX.Core.Content.FileProvider.Files.TryGetValue(uri.ToString(), out var f) ? f : null;
}

/// <summary>The app's resources: ids from its Resource classes, files from its embedded Resources/ folder.</summary>
internal sealed class ResTable
{
    internal readonly Assembly Assembly;
    internal readonly Resources Resources = new Resources();
    readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
    readonly Dictionary<int, string> _names = new Dictionary<int, string>();
    readonly Dictionary<string, string> _files = new Dictionary<string, string>();
    readonly Dictionary<string, string> _values = new Dictionary<string, string>();
    readonly Dictionary<int, XElement> _layouts = new Dictionary<int, XElement>();
    int _next = 0x7f7f0000;

    internal ResTable(Assembly asm, string appNamespace)
    {
        Assembly = asm;
        Add("id/content", Android.Resource.Id.Content);
        foreach (var type in asm.GetTypes().Where(t => t.Name == "Resource" && !t.IsNested).OrderBy(t => t.Namespace == appNamespace ? 0 : 1))
            foreach (var kind in type.GetNestedTypes())
                foreach (var f in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    Add(kind.Name.ToLowerInvariant() + "/" + f.Name, (int)f.GetValue(null));
        foreach (var name in asm.GetManifestResourceNames().Where(n => n.StartsWith("Resources/")).OrderBy(n => n.Count(c => c == '-')))
        {
            var rel = name.Substring("Resources/".Length);
            var slash = rel.IndexOf('/');
            if (slash < 0)
                continue;
            var folder = rel.Substring(0, slash);
            if (folder == "values")
                ReadValues(name);
            else if (!folder.StartsWith("values"))
                _files.TryAdd(folder.Split('-')[0] + "/" + System.IO.Path.GetFileNameWithoutExtension(rel.Substring(slash + 1)), name);
        }
    }

    void Add(string key, int id)
    {
        _ids.TryAdd(key, id);
        _names.TryAdd(id, key);
    }

    void ReadValues(string resourceName)
    {
        using var stream = Assembly.GetManifestResourceStream(resourceName);
        foreach (var e in XDocument.Load(stream).Root.Elements())
            if ((string)e.Attribute("name") is string name)
                _values[e.Name.LocalName + "/" + name] = e.Name.LocalName == "string" ? Unescape(e.Value) : e.Value.Trim();
    }

    static string Unescape(string s)
    {
        s = s.Trim();
        if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"')
            s = s.Substring(1, s.Length - 2);
        else
            s = Regex.Replace(s, @"\s+", " ");
        return Regex.Replace(s, @"\\(.)", m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value == "t" ? "\t" : m.Groups[1].Value);
    }

    internal int Find(string kind, string name) => _ids.TryGetValue(kind + "/" + name, out var id) ? id : 0;

    internal string Name(int id) => _names.TryGetValue(id, out var n) ? n : null;

    /// <summary>The id of "@+id/name" (one that the Resource class lacks gets a new number).</summary>
    internal int Id(string name)
    {
        var id = Find("id", name);
        if (id == 0)
            Add("id/" + name, id = _next++);
        return id;
    }

    /// <summary>Resolves "@kind/name" to its id (0 for anything else).</summary>
    internal int Ref(string value)
    {
        var m = Regex.Match(value ?? "", @"^@\+?(?:android:)?(\w+)/(\w+)$");
        return !m.Success ? 0 : m.Groups[1].Value == "id" ? Id(m.Groups[2].Value) : Find(m.Groups[1].Value, m.Groups[2].Value);
    }

    string Key(int id, params string[] kinds) =>
        Name(id) is string n && kinds.Contains(n.Substring(0, n.IndexOf('/'))) ? n : throw new Resources.NotFoundException(id);

    internal string String(int id) =>
        _values.TryGetValue(Key(id, "string"), out var s) ? s : throw new Resources.NotFoundException("String resource " + Name(id) + " has no text in values/strings.xml");

    /// <summary>A text attribute: "@string/x" or plain text.</summary>
    internal string Text(string value) => value != null && value.StartsWith("@string/") ? String(Ref(value)) : value == null ? null : Unescape(value);

    internal Color Color(int id)
    {
        var key = Key(id, "color");
        var value = _values.TryGetValue(key, out var v) ? v : throw new Resources.NotFoundException("Color " + key + " not in values");
        return value.StartsWith("@") ? Color(Ref(value)) : Android.Graphics.Color.ParseColor(value);
    }

    internal Drawable Drawable(int id)
    {
        var key = Key(id, "drawable", "mipmap", "color");
        if (key.StartsWith("color/"))
            return new ColorDrawable(Color(id));
        if (!_files.TryGetValue(key, out var file))
            throw new Resources.NotFoundException("Drawable " + key + " not in Resources/");
        if (file.EndsWith(".xml"))
            return new Drawable { Name = key };
        using var s = Assembly.GetManifestResourceStream(file);
        return new BitmapDrawable(Resources, BitmapFactory.DecodeStream(s)) { Name = key };
    }

    internal Stream Open(int id) =>
        _files.TryGetValue(Name(id) ?? "", out var file) ? Assembly.GetManifestResourceStream(file) : throw new Resources.NotFoundException(id);

    internal XElement Layout(int id)
    {
        if (_layouts.TryGetValue(id, out var root))
            return root;
        var key = Key(id, "layout");
        if (!_files.TryGetValue(key, out var file))
            throw new Resources.NotFoundException("Layout " + key + " not in Resources/layout");
        using var s = Assembly.GetManifestResourceStream(file);
        return _layouts[id] = XDocument.Load(s).Root;
    }
}

/// <summary>The attributes of one layout element.</summary>
internal sealed class XmlAttrs : IAttributeSet
{
    internal const string AndroidNs = "http://schemas.android.com/apk/res/android";
    internal readonly XElement Element;
    internal XmlAttrs(XElement element) { Element = element; }

    internal string this[string name] => Element.Attribute(XName.Get(name, AndroidNs))?.Value;
    internal string Text(string name) => Device.Res.Text(this[name]);
    internal bool Bool(string name, bool defaultValue) => this[name] is string v ? v == "true" : defaultValue;
    internal float Float(string name, float defaultValue) =>
        float.TryParse(this[name], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var f) ? f : defaultValue;

    IEnumerable<XAttribute> All => Element.Attributes().Where(a => !a.IsNamespaceDeclaration);
    public int AttributeCount => All.Count();
    public string GetAttributeName(int index) => All.ElementAt(index).Name.LocalName;
    public string GetAttributeValue(int index) => All.ElementAt(index).Value;
    public string GetAttributeValue(string namespaceURI, string name) => Element.Attribute(XName.Get(name, namespaceURI ?? ""))?.Value;
    public int GetAttributeResourceValue(string namespaceURI, string attribute, int defaultValue) =>
        Device.Res.Ref(GetAttributeValue(namespaceURI, attribute)) is int id && id != 0 ? id : defaultValue;
    public bool GetAttributeBooleanValue(string namespaceURI, string attribute, bool defaultValue) =>
        GetAttributeValue(namespaceURI, attribute) is string v ? v == "true" : defaultValue;
    public int GetAttributeIntValue(string namespaceURI, string attribute, int defaultValue) =>
        int.TryParse(GetAttributeValue(namespaceURI, attribute), out var i) ? i : defaultValue;
}
