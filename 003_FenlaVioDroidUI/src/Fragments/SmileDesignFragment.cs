/*
 * Shows a before/after smile design comparison. Two images are stacked, and a seek bar sets how
 * much of the after image a mask reveals. LoadImages fills the case image cache when needed and
 * shows combined progress on a circular loader. It moves State through InProgress to Ok or Failed
 * and reports each change to StateAction while the fragment is not hidden. Touches are split three
 * ways: a gesture detector resets zoom on double tap, a scale detector handles pinch zoom between
 * 1x and 6x, and manual panning keeps both images within the zoomed bounds. Every zoom, pan,
 * layout pass and slider move recomputes the mask from the slider fraction, the zoom and the
 * content offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using FenlaVio.Droid.UI.Activities;
using FenlaVio.Droid.UI.Custom;
using LanlaZa.Mobile.Data.Handlers;
using LanlaZa.Mobile.Droid.Shared.Storage;
using LanlaZa.Mobile.Droid.Shared.Storage.Extensions;
using LanlaZa.Mobile.Droid.Shared.UI.Activities;
using LanlaZa.Mobile.Droid.Shared.UI.Fragments;
using LanlaZa.Mobile.HttpHandling;
using LanlaZa.Mobile.HttpHandling.Exceptions;
using LanlaZa.Mobile.HttpHandling.Images;
using LanlaZa.Mobile.Managers;
using LanlaZa.Mobile.Managers.Models;
using LanlaZa.Mobile.Managers.Models.Case;
using SeekBar = Android.Widget.SeekBar;

namespace FenlaVio.Droid.UI.Fragments
{

    public class SmileDesignFragment : Fragment, SeekBar.IOnSeekBarChangeListener, View.IOnTouchListener, GestureDetector.IOnDoubleTapListener, GestureDetector.IOnGestureListener, ViewTreeObserver.IOnGlobalLayoutListener
    {
        /// <summary>
        /// Passed to DownloadImageToCache as its maximum pixel dimension for both images.
        /// </summary>
        private const int MAX_PIXEL_DIM = 2048;
        /// <summary>
        /// Passed into each AttachmentInfo so the after and before attachments carry distinct keys.
        /// </summary>
        private const string SMILE_DESIGN_AFTER_KEY = "smileDesignAfter";
        private const string SMILE_DESIGN_BEFORE_KEY = "smileDesignBefore";
        /// <summary>
        /// Slider progress is divided by this to get a fraction. For example, progress 5000 gives
        /// 0.5, which becomes a mask width of 50.
        /// </summary>
        private const float SLIDER_RESOLUTION = 10000;

        /// <summary>
        /// Failed until a load succeeds, so a listener replayed in OnResume before any load sees
        /// Failed.
        /// </summary>
        public ProgressState State { get; private set; } = ProgressState.Failed;
        /// <summary>
        /// Called by NotifyStateChange only while the fragment is not hidden. OnResume replays the
        /// current state to it.
        /// </summary>
        public Action<ProgressState> StateAction;

        private View _inflatedView;
        private SeekBar SliderBeforeAfter { get; set; }
        /// <summary>
        /// These properties look up their view on every access, so they work only after
        /// OnCreateView has set _inflatedView.
        /// </summary>
        private ImageView BeforeImageView => _inflatedView.FindViewById<ImageView>(Resource.Id.fragment_smile_design_before_imageView);
        private MaskView AfterImageView => _inflatedView.FindViewById<MaskView>(Resource.Id.fragment_smile_design_image_mask);
        private CircularLoadingView CircularLoadingView => _inflatedView.FindViewById<CircularLoadingView>(Resource.Id.fragment_smile_design_circularLoadingView);

        /// <summary>
        /// One source for the fragment's lifetime, shared by both downloads.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private ScaleListener _scaleListener;
        private float ScaleFactor => _scaleListener.ScaleFactor;
        private RelativeLayout _imageContainer;
        private GestureDetector _gestureDetector;
        private ScaleGestureDetector _scaleGestureDetector;
        /// <summary>
        /// Set only after both images have loaded. It lets a later LoadImages call without
        /// forceReload skip loading and just show the images again.
        /// </summary>
        private bool _isSmileDesignLoaded;
        private readonly ImageRequestHandler _imageHandler = new ImageRequestHandler(new LanlaZa.Mobile.Droid.Shared.ImageUtils.ImageConverters(), HttpClientFactory.CreateDefaultHttpClient(90));

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            _inflatedView = inflater.Inflate(Resource.Layout.fragment_smile_design, container, false);
            SliderBeforeAfter = _inflatedView.FindViewById<SeekBar>(Resource.Id.fragment_smile_design_progress);
            SliderBeforeAfter.SetOnSeekBarChangeListener(this);
            // 5000 is half of SLIDER_RESOLUTION, so the mask starts at half width. The listener
            // set above already receives this change.
            SliderBeforeAfter.Progress = 50 * 100;
            SliderBeforeAfter.Visibility = ViewStates.Invisible;
            CircularLoadingView.Progress = 0;

            _imageContainer = _inflatedView.FindViewById<RelativeLayout>(Resource.Id.fragment_smile_design_image_container);
            _imageContainer.SetOnTouchListener(this);
            _imageContainer.Visibility = ViewStates.Invisible;

            // Both images are scaled together so they stay aligned. At zoom 1 any pan is reset to
            // the origin; otherwise only the mask is recomputed for the new zoom.
            _scaleListener = new ScaleListener(new List<View>(){ BeforeImageView, AfterImageView }, _ => {
                if (ScaleFactor == 1f)
                {
                    SetImageViewsAndUpdateSmileDesignMask(0, 0);
                }
                else
                {
                    UpdateSmileDesign(SliderBeforeAfter.Progress / SLIDER_RESOLUTION);
                }
            });

            _scaleGestureDetector = new ScaleGestureDetector(Activity, _scaleListener);
            _gestureDetector = new GestureDetector(Activity, this);

            // The mask is recomputed on every layout pass, including the first, when the views get
            // their real sizes.
            _imageContainer.ViewTreeObserver.AddOnGlobalLayoutListener(this);
            return _inflatedView;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Replays the current state so a listener that was not told about it while the
            // fragment was paused or hidden catches up.
            NotifyStateChange(State);
        }

        public void OnGlobalLayout()
        {
            UpdateSmileDesign(SliderBeforeAfter.Progress / SLIDER_RESOLUTION);
        }

        private void NotifyStateChange(ProgressState state)
        {
            State = state;
            // While hidden, State is still updated but nothing is reported, which OnResume later
            // replays.
            if (!IsHidden)
            {
                StateAction?.Invoke(state);
            }
        }
        
        public async Task LoadImages(Case @case, bool forceReload)
        {
            if (!forceReload && _isSmileDesignLoaded)
            {
                SetSuccessfulState();
                return;
            }

            // Callers must check HasSmileDesign first. Otherwise this throws before the loading
            // state is shown.
            if (!@case.HasSmileDesign)
            {
                throw new Exception($"Internal error: no smile design on case");
            }

            var caseId = @case.Id;
            var smileDesignAfter = @case.SmileDesignAfter;
            var attachmentAfter = new AttachmentInfo(smileDesignAfter.AttachmentId, smileDesignAfter.AttachmentType, smileDesignAfter.Href, smileDesignAfter.Hash, SMILE_DESIGN_AFTER_KEY, smileDesignAfter.CaseId);

            var smileDesignBefore = @case.SmileDesignBefore;
            var attachmentBefore = new AttachmentInfo(smileDesignBefore.AttachmentId, smileDesignBefore.AttachmentType, smileDesignBefore.Href, smileDesignBefore.Hash, SMILE_DESIGN_BEFORE_KEY, smileDesignBefore.CaseId);
            
            SetLoadingState();
            try
            {
                // The images load one after the other and share one progress bar. The after image
                // covers 0 to 0.5 and the before image 0.5 to 1. For example, the before image at
                // 40 percent gives 0.5 + 0.2 = 0.7, which is shown as 70.
                await LoadImage(attachmentAfter, AfterImageView, forceReload, progress =>
                {
                    var afterProgress = 0.5f * progress;
                    UpdateProgress(afterProgress);
                });
                
                await LoadImage(attachmentBefore, BeforeImageView, forceReload, progress =>
                {
                    var beforeProgress = 0.5f + 0.5f * progress;
                    UpdateProgress(beforeProgress);
                });
                
                _isSmileDesignLoaded = true;
                SetSuccessfulState();
            }
            catch (Exception e)
            {
                // If the fragment was detached while awaiting, no view is touched and the error is
                // dropped.
                if (!IsAdded)
                {
                    return;
                }
                
                SetFailedState();
                
                // The failed state is always shown first. Cancellations, and errors while the
                // fragment is not visible, stop there; any other error is rethrown to the caller.
                if (!e.IsCancelationType() && IsVisible)
                {
                    throw e;
                }
            }
        }

        public Bitmap TakeScreenshot()
        {
            var imageContainer = _inflatedView.FindViewById<View>(Resource.Id.fragment_smile_design_image_container);
            // The drawing cache is enabled only for the capture. It is copied with CreateBitmap
            // before being disabled, so the returned bitmap is a separate copy of the container's
            // current image.
            imageContainer.DrawingCacheEnabled = true;
            imageContainer.BuildDrawingCache(true);
            var patientBitmap = Bitmap.CreateBitmap(imageContainer.DrawingCache);
            imageContainer.DrawingCacheEnabled = false;
            return patientBitmap;
        }

        private async Task LoadImage(AttachmentInfo attachment, ImageView imageView, bool forceReload, Action<float> progressAction)
        {
            // Downloads only when forced or when the attachment is not yet cached. The view is
            // then always filled from the cache.
            var cache = CaseManager.Instance.ImageCache();
            if (forceReload || !cache.ImageExists(attachment))
            {
                await _imageHandler.DownloadImageToCache(attachment, _cancellationTokenSource, progressAction, MAX_PIXEL_DIM);
            }
            
            var bitmap = await cache.ImageAsync(attachment);
            imageView.SetImageBitmap(bitmap);
            // Reports completion even when nothing was downloaded, so each image's half of the
            // progress still reaches its end.
            progressAction(1);
        }
        
        private bool HasImage(ImageView view)
        {
            var drawable = view.Drawable as BitmapDrawable;
            return drawable?.Bitmap != null;
        }

        private void UpdateProgress(float progress)
        {
            // Maps the 0 to 1 fraction onto the loader's 0 to 100 scale.
            CircularLoadingView.Progress = (int)(progress * 100);
        }

        private void SetSuccessfulState()
        {
            NotifyStateChange(ProgressState.Ok);
            HideCircularLoadingView();
            _imageContainer.Visibility = ViewStates.Visible;
            SliderBeforeAfter.Visibility = ViewStates.Visible;
        }

        private void SetLoadingState()
        {
            NotifyStateChange(ProgressState.InProgress);
            // The images and slider stay hidden until SetSuccessfulState shows them again.
            _imageContainer.Visibility = ViewStates.Invisible;
            SliderBeforeAfter.Visibility = ViewStates.Invisible;

            var titleString = Resources.GetString(Resource.String.fragment_smile_design_indicator_preparing);
            var subtitleString = Resources.GetString(Resource.String.fragment_smile_design_indicator_take_time);

            CircularLoadingView.Title = titleString;
            CircularLoadingView.Subtitle = subtitleString;
            CircularLoadingView.Progress = 0;
            CircularLoadingView.Begin();
        }

        private void SetFailedState()
        {
            // The error text asks the user to retry. The container is hidden, but the slider keeps
            // whatever visibility it had.
            NotifyStateChange(ProgressState.Failed);
            var titleString = Resources.GetString(Resource.String.fragment_smile_design_indicator_error);
            var subtitleString = Resources.GetString(Resource.String.fragment_smile_design_indicator_error_click_retry);
            
            CircularLoadingView.Title = titleString;
            CircularLoadingView.Subtitle = subtitleString;
            CircularLoadingView.Progress = 0;
            CircularLoadingView.End();
            _imageContainer.Visibility = ViewStates.Invisible;
        }

        private void HideCircularLoadingView()
        {
            CircularLoadingView.End();
            CircularLoadingView.Progress = 0;
            CircularLoadingView.HideAnimated();
        }

        /// <summary>
        /// The mask width is the slider fraction times 100. xTranslation turns the first view's
        /// mapped origin into unscaled units. For example, with a width of 1000, the default center
        /// pivot and zoom 2, the origin maps to -500, giving 500 / 2 = 250. The null check matters
        /// because setting Progress in OnCreateView fires OnProgressChanged before _scaleListener
        /// exists, so zoom 1 and no shift are used then.
        /// </summary>
        private void UpdateSmileDesign(float fraction)
        {
            var scale = 1f; 
            var xTranslation = 0f;
            if (_scaleListener != null)
            {
                scale = _scaleListener.ScaleFactor;
                xTranslation = -_scaleListener.ContentOffset.X / _scaleListener.ScaleFactor;
            }
            AfterImageView.SetMaskWidth(fraction * 100, xTranslation, scale);
        }
        
        public void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser)
        {
            UpdateSmileDesign(progress / SLIDER_RESOLUTION);
        }

        public void OnStartTrackingTouch(SeekBar seekBar)
        {
        }

        public void OnStopTrackingTouch(SeekBar seekBar)
        {
        }

        private float _mx;
        private float _my;
        private bool _ignoreTouchAfterPointer1Up;
        public bool OnTouch(View v, MotionEvent e)
        {
            // Events the gesture detector reports as handled end here and return false. All other
            // events go on to panning and to the scale detector.
            var eventHandledByGestureDetector = _gestureDetector.OnTouchEvent(e);
            if (eventHandledByGestureDetector)
            {
                return false;
            }
            
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    // Down records the finger position that the first Move measures from.
                    _mx = e.GetX();
                    _my = e.GetY();
                    break;
                case MotionEventActions.Move:
                    // Once a second finger lifts, panning pauses until all fingers are up. This
                    // stops the remaining finger's different position from making the images jump.
                    if (!_ignoreTouchAfterPointer1Up)
                    {
                        // At zoom 1 there is nothing to pan, so both images are pinned to the
                        // origin.
                        if (ScaleFactor == 1)
                        {
                            SetImageViewsAndUpdateSmileDesignMask(0, 0);
                        }
                        else
                        {
                            var x = e.GetX();
                            var y = e.GetY();
                            // Zooming about the center lets content extend half of the extra size
                            // on each side. For example, a width of 1000 at zoom 2 gives (2000 -
                            // 1000) / 2 = 500, so X is clamped to the range -500 to 500.
                            var maxTranslateX = (_imageContainer.Width * ScaleFactor - _imageContainer.Width) / 2;
                            var maxTranslateY = (_imageContainer.Height * ScaleFactor - _imageContainer.Height) / 2;
                            // The new position is the current X minus the finger's movement since
                            // the last event, truncated to whole pixels. The lower bound is
                            // applied here and the upper bound just below.
                            float translateX = Math.Max(-maxTranslateX, BeforeImageView.GetX() - (int)(_mx - x));
                            float translateY = Math.Max(-maxTranslateY, BeforeImageView.GetY() - (int)(_my - y));
                            translateX = Math.Min(maxTranslateX, translateX);
                            translateY = Math.Min(maxTranslateY, translateY);

                            SetImageViewsAndUpdateSmileDesignMask(translateX, translateY);
                            // The current point becomes the reference for the next Move, so each
                            // step adds only the latest movement.
                            _mx = x;
                            _my = y;
                        }
                    }
                    break;
                case MotionEventActions.PointerUp:
                    _ignoreTouchAfterPointer1Up = true;
                    break;
                case MotionEventActions.Up:
                case MotionEventActions.Cancel:
                    // Up or Cancel ends the gesture. This clears the pause flag and the reference
                    // point for the next touch.
                    _ignoreTouchAfterPointer1Up = false;
                    _mx = 0;
                    _my = 0;
                    break;
            }

            // The scale detector sees every event that reaches this point, including the ones used
            // for panning, so pinch and pan can happen in the same gesture.
            _scaleGestureDetector.OnTouchEvent(e);
            return true;
        }
                
        private void SetImageViewsAndUpdateSmileDesignMask(float x, float y)
        {
            // Both images get the same position so the before and after pictures stay aligned. The
            // mask is then recomputed because the offset changed.
            BeforeImageView.SetX(x);
            BeforeImageView.SetY(y);
            AfterImageView.SetX(x);
            AfterImageView.SetY(y);
            UpdateSmileDesign(SliderBeforeAfter.Progress / SLIDER_RESOLUTION);
        }

        public bool OnDoubleTapEvent(MotionEvent e)
        {
            // Double tap resets the zoom to 1. The scale callback then moves both images back to
            // the origin.
            _scaleListener.ResetScaling();
            return false;
        }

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
        
        /// <summary>
        /// Keeps a running zoom factor across pinch steps, clamped between MIN_ZOOM and MAX_ZOOM.
        /// It applies the zoom to every listed view and then reports it through the callback.
        /// </summary>
        class ScaleListener : ScaleGestureDetector.SimpleOnScaleGestureListener
        {
            public float ScaleFactor
            {
                get;
                private set;
            } = 1;

            public void ResetScaling()
            {
                // Setting the factor to 1 and then calling Scale(1) applies zoom 1 to the views
                // and notifies the callback.
                ScaleFactor = 1;
                Scale(1);
            }
            
            private List<View> _viewsToScale = new List<View>();
            private Action<float> _didScaleAction;
            private readonly float MIN_ZOOM = 1f;
            private readonly float MAX_ZOOM = 6f;
            
            public ScaleListener(List<View> viewToScale, Action<float> didScaleAction)
            {
                _viewsToScale = viewToScale;
                _didScaleAction = didScaleAction;
            }
            
            public override bool OnScale(ScaleGestureDetector scaleGestureDetector)
            {
                // The detector gives the change since the last event, not the total, so Scale
                // multiplies it into the running factor.
                Scale(scaleGestureDetector.ScaleFactor);
                return true;
            }

            private void Scale(float scaleFactor)
            {
                // Multiplied, then clamped. For example, 4 * 2 = 8 becomes 6, and 1 * 0.5 = 0.5
                // becomes 1.
                ScaleFactor *= scaleFactor;
                ScaleFactor = Math.Max(MIN_ZOOM, Math.Min(ScaleFactor, MAX_ZOOM));
                foreach (var viewToScale in _viewsToScale)
                {
                    viewToScale.ScaleX = ScaleFactor;
                    viewToScale.ScaleY = ScaleFactor;
                }
                _didScaleAction?.Invoke(ScaleFactor);
            }

            public struct Coord2D
            {
                public float X;
                public float Y;
                public Coord2D(float x, float y)
                {
                    X = x;
                    Y = y;
                }
            }
            
            /// <summary>
            /// Maps the point (0, 0) through the first view's transform matrix, which gives where
            /// that view's origin lands under the current scale. With no views, it returns (0, 0).
            /// </summary>
            public Coord2D ContentOffset
            {
                get
                {
                    var viewToScale = _viewsToScale.FirstOrDefault();
                    if (viewToScale == null)
                    {
                        return new Coord2D(0, 0);
                    }

                    var matrix = viewToScale.Matrix;
                    var src = new float[2];
                    var dst = new float[2];
                    matrix.MapPoints(dst, src);
                    return new Coord2D(dst[0], dst[1]);
                }
            }
        }
    }
}
