// Stand-in for Android.OS: Bundle, Handler and Looper (posting to the device's UI queue).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Testing;

namespace Android.OS;

/// <summary>
/// Handler passes every post to Device.Post and ignores its Looper argument; Handler() needs no
/// looper, unlike Android, which throws on a thread without one.
/// </summary>
public interface IBinder { }
public interface IParcelable { }

internal sealed class WindowBinder : Java.Lang.Object, IBinder { }

public class Bundle : Java.Lang.Object, IParcelable
{
    readonly Dictionary<string, object> _map = new Dictionary<string, object>();
    public Bundle() { }
    public Bundle(Bundle other) { PutAll(other); }

    public bool ContainsKey(string key) => _map.ContainsKey(key);
    public void PutAll(Bundle bundle) { foreach (var kv in bundle._map) _map[kv.Key] = kv.Value; }
    public void PutString(string key, string value) => _map[key] = value;
    public void PutInt(string key, int value) => _map[key] = value;
    public void PutBoolean(string key, bool value) => _map[key] = value;
    public void PutParcelable(string key, IParcelable value) => _map[key] = value;
    public string GetString(string key) => _map.TryGetValue(key, out var v) ? v as string : null;
    public int GetInt(string key, int defaultValue = 0) => _map.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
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
    /// <summary>
    /// The token is ignored here; Android removes only messages carrying a non-null token.
    /// </summary>
    public void RemoveCallbacksAndMessages(Java.Lang.Object token) => Device.RemovePosted(this, null);
}
