/*
 * Downloads a case's 3D model files that are not yet cached, hands them to a child render fragment
 * and shows progress in a circular loading view over a blurred case background. LoadModels drives
 * the flow: it reports InProgress, downloads, loads the models with render progress mapped onto
 * the rest of the bar, then turns on gestures and reports Ok, or reports Failed with a no-model or
 * error message. The latest state is kept in State and pushed through StateAction only while the
 * fragment is not hidden; OnResume pushes it again. Touches go first to a gesture detector, used
 * for double taps, and otherwise to the render fragment.
 */
using System;
using System.Threading;
using System.Text;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using NLog;
using FenlaVio.Droid.UI.Activities;
using FenlaVio.Droid.UI.Custom;
using FenlaVio.Droid.Factories;
using System.Collections.Generic;
using LanlaZa.Mobile.Droid.Shared.Storage;
using LanlaZa.Mobile.Droid.Shared.Storage.Extensions;
using LanlaZa.Mobile.Droid.Shared.UI.Fragments;
using LanlaZa.Mobile.Droid.Shared.Utils;
using LanlaZa.Droid.Extensions;
using LanlaZa.Mobile.Data.Handlers;
using LanlaZa.Mobile.Droid.Shared.ImageUtils;
using LanlaZa.Mobile.HttpHandling.Cases;
using LanlaZa.Mobile.HttpHandling.Exceptions;
using LanlaZa.Mobile.HttpHandling.Images;
using LanlaZa.Mobile.HttpHandling.Models;
using LanlaZa.Mobile.Managers;
using LanlaZa.Mobile.Managers.Handlers;
using LanlaZa.Mobile.Managers.Models;
using LanlaZa.Mobile.Managers.Models.Case;
using LanlaZa.Mobile.ThreeD.Handlers;

namespace FenlaVio.Droid.UI.Fragments
{
    public class Model3DFragment : Fragment, View.IOnTouchListener, GestureDetector.IOnGestureListener, GestureDetector.IOnDoubleTapListener
    {
        private View _inflatedView;
        private ImageView _backgroundImageView;
        private ModelDownloadHandler _modelDownloadHandler = new ModelDownloadHandler();
        private readonly CaseFetchHandler _caseUpdateHandler = CaseHandlersFactory.CreateCaseFetchHandler();
        private Model3DRenderFragment _model3DRenderFragment;
        private ModelToolbar _modelToolbar;
        private CircularLoadingView _circularLoadingView;
        private GestureDetector _gestureDetector;
        private ImageDownloadQueue _caseImageHandler;
        /// <summary>
        /// Starts as Failed until a load has run.
        /// </summary>
        public ProgressState State { get; private set; } = ProgressState.Failed;

        /// <summary>
        /// Receives every state reported by NotifyStateChange, unless the fragment is hidden at
        /// that moment.
        /// </summary>
        public Action<ProgressState> StateAction;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            _inflatedView = inflater.Inflate(Resource.Layout.fragment_3d_model, container, false);
            InitViews(_inflatedView);
            ImageCache imageCache = CaseManager.Instance.ImageCache();

            // Queues downloads of the blurred full-size case background; when a download succeeds
            // the callback runs UpdateBackgroundImage again, which then finds the image in the
            // cache. Failed downloads are ignored.
            _caseImageHandler = new ImageDownloadQueue(new ImageConverters(), imageCache, CaseImageType.CaseBackgroundFullBlurred, (caseId, error) =>
            {
                if (error is null)
                {
                    UpdateBackgroundImage(caseId);
                }
            });
            return _inflatedView;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Pushes the stored state again, because changes made while the fragment was hidden
            // never reached StateAction.
            NotifyStateChange(State);
        }

        public async Task LoadModels(ModelHandler modelHandler, Case @case, CancellationToken cancellationToken, bool forceReload = true)
        {
            // A load that is already running takes precedence; this call returns without reporting
            // any state.
            if (_model3DRenderFragment.InProgress)
            {
                return;
            }
            // With forceReload false and models already loaded, nothing is downloaded or rebuilt;
            // the fragment only reports Ok and clears the loading UI.
            if (!forceReload && _model3DRenderFragment.ModelsAreLoaded)
            {
                NotifyStateChange(ProgressState.Ok);
                UpdateUIOnSuccess();
                return;
            }
            // Gestures stay off for the whole load and are only turned back on after a successful
            // load.
            EnableGestures(false);
            modelHandler?.Clear();
            ShowLoadingViews();
            // Not awaited, so the background lookup runs alongside the download.
            UpdateBackgroundImage(@case.Id);

            // ShowLoadingViews makes the render view invisible; the render fragment calls this
            // action when it is ready to draw, and that makes it visible again.
            Action renderingReadyToStartAction = () =>
            {
                _model3DRenderFragment.View.Visibility = ViewStates.Visible;
            };
            bool showMarginLines = SupportedModelTypes.SupportedModelTypesForPatient.Contains(ModelType.MarginLine);
            try
            {
                float downloadRatio = await DownloadModels(@case.Id, @case.RestorationModelInfo, cancellationToken);
                // Render progress fills the part of the bar the download did not use. With
                // downloadRatio 0.5 and render progress 0.4, the value is 0.5 + 0.4 × 0.5 = 0.7,
                // so the bar shows 70. When nothing had to be downloaded, the ratio is 0 and
                // rendering fills the whole bar.
                Action<float> renderProgressAction = (float progress) => UpdateProgress(downloadRatio + progress * (1f - downloadRatio));
                await _model3DRenderFragment.LoadCached3DModels(modelHandler, @case.Id, @case.RestorationModelInfo, showMarginLines, renderingReadyToStartAction, renderProgressAction, cancellationToken);
                _modelToolbar.Setup(modelHandler);
                // Post queues camera setup and the first render on the view's UI message queue
                // instead of running them here.
                _model3DRenderFragment.View.Post(() =>
                {
                    _model3DRenderFragment.SetupCamera();
                    _model3DRenderFragment.Render();
                });
                EnableGestures(true);
                NotifyStateChange(ProgressState.Ok);
                UpdateUIOnSuccess();
            }
            catch (Exception ex)
            {
                // Once the fragment has been detached, no UI is touched and the exception is
                // dropped.
                if (IsAdded == false)
                {
                    return;
                }

                NotifyStateChange(ProgressState.Failed);

                // NoModelsException gets its own "not yet available" message; any other failure
                // shows the connection error.
                if (ex is NoModelsException)
                {
                    UpdateUIOnNo3DModel();
                }
                else
                {
                    UpdateUIOnError();
                }

                // Cancellations are never rethrown, and other errors are rethrown only while the
                // fragment is visible; in every other case the caller sees the load finish
                // normally.
                if (ex.IsCancelationType() == false && IsVisible)
                {
                    throw ex;
                }
            }
        }

        private void EnableGestures(bool shouldEnable)
        {
            // Turning gestures on attaches this fragment as the touch listener and creates a new
            // detector; turning them off detaches the listener and disposes the detector.
            if (shouldEnable)
            {
                _inflatedView.SetOnTouchListener(this);
                _gestureDetector = new GestureDetector(Activity, this);
            }
            else
            {
                _inflatedView.SetOnTouchListener(null);
                _gestureDetector?.Dispose();
                _gestureDetector = null;
            }
        }

        /// <summary>
        /// Splits the progress bar. With no uncached models the ratio is 0, the download callbacks
        /// scale everything to 0 and the method returns 0. Otherwise the download fills the first
        /// half, so a download progress of 0.6 shows 30.
        /// </summary>
        private async Task<float> DownloadModels(string caseId, HashSet<ModelInfo> modelInfoCollection, CancellationToken cancellationToken)
        {
            var modelsToDownload = CaseManager.Instance.FilterModelsNonCached(caseId, modelInfoCollection);
            var ratioProgress = modelsToDownload.Count == 0 ? 0.0f : 0.5f;
            Action<float> progressAction = (float progress) => UpdateProgress(progress * ratioProgress);
            await _modelDownloadHandler.DownloadModels(caseId, modelsToDownload, progressAction, cancellationToken, null);
            return ratioProgress;
        }

        public Bitmap TakeScreenshot()
        {
            var screenshotBounds = new Rect();
            _inflatedView.FindViewById<View>(Resource.Id.render_content).GetGlobalVisibleRect(screenshotBounds);
            // Captures only the global visible rectangle of render_content and then puts that
            // capture on a gray background.
            return AddBackgroundColor(_model3DRenderFragment.TakeScreenshot(screenshotBounds));
        }

        private Bitmap AddBackgroundColor(Bitmap bitmap)
        {
            // A new bitmap with the same size and config is filled gray and the capture is drawn
            // over it, so transparent pixels come out gray.
            Bitmap bitmapWithBackGround = Bitmap.CreateBitmap(bitmap.Width, bitmap.Height, bitmap.GetConfig());

            Canvas canvasBackground = new Canvas(bitmapWithBackGround);
            canvasBackground.DrawColor(Colors3S.Gray);
            canvasBackground.DrawBitmap(bitmap, new Matrix(), null);
            return bitmapWithBackGround;
        }

        private async Task UpdateBackgroundImage(string caseId)
        {
            var @case = CaseManager.Instance.OrderWithID(caseId, false);
            var attachmentInfo = @case.OverviewThumbnail(false);
            ImageCache imageCache = CaseManager.Instance.ImageCache();
            // When the case has no overview thumbnail, the background is left as it is.
            if (attachmentInfo != default(AttachmentInfo))
            {
                // A cached blurred image is shown at once; otherwise it is queued, and the queue's
                // callback comes back here after the download.
                if (imageCache.BlurredImageExists(attachmentInfo))
                {
                    var bitmap = await imageCache.BlurredImageAsync(attachmentInfo);
                    _backgroundImageView.SetImageBitmap(bitmap);
                }
                else
                {
                    _caseImageHandler.AddAttachmentToDownloadQueue(attachmentInfo);
                }
            }
        }

        private void InitViews(View inflatedView)
        {
            _backgroundImageView = inflatedView.FindViewById<ImageView>(Resource.Id.backgroundImageView);
            _modelToolbar = inflatedView.FindViewById<ModelToolbar>(Resource.Id.modelToolbar);
            // The render fragment is a child fragment found by its container id; the as cast
            // leaves null if the fragment there is of another type.
            _model3DRenderFragment = ChildFragmentManager.FindFragmentById(Resource.Id.model3DRender) as Model3DRenderFragment;
            _circularLoadingView = inflatedView.FindViewById<CircularLoadingView>(Resource.Id.circularLoadingView);

            _circularLoadingView.Progress = 0;
        }

        private void NotifyStateChange(ProgressState state)
        {
            State = state;
            // While the fragment is hidden, State is still updated but listeners are not told.
            if (!IsHidden)
            {
                StateAction?.Invoke(state);
            }
        }

        private void ShowLoadingViews()
        {
            NotifyStateChange(ProgressState.InProgress);

            _backgroundImageView.Visibility = ViewStates.Visible;
            // Invisible keeps the render view's layout space but hides it until the ready action
            // runs.
            _model3DRenderFragment.View.Visibility = ViewStates.Invisible;

            _circularLoadingView.Title = Activity.Resources.GetString(Resource.String.progress_loading_case);
            _circularLoadingView.Subtitle = Activity.Resources.GetString(Resource.String.progress_downloading_case_files);
            _circularLoadingView.Begin();
        }

        private void UpdateUIOnSuccess()
        {
            _circularLoadingView.End();
            // After a successful load the loading view animates out and the blurred background is
            // removed, leaving only the rendered models.
            _circularLoadingView.HideAnimated();
            _backgroundImageView.Visibility = ViewStates.Gone;
        }

        private void UpdateUIOnError()
        {
            _backgroundImageView.Visibility = ViewStates.Visible;
            // Both failure views hide the render view again and stop the animation, leaving the
            // message on top of the background.
            _model3DRenderFragment.View.Visibility = ViewStates.Invisible;
            _circularLoadingView.End();
            _circularLoadingView.Title = Activity.Resources.GetString(Resource.String.something_went_wrong);
            _circularLoadingView.Subtitle = Activity.Resources.GetString(Resource.String.check_connection_and_try_again);
        }

        private void UpdateUIOnNo3DModel()
        {
            _backgroundImageView.Visibility = ViewStates.Visible;
            _model3DRenderFragment.View.Visibility = ViewStates.Invisible;
            _circularLoadingView.End();
            _circularLoadingView.Title = Activity.Resources.GetString(Resource.String.files_not_yet_available);
            // The no-model case shows a title only.
            _circularLoadingView.Subtitle = "";
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // When the view is destroyed, the case fetch handler's downloads and the background
            // image queue are cancelled.
            _caseUpdateHandler.CancelDownloads();
            _caseImageHandler.CancelLoading();
        }

        public void OnModelsLoadingStart()
        {
        }

        public void OpenFull3D(bool withScreenshotMode = false)
        {
        }

        private void UpdateProgress(float progress)
        {
            // Maps 0–1 progress to 0–100 and truncates, so 0.999 shows as 99.
            _circularLoadingView.Progress = (int)(progress * 100);
        }

        public bool OnTouch(View v, MotionEvent e)
        {
            // A null detector counts as not handled. When the detector handles the event, the
            // render fragment does not get it and OnTouch returns false; otherwise the render
            // fragment's result is returned.
            if (_gestureDetector?.OnTouchEvent(e) ?? false)
            {
                return false;
            }
            else
            {
                return _model3DRenderFragment.OnTouch(v, e);
            }
        }

        /// <summary>
        /// Double taps are acted on through the event callback, once, when the second tap lifts;
        /// OnDoubleTap itself does nothing.
        /// </summary>
        public bool OnDoubleTapEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Up)
            {
                _model3DRenderFragment.OnDoubleTap();
            }
            return false;
        }

        /// <summary>
        /// This callback and the gesture callbacks below do nothing, or return false, so the
        /// detector does not act on these gestures.
        /// </summary>
        public bool OnDoubleTap(MotionEvent e)
        {
            return false;
        }

        public bool OnSingleTapConfirmed(MotionEvent e)
        {
            return false;
        }

        public bool OnDown(MotionEvent e)
        {
            return false;
        }

        public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            return false;
        }

        public void OnLongPress(MotionEvent e)
        {
        }

        public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            return false;
        }

        public void OnShowPress(MotionEvent e)
        {
        }

        public bool OnSingleTapUp(MotionEvent e)
        {
            return false;
        }
    }
}
