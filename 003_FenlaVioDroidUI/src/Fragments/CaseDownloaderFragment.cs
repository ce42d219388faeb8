/*
 * Shows a circular loading view over a case download and switches it between a loading message, a
 * "not yet available" message and an error message, or hides it. Every member reaches the view
 * through the CircularLoadingView property, which reads the view inflated in OnCreateView, so the
 * view must be created before any Show or Hide call.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.Fragment.App;
using FenlaVio.Droid.UI.Activities;
using FenlaVio.Droid.UI.Custom;
using LanlaZa.Mobile.Managers.Handlers;

namespace FenlaVio.Droid.UI.Fragments
{
    public class CaseDownloaderFragment : Fragment
    {
        private View _inflatedView;
        /// <summary>
        /// Looks the view up again on every access instead of caching it; before OnCreateView has
        /// run, _inflatedView is null and any access throws.
        /// </summary>
        private CircularLoadingView CircularLoadingView => _inflatedView.FindViewById<CircularLoadingView>(Resource.Id.circularLoadingView);

        public void Hide()
        {
            // Stops the loading animation before the animated hide.
            CircularLoadingView.End();
            CircularLoadingView.HideAnimated();
        }

        public void ShowCaseLoadingText()
        {
            CircularLoadingView.Title = Resources.GetString(Resource.String.progress_loading_case);
            CircularLoadingView.Subtitle = Resources.GetString(Resource.String.progress_waiting_for_data);
            CircularLoadingView.Visibility = ViewStates.Visible;
            // Only the loading state starts the animation; the two message states below stop it
            // instead.
            CircularLoadingView.Begin();
        }

        public void ShowNoDataAvailableText()
        {
            CircularLoadingView.End();
            CircularLoadingView.Title = Resources.GetString(Resource.String.files_not_yet_available);
            CircularLoadingView.Subtitle = Resources.GetString(Resource.String.please_try_again_later);
            CircularLoadingView.Visibility = ViewStates.Visible;
        }

        public void ShowErrorText()
        {
            CircularLoadingView.End();
            CircularLoadingView.Title = Resources.GetString(Resource.String.something_went_wrong);
            CircularLoadingView.Subtitle = Resources.GetString(Resource.String.check_connection_and_try_again);
            CircularLoadingView.Visibility = ViewStates.Visible;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            _inflatedView = inflater.Inflate(Resource.Layout.fragment_case_downloader, container, false);
            // Starts hidden, so nothing shows until one of the Show methods is called.
            CircularLoadingView.Visibility = ViewStates.Gone;
            return _inflatedView;
        }

    }
}
