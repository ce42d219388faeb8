/*
 * Turns a string into a 32-byte AES key by copying its UTF-8 bytes into a fixed 32-byte buffer.
 */
using System;
using System.Text;
using System.Linq;

namespace LanlaZa.Mobile.Managers.Handlers
{
    public static class EncryptionUtilities
    {
        public static byte[] CalculateAesKeyFromString(string inputString)
        {
            var inputBytes = Encoding.UTF8.GetBytes(inputString);

            // Longer input is cut and shorter input fills only the front. A 40-byte string keeps
            // its first 32 bytes, while a 10-byte string fills bytes 0 to 9 and leaves the other
            // 22 as initialized.
            int bytesToCopy = Math.Min(32, inputBytes.Length);

            var keyBytes = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

            Buffer.BlockCopy(inputBytes, 0, keyBytes, 0, bytesToCopy);

            return keyBytes;
        }
    }
}
