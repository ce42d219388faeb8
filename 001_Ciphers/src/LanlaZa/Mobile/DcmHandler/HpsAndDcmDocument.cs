using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using Ciphers;
using LanlaZa.Mobile.DcmHandler.Encryption;

namespace LanlaZa.Mobile.DcmHandler
{
    /// <summary>
    /// Holds a loaded XmlDocument together with its format version, properties, encryption flag and
    /// signing status. Any property change drops a ValidSignature status to NotSigned, because the
    /// signature covers the properties.
    /// </summary>
    public sealed class HpsAndDcmDocument
    {
        private readonly InsertionOrderedDictionary<string, string> properties;

        private bool _dirty;

        private HpsAndDcmDocument(
            XmlDocument xml,
            HpsAndDcmFileFormatVersion formatVersion,
            InsertionOrderedDictionary<string, string> properties,
            bool encrypted,
            SigningStatus signingStatus)
        {
            this.Xml = xml;
            this.FormatVersion = formatVersion;
            this.properties = properties;
            this.Encrypted = encrypted;
            this.SigningStatus = signingStatus;
        }

        public HpsAndDcmFileFormatVersion FormatVersion { get; private set; }

        /// <summary>
        /// This is a read-only view. Changes must go through PropertyAdd, PropertyRemove or
        /// PropertyRename so the signing status stays in step.
        /// </summary>
        public IReadOnlyDictionary<string, string> Properties
        {
            get { return this.properties.ReadOnlyUnordered; }
        }

        public bool Encrypted { get; private set; }

        /// <summary>
        /// Whether the document is signed.
        /// </summary>
        /// <remarks>
        /// Note that this will also return <see cref="SigningStatus.ValidSignature" /> if signed but encrypted.
        /// </remarks>
        public SigningStatus SigningStatus { get; private set; }

        /// <summary>
        /// Each read builds a new snapshot of Xml. Later changes to Xml do not reach a snapshot
        /// taken earlier.
        /// </summary>
        public XPathDocument XPathDocument
        {
            get
            {
                return new XPathDocument(new XmlNodeReader(this.Xml));
            }
        }

        public readonly XmlDocument Xml;

        public static HpsAndDcmDocument FromFile(string filePath)
        {
            using (var stream = File.OpenRead(filePath))
            {
                return FromStream(stream);
            }
        }

        public static HpsAndDcmDocument FromStream(Stream stream)
        {
            var xml = new XmlDocument();
            // With no resolver, external DTDs and entities named in the file are not fetched
            // during Load.
            xml.XmlResolver = null;
            xml.Load(stream);

            var formatVersion = DcmFileFormatReader.GetFileFormatVersion(xml);
            var properties = DcmFileFormatReader.ReadKeyValuePairs(xml);
            bool isEncrypted = DcmXmlEncryption.IsEncryptionFlagSet(xml);
            // The properties and the encryption flag must be read first, because the status check
            // needs both.
            var signingStatus = CheckStatus(XmlSignatureHelper.HasSignature(xml), isEncrypted, xml, properties);

            return new HpsAndDcmDocument(xml, formatVersion, properties, isEncrypted, signingStatus);
        }

        /// <summary>
        /// Only a signed, unencrypted document can be verified here. A signed, encrypted one is
        /// reported as ValidSignature until Decrypt checks it again.
        /// </summary>
        private static SigningStatus CheckStatus(bool signed, bool encrypted, XmlDocument xml, InsertionOrderedDictionary<string, string> properties)
        {
            if (signed)
            {
                if (!encrypted)
                {
                    // can't verify if we can't read the signature, xml signature wise we must decrypt first
                    MemoryStream canonicalDataStream = DcmFileFormatReader.ExtractEmbeddedStream(xml);
                    if (!XmlSignatureHelper.VerifyDigest(properties, xml, canonicalDataStream))
                        return SigningStatus.InvalidSignature;
                    else
                        return SigningStatus.ValidSignature;
                }
                else
                    return SigningStatus.ValidSignature; // no way to know without decryption
            }
            else
                return SigningStatus.NotSigned;
        }

        public void Decrypt(HpsAndDcmEncryptionKeyQueryCallback keyQuery)
        {
            if (!this.Encrypted)
                throw new InvalidOperationException(Strings.CANT_DECRYPT_ALREADY_DECRYPTED_DOCUMENT);

            DcmXmlEncryption.DecryptDocument(this.Xml, keyQuery);
            // This is cleared only after DecryptDocument returns. If decryption throws, the
            // document stays marked as encrypted.
            this.Encrypted = false;

            // While encrypted, CheckStatus can only give ValidSignature or NotSigned, so only a
            // provisional ValidSignature needs to be checked again against the plaintext.
            if (this.SigningStatus == SigningStatus.ValidSignature)
            {
                MemoryStream canonicalDataStream = DcmFileFormatReader.ExtractEmbeddedStream(this.Xml);
                if (XmlSignatureHelper.VerifyDigest(this.properties, this.Xml, canonicalDataStream))
                    this.SigningStatus = SigningStatus.ValidSignature;
                else
                    this.SigningStatus = SigningStatus.InvalidSignature;
            }
        }

        public void Encrypt(string encryptionKey)
        {
            if (this.Encrypted)
                throw new InvalidOperationException(Strings.CANT_ENCRYPT_ALREADY_ENCRYPTED_DOCUMENT);

            // The signing status is left as it is, so a signed document still reports ValidSignature while
            // encrypted.
            DcmXmlEncryption.EncryptDocument(this.Xml, encryptionKey);
            this.Encrypted = true;
        }

        public void Sign()
        {
            if (this.Encrypted)
                throw new InvalidOperationException(Strings.MAKE_SURE_TO_DECRYPT_BEFORE_SIGNING_THE_DOCUMENT);

            // An already ValidSignature document is not signed again. InvalidSignature falls through and
            // gets a new signature.
            if (this.SigningStatus == SigningStatus.ValidSignature)
                return;

            MemoryStream canonicalDataStream = DcmFileFormatReader.ExtractEmbeddedStream(this.Xml);
            XmlSignatureHelper.SetSignature(this.Xml, this.properties, canonicalDataStream);

            this.SigningStatus = SigningStatus.ValidSignature;
        }

        /// <summary>
        /// Remove the signature element within the HpsAndDcm document.
        /// </summary>
        public void RemoveSignature()
        {
            // InvalidSignature also has its signature element removed.
            if (this.SigningStatus == SigningStatus.NotSigned)
                return;

            XmlSignatureHelper.RemoveSignature(this.Xml);
            this.SigningStatus = SigningStatus.NotSigned;
        }

        /// <summary>
        /// Removes a property from the document, and marks the document as not signed if it was signed.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>
        /// <c>true</c> if the key was found and removed, otherwise <c>false</c>.
        /// </returns>
        public bool PropertyRemove(string key)
        {
            // Removing a missing key changes nothing and keeps the signing status.
            bool removed = this.properties.Remove(key);
            if (removed)
            {
                // the signature is no longer valid
                switch (this.SigningStatus)
                {
                    // Only ValidSignature is downgraded. InvalidSignature is kept.
                    case SigningStatus.ValidSignature:
                        {
                            this.SigningStatus = SigningStatus.NotSigned;
                            break;
                        }
                }

                this._dirty = true;
            }

            return removed;
        }

        /// <summary>
        /// Adds a property to the document, and marks the document as not signed if it was signed.
        /// </summary>
        public void PropertyAdd(string key, string value)
        {
            // An existing key is overwritten. The status is downgraded even if the value is
            // unchanged.
            this.properties.AddOrUpdate(key, value);

            // the signature is no longer valid
            switch (this.SigningStatus)
            {
                case SigningStatus.ValidSignature:
                    this.SigningStatus = SigningStatus.NotSigned; break;
            }

            this._dirty = true;
        }

        /// <summary>
        /// Renames a property in the document, and marks the document as not signed if it was signed.
        /// </summary>
        public void PropertyRename(string key, string newKey)
        {
            this.properties.RenameKey(key, newKey);

            // the signature is no longer valid
            switch (this.SigningStatus)
            {
                case SigningStatus.ValidSignature:
                    this.SigningStatus = SigningStatus.NotSigned; break;
            }

            this._dirty = true;
        }
    }
}
