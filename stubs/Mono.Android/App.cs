// Stand-in for Android.App: Application, Activity (lifecycle driven by the device), Dialog and the manifest
// attributes the device reads (launcher, launch mode, intent filters).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Testing;
using Android.Views;
using Android.Widget;

namespace Android.App;

public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

[AttributeUsage(AttributeTargets.Class)]
public sealed class ApplicationAttribute : Attribute
{
    public string Icon { get; set; }
    public string RoundIcon { get; set; }
    public string Label { get; set; }
    public string Theme { get; set; }
    public bool LargeHeap { get; set; }
    public bool HardwareAccelerated { get; set; }
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class ActivityAttribute : Attribute
{
    public bool MainLauncher { get; set; }
    public string Label { get; set; }
    public string Icon { get; set; }
    public string RoundIcon { get; set; }
    public string Theme { get; set; }
    public bool ResizeableActivity { get; set; }
    public LaunchMode LaunchMode { get; set; }
    public SoftInput WindowSoftInputMode { get; set; }
    public ConfigChanges ConfigurationChanges { get; set; }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class IntentFilterAttribute : Attribute
{
    public IntentFilterAttribute(string[] actions) { Actions = actions; }
    public string[] Actions { get; }
    public string[] Categories { get; set; }
    public string DataScheme { get; set; }
    public string DataHost { get; set; }
    public string DataPath { get; set; }
    public string DataPathPrefix { get; set; }
    public bool AutoVerify { get; set; }
}

public class Application : ContextWrapper
{
    public Application() { }
    protected Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    public virtual void OnCreate() { }
}

public class Activity : ContextThemeWrapper
{
    internal enum ActState { Initial, Created, Started, Resumed, Destroyed }

    internal ActState State;
    internal Activity Caller;
    internal int RequestCode = -1;
    internal Result ResultCode = Result.Canceled;
    internal Intent ResultData;
    internal readonly List<(int, Result, Intent)> PendingResults = new List<(int, Result, Intent)>();
    internal FrameLayout Decor;
    bool _postCreated, _stopped;

    public Activity() { }
    protected Activity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

    public Intent Intent { get; set; }
    public Application Application => Device.Application;
    public bool IsFinishing { get; internal set; }
    public bool IsDestroyed => State == ActState.Destroyed;
    internal bool HasWindowFocus;
    public bool IsTaskRoot => Device.Stack.FirstOrDefault() == this;
    public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;
    public LayoutInflater LayoutInflater => new LayoutInflater(this);

    protected virtual void OnCreate(Bundle savedInstanceState) { }
    protected virtual void OnPostCreate(Bundle savedInstanceState) { }
    protected virtual void OnStart() { }
    protected virtual void OnRestart() { }
    protected virtual void OnResume() { }
    protected virtual void OnPause() { }
    protected virtual void OnStop() { }
    protected virtual void OnDestroy() { }
    protected virtual void OnNewIntent(Intent intent) { }
    protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
    public virtual void OnWindowFocusChanged(bool hasFocus) { }
    public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }
    public virtual void OnUserInteraction() { }
    public virtual void OnConfigurationChanged(Configuration newConfig) { }

    /// <summary>Android 12+: the launcher activity at the root goes to the background instead of finishing.</summary>
    public virtual void OnBackPressed()
    {
        if (IsTaskRoot && Intent?.HasCategory(Intent.CategoryLauncher) == true)
            MoveTaskToBack(false);
        else
            Finish();
    }

    public virtual void SetContentView(int layoutResID)
    {
        EnsureDecor().RemoveAllViews();
        LayoutInflater.Inflate(layoutResID, Decor, true);
    }

    public virtual void SetContentView(View view)
    {
        EnsureDecor().RemoveAllViews();
        Decor.AddView(view);
    }

    FrameLayout EnsureDecor() => Decor ??= new FrameLayout(this) { Id = Android.Resource.Id.Content, IsWindowRoot = true };

    public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
    public View FindViewById(int id) => Decor?.FindViewById(id);

    public override void StartActivity(Intent intent) => Device.StartActivity(this, intent, -1);
    public void StartActivityForResult(Intent intent, int requestCode) => Device.StartActivity(this, intent, requestCode);
    public void SetResult(Result resultCode) => SetResult(resultCode, null);
    public void SetResult(Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }
    public virtual void Finish() => Device.Finish(this);

    public void FinishActivity(int requestCode)
    {
        foreach (var a in Device.Stack.Where(a => a.Caller == this && a.RequestCode == requestCode).ToList())
            a.Finish();
    }

    /// <summary>
    /// nonRoot is ignored here: the task always goes to the background and true is returned.
    /// Android, given false, does so only when the activity is its task's root, and otherwise
    /// returns false.
    /// </summary>
    public bool MoveTaskToBack(bool nonRoot)
    {
        Device.GoBackground();
        return true;
    }

    /// <summary>Runs at once on the UI thread, else posts to it.</summary>
    public void RunOnUiThread(Action action)
    {
        if (Device.IsUiThread)
            action();
        else
            Device.Post(action);
    }

    // ---- driven by the device, in Android's order

    internal virtual void DispatchFragments(int state) { }

    internal void PerformCreate()
    {
        State = ActState.Created;
        // savedInstanceState is always null in this stub, here and for OnPostCreate, while Android
        // passes the saved state Bundle when it recreates an activity.
        OnCreate(null);
        DispatchFragments(1);
    }

    internal void PerformStart()
    {
        if (_stopped)
            OnRestart();
        DispatchFragments(2);
        OnStart();
        State = ActState.Started;
        DispatchFragments(3);
        Device.ActivityStarted(true);
        if (!_postCreated)
        {
            _postCreated = true;
            OnPostCreate(null);
        }
    }

    internal void PerformResume()
    {
        foreach (var (code, result, data) in PendingResults.ToList())
        {
            PendingResults.RemoveAt(0);
            OnActivityResult(code, result, data);
        }
        OnResume();
        State = ActState.Resumed;
        DispatchFragments(4);
    }

    internal void PerformPause()
    {
        DispatchFragments(3);
        OnPause();
        State = ActState.Started;
    }

    internal void PerformStop()
    {
        DispatchFragments(2);
        OnStop();
        State = ActState.Created;
        _stopped = true;
        Device.ActivityStarted(false);
    }

    internal void PerformDestroy()
    {
        DispatchFragments(0);
        OnDestroy();
        State = ActState.Destroyed;
        foreach (var d in Device.Dialogs.Where(d => d.Owner == this).ToList())
            d.Dismiss();
        if (Decor != null)
            Decor.IsWindowRoot = false;
    }

    internal void NewIntent(Intent intent) => OnNewIntent(intent);

    internal virtual void DispatchConfigurationChanged(Configuration config) => OnConfigurationChanged(config);
}

/// <summary>A window over its activity; the device lists it on the screen while it shows.</summary>
public class Dialog : Java.Lang.Object, IDialogInterface
{
    internal readonly FrameLayout Root;
    internal Activity Owner;
    internal AndroidX.Fragment.App.DialogFragment Fragment;

    public Dialog(Context context) : this(context, 0) { }
    /// <summary>
    /// themeResId is ignored here, while Android builds the dialog's context with that theme.
    /// </summary>
    public Dialog(Context context, int themeResId)
    {
        Context = context;
        Root = new FrameLayout(context);
    }

    public Context Context { get; }
    public bool IsShowing { get; private set; }
    internal bool Cancelable { get; private set; } = true;
    public event EventHandler DismissEvent;

    public void SetCancelable(bool flag) => Cancelable = flag;
    /// <summary>
    /// Empty in this stub, unlike Android, where it sets whether a touch outside the window cancels
    /// the dialog.
    /// </summary>
    public void SetCanceledOnTouchOutside(bool cancel) { }
    public void SetContentView(int layoutResID)
    {
        Root.RemoveAllViews();
        new LayoutInflater(Context).Inflate(layoutResID, Root, true);
    }
    public void SetContentView(View view)
    {
        Root.RemoveAllViews();
        view.ParentGroup?.RemoveView(view);
        Root.AddView(view);
    }
    public T FindViewById<T>(int id) where T : View => (T)Root.FindViewById(id);

    public virtual void Show()
    {
        if (IsShowing)
            return;
        IsShowing = true;
        Owner = Context as Activity ?? Device.Top;
        Root.IsWindowRoot = true;
        Device.Dialogs.Add(this);
        Device.LayoutDirty = true;
    }

    public virtual void Dismiss()
    {
        if (!IsShowing)
            return;
        IsShowing = false;
        Root.IsWindowRoot = false;
        Device.Dialogs.Remove(this);
        DismissEvent?.Invoke(this, EventArgs.Empty);
        Fragment?.OnDismiss(this);
    }

    public void Cancel()
    {
        Fragment?.OnCancel(this);
        Dismiss();
    }

    internal void Hide()
    {
        if (!IsShowing)
            return;
        IsShowing = false;
        Root.IsWindowRoot = false;
        Device.Dialogs.Remove(this);
    }
}
