/*
 * Loads a second embedded resource in the same way as ResourceBlob and decodes strings from it
 * when asked. At each offset there is a length prefix followed by UTF-16 bytes, and each result is
 * interned.
 */
namespace Ciphers
{
    internal class StringTable
    {
        internal static readonly byte[] Payload;

        static StringTable()
        {
            if (Payload == null)
            {
                var resourceName = "VGhyZWVTaGFwZS5Nb2JpbGUuRGNtSGFuZGxlciQ=";
                var nameAsBytes = System.Convert.FromBase64String(resourceName);
                resourceName = System.Text.Encoding.UTF8.GetString(nameAsBytes, 0, nameAsBytes.Length);
                var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                Payload = StreamHelper.XorAndInflate(97L, stream);
            }
        }

        internal static string GetString(int dataLocation)
        {
            // The prefix layout is the same as in ResourceBlob.CopyBlock, and the length counts
            // bytes, so a string of n characters has a prefix of 2n.
            var length = 0;

            //7 bit encoded int
            if ((Payload[dataLocation] & 0x80) == 0)
            {
                length = (int) Payload[dataLocation];
                dataLocation++;
            }
            else if ((Payload[dataLocation] & 0x40) == 0)
            {
                length = (Payload[dataLocation] & 0x7f) << 8;
                length += (int) Payload[dataLocation + 1];
                dataLocation += 2;
            }
            else
            {
                length = (Payload[dataLocation] & 0x3f) << 24;
                length += (int) Payload[dataLocation + 1] << 16;
                length += (int) Payload[dataLocation + 2] << 8;
                length += (int) Payload[dataLocation + 3];
                dataLocation += 4;
            }

            if (length < 1)
            {
                return string.Empty;
            }

            // Encoding.Unicode is UTF-16 little-endian; interning makes repeated reads of the same
            // offset return one shared string instance.
            var got = System.Text.Encoding.Unicode.GetString(Payload, dataLocation, length);
            return string.Intern(got);
        }
    }
}
