/*
 * Keeps a running two-part sum over bytes, fed either one at a time or from a memory stream, and
 * exposes the combined 32-bit value. Both entry points add each byte to the low sum and then call
 * Normalize, which folds the low sum into the high sum. The two sums are therefore shared state
 * that carries over from one call to the next.
 */
namespace Ciphers
{
    internal class Adler32Checksum
    {
        private uint highCrc;
        private uint lowCrc = (uint)ResourceBlob.ReadInt32(368);

        public Adler32Checksum()
        {

        }

        public uint Checksum
        {
            get
            {
                // The high sum fills the upper 16 bits and the low sum the lower bits; on a
                // little-endian platform, rebuilding with bytes[3] as the top byte gives back the
                // packed value unchanged.
                var bytes = System.BitConverter.GetBytes((highCrc << 16) | lowCrc);

                return ((uint)bytes[3] << 24) +
                       ((uint)bytes[2] << 16) +
                       ((uint)bytes[1] << 8) +
                       bytes[0];

            }
        }

        public void UpdateFromStream(System.IO.MemoryStream input)
        {
            // The start position and the counter both come from the blob, and the loop tests its
            // own counter rather than the stream position, so the step value read at offset 348
            // decides how many bytes are read.
            input.Position = ResourceBlob.ReadInt32(340);
            int counter = ResourceBlob.ReadInt32(344);
            while (counter < input.Length)
            {
                lowCrc += (uint)input.ReadByte();
                Normalize();

                counter += ResourceBlob.ReadInt32(348);
            }
        }

        public void UpdateByte(byte value)
        {
            lowCrc += value;
            Normalize();
        }

        private void Normalize()
        {
            if (lowCrc >= (uint)ResourceBlob.ReadInt32(352))
            {
                lowCrc -= (uint)ResourceBlob.ReadInt32(356);
            }

            highCrc += lowCrc;

            if (highCrc >= (uint)ResourceBlob.ReadInt32(360))
            {
                highCrc -= (uint)ResourceBlob.ReadInt32(364);
            }
        }
    }
}
