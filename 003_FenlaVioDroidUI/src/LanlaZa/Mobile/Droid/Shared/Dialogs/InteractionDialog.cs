/*
 * Builds a dialog from the message_dialog layout and shows it on the UI thread. A null title hides
 * its button, and each visible button dismisses the dialog before passing its type to the optional
 * callback. With no cancel title, back also closes the dialog without calling the callback.
 */
using System;
using Android.App;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;

namespace LanlaZa.Mobile.Droid.Shared.Dialogs
{
    /// <summary>
    /// A question with an ok and a cancel button; the callback gets the button pressed. Without a
    /// cancel title it is a message with one button, which back also closes.
    /// </summary>
    public class InteractionDialog
    {
        public enum ButtonActionType { Ok, Negative }

        private readonly string _title;
        private readonly string _message;
        private readonly string _okButtonTitle;
        private readonly string _cancelButtonTitle;
        private readonly Action<ButtonActionType> _onClick;

        public InteractionDialog(string title, string message, string okButtonTitle, string cancelButtonTitle, Action<ButtonActionType> onClick)
        {
            _title = title;
            _message = message;
            _okButtonTitle = okButtonTitle;
            _cancelButtonTitle = cancelButtonTitle;
            _onClick = onClick;
        }

        /// <summary>Callable from any thread.</summary>
        public void Show(FragmentActivity activity) => activity.RunOnUiThread(() =>
        {
            var dialog = new Dialog(activity);
            dialog.SetContentView(Resource.Layout.message_dialog);
            // Back works only when there is no cancel button, so a two-button question must be
            // answered with a button.
            dialog.SetCancelable(_cancelButtonTitle == null);
            dialog.FindViewById<TextView>(Resource.Id.dialog_title).Text = _title;
            dialog.FindViewById<TextView>(Resource.Id.dialog_message).Text = _message;
            SetupButton(dialog, Resource.Id.dialog_ok_button, _okButtonTitle, ButtonActionType.Ok);
            SetupButton(dialog, Resource.Id.dialog_cancel_button, _cancelButtonTitle, ButtonActionType.Negative);
            dialog.Show();
        });

        /// <summary>
        /// The button is looked up by id, so the layout needs both ids even when a title is null.
        /// </summary>
        private void SetupButton(Dialog dialog, int id, string title, ButtonActionType type)
        {
            var button = dialog.FindViewById<Button>(id);
            if (title == null)
            {
                button.Visibility = ViewStates.Gone;
                return;
            }
            button.Text = title;
            button.Click += (s, e) =>
            {
                // The dialog is dismissed before the callback runs, so it is closed even if the
                // callback throws.
                dialog.Dismiss();
                _onClick?.Invoke(type);
            };
        }
    }
}
