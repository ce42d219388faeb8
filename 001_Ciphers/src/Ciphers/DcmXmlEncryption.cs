/*
 * Encrypts and decrypts chosen parts of an XmlDocument in place, using the BlockCipher type on
 * base64 node text. Encryption sets a flag node and moves the internal data into a new container
 * element. It then stores an Adler-32 checksum of that data's plain bytes and encrypts them,
 * followed by several optional groups of index and landmark nodes. Decryption reads the document's
 * key/value properties and unwraps the internal data. It then asks a callback for candidate keys
 * until one reproduces the stored checksum, and reuses that key for every other node group. No
 * state is kept between calls; the document itself carries all of it.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Xml;
using LanlaZa.Mobile.DcmHandler;
using LanlaZa.Mobile.DcmHandler.Encryption;

namespace Ciphers
{
    internal static class DcmXmlEncryption
    {
        private const string BinaryContentsElementName = "BinaryContents";

        /// <summary>
        /// Reads the same flag node that SetEncryptionFlag writes and compares its InnerXml with
        /// the value EncryptDocument stores there. A missing flag node throws instead of returning
        /// false.
        /// </summary>
        internal static bool IsEncryptionFlagSet(XmlDocument document)
        {
            var flagNode = document.SelectSingleNode(StringTable.GetString(3674));
            if (flagNode == null)
                throw new Exception(StringTable.GetString(3731));

            return flagNode.InnerXml == StringTable.GetString(426);
        }

        /// <summary>
        /// Both key checks run before anything is changed, so a rejected key leaves the document
        /// untouched. After that, each step edits the document in place, so an exception in a later
        /// step leaves earlier parts already encrypted.
        /// </summary>
        internal static void EncryptDocument(XmlDocument document, string encryptionKey)
        {
            if (encryptionKey == null)
                throw new SecurityException(StringTable.GetString(3796));
            if (encryptionKey.Length < ResourceBlob.ReadInt32(9258))
                throw new SecurityException(StringTable.GetString(3841));
            SetEncryptionFlag(document, StringTable.GetString(426));
            EncryptInternalData(document, encryptionKey);
            EncryptToothCollection(document, encryptionKey);
            EncryptBindingIndexes(document, encryptionKey);
            EncryptElementIndices(document, encryptionKey);
            EncryptBoltIndices(document, encryptionKey);
            EncryptLandmarks(document, encryptionKey);
        }

        /// <summary>
        /// The key/value properties are read before any change and handed to the key callback.
        /// DecryptInternalData must run first, because it is the step that finds the key the
        /// remaining groups are decrypted with.
        /// </summary>
        internal static void DecryptDocument(XmlDocument document, HpsAndDcmEncryptionKeyQueryCallback keyQueryCallback)
        {
            if (document == null)
                throw new ArgumentNullException(StringTable.GetString(3920));
            if (keyQueryCallback == null)
                throw new ArgumentNullException(StringTable.GetString(3927));

            var properties = DcmFileFormatReader.ReadKeyValuePairs(document);
            SetEncryptionFlag(document, StringTable.GetString(421));
            var encryptionKey = DecryptInternalData(document, keyQueryCallback, properties.ReadOnlyUnordered);
            DecryptBindingIndexes(document, encryptionKey);
            DecryptElementIndices(document, encryptionKey);
            DecryptBoltIndices(document, encryptionKey);
            DecryptLandmarks(document, encryptionKey);
            DecryptToothCollection(document, encryptionKey);
        }

        /// <summary>
        /// Reverses the characters, then XORs each one with a value from ResourceBlob. With that
        /// value m, the key "ab" becomes the two characters 'b'^m and 'a'^m. Applying it twice
        /// gives back the original key.
        /// </summary>
        private static string TransformKey(string key)
        {
            return string.Concat(key.Reverse().Select(character => (char)(character ^ ResourceBlob.ReadInt32(9551))));
        }

        /// <summary>
        /// Tests only whether the attribute exists, never its value. The result chooses between the
        /// raw and the transformed key, so encryption and decryption pick the same key only if this
        /// attribute is left alone in between.
        /// </summary>
        private static bool IsEncrypted(XmlNode node)
        {
            return node.Attributes[StringTable.GetString(3944)] != null;
        }

        /// <summary>
        /// Writes through InnerText, which replaces any child nodes of the flag node with a single
        /// text value.
        /// </summary>
        private static void SetEncryptionFlag(XmlNode document, string value)
        {
            var flagNode = document.SelectSingleNode(StringTable.GetString(3674));
            if (flagNode == null)
                throw new Exception(StringTable.GetString(3951));
            flagNode.InnerText = value;
        }

        /// <summary>
        /// AppendChild detaches each node from its old parent, so FirstChild moves on to the next
        /// child until the source node is empty; the empty source is then removed. A source node
        /// missing from its path throws a NullReferenceException.
        /// </summary>
        private static XmlNode WrapInternalData(XmlNode internalNode)
        {
            var sourceNode = internalNode.SelectSingleNode(StringTable.GetString(3996));
            var containerNode = AppendContainerElement(internalNode, StringTable.GetString(426), StringTable.GetString(3515), StringTable.GetString(3530));
            while (sourceNode.FirstChild != null)
                containerNode.AppendChild(sourceNode.FirstChild);
            internalNode.RemoveChild(sourceNode);
            return containerNode;
        }

        /// <summary>
        /// The checksum is written as decimal text, which DecryptInternalData later reads back with
        /// Convert.ToUInt32.
        /// </summary>
        private static string ComputeChecksum(byte[] data)
        {
            var checksum = new Adler32Checksum();
            using (MemoryStream dataStream = new MemoryStream(data))
                checksum.UpdateFromStream(dataStream);
            return Convert.ToString((long)checksum.Checksum);
        }

        /// <summary>
        /// The padding length comes from ResourceBlob values and the current stream length. When it
        /// differs from the skip value, that many zero bytes are appended at the end. The position
        /// is reset afterwards in every case, so the cipher reads the stream from its start.
        /// </summary>
        private static void PadToBlockSize(Stream stream)
        {
            int paddingLength = (int)(ResourceBlob.ReadInt32(9262) - (stream.Length & ResourceBlob.ReadInt32(9266)));
            if (paddingLength != ResourceBlob.ReadInt32(9270))
            {
                stream.Position = stream.Length;
                stream.Write(new byte[paddingLength], ResourceBlob.ReadInt32(9274), paddingLength);
            }
            stream.Position = ResourceBlob.ReadInt32(9278);
        }

        /// <summary>
        /// The data is copied into a new stream, so padding never touches the caller's array.
        /// </summary>
        private static byte[] Encrypt(byte[] data, string key, bool transformKey)
        {
            using (var dataStream = new MemoryStream())
            {
                dataStream.Write(data, ResourceBlob.ReadInt32(9282), data.Length);
                PadToBlockSize(dataStream);
                return new BlockCipher(transformKey ? TransformKey(key) : key).EncryptStream(dataStream).GetBuffer();
            }
        }

        /// <summary>
        /// Throws FormatException when the node text is not valid base64.
        /// </summary>
        private static string Encrypt(string base64Data, string key, bool transformKey)
        {
            return Convert.ToBase64String(Encrypt(Convert.FromBase64String(base64Data), key, transformKey));
        }

        /// <summary>
        /// The checksum is taken over the plain bytes before encryption. It is the only means
        /// FindKeyAndDecrypt has to tell a right key from a wrong one.
        /// </summary>
        private static void EncryptBinaryContents(XmlNode containerNode, string encryptionKey)
        {
            var contentsNode = containerNode.SelectSingleNode(StringTable.GetString(4005));
            var contents = Convert.FromBase64String(contentsNode.InnerText);
            var checksum = ComputeChecksum(contents);
            DcmFileFormatReader.AddAttribute(contentsNode, StringTable.GetString(4026), checksum);
            var encryptedContents = Encrypt(contents, encryptionKey, ResourceBlob.ReadInt32(9286) != 0);
            contentsNode.InnerText = Convert.ToBase64String(encryptedContents, ResourceBlob.ReadInt32(9290), encryptedContents.Length);
        }

        /// <summary>
        /// Throws when the internal data node cannot be found, because WrapInternalData is given
        /// null.
        /// </summary>
        private static void EncryptInternalData(XmlNode document, string key)
        {
            EncryptBinaryContents(WrapInternalData(document.SelectSingleNode(StringTable.GetString(4049))), key);
        }

        /// <summary>
        /// Elements without the contents child are skipped. The key transform depends on the
        /// contents node's own attribute (see IsEncrypted).
        /// </summary>
        private static void EncryptToothElement(XmlNode element, string encryptionKey)
        {
            var contentsNode = element[StringTable.GetString(4116)];
            if (contentsNode == null)
                return;
            bool transformKey = IsEncrypted(contentsNode);
            contentsNode.InnerText = Encrypt(contentsNode.InnerText, encryptionKey, transformKey);
        }

        private static void EncryptToothCollection(XmlNode document, string key)
        {
            var collectionNode = document.SelectSingleNode(StringTable.GetString(4145));
            if (collectionNode == null)
                return;
            // The node list is copied into a List before the loop, so the loop walks a fixed set
            // of nodes.
            foreach (var element in collectionNode.SelectNodes(StringTable.GetString(4172)).Cast<XmlNode>().ToList())
                EncryptToothElement(element, key);
        }

        /// <summary>
        /// The single node and the node list are each optional; a missing one does not stop the
        /// other from being encrypted.
        /// </summary>
        private static void EncryptBindingIndexes(XmlNode document, string key)
        {
            var octantNode = document.SelectSingleNode(StringTable.GetString(4175));
            if (octantNode != null)
                octantNode.InnerText = Encrypt(octantNode.InnerText, key, ResourceBlob.ReadInt32(9294) != 0);

            var nodes = document.SelectNodes(StringTable.GetString(4256));
            if (nodes == null)
                return;
            foreach (XmlNode node in nodes)
                node.InnerText = Encrypt(node.InnerText, key, ResourceBlob.ReadInt32(9298) != 0);
        }

        private static void EncryptElementIndices(XmlNode document, string key)
        {
            // SelectNodes gives an empty list, not null, when nothing is found at the first place.
            var nodes = document.SelectNodes(StringTable.GetString(4349));
            // The second path is tried only when the first finds nothing. A document with matches
            // under both paths therefore has only the first group encrypted, and
            // DecryptElementIndices follows the same rule.
            if (nodes == null || nodes.Count == 0)
                nodes = document.SelectNodes(StringTable.GetString(4460));
            if (nodes == null)
                return;
            foreach (XmlNode node in nodes)
                node.InnerText = Encrypt(node.InnerText, key, ResourceBlob.ReadInt32(9302) != 0);
        }

        /// <summary>
        /// Every node found at the path is encrypted with the same key-transform setting.
        /// </summary>
        private static void EncryptBoltIndices(XmlNode document, string key)
        {
            var nodes = document.SelectNodes(StringTable.GetString(4569));
            if (nodes == null)
                return;
            foreach (XmlNode node in nodes)
                node.InnerText = Encrypt(node.InnerText, key, ResourceBlob.ReadInt32(9306) != 0);
        }

        /// <summary>
        /// Handled like the bolt indices, with its own path and its own key-transform setting.
        /// </summary>
        private static void EncryptLandmarks(XmlNode document, string key)
        {
            var nodes = document.SelectNodes(StringTable.GetString(4672));
            if (nodes == null)
                return;
            foreach (XmlNode node in nodes)
                node.InnerText = Encrypt(node.InnerText, key, ResourceBlob.ReadInt32(9310) != 0);
        }

        /// <summary>
        /// Works like WrapInternalData but with a different source path and container name. Its
        /// container holds the binary contents node that DecryptInternalData reads next.
        /// </summary>
        private static XmlNode UnwrapInternalData(XmlNode internalNode)
        {
            var sourceNode = internalNode.SelectSingleNode(StringTable.GetString(4745));
            var containerNode = AppendContainerElement(internalNode, StringTable.GetString(421), StringTable.GetString(3515), StringTable.GetString(3530));
            while (sourceNode.FirstChild != null)
                containerNode.AppendChild(sourceNode.FirstChild);
            internalNode.RemoveChild(sourceNode);
            return containerNode;
        }

        /// <summary>
        /// Cutting the decrypted stream to originalSize drops the padding before the checksum is
        /// taken, so the checksum covers the same bytes as ComputeChecksum did. A mismatch returns
        /// null, so the caller can try the next key.
        /// </summary>
        private static MemoryStream TryDecrypt(Stream encryptedStream, string key, long originalSize, uint expectedChecksum)
        {
            var cipher = new BlockCipher(key);
            var decryptedStream = cipher.DecryptStream(encryptedStream);
            decryptedStream.SetLength(originalSize);
            Adler32Checksum checksum = new Adler32Checksum();
            checksum.UpdateFromStream(decryptedStream);
            if (checksum.Checksum != expectedChecksum)
                return null;
            decryptedStream.Seek(ResourceBlob.ReadInt32(9314), (SeekOrigin)ResourceBlob.ReadInt32(9318));
            return decryptedStream;
        }

        /// <summary>
        /// A missing size attribute throws when its Value is read. The checksum attribute is
        /// removed before decryption, so the restored node no longer carries it, even if no key is
        /// found afterwards.
        /// </summary>
        private static string DecryptInternalData(XmlNode document, HpsAndDcmEncryptionKeyQueryCallback keyQueryCallback, System.Collections.Generic.IReadOnlyDictionary<string, string> properties)
        {
            var contentsNode = UnwrapInternalData(document.SelectSingleNode(StringTable.GetString(4049))).SelectSingleNode(StringTable.GetString(4005));
            long originalSize = Convert.ToInt64(contentsNode.Attributes[StringTable.GetString(4754)].Value);
            var checksumAttribute = (XmlAttribute)contentsNode.SelectSingleNode(StringTable.GetString(4795));
            contentsNode.Attributes.Remove(checksumAttribute);
            uint expectedChecksum = Convert.ToUInt32(checksumAttribute.Value);
            return FindKeyAndDecrypt(keyQueryCallback, properties, originalSize, expectedChecksum, contentsNode);
        }

        /// <summary>
        /// Attempt numbers start and step by ResourceBlob values, and the callback returns null
        /// when it has no more keys. The loop runs until a key matches or the callback returns
        /// null, and running out throws SecurityException. Candidate keys are tried untransformed,
        /// and the winning key is returned for the other node groups.
        /// </summary>
        private static string FindKeyAndDecrypt(HpsAndDcmEncryptionKeyQueryCallback keyQueryCallback, System.Collections.Generic.IReadOnlyDictionary<string, string> properties, long originalSize, uint expectedChecksum, XmlNode contentsNode)
        {
            var encryptedStream = new MemoryStream(Convert.FromBase64String(contentsNode.InnerText));
            for (int attempt = ResourceBlob.ReadInt32(9322); ; attempt += ResourceBlob.ReadInt32(9326))
            {
                var encryptionKey = keyQueryCallback(properties, attempt);
                if (encryptionKey == null)
                    break;
                // Each key reads the encrypted bytes from the start; an earlier attempt read them
                // to the end.
                encryptedStream.Position = 0;
                var decryptedStream = TryDecrypt(encryptedStream, encryptionKey, originalSize, expectedChecksum);
                if (decryptedStream != null)
                {
                    contentsNode.InnerText = Convert.ToBase64String(decryptedStream.ToArray());
                    return encryptionKey;
                }
            }

            throw new SecurityException(StringTable.GetString(4820));
        }

        private static void DecryptBindingIndexes(XmlNode document, string key)
        {
            // DecryptNode accepts null, so a missing single node needs no check here.
            DecryptNode(document.SelectSingleNode(StringTable.GetString(4175)), key);
            var nodes = document.SelectNodes(StringTable.GetString(4256));
            if (nodes == null)
                return;
            foreach (XmlNode node in nodes)
                DecryptNode(node, key);
        }

        /// <summary>
        /// Uses the same first-path-then-second rule as EncryptElementIndices, so it reaches the
        /// same group of nodes.
        /// </summary>
        private static void DecryptElementIndices(XmlNode document, string key)
        {
            // SelectNodes gives an empty list, not null, when nothing is found at the first place.
            var nodes = document.SelectNodes(StringTable.GetString(4349));
            if (nodes == null || nodes.Count == 0)
                nodes = document.SelectNodes(StringTable.GetString(4460));
            if (nodes == null)
                return;
            foreach (XmlNode node in nodes)
                DecryptNode(node, key);
        }

        private static void DecryptBoltIndices(XmlNode document, string key)
        {
            var nodes = document.SelectNodes(StringTable.GetString(4569));
            if (nodes == null)
                return;
            foreach (XmlNode node in nodes)
                DecryptNode(node, key);
        }

        private static void DecryptLandmarks(XmlNode document, string key)
        {
            var nodes = document.SelectNodes(StringTable.GetString(4672));
            if (nodes == null)
                return;
            foreach (XmlNode node in nodes)
                DecryptNode(node, key);
        }

        /// <summary>
        /// Uses the default size attribute name; tooth contents pass a different one.
        /// </summary>
        private static void DecryptNode(XmlNode node, string key)
        {
            DecryptNode(node, key, StringTable.GetString(4867));
        }

        /// <summary>
        /// The text and the transform choice are read before the node text is replaced. The size
        /// attribute is required; if the decrypted stream holds 12 bytes and the size says 10, the
        /// node keeps only the first 10.
        /// </summary>
        private static void DecryptNode(XmlNode node, string key, string sizeAttributeName)
        {
            if (node == null)
                return;
            var encryptedText = node.InnerText;
            bool transformKey = IsEncrypted(node);
            long size = ReadSizeAttribute(node, sizeAttributeName);
            node.InnerText = TruncateToBase64(DecryptToStream(encryptedText, key, transformKey), size);
        }

        /// <summary>
        /// An attribute that exists but is not a number makes Convert.ToInt64 throw FormatException
        /// rather than DcmEncryptionException.
        /// </summary>
        private static long ReadSizeAttribute(XmlNode node, string sizeAttributeName)
        {
            var sizeAttribute = node.Attributes[sizeAttributeName];
            if (sizeAttribute != null && sizeAttribute.Value != null)
                return Convert.ToInt64(sizeAttribute.Value);
            throw new DcmEncryptionException(StringTable.GetString(4904));
        }

        /// <summary>
        /// Picks the raw or the transformed key in the same way the Encrypt overloads do.
        /// </summary>
        private static MemoryStream DecryptToStream(string base64Data, string key, bool transformKey)
        {
            var encryptedStream = new MemoryStream(Convert.FromBase64String(base64Data));
            var cipher = new BlockCipher(transformKey ? TransformKey(key) : key);
            return cipher.DecryptStream(encryptedStream);
        }

        /// <summary>
        /// SetLength either cuts the stream or extends it with zero bytes; ToArray then copies
        /// exactly that many bytes.
        /// </summary>
        private static string TruncateToBase64(MemoryStream stream, long length)
        {
            stream.SetLength(length);
            return Convert.ToBase64String(stream.ToArray());
        }

        /// <summary>
        /// Matches EncryptToothCollection element by element, but reads each contents node's size
        /// from its own attribute name.
        /// </summary>
        private static void DecryptToothCollection(XmlNode document, string key)
        {
            var collectionNode = document.SelectSingleNode(StringTable.GetString(4145));
            if (collectionNode == null)
                return;
            foreach (var element in collectionNode.SelectNodes(StringTable.GetString(4172)).Cast<XmlNode>().ToList())
            {
                var contentsNode = element[StringTable.GetString(4116)];
                if (contentsNode != null)
                    DecryptNode(contentsNode, key, StringTable.GetString(5034));
            }
        }

        /// <summary>
        /// A ResourceBlob flag decides whether a newline whitespace node goes in before the
        /// element. The element is always appended as the parent's last child, and it is created in
        /// the parent's owner document.
        /// </summary>
        private static XmlNode AppendContainerElement(XmlNode parentNode, string elementName, string attributeName, string attributeValue)
        {
            if (ResourceBlob.ReadInt32(9330) != 0)
                parentNode.AppendChild(parentNode.OwnerDocument.CreateWhitespace(Environment.NewLine));
            var elementNode = parentNode.AppendChild(parentNode.OwnerDocument.CreateElement(elementName));
            elementNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute(attributeName)).Value = attributeValue;
            return elementNode;
        }
    }
}
