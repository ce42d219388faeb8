using System.IO;
using System.Security.Cryptography;

namespace LanlaZa.Mobile.Managers.Handlers
{
    public static class AttachmentValidator
    {
        /// <summary>
        /// Lower-case hex SHA-256 of the stream's whole content; the stream stays open.
        /// </summary>
        public static string CalculateHash(MemoryStream image)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(image.ToArray());
                return System.BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
