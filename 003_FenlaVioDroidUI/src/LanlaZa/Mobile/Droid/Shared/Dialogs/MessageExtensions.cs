/*
 * Error and info messages both show the same one-button InteractionDialog labelled with dialog_ok
 * and no callback, so back can close them too.
 */
using AndroidX.Fragment.App;

namespace LanlaZa.Mobile.Droid.Shared.Dialogs
{
    /// <summary>Message dialogs with an OK button; callable from any thread.</summary>
    public static class MessageExtensions
    {
        public static void ShowMessageError(this FragmentActivity activity, string title, string message) =>
            Show(activity, title, message);

        public static void ShowMessageInfo(this FragmentActivity activity, string title, string message) =>
            Show(activity, title, message);

        private static void Show(FragmentActivity activity, string title, string message) =>
            new InteractionDialog(title, message, activity.Resources.GetString(Resource.String.dialog_ok), null, null).Show(activity);
    }
}
