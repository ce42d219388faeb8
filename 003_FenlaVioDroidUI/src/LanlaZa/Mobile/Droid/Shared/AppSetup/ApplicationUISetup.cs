using Android.App;

namespace LanlaZa.Mobile.Droid.Shared.AppSetup
{
    public static class ApplicationUISetup
    {
        /// <summary>The app ships no font files, so the platform's default typeface stays.</summary>
        public static void SetupFonts(Application app)
        {
        }
    }
}
