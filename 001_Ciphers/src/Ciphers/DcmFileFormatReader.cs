using System;
using System.IO;
using System.Xml;
using LanlaZa.Mobile.DcmHandler;

namespace Ciphers
{
    /// <summary>
    /// Reads the container parts of a DCM/HPS document. Where the format's element names live is
    /// part of the embedded payload, which is not in this source, so every lookup of them throws.
    /// </summary>
    internal static class DcmFileFormatReader
    {
        internal static HpsAndDcmFileFormatVersion GetFileFormatVersion(XmlDocument document)
        {
            throw NotInSource("format version");
        }

        internal static InsertionOrderedDictionary<string, string> ReadKeyValuePairs(XmlDocument document)
        {
            throw NotInSource("properties");
        }

        internal static MemoryStream ExtractEmbeddedStream(XmlDocument document)
        {
            var bytes = Convert.FromBase64String(document.SelectSingleNode(PathOf("embedded stream")).InnerText);
            // Growable on purpose: ComputeDigest appends the properties to it and then calls SetLength.
            var stream = new MemoryStream();
            stream.Write(bytes, 0, bytes.Length);
            stream.Position = 0;
            return stream;
        }

        internal static void AddAttribute(XmlNode node, string name, string value)
        {
            node.Attributes.Append(node.OwnerDocument.CreateAttribute(name)).Value = value;
        }

        private static string PathOf(string part)
        {
            throw NotInSource(part);
        }

        private static NotSupportedException NotInSource(string part)
        {
            return new NotSupportedException("The " + part + " path of the DCM/HPS format is in the embedded payload, which is not part of this source.");
        }
    }
}
