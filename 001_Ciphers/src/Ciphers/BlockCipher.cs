/*
 * Encrypts and decrypts 64-bit values with a keyed Feistel network. Its four substitution tables
 * and its round-key table are loaded from ResourceBlob and then rewritten from the key. Each
 * constructor fills the raw tables and checks the key length, then calls Initialize. Initialize
 * mixes the key bytes into the round keys, then encrypts a running block over and over to
 * overwrite the round keys and the substitution tables, so the instance is ready only after it
 * returns. EncryptStream, DecryptStream and EncryptString read their input as Int64 values and
 * transform each block independently, in order.
 */
namespace Ciphers
{
    using System;
    using System.IO;
    using System.Text;

    internal class BlockCipher
    {
        /// <summary>
        /// Wraps a word array that the round function indexes by single bytes. The constructor
        /// rejects any array whose length differs from a count read from ResourceBlob, and it keeps
        /// a reference to the array it is given, so writes through Words change that array too.
        /// </summary>
        private class SubstitutionTable
        {
            public readonly uint[] Words;

            public SubstitutionTable(uint[] t)
            {
                if (t.Length != ResourceBlob.ReadInt32(9543)) throw new ArgumentException(StringTable.GetString(5043));
                this.Words = t;
            }
        }
        /// <summary>
        /// Holds the round-key words, with the same length check against a count read from
        /// ResourceBlob.
        /// </summary>
        private class KeyScheduleTable
        {
            public readonly uint[] Words;

            public KeyScheduleTable(uint[] t)
            {
                if (t.Length != ResourceBlob.ReadInt32(9547)) throw new ArgumentException(StringTable.GetString(5124));
                this.Words = t;
            }
        }

        /// <summary>
        /// These are the live tables read by EncryptBlock and DecryptBlock; only Initialize assigns
        /// them.
        /// </summary>
        private SubstitutionTable sBox0;
        private SubstitutionTable sBox1;
        private SubstitutionTable sBox2;
        private SubstitutionTable sBox3;
        private KeyScheduleTable keySchedule;
        private const int BlockSize = 8;
        /// <summary>
        /// Raw table contents copied from ResourceBlob. The substitution arrays are wrapped
        /// directly, so after Initialize they hold key-dependent values. keyScheduleData is only
        /// read, as the pattern the key is XORed into.
        /// </summary>
        private readonly uint[] sBoxData0;
        private readonly uint[] sBoxData1;
        private readonly uint[] sBoxData2;
        private readonly uint[] sBoxData3;
        private readonly uint[] keyScheduleData;

        /// <summary>
        /// Each raw array is sized by a count read at one offset and filled from the offset right
        /// after it. The key's character count, not its encoded byte count, is checked against the
        /// minimum before the key is encoded with the encoding named in StringTable.
        /// </summary>
        public BlockCipher(string key)
        {
            this.sBoxData0 = new uint[ResourceBlob.ReadInt32(724)];
            ResourceBlob.CopyBlock(this.sBoxData0, 728);
            this.sBoxData1 = new uint[ResourceBlob.ReadInt32(1754)];
            ResourceBlob.CopyBlock(this.sBoxData1, 1758);
            this.sBoxData2 = new uint[ResourceBlob.ReadInt32(2784)];
            ResourceBlob.CopyBlock(this.sBoxData2, 2788);
            this.sBoxData3 = new uint[ResourceBlob.ReadInt32(3814)];
            ResourceBlob.CopyBlock(this.sBoxData3, 3818);
            this.keyScheduleData = new uint[ResourceBlob.ReadInt32(4844)];
            ResourceBlob.CopyBlock(this.keyScheduleData, 4848);
            if (key.Length < ResourceBlob.ReadInt32(4921))
            {
                throw new ArgumentException(StringTable.GetString(3170) + ResourceBlob.ReadInt32(4925) + StringTable.GetString(3213));
            }
            Initialize(Encoding.GetEncoding(StringTable.GetString(3149)).GetBytes(key));
        }

        /// <summary>
        /// Same setup as the string constructor, but it reads its table sizes and contents from its
        /// own ResourceBlob offsets and checks the minimum against the raw byte count.
        /// </summary>
        public BlockCipher(byte[] key)
        {
            this.sBoxData0 = new uint[ResourceBlob.ReadInt32(4929)];
            ResourceBlob.CopyBlock(this.sBoxData0, 4933);
            this.sBoxData1 = new uint[ResourceBlob.ReadInt32(5959)];
            ResourceBlob.CopyBlock(this.sBoxData1, 5963);
            this.sBoxData2 = new uint[ResourceBlob.ReadInt32(6989)];
            ResourceBlob.CopyBlock(this.sBoxData2, 6993);
            this.sBoxData3 = new uint[ResourceBlob.ReadInt32(8019)];
            ResourceBlob.CopyBlock(this.sBoxData3, 8023);
            this.keyScheduleData = new uint[ResourceBlob.ReadInt32(9049)];
            ResourceBlob.CopyBlock(this.keyScheduleData, 9053);
            if (key.Length < ResourceBlob.ReadInt32(9126))
            {
                throw new ArgumentException(StringTable.GetString(3170) + ResourceBlob.ReadInt32(9130) + StringTable.GetString(3213));
            }
            Initialize(key);
        }

        private void Initialize(byte[] key)
        {
            this.sBox0 = new SubstitutionTable(this.sBoxData0);
            this.sBox1 = new SubstitutionTable(this.sBoxData1);
            this.sBox2 = new SubstitutionTable(this.sBoxData2);
            this.sBox3 = new SubstitutionTable(this.sBoxData3);
            // Starts from a fresh array; keyScheduleData is combined into it below rather than
            // used in place.
            this.keySchedule = new KeyScheduleTable(new uint[ResourceBlob.ReadInt32(372)]);
            int i;
            // keyIndex keeps its position from one word to the next, so the key is consumed as one
            // continuous cycle.
            int keyIndex = ResourceBlob.ReadInt32(376);

            i = ResourceBlob.ReadInt32(380);
            while (i < this.keySchedule.Words.Length)
            {
                uint word = (uint)ResourceBlob.ReadInt32(384);
                // Packs successive key bytes into a word by shifting left and ORing in the next
                // byte. The modulo wraps keyIndex, so a key shorter than the bytes needed is
                // reused from its start.
                for (int j = ResourceBlob.ReadInt32(388); j <= ResourceBlob.ReadInt32(404); j += ResourceBlob.ReadInt32(400))
                {
                    word = word << ResourceBlob.ReadInt32(392) | key[keyIndex];
                    keyIndex = (keyIndex + ResourceBlob.ReadInt32(396)) % key.Length;
                }

                this.keySchedule.Words[i] = this.keyScheduleData[i] ^ word;
                i += ResourceBlob.ReadInt32(408);
            }

            // This running block is carried through every EncryptBlock call below, so each
            // generated word depends on all words generated before it.
            long block = ResourceBlob.ReadInt32(412);

            // Each pass encrypts the running block with the round keys as they stand so far. It
            // then stores the low half and the upper half into two consecutive slots: i advances
            // once inside the body and once more in the loop step.
            for (i = ResourceBlob.ReadInt32(416); i < this.keySchedule.Words.Length; i += ResourceBlob.ReadInt32(428))
            {
                block = this.EncryptBlock(block);
                // The cast keeps only the low 32 bits.
                this.keySchedule.Words[i] = (uint)block;

                i += ResourceBlob.ReadInt32(420);

                this.keySchedule.Words[i] = (uint)(block >> ResourceBlob.ReadInt32(424));
            }

            // Collects the tables in an array so the loop below can fill them by index.
            SubstitutionTable[] boxes = new SubstitutionTable[ResourceBlob.ReadInt32(432)];
            boxes[ResourceBlob.ReadInt32(436)] = this.sBox0;
            boxes[ResourceBlob.ReadInt32(440)] = this.sBox1;
            boxes[ResourceBlob.ReadInt32(444)] = this.sBox2;
            boxes[ResourceBlob.ReadInt32(448)] = this.sBox3;
            // Keeps the same running block, so the table words depend on the finished round keys
            // and on every table filled earlier. EncryptBlock reads these tables while they are
            // being overwritten.
            for (i = ResourceBlob.ReadInt32(452); i < ResourceBlob.ReadInt32(480); i += ResourceBlob.ReadInt32(476))
            {
                // The bound takes one table's length for all four; every SubstitutionTable is
                // checked against the same count, so all four share that length.
                for (int j = ResourceBlob.ReadInt32(456); j < boxes[ResourceBlob.ReadInt32(472)].Words.Length; j += ResourceBlob.ReadInt32(468))
                {
                    block = this.EncryptBlock(block);
                    boxes[i].Words[j] = (uint)block;

                    j += ResourceBlob.ReadInt32(460);

                    boxes[i].Words[j] = (uint)(block >> ResourceBlob.ReadInt32(464));
                }
            }
        }

        /// <summary>
        /// Takes the left half from the upper bits and the right half from the low 32 bits. Each
        /// round uses two key words at round*k and round*k plus an offset. A key word is XORed into
        /// one half, that half is split into bytes by BitConverter in machine byte order, and the
        /// four looked-up words are combined by add, XOR, add into the other half.
        /// </summary>
        private long EncryptBlock(long block)
        {
            uint left = (uint)(block >> ResourceBlob.ReadInt32(484));
            uint right = (uint)block;
            int round;
            long low;
            for (round = ResourceBlob.ReadInt32(488); round < ResourceBlob.ReadInt32(540); round += ResourceBlob.ReadInt32(536))
            {
                right ^= this.keySchedule.Words[round * ResourceBlob.ReadInt32(492)];
                byte[] bytes = BitConverter.GetBytes(right);
                left ^= ((this.sBox0.Words[bytes[ResourceBlob.ReadInt32(496)]] + this.sBox1.Words[bytes[ResourceBlob.ReadInt32(500)]]) ^ this.sBox2.Words[bytes[ResourceBlob.ReadInt32(504)]]) + this.sBox3.Words[bytes[ResourceBlob.ReadInt32(508)]];

                left ^= this.keySchedule.Words[round * ResourceBlob.ReadInt32(512) + ResourceBlob.ReadInt32(516)];
                bytes = BitConverter.GetBytes(left);
                right ^= ((this.sBox0.Words[bytes[ResourceBlob.ReadInt32(520)]] + this.sBox1.Words[bytes[ResourceBlob.ReadInt32(524)]]) ^ this.sBox2.Words[bytes[ResourceBlob.ReadInt32(528)]]) + this.sBox3.Words[bytes[ResourceBlob.ReadInt32(532)]];
            }

            // left ^ word is a uint, so widening it to long zero-extends it. Adding it after the
            // shift therefore fills only the low 32 bits.
            low = left ^ this.keySchedule.Words[ResourceBlob.ReadInt32(544)];

            return ((long)(right ^ this.keySchedule.Words[ResourceBlob.ReadInt32(548)]) << ResourceBlob.ReadInt32(552)) + low;
        }

        /// <summary>
        /// Walks the rounds downward and applies each round's two key words in swapped order
        /// compared with EncryptBlock. Its final whitening words come from its own ResourceBlob
        /// offsets.
        /// </summary>
        private long DecryptBlock(long block)
        {
            uint left = (uint)(block >> ResourceBlob.ReadInt32(556));
            uint right = (uint)block;
            int round;
            for (round = ResourceBlob.ReadInt32(560); round > ResourceBlob.ReadInt32(612); round -= ResourceBlob.ReadInt32(608))
            {
                right ^= this.keySchedule.Words[round * ResourceBlob.ReadInt32(564) + ResourceBlob.ReadInt32(568)];
                byte[] bytes = BitConverter.GetBytes(right);
                left ^= ((this.sBox0.Words[bytes[ResourceBlob.ReadInt32(572)]] + this.sBox1.Words[bytes[ResourceBlob.ReadInt32(576)]]) ^ this.sBox2.Words[bytes[ResourceBlob.ReadInt32(580)]]) + this.sBox3.Words[bytes[ResourceBlob.ReadInt32(584)]];

                left ^= this.keySchedule.Words[round * ResourceBlob.ReadInt32(588)];
                bytes = BitConverter.GetBytes(left);
                right ^= ((this.sBox0.Words[bytes[ResourceBlob.ReadInt32(592)]] + this.sBox1.Words[bytes[ResourceBlob.ReadInt32(596)]]) ^ this.sBox2.Words[bytes[ResourceBlob.ReadInt32(600)]]) + this.sBox3.Words[bytes[ResourceBlob.ReadInt32(604)]];
            }

            long low = left ^ this.keySchedule.Words[ResourceBlob.ReadInt32(616)];

            return ((long)(right ^ this.keySchedule.Words[ResourceBlob.ReadInt32(620)]) << ResourceBlob.ReadInt32(624)) + low;
        }


        /// <summary>
        /// Throws IOException when the length is not a whole number of blocks. Otherwise it rewinds
        /// m, reads one Int64 per block, and writes each decrypted value into a new MemoryStream
        /// sized to the input length. The returned stream's Position is left after the last block
        /// written.
        /// </summary>
        public MemoryStream DecryptStream(Stream m)
        {

            if (m.Length % ResourceBlob.ReadInt32(628) != 0)
            {
                throw new IOException(StringTable.GetString(3009));
            }
            MemoryStream ret = new MemoryStream((int)m.Length);
            m.Position = ResourceBlob.ReadInt32(632);
            ret.Position = ResourceBlob.ReadInt32(636);
            BinaryReader br = new BinaryReader(m);
            BinaryWriter bw = new BinaryWriter(ret);
            // Block count; the loop reads exactly this many Int64 values.
            int size = (int)m.Length / ResourceBlob.ReadInt32(640);
            int i = ResourceBlob.ReadInt32(644);

            while (i < size)
            {

                bw.Write(this.DecryptBlock(br.ReadInt64()));
                i += ResourceBlob.ReadInt32(648);
            }

            return ret;
        }

        /// <summary>
        /// Same flow as DecryptStream but with EncryptBlock. It also moves the Position of the
        /// caller's stream.
        /// </summary>
        public MemoryStream EncryptStream(MemoryStream m)
        {

            if (m.Length % ResourceBlob.ReadInt32(652) != 0)
            {
                throw new IOException(StringTable.GetString(3009));
            }
            MemoryStream ret = new MemoryStream((int)m.Length);
            m.Position = ResourceBlob.ReadInt32(656);
            ret.Position = ResourceBlob.ReadInt32(660);
            BinaryReader br = new BinaryReader(m);
            BinaryWriter bw = new BinaryWriter(ret);
            int size = (int)m.Length / ResourceBlob.ReadInt32(664);
            int i = ResourceBlob.ReadInt32(668);

            while (i < size)
            {

                bw.Write(this.EncryptBlock(br.ReadInt64()));
                i += ResourceBlob.ReadInt32(672);
            }

            return ret;
        }

        /// <summary>
        /// Pads the encoded string to a whole number of blocks, writing the pad count into every
        /// pad byte. It encrypts each block and returns the ciphertext decoded with the same
        /// StringTable encoding.
        /// </summary>
        public string EncryptString(string s)
        {

            long length = s.Length / ResourceBlob.ReadInt32(676);
            // The pad count is derived from the character count of s.
            byte paddedBytes = (byte)(ResourceBlob.ReadInt32(680) - s.Length % ResourceBlob.ReadInt32(684));
            byte[] SBytes = Encoding.GetEncoding(StringTable.GetString(3149)).GetBytes(s);
            byte[] SPadded = new byte[(length + ResourceBlob.ReadInt32(688)) * ResourceBlob.ReadInt32(692)];
            Array.Copy(SBytes, SPadded, SBytes.Length);
            int i = ResourceBlob.ReadInt32(696);
            while (i < paddedBytes)
            {

                SPadded[SBytes.Length + i] = paddedBytes;

                i += ResourceBlob.ReadInt32(700);
            }

            byte[] SEncrypted = new byte[(length + ResourceBlob.ReadInt32(704)) * ResourceBlob.ReadInt32(708)];
            using (BinaryWriter writer = new BinaryWriter(new MemoryStream(SEncrypted)))
            {
                using (BinaryReader reader = new BinaryReader(new MemoryStream(SPadded)))
                {
                    // The inclusive bound runs one more pass than length, matching the extra block
                    // reserved in both buffers.
                    for (i = ResourceBlob.ReadInt32(712); i <= length; i += ResourceBlob.ReadInt32(716))
                    {
                        writer.Write(this.EncryptBlock(reader.ReadInt64()));
                    }
                }
            }

            // Decodes the whole encrypted buffer, starting from an offset read from ResourceBlob.
            return Encoding.GetEncoding(StringTable.GetString(3149)).GetString(SEncrypted, ResourceBlob.ReadInt32(720), SEncrypted.Length);
        }
    }
}
