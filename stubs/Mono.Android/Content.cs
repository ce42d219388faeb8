// Stand-in for Android.Content (Context, Intent), Android.Content.PM, Android.Content.Res (Resources read
// from the app assembly's embedded Resources/ files), Android.OS (Bundle, Handler, Looper) and Android.Net.Uri.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Testing;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";
        public const string InputMethodService = "input_method";
        protected Context() { }
        protected Context(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

        public virtual Android.Content.Res.Resources Resources => Device.Res.Resources;
        public virtual Context ApplicationContext => Device.Application;
        public virtual string PackageName => Device.PackageName;
        public virtual Java.IO.File ExternalCacheDir => Dir(System.IO.Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, "external"));
        public virtual Java.IO.File CacheDir => Dir(Xamarin.Essentials.FileSystem.CacheDirectory);
        public virtual Java.IO.File FilesDir => Dir(Xamarin.Essentials.FileSystem.AppDataDirectory);

        public virtual Java.Lang.Object GetSystemService(string name) => name switch
        {
            LayoutInflaterService => new LayoutInflater(this),
            InputMethodService => new InputMethodManager(),
            _ => null
        };

        public Drawable GetDrawable(int id) => Resources.GetDrawable(id, null);
        public string GetString(int id) => Resources.GetString(id);
        public Color GetColor(int id) => Resources.GetColor(id, null);
        public virtual void StartActivity(Intent intent) => Device.StartActivity(null, intent, -1);
        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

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
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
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
        public ICollection<string> Categories => _categories;
        public Android.OS.Bundle Extras => _extras == null ? null : new Android.OS.Bundle(_extras);

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent AddCategory(string category) { _categories.Add(category); return this; }
        public bool HasCategory(string category) => _categories.Contains(category);
        public bool HasExtra(string name) => _extras?.ContainsKey(name) ?? false;

        Android.OS.Bundle X => _extras ??= new Android.OS.Bundle();
        public Intent PutExtras(Android.OS.Bundle extras) { X.PutAll(extras); return this; }
        public Intent PutExtra(string name, string value) { X.PutString(name, value); return this; }
        public Intent PutExtra(string name, int value) { X.PutInt(name, value); return this; }
        public Intent PutExtra(string name, long value) { X.PutLong(name, value); return this; }
        public Intent PutExtra(string name, bool value) { X.PutBoolean(name, value); return this; }
        public Intent PutExtra(string name, Android.OS.IParcelable value) { X.PutParcelable(name, value); return this; }
        public string GetStringExtra(string name) => _extras?.GetString(name);
        public int GetIntExtra(string name, int defaultValue) => _extras?.GetInt(name, defaultValue) ?? defaultValue;
        public long GetLongExtra(string name, long defaultValue) => _extras?.GetLong(name, defaultValue) ?? defaultValue;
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
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    [Flags]
    public enum ConfigChanges { Locale = 0x4, Keyboard = 0x10, KeyboardHidden = 0x20, Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800 }

    public enum Permission { Denied = -1, Granted = 0 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, User = 2, Sensor = 4 }
}

namespace Android.Content.Res
{
    public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2 }

    [Flags]
    public enum ScreenLayout { SizeMask = 0xf, SizeSmall = 1, SizeNormal = 2, SizeLarge = 3, SizeXlarge = 4 }

    public class Configuration : Java.Lang.Object
    {
        public Configuration() { }
        public Configuration(Configuration o)
        {
            Orientation = o.Orientation; ScreenWidthDp = o.ScreenWidthDp; ScreenHeightDp = o.ScreenHeightDp;
            SmallestScreenWidthDp = o.SmallestScreenWidthDp; DensityDpi = o.DensityDpi; ScreenLayout = o.ScreenLayout;
        }
        public Orientation Orientation { get; set; }
        public int ScreenWidthDp { get; set; }
        public int ScreenHeightDp { get; set; }
        public int SmallestScreenWidthDp { get; set; }
        public int DensityDpi { get; set; }
        public ScreenLayout ScreenLayout { get; set; }
    }

    /// <summary>Strings, colours, drawables and layouts of the app assembly (see README).</summary>
    public class Resources : Java.Lang.Object
    {
        internal Resources() { }
        public Configuration Configuration => Device.Config;
        public DisplayMetrics DisplayMetrics => Device.Metrics;

        public string GetString(int id) => Device.Res.String(id);
        public string GetText(int id) => Device.Res.String(id);
        public Drawable GetDrawable(int id) => Device.Res.Drawable(id);
        public Drawable GetDrawable(int id, Theme theme) => Device.Res.Drawable(id);
        public Color GetColor(int id) => Device.Res.Color(id);
        public Color GetColor(int id, Theme theme) => Device.Res.Color(id);
        public int GetIdentifier(string name, string defType, string defPackage) => Device.Res.Find(defType, name);
        public string GetResourceEntryName(int id) => Device.Res.Name(id) ?? throw new NotFoundException(id);
        public Stream OpenRawResource(int id) => Device.Res.Open(id);

        public class Theme : Java.Lang.Object { }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
            internal NotFoundException(int id) : base($"Resource ID #0x{id:x}") { }
        }
    }
}

namespace Android.OS
{
    public interface IBinder { }
    public interface IParcelable { }

    internal sealed class WindowBinder : Java.Lang.Object, IBinder { }

    public class Bundle : Java.Lang.Object, IParcelable
    {
        readonly Dictionary<string, object> _map = new Dictionary<string, object>();
        public Bundle() { }
        public Bundle(Bundle other) { PutAll(other); }

        public int Size() => _map.Count;
        public bool IsEmpty => _map.Count == 0;
        public ICollection<string> KeySet() => _map.Keys.ToList();
        public bool ContainsKey(string key) => _map.ContainsKey(key);
        public void Remove(string key) => _map.Remove(key);
        public void PutAll(Bundle bundle) { foreach (var kv in bundle._map) _map[kv.Key] = kv.Value; }
        public void PutString(string key, string value) => _map[key] = value;
        public void PutInt(string key, int value) => _map[key] = value;
        public void PutLong(string key, long value) => _map[key] = value;
        public void PutBoolean(string key, bool value) => _map[key] = value;
        public void PutParcelable(string key, IParcelable value) => _map[key] = value;
        public string GetString(string key) => _map.TryGetValue(key, out var v) ? v as string : null;
        public string GetString(string key, string defaultValue) => GetString(key) ?? defaultValue;
        public int GetInt(string key, int defaultValue = 0) => _map.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public long GetLong(string key, long defaultValue = 0) => _map.TryGetValue(key, out var v) && v is long l ? l : defaultValue;
        public bool GetBoolean(string key, bool defaultValue = false) => _map.TryGetValue(key, out var v) && v is bool b ? b : defaultValue;
        public Java.Lang.Object GetParcelable(string key) => _map.TryGetValue(key, out var v) ? v as Java.Lang.Object : null;
        public override string ToString() => "{" + string.Join(", ", _map.Select(kv => kv.Key + "=" + kv.Value)) + "}";
    }

    public static class SystemClock
    {
        public static long UptimeMillis() => Device.Now;
    }

    /// <summary>The one UI thread's loop (run by <see cref="Device"/>).</summary>
    public sealed class Looper : Java.Lang.Object
    {
        Looper() { }
        public static Looper MainLooper { get; } = new Looper();
        public static Looper MyLooper() => Device.IsUiThread ? MainLooper : null;
    }

    public class Handler : Java.Lang.Object
    {
        public Handler() { }
        public Handler(Looper looper) { }
        public bool Post(Action action) { Device.Post(action, 0, this); return true; }
        public bool PostDelayed(Action action, long delayMillis) { Device.Post(action, delayMillis, this); return true; }
        public void RemoveCallbacks(Action action) => Device.RemovePosted(this, action);
        public void RemoveCallbacksAndMessages(Java.Lang.Object token) => Device.RemovePosted(this, null);
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly string _text;
        readonly System.Uri _uri;
        Uri(string text)
        {
            _text = text;
            System.Uri.TryCreate(text, UriKind.Absolute, out _uri);
        }

        public static Uri Parse(string uriString) => new Uri(uriString);
        public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);

        public string Scheme => _uri?.Scheme;
        public string Host => _uri?.Host;
        public int Port => _uri?.IsDefaultPort == false ? _uri.Port : -1;
        public string Path => _uri == null ? null : System.Uri.UnescapeDataString(_uri.AbsolutePath);
        public string EncodedPath => _uri?.AbsolutePath;
        public string Query => _uri == null || _uri.Query.Length == 0 ? null : System.Uri.UnescapeDataString(_uri.Query.Substring(1));
        public string Fragment => _uri == null || _uri.Fragment.Length == 0 ? null : System.Uri.UnescapeDataString(_uri.Fragment.Substring(1));
        public string LastPathSegment => PathSegments.LastOrDefault();
        public IList<string> PathSegments => (Path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);

        public string GetQueryParameter(string key)
        {
            if (_uri == null || _uri.Query.Length < 2)
                return null;
            foreach (var pair in _uri.Query.Substring(1).Split('&'))
            {
                var i = pair.IndexOf('=');
                var name = System.Uri.UnescapeDataString(i < 0 ? pair : pair.Substring(0, i));
                if (name == key)
                    return i < 0 ? "" : System.Uri.UnescapeDataString(pair.Substring(i + 1).Replace('+', ' '));
            }
            return null;
        }

        public override string ToString() => _text;
        public override bool Equals(object obj) => obj is Uri u && u._text == _text;
        public override int GetHashCode() => _text.GetHashCode();
    }
}
