/*
 * Kinds of quick guide that can be shown; only the welcome one.
 */
namespace FenlaVio.Droid.UI.Fragments.Guides
{
    public enum GuideType
    {
        WelcomeView
    }
}
