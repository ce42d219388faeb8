/*
 * Holds the fixed exception messages for a document whose encryption state does not allow the
 * requested decrypt, encrypt or sign step.
 */
namespace LanlaZa.Mobile.DcmHandler
{
    /// <summary>
    /// Exception messages of HpsAndDcmDocument.
    /// </summary>
    internal static class Strings
    {
        internal const string CANT_DECRYPT_ALREADY_DECRYPTED_DOCUMENT = "The document is not encrypted, so it can't be decrypted.";
        internal const string CANT_ENCRYPT_ALREADY_ENCRYPTED_DOCUMENT = "The document is already encrypted.";
        internal const string MAKE_SURE_TO_DECRYPT_BEFORE_SIGNING_THE_DOCUMENT = "Decrypt the document before signing it.";
    }
}
