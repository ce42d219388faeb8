/*
 * Declares an image cache with three kinds of entry per attachment, full, blurred and case-list,
 * each with its own asynchronous write and synchronous existence check, plus Clear. These three
 * kinds match the three key forms built by ImageDiskStorage.
 */
using System.Threading.Tasks;
using LanlaZa.Mobile.Managers.Models;

namespace LanlaZa.Mobile.Managers.Handlers
{
    public interface IImageCache
    {
        Task WriteCaseListImageAsync(byte[] image, AttachmentInfo attachment);

        Task WriteImageAsync(byte[] image, AttachmentInfo attachment);

        Task WriteBlurredImageAsync(byte[] image, AttachmentInfo attachment);

        bool ImageExists(AttachmentInfo attachment);

        bool BlurredImageExists(AttachmentInfo attachment);

        bool CaseListImageExists(AttachmentInfo attachment);

        void Clear();
    }
}
