// Stand-in for Android.Content: Context, Intent (action and category names are const strings).
using System;
using System.Collections.Generic;
using System.IO;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Testing;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Content;

public abstract class Context : Java.Lang.Object
{
    public const string LayoutInflaterService = "layout_inflater";
    public const string InputMethodService = "input_method";
    protected Context() { }
    protected Context(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

    public virtual Android.Content.Res.Resources Resources => Device.Res.Resources;
    public virtual Context ApplicationContext => Device.Application;
    public virtual string PackageName => Device.PackageName;
    /// <summary>
    /// Here this is always a folder under the app's cache directory, created on first read; Android
    /// can return null when external storage is unavailable.
    /// </summary>
    public virtual Java.IO.File ExternalCacheDir => Dir(System.IO.Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, "external"));

    /// <summary>
    /// Only these two names give a service in this stub, each call a new object; other names, which
    /// Android maps to its system services, give null.
    /// </summary>
    public virtual Java.Lang.Object GetSystemService(string name) => name switch
    {
        LayoutInflaterService => new LayoutInflater(this),
        InputMethodService => new InputMethodManager(),
        _ => null
    };

    /// <summary>
    /// A null theme is passed here, while Android's Context.GetDrawable and GetColor use the
    /// context's own theme.
    /// </summary>
    public Drawable GetDrawable(int id) => Resources.GetDrawable(id, null);
    public string GetString(int id) => Resources.GetString(id);
    public Color GetColor(int id) => Resources.GetColor(id, null);
    public virtual void StartActivity(Intent intent) => Device.StartActivity(null, intent, -1);

    static Java.IO.File Dir(string path)
    {
        Directory.CreateDirectory(path);
        return new Java.IO.File(path);
    }
}

public class ContextWrapper : Context
{
    public ContextWrapper() { }
    protected ContextWrapper(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
}

public interface IDialogInterface
{
    void Cancel();
    void Dismiss();
}

[Flags]
public enum ActivityFlags { NewTask = 0x10000000, SingleTop = 0x20000000, ClearTop = 0x04000000, ClearTask = 0x00008000, NoHistory = 0x40000000 }

public class Intent : Java.Lang.Object, Android.OS.IParcelable
{
    public const string ActionMain = "android.intent.action.MAIN";
    public const string ActionView = "android.intent.action.VIEW";
    public const string ActionSend = "android.intent.action.SEND";
    public const string ActionChooser = "android.intent.action.CHOOSER";
    public const string CategoryDefault = "android.intent.category.DEFAULT";
    public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
    public const string CategoryLauncher = "android.intent.category.LAUNCHER";
    public const string ExtraText = "android.intent.extra.TEXT";
    public const string ExtraStream = "android.intent.extra.STREAM";
    public const string ExtraIntent = "android.intent.extra.INTENT";
    public const string ExtraTitle = "android.intent.extra.TITLE";

    readonly HashSet<string> _categories = new HashSet<string>();
    Android.OS.Bundle _extras;

    public Intent() { }
    public Intent(string action) { Action = action; }
    public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
    public Intent(Context packageContext, Type type) { Component = type; }

    /// <summary>The activity class this intent names (explicit intent); null when implicit.</summary>
    public Type Component { get; set; }
    public string Action { get; set; }
    public Android.Net.Uri Data { get; set; }
    public string DataString => Data?.ToString();
    public string Type { get; set; }
    public ActivityFlags Flags { get; set; }
    public Android.OS.Bundle Extras => _extras == null ? null : new Android.OS.Bundle(_extras);

    public Intent SetType(string type) { Type = type; return this; }
    public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
    public Intent AddCategory(string category) { _categories.Add(category); return this; }
    public bool HasCategory(string category) => _categories.Contains(category);
    public bool HasExtra(string name) => _extras?.ContainsKey(name) ?? false;

    Android.OS.Bundle X => _extras ??= new Android.OS.Bundle();
    public Intent PutExtras(Android.OS.Bundle extras) { X.PutAll(extras); return this; }
    public Intent PutExtra(string name, string value) { X.PutString(name, value); return this; }
    public Intent PutExtra(string name, int value) { X.PutInt(name, value); return this; }
    public Intent PutExtra(string name, bool value) { X.PutBoolean(name, value); return this; }
    public Intent PutExtra(string name, Android.OS.IParcelable value) { X.PutParcelable(name, value); return this; }
    public string GetStringExtra(string name) => _extras?.GetString(name);
    public int GetIntExtra(string name, int defaultValue) => _extras?.GetInt(name, defaultValue) ?? defaultValue;
    public bool GetBooleanExtra(string name, bool defaultValue) => _extras?.GetBoolean(name, defaultValue) ?? defaultValue;
    public Java.Lang.Object GetParcelableExtra(string name) => _extras?.GetParcelable(name);

    public static Intent CreateChooser(Intent target, string title)
    {
        var chooser = new Intent(ActionChooser).PutExtra(ExtraIntent, target);
        if (title != null)
            chooser.PutExtra(ExtraTitle, title);
        return chooser;
    }

    public override string ToString() =>
        $"Intent {{ act={Action} dat={Data} typ={Type} cmp={Component?.Name} extras={_extras} }}";
}
