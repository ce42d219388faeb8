/*
 * Encrypts and decrypts memory streams with BlockCipher: Process may first write extra bytes
 * copied from the stream itself, then encrypts with a key loaded at construction; ProcessWithKey
 * decrypts with the caller's key or that one.
 */
namespace Ciphers
{
    internal class DcmStreamCipher : IStreamCipher
    {
        public readonly string DefaultKey;
		public DcmStreamCipher()
		{
            // The key is a byte block from the resource blob, decoded with an encoding named in
            // the string table.
            byte[] keyData = new byte[ResourceBlob.ReadInt32(9350)];
            ResourceBlob.CopyBlock(keyData, 9354);
			DefaultKey = System.Text.Encoding.GetEncoding(StringTable.GetString(3149)).GetString(keyData, ResourceBlob.ReadInt32(9371), keyData.Length);
		}
		public System.IO.MemoryStream Process(System.IO.MemoryStream stream)
		{
			if ((stream.Length&ResourceBlob.ReadInt32(9334))!=0L)
			{
				stream.Write(stream.ToArray(), ResourceBlob.ReadInt32(9338), (int)(ResourceBlob.ReadInt32(9342)- (stream.Length&ResourceBlob.ReadInt32(9346))));
			}
			BlockCipher cipher=new BlockCipher(DefaultKey);
			return cipher.EncryptStream(stream);
		}
		public System.IO.MemoryStream ProcessWithKey(System.IO.MemoryStream stream, string key=null)
		{
			string usedKey=key;
			if (key==null)
			{
				usedKey=DefaultKey;
			}
			BlockCipher cipher=new BlockCipher(usedKey);
			return cipher.DecryptStream(stream);
		}
    }
}
