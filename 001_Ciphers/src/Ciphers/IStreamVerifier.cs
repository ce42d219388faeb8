/*
 * Contract for checking a memory stream against an expected unsigned value.
 */
using System.IO;

namespace Ciphers
{
    internal interface IStreamVerifier
    {
        bool VerifyStream(MemoryStream stream, uint expectedValue);
    }
}
