/*
 * Computes a checksum of a memory stream with Adler32Checksum and reports whether it equals an
 * expected value.
 */
using System.IO;

namespace Ciphers
{
  internal class StreamChecksumVerifier : IStreamVerifier
  {
    public uint ComputeChecksum(MemoryStream memoryStream)
    {
      Adler32Checksum checksum = new Adler32Checksum();
      checksum.UpdateFromStream(memoryStream);
      return checksum.Checksum;
    }

    public bool VerifyStream(MemoryStream memoryStream, uint expectedChecksum)
    {
      // True only when the computed checksum exactly equals expectedChecksum.
      return ComputeChecksum(memoryStream) == expectedChecksum;
    }
  }
}
