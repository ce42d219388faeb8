/*
 * Light gray, opaque; each read builds a new Color value.
 */
using Android.Graphics;

namespace LanlaZa.Mobile.Droid.Shared.Utils
{
    public static class Colors3S
    {
        public static Color Gray => new Color(0xE6, 0xE6, 0xE6);
    }
}
