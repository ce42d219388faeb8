/*
 * Declares asynchronous image transforms on raw bytes. The blur methods default their maximum
 * dimension to int.MaxValue, while Resize has no default, so every caller must give a limit.
 */
using System.Threading.Tasks;

namespace LanlaZa.Mobile.Data.Handlers
{
    public interface IImageConverters
    {
        Task<byte[]> BlurUpperHalf(byte[] originalImage, int resizeToMaxDimension = int.MaxValue);
        Task<byte[]> BlurAll(byte[] originalImage, int resizeToMaxDimension = int.MaxValue);
        Task<byte[]> Resize(byte[] originalImage, int resizeToMaxDimension);
    }
}
