// Stand-in for Android.Content.Res: Resources read from the app assembly's embedded Resources/ files, Configuration.
using System;
using System.IO;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Testing;
using Android.Util;

namespace Android.Content.Res;

public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2 }

[Flags]
public enum ScreenLayout { SizeMask = 0xf, SizeSmall = 1, SizeNormal = 2, SizeLarge = 3, SizeXlarge = 4 }

public class Configuration : Java.Lang.Object
{
    public Configuration() { }
    public Configuration(Configuration o)
    {
        Orientation = o.Orientation; ScreenWidthDp = o.ScreenWidthDp; ScreenHeightDp = o.ScreenHeightDp;
        SmallestScreenWidthDp = o.SmallestScreenWidthDp; ScreenLayout = o.ScreenLayout;
    }
    public Orientation Orientation { get; set; }
    public int ScreenWidthDp { get; set; }
    public int ScreenHeightDp { get; set; }
    public int SmallestScreenWidthDp { get; set; }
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
    /// <summary>
    /// The theme is ignored here; Android resolves the drawable's theme attributes with it.
    /// </summary>
    public Drawable GetDrawable(int id, Theme theme) => Device.Res.Drawable(id);
    public Color GetColor(int id) => Device.Res.Color(id);
    public Color GetColor(int id, Theme theme) => Device.Res.Color(id);
    /// <summary>
    /// defPackage is ignored here, and a full name of the form package:type/entry, which Android
    /// accepts, is not split.
    /// </summary>
    public int GetIdentifier(string name, string defType, string defPackage) => Device.Res.Find(defType, name);
    public Stream OpenRawResource(int id) => Device.Res.Open(id);

    public class Theme : Java.Lang.Object { }

    public class NotFoundException : Exception
    {
        public NotFoundException(string message) : base(message) { }
        internal NotFoundException(int id) : base($"Resource ID #0x{id:x}") { }
    }
}
