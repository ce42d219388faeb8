/*
 * Works out a SHA-1 hex digest over a memory stream's bytes followed by a text form of ordered
 * properties. The digest is stored in, or checked against, the text of an XML element found by a
 * query string from StringTable. Verify throws a SecurityException when the element exists but its
 * text differs from a newly computed digest. Otherwise it returns one of two flags read from
 * ResourceBlob, chosen by whether the element exists. SetSignature creates and places the element
 * when it is missing.
 */
namespace Ciphers
{
    internal static class XmlSignatureHelper
    {
        internal static bool HasSignature(System.Xml.XmlDocument doc)
        {
            return GetSigElement(doc) != null;
        }

        private static System.Xml.XmlNode GetSigElement(System.Xml.XmlDocument doc)
        {
            return doc.SelectSingleNode(StringTable.GetString(2836));
        }

        internal static bool VerifyDigest(InsertionOrderedDictionary<string, string> contentsProperties, System.Xml.XmlDocument doc, System.IO.MemoryStream stream)
        {
            var hash = ComputeDigest(contentsProperties, stream);
            // The element is read without a null check; Verify calls this only after HasSignature
            // has returned true.
            var sig = GetSigElement(doc);
            // The comparison is exact and case-sensitive, and ComputeDigest produces uppercase hex
            // from BitConverter.ToString.
            return hash == sig.InnerText;
        }

        internal static bool Verify(InsertionOrderedDictionary<string, string> contentsProperties, System.Xml.XmlDocument doc, System.IO.MemoryStream stream)
        {
            if (HasSignature(doc))
            {
                if (false == VerifyDigest(contentsProperties, doc, stream))
                {
                    throw new System.Security.SecurityException(StringTable.GetString(2871));
                }

                return ResourceBlob.ReadInt32(292) != 0;
            }

            return ResourceBlob.ReadInt32(296) != 0;
        }

        internal static string ComputeDigest(InsertionOrderedDictionary<string, string> contentsProperties, System.IO.MemoryStream stream)
        {
            var originalLength = stream.Length;
            var originalPosition = stream.Position;
            System.Text.StringBuilder builder = new System.Text.StringBuilder();

            // There is one line per entry, in insertion order, so the same properties added in a
            // different order give a different digest.
            foreach (var pair in contentsProperties.GetOrderedEntries())
            {
                builder.AppendLine(string.Format(StringTable.GetString(2918), pair.Key, pair.Value));
            }
            var bytes = System.Text.Encoding.UTF8.GetBytes(builder.ToString());

            // The property bytes are added for a short time at the end of the stream, hashing
            // starts at a position read from ResourceBlob, and the length and position are
            // restored afterwards, so the caller's stream comes back to its earlier state.
            stream.Position = stream.Length;
            stream.Write(bytes, ResourceBlob.ReadInt32(300), bytes.Length);
            stream.Position = ResourceBlob.ReadInt32(304);

            var sha1 = new System.Security.Cryptography.SHA1Managed();

            // BitConverter.ToString produces uppercase hex pairs joined by dashes before the
            // replacement is applied.
            var hash = System.BitConverter.ToString(sha1.ComputeHash(stream)).Replace(StringTable.GetString(2933), "");

            stream.SetLength(originalLength);
            stream.Position = originalPosition;

            return hash;
        }

        internal static void RemoveSignature(System.Xml.XmlDocument doc)
        {
            System.Xml.XmlNode sigElement = GetSigElement(doc);
            if (sigElement != null)
            {
                sigElement.ParentNode.RemoveChild(sigElement);
            }
        }

        internal static void SetSignature(System.Xml.XmlDocument doc, InsertionOrderedDictionary<string, string> contentsProperties, System.IO.MemoryStream stream)
        {
            var hash = ComputeDigest(contentsProperties, stream);
            var sig = GetSigElement(doc);
            // A new element goes right after the node found by the second query if there is one,
            // and otherwise at the end of the node found by the first query.
            if (sig == null)
            {
                var props = doc.SelectSingleNode(StringTable.GetString(2936));
                var metaChildNode = doc.SelectSingleNode(StringTable.GetString(2943));
                sig = doc.CreateElement(StringTable.GetString(2982));
                if (metaChildNode != null)
                {
                    props.InsertAfter(sig, metaChildNode);
                }
                else
                {
                    props.AppendChild(sig);
                }
            }
            sig.InnerText = hash;
        }
    }
}
