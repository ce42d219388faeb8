// Stand-in for Android.Net.Uri.
using System;

namespace Android.Net;

/// <summary>
/// Text that is not an absolute URI yields null Scheme, Host and Path here; Android's Uri.Parse
/// still parses relative references.
/// </summary>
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

    public string Scheme => _uri?.Scheme;
    public string Host => _uri?.Host;
    public string Path => _uri == null ? null : System.Uri.UnescapeDataString(_uri.AbsolutePath);
    public string Query => _uri == null || _uri.Query.Length == 0 ? null : System.Uri.UnescapeDataString(_uri.Query.Substring(1));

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
