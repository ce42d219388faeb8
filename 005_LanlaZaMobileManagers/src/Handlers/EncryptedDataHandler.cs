/*
 * Works like the plain per-id file store, but each serialized value passes through AES with the
 * key and IV fixed at construction. On disk this happens through Write and Read, and in memory
 * through the static Encrypt and Decrypt pair. Missing or empty files and empty streams read back
 * as default(T). Data only reads back correctly with the same key and IV it was written with.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

namespace LanlaZa.Mobile.Managers.Handlers
{
    public class EncryptedDataHandler<T> : IDataHandler<T>
    {
        private readonly string _dirPath;
        /// <summary>
        /// The key must have a length AES accepts (16, 24 or 32 bytes), and
        /// CalculateAesKeyFromString gives 32. The IV must be 16 bytes, the AES block size.
        /// </summary>
        private readonly byte[] _key;
        private readonly byte[] _iv;

        public EncryptedDataHandler(string directoryPath, byte[] key, byte[] iv)
        {
            Directory.CreateDirectory(directoryPath);
            _dirPath = directoryPath;
            _key = key;
            _iv = iv;
        }

        public T Read(string id)
        {
            string filePath = Path.Combine(_dirPath, id);
            if (!File.Exists(filePath))
                return default;
            using (var aesAlg = Aes.Create())
            {
                aesAlg.Key = _key;
                aesAlg.IV = _iv;
                using (var decryptor = aesAlg.CreateDecryptor())
                {
                    using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        if (fileStream.Length <= 0)
                            return default;

                        fileStream.Position = 0;

                        // Bytes are decrypted as BinaryFormatter pulls them from the file, so no
                        // decrypted copy is written to disk.
                        using (var decryptedDataStream = new CryptoStream(fileStream, decryptor, CryptoStreamMode.Read))
                        {
                            return (T)new BinaryFormatter().Deserialize(decryptedDataStream);
                        }
                    }
                }
            }
        }

        public void Write(string id, T data)
        {
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = _key;
                aesAlg.IV = _iv;
                // Created again here so Write still works if the directory was removed after
                // construction.
                Directory.CreateDirectory(_dirPath);
                var filePath = Path.Combine(_dirPath, id);
                using (ICryptoTransform encryptor = aesAlg.CreateEncryptor())
                {
                    using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                    using (var cs = new CryptoStream(fs, encryptor, CryptoStreamMode.Write))
                    {
                        // Serialize writes through the crypto stream; the last, padded block is
                        // written when cs is disposed at the end of this using.
                        new BinaryFormatter().Serialize(cs, data);
                        fs.SetLength(fs.Position);
                    }
                }
            }
        }

        public static MemoryStream Encrypt(T data, byte[] key, byte[] iv)
        {
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = key;
                aesAlg.IV = iv;
                // The caller owns the returned stream. It is left positioned at its end, so
                // Position must be reset to 0 before reading it or passing it to Decrypt.
                var encryptedStream = new MemoryStream();
                using (ICryptoTransform encryptor = aesAlg.CreateEncryptor())
                {
                    // Not disposed: that would close encryptedStream. FlushFinalBlock writes the
                    // last, padded block.
                    var encryptedDataStream = new CryptoStream(encryptedStream, encryptor, CryptoStreamMode.Write);
                    new BinaryFormatter().Serialize(encryptedDataStream, data);
                    encryptedDataStream.FlushFinalBlock();
                    encryptedStream.SetLength(encryptedStream.Position);
                    return encryptedStream;
                }
            }
        }

        public static T Decrypt(MemoryStream dataStream, byte[] key, byte[] iv)
        {
            // Decryption starts at the stream's current position, not at 0. Disposing the
            // CryptoStream closes dataStream, so it cannot be reused afterwards.
            if (dataStream.Length <= 0)
                return default;

            using (var aesAlg = Aes.Create())
            {
                aesAlg.Key = key;
                aesAlg.IV = iv;
                using (var decryptor = aesAlg.CreateDecryptor())
                {
                    using (var decryptedDataStream = new CryptoStream(dataStream, decryptor, CryptoStreamMode.Read))
                    {
                        return (T)new BinaryFormatter().Deserialize(decryptedDataStream);
                    }
                }
            }
        }

        public void Delete(string id)
        {
            string filePath = Path.Combine(_dirPath, id);
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        public void Clear()
        {
            if (Directory.Exists(_dirPath))
            {
                Directory.Delete(_dirPath, true);
                Directory.CreateDirectory(_dirPath);
            }
        }

        public bool Exists(string id)
        {
            return File.Exists(Path.Combine(_dirPath, id));
        }
    }
}
