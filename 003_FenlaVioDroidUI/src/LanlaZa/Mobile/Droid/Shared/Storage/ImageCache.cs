/*
 * Adapts ImageDiskStorage to IImageCache. Writes and reads run on thread-pool tasks, while
 * existence checks and Clear run on the caller's thread. Reads decode the stored bytes into
 * bitmaps.
 */
using System;
using System.Threading.Tasks;
using Android.Graphics;
using LanlaZa.Mobile.Managers.Handlers;
using LanlaZa.Mobile.Managers.Models;

namespace LanlaZa.Mobile.Droid.Shared.Storage
{
    /// <summary>The case images on disk (CaseManager's ImageDiskStorage), read back as bitmaps.</summary>
    public class ImageCache : IImageCache
    {
        private readonly ImageDiskStorage _storage;

        public ImageCache(ImageDiskStorage storage) => _storage = storage;

        /// <summary>
        /// Each write starts its own task, so two writes for one attachment are not ordered against
        /// each other.
        /// </summary>
        public Task WriteCaseListImageAsync(byte[] image, AttachmentInfo attachment) =>
            Task.Run(() => _storage.WriteCaseListImageToDisk(attachment, image));

        public Task WriteImageAsync(byte[] image, AttachmentInfo attachment) =>
            Task.Run(() => _storage.WriteImageToDisk(attachment, image));

        public Task WriteBlurredImageAsync(byte[] image, AttachmentInfo attachment) =>
            Task.Run(() => _storage.WriteBlurredImageToDisk(attachment, image));

        public bool ImageExists(AttachmentInfo attachment) => _storage.ImageExistsOnDisk(attachment);

        public bool BlurredImageExists(AttachmentInfo attachment) => _storage.BlurredImageExistsOnDisk(attachment);

        public bool CaseListImageExists(AttachmentInfo attachment) => _storage.CaseListImageExistsOnDisk(attachment);

        public void Clear() => _storage.DeleteFromDisk();

        public Task<Bitmap> ImageAsync(AttachmentInfo attachment) => DecodeAsync(() => _storage.ImageFromDisk(attachment));

        public Task<Bitmap> BlurredImageAsync(AttachmentInfo attachment) => DecodeAsync(() => _storage.BlurredImageFromDisk(attachment));

        private static Task<Bitmap> DecodeAsync(Func<byte[]> read) => Task.Run(() =>
        {
            var data = read();
            // No stored bytes give a null bitmap, and bytes that BitmapFactory cannot decode give
            // null too rather than an exception.
            return data == null ? null : BitmapFactory.DecodeByteArray(data, 0, data.Length);
        });
    }
}
