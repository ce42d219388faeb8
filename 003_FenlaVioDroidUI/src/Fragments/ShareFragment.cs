/*
 * Shows a form sheet that previews a screenshot with a logo stamped on it and shares the result as
 * a JPEG through the system chooser. The caller sets Image and ShareImageType before the sheet is
 * created. OnCreateView then scales the image, draws the logo centred at the top and sizes the
 * preview to the image's aspect ratio. Share writes the image to a fixed file in the external
 * cache and passes a FileProvider URI to the chooser; Dismiss deletes that file.
 */
using System;
using System.IO;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using LanlaZa.Mobile.Droid.Shared.UI.Fragments;
using Math = System.Math;
using File = Java.IO.File;
using Uri = Android.Net.Uri;
using LanlaZa.Droid.Extensions;
using FenlaVio.Droid.Factories;
using LanlaZa.Mobile.Droid.Shared.Utils;
using FenlaVio.Droid.UI.Activities;

namespace FenlaVio.Droid.UI.Fragments
{
    public class ShareFragment : FormSheetFragment
    {
        /// <summary>
        /// The largest size, in pixels, allowed for the longer side of the shared image.
        /// </summary>
        private const float MAX_IMAGE_SIZE = 2000;

        public Bitmap Image { set; get; }
        public ImageType ShareImageType { set; get; }
        public ActiveView Sharer { get; set; }

        /// <summary>
        /// A single fixed file name, so each share overwrites the previous file.
        /// </summary>
        private string ImageDiskPath => Path.Combine(Activity.ExternalCacheDir.AbsolutePath, "mySmile.jpeg");

        private Button CloseButton => _layoutView.FindViewById<Button>(Resource.Id.shareImageFragment_closeButton);

        private Button ShareButton => _layoutView.FindViewById<Button>(Resource.Id.shareImageFragment_shareButton);

        private View _layoutView;

        public override void OnResume()
        {
            base.OnResume();
            if (Activity.IsTablet() == false)
            {
                // On phones, the screen is locked to portrait each time the sheet resumes; tablets
                // keep their orientation.
                Activity.RequestedOrientation = ScreenOrientation.Portrait;
            }
        }

        public override void Dismiss()
        {
            base.Dismiss();
            // The file exists only if Share ran, so the check avoids deleting a missing file.
            if (System.IO.File.Exists(ImageDiskPath))
            {
                System.IO.File.Delete(ImageDiskPath);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            _layoutView = inflater.Inflate(Resource.Layout.fragment_share_image, container, false);

            ImageView image = _layoutView.FindViewById<ImageView>(Resource.Id.shareImageFragment_image);

            // A sheet the system recreated (after a configuration change) has lost its
            // screenshot, so there is nothing to share and it closes.
            if (Image == null)
            {
                Dismiss();
                return _layoutView;
            }
            
            if (ShareImageType == ImageType.SmileDesign)
            {
                // A SmileDesign image gets the mySmile drawable and every other type gets the logo
                // drawable. The decoded drawable is recycled afterwards because only a scaled copy
                // of it is drawn.
                var mSmile = BitmapFactory.DecodeResource(this.Activity.Resources, Resource.Drawable.mySmile);
                // Image is replaced by the composed bitmap, so both the preview and Share use the
                // version with the logo.
                Image = ScaleAddLogo(Image, mSmile);
                mSmile.Recycle();
            }
            else
            {
                var bitmap3Shape = BitmapFactory.DecodeResource(this.Activity.Resources, Resource.Drawable.logo);

                Image = ScaleAddLogo(Image, bitmap3Shape);
                bitmap3Shape.Recycle();
            }
            
            image.SetImageBitmap(Image);

            ConstraintLayout constraintLayout = _layoutView.FindViewById<ConstraintLayout>(Resource.Id.shareImageFragment_constraintLayout);
            ConstraintSet constraintSet = new ConstraintSet();
            constraintSet.Clone(constraintLayout);
            // Sets the preview's ratio to the image's pixel size, for example "1600 : 1200".
            constraintSet.SetDimensionRatio(Resource.Id.shareImageFragment_image, string.Format("{0} : {1}", Image.Width, Image.Height));
            constraintSet.ApplyTo(constraintLayout);
            
            CloseButton.Click += (object o, EventArgs e) => { Dismiss(); };
            ShareButton.Click += (object o, EventArgs e) => { Share(); };
            
            return _layoutView;
        }
        

        private void Share()
        {
            // FileMode.Create overwrites any earlier file, and the image is saved as JPEG at
            // quality 90.
            using (FileStream fileStream = new FileStream(ImageDiskPath, FileMode.Create))
            {
                Image.Compress(Bitmap.CompressFormat.Jpeg, 90, fileStream);
            }

            File file = new File(ImageDiskPath);

            // The authority is the package name followed by ".provider"; it has to match a
            // FileProvider declared under that authority, or GetUriForFile fails.
            Uri uri = FileProvider.GetUriForFile(this.Context, this.Context.ApplicationContext.PackageName + ".provider", file);

            string message = Resources.GetString(Resource.String.previewShared);
            
            ShareCompat.IntentBuilder
                .From(Activity)
                .SetType("image/jpeg")
                .SetText(message)
                .SetStream(uri)
                .StartChooser();
        }

        private Bitmap ScaleAddLogo(Bitmap baseImage, Bitmap logoImage)
        {
            // Only shrinks the image, never enlarges it. A 4000×3000 image gives a ratio of 0.5
            // and becomes 2000×1500; a 1500×1000 image gives a ratio of about 1.33 and is used as
            // it is.
            float ratio = MAX_IMAGE_SIZE / Math.Max(baseImage.Width, baseImage.Height);

            Bitmap baseBitmap;
        
            if (ratio < 1)
            {
                baseBitmap = Bitmap.CreateScaledBitmap(baseImage, (int)(baseImage.Width * ratio), (int)(baseImage.Height * ratio), false);
            }
            else
            {
                baseBitmap = baseImage;
            }
            
            // Gap in pixels between the top edge and the logo.
            int space = 10;
            
            Bitmap background = Bitmap.CreateBitmap(baseBitmap.Width, baseBitmap.Height, baseBitmap.GetConfig());
            Canvas canvas = new Canvas(background);
            canvas.DrawBitmap(baseBitmap, new Matrix(), null);
            
            // The logo is 40% of the shorter side, but at least 140 pixels wide: a 2000×1500 image
            // gives 600, and a 300×200 image gives 80, which is raised to 140. The height keeps
            // the logo's own aspect, so a 500×200 logo at width 600 becomes 240 high.
            int logoWidth = Math.Max((int) (Math.Min(background.Width, background.Height) * 0.4), 140);
            int logoHeight = (int) (((float) logoWidth * logoImage.Height) / (float) logoImage.Width);
            
            Bitmap newLogoImage = Bitmap.CreateScaledBitmap(logoImage, logoWidth, logoHeight, true);
            
            Paint paint = new Paint { AntiAlias = true };
            // Centred horizontally, for example x = 1000 − 300 = 700 on a 2000-wide image with a
            // 600-wide logo.
            canvas.DrawBitmap(newLogoImage, (baseBitmap.Width / 2f) - (logoWidth / 2f), space, paint );

            // The scaled copies are drawn into background and no longer needed.
            newLogoImage.Recycle();
            // When no scaling happened, baseBitmap is the caller's own bitmap, so it is not
            // recycled here.
            if (baseBitmap != baseImage)
            {
                baseBitmap.Recycle();
            }

            return background;
        }
    }
}
