// Stand-in for the 3D renderer library's render fragment (LanlaZa.Mobile.ThreeD.Handlers.Model3DRenderFragment): it
// loads the case's downloaded model files through DcmLoader into a ModelHandler and keeps a camera that drags turn and
// double tap resets. Its view is a plain View; nothing is drawn, so a screenshot is a flat (transparent) bitmap.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.Graphics;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using LanlaZa.Mobile.HttpHandling.Exceptions;
using LanlaZa.Mobile.Managers.Handlers;
using LanlaZa.Mobile.Managers.Models.Case;

namespace LanlaZa.Mobile.ThreeD.Handlers
{
    public class Model3DRenderFragment : Fragment
    {
        private const float DegreesPerPixel = 0.5f;
        private ModelHandler _modelHandler;
        private float _lastX, _lastY;

        public bool InProgress { get; private set; }
        public bool ModelsAreLoaded { get; private set; }
        /// <summary>
        /// Camera turn in degrees about the vertical (Yaw) and horizontal (Pitch) axes; (0, 0) is the start view.
        /// </summary>
        public (float Yaw, float Pitch) Camera { get; private set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return new View(Context);
        }

        /// <summary>
        /// Reading a model document needs 001's hidden payload: creating the DcmHandler throws, and that
        /// exception ends the load.
        /// </summary>
        public async Task LoadCached3DModels(ModelHandler handler, string caseId, HashSet<ModelInfo> models, bool showMarginLines,
            Action renderingReadyToStart, Action<float> renderProgress, CancellationToken ct)
        {
            InProgress = true;
            ModelsAreLoaded = false;
            try
            {
                var loader = new DcmLoader(new LanlaZa.Mobile.DcmHandler.DcmHandler());
                var dentalModels = await loader.LoadFacetModelsFromDisk(models, caseId, showMarginLines, renderProgress, ct);
                if (dentalModels.Count == 0)
                {
                    throw new NoModelsException();
                }
                handler.AddModels(dentalModels);
                _modelHandler = handler;
                ModelsAreLoaded = true;
                renderingReadyToStart();
            }
            finally
            {
                InProgress = false;
            }
        }

        public void SetupCamera()
        {
            ResetCamera();
        }

        public void Render()
        {
            if (_modelHandler != null)
            {
                _modelHandler.Renderer.UpdateRendering = false;
            }
        }

        /// <summary>
        /// A one-finger drag turns the camera.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    _lastX = e.GetX();
                    _lastY = e.GetY();
                    return true;
                case MotionEventActions.Move:
                    Camera = (Camera.Yaw + (e.GetX() - _lastX) * DegreesPerPixel, Camera.Pitch + (e.GetY() - _lastY) * DegreesPerPixel);
                    _lastX = e.GetX();
                    _lastY = e.GetY();
                    RequestFrame();
                    return true;
            }
            return false;
        }

        public void OnDoubleTap()
        {
            ResetCamera();
        }

        public Bitmap TakeScreenshot(Rect globalBounds)
        {
            return Bitmap.CreateBitmap(View.Width, View.Height, Bitmap.Config.Argb8888);
        }

        private void ResetCamera()
        {
            Camera = (0f, 0f);
            RequestFrame();
        }

        private void RequestFrame()
        {
            if (_modelHandler != null)
            {
                _modelHandler.Renderer.UpdateRendering = true;
            }
        }
    }
}
