// Stand-in for the small Android namespaces: Content.PM, Text, Util, Views.InputMethods and the
// framework resource ids (Android.Resource).
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    [Flags]
    public enum ConfigChanges { Locale = 0x4, Keyboard = 0x10, KeyboardHidden = 0x20, Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800 }

    public enum Permission { Denied = -1, Granted = 0 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, User = 2, Sensor = 4 }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
 ClassText = 1, TextVariationEmailAddress = 0x20, TextVariationPassword = 0x80
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
        {
            Text = text;
            Start = start;
            BeforeCount = before;
            AfterCount = after;
        }
        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
        int AttributeCount { get; }
        string GetAttributeName(int index);
        string GetAttributeValue(int index);
        string GetAttributeValue(string namespaceURI, string name);
        int GetAttributeResourceValue(string namespaceURI, string attribute, int defaultValue);
        bool GetAttributeBooleanValue(string namespaceURI, string attribute, bool defaultValue);
        int GetAttributeIntValue(string namespaceURI, string attribute, int defaultValue);
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; }
        public int DensityDpi { get; set; }
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }

    public sealed class InputMethodManager : Java.Lang.Object
    {
        internal InputMethodManager() { }
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => true;
    }
}

namespace Android
{
    /// <summary>Framework resource ids.</summary>
    public static class Resource
    {
        public static class Id
        {
            public const int Content = 0x01020002;
        }
    }
}
