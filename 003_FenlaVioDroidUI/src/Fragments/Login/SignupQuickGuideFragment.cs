/*
 * Asks the user, in a form sheet, whether to continue to the quick guide. Both buttons dismiss the
 * sheet; only continue then runs DidContinueAction, so cancel closes it without telling the
 * caller.
 */
using System;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using LanlaZa.Mobile.Droid.Shared.UI.Fragments;

namespace FenlaVio.Droid.UI.Fragments.Login
{
    public class SignupQuickGuideFragment : FormSheetFragment
    {
        /// <summary>
        /// Public field set by the caller. It can be left null, in which case continue only
        /// dismisses.
        /// </summary>
        public Action DidContinueAction;
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var inflatedView = inflater.Inflate(Resource.Layout.login_signup_quick_guide, container, false);
            
            var cancelButton = inflatedView.FindViewById<Button>(Resource.Id.cancel_button);
            var continueButton = inflatedView.FindViewById<Button>(Resource.Id.continue_button);

            cancelButton.Click += (sender, args) =>
            {
                Dismiss();
            };
            continueButton.Click += (sender, args) =>
            {
                // The sheet is dismissed before the callback runs, so the callback can open the
                // next screen without this sheet still on top.
                Dismiss();
                DidContinueAction?.Invoke();
            };
            
            return inflatedView;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }
    }
}
