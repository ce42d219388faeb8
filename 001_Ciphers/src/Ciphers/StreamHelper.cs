using System;
using System.IO;

namespace Ciphers
{
    /// <summary>
    /// Would unpack the assembly's embedded payload. That payload is not part of this source, so
    /// both calls throw, and ResourceBlob, StringTable and EmbeddedAssemblyLoader fail with them.
    /// </summary>
    internal static class StreamHelper
    {
        private const string PayloadMissing = "The embedded payload is not part of this source.";

        internal static byte[] XorAndInflate(long key, Stream stream)
        {
            throw new NotSupportedException(PayloadMissing);
        }

        internal static byte[] ReadFully(long key, Stream stream)
        {
            throw new NotSupportedException(PayloadMissing);
        }
    }
}
