/*
 * Load states reported by the content fragments and combined by the main screen.
 */
namespace FenlaVio.Droid.UI.Activities
{
    public enum ProgressState
    {
        InProgress,
        Ok,
        Failed
    }
}
