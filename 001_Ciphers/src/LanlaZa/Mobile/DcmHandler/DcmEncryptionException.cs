/*
 * Carries a message and, optionally, an inner exception, so callers can catch this type
 * separately.
 */
using System;

namespace LanlaZa.Mobile.DcmHandler
{
    public class DcmEncryptionException : Exception
    {
        public DcmEncryptionException(string message) : base(message)
        { }

        public DcmEncryptionException(string message, Exception innerException) : base(message, innerException)
        { }
    }

}
