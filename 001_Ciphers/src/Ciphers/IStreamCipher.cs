/*
 * Contract for two memory-stream transforms, the second taking an optional key.
 */
using System.IO;

namespace Ciphers
{
    internal interface IStreamCipher
    {
        MemoryStream Process(MemoryStream stream);
        MemoryStream ProcessWithKey(MemoryStream stream, string key = null);
    }
}
