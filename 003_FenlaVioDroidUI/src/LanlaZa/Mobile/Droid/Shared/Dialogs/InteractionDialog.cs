using System;
using Android.App;
using AndroidX.Fragment.App;

namespace LanlaZa.Mobile.Droid.Shared.Dialogs
{
    /// <summary>A question with an ok and a cancel button; the callback gets the button pressed.</summary>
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

        public void Show(FragmentActivity activity) => activity.RunOnUiThread(() =>
            new AlertDialog.Builder(activity)
                .SetTitle(_title)
                .SetMessage(_message)
                .SetPositiveButton(_okButtonTitle, (s, e) => _onClick?.Invoke(ButtonActionType.Ok))
                .SetNegativeButton(_cancelButtonTitle, (s, e) => _onClick?.Invoke(ButtonActionType.Negative))
                .SetCancelable(false)
                .Show());
    }
}
