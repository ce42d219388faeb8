/*
 * A composite view that inflates the clear_login_text layout into itself and exposes that layout's
 * EditText; the layout's image button empties the field.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace LanlaZa.Mobile.Droid.Shared.Custom
{
    /// <summary>A text field with a button that empties it.</summary>
    public class ClearLoginText : LinearLayout
    {
        private readonly EditText _editText;

        public ClearLoginText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // With this view as the root, Inflate attaches the layout's children here, so both
            // lookups below search this view.
            var view = ((LayoutInflater)context.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.clear_login_text, this);
            _editText = view.FindViewById<EditText>(Resource.Id.clear_login_text_edit);
            view.FindViewById<ImageButton>(Resource.Id.clear_login_text_clear).Click += (s, e) => _editText.Text = string.Empty;
        }

        public EditText GetEditText() => _editText;

        public string GetText() => _editText.Text;
    }
}
