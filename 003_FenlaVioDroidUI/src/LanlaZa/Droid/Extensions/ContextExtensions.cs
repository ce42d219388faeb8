/*
 * Treats a device as a tablet when its smallest screen width is at least 600 dp.
 */
using Android.Content;

namespace LanlaZa.Droid.Extensions
{
    public static class ContextExtensions
    {
        public static bool IsTablet(this Context context) => context.Resources.Configuration.SmallestScreenWidthDp >= 600;
    }
}
