/*
 * Fills a facet model with per-corner texture coordinates and texture images read from XML nodes
 * of a *.dcm document. The constructor finds a geometry section and keeps navigators to its child
 * nodes; IsValid reads those nodes, and when no section was found every navigator stays null.
 * Coordinates come in one of two encodings: a per-vertex stream of packed words, or a per-facet
 * table of packed triples matched to facets through Adler-32 checksums of their vertex positions.
 * Both encodings decode each packed 32-bit word through UvPacking.UnpackUv. Texture images are
 * base64 elements under a texture chunk node, and each one is added to the model as a
 * TextureContainer.
 */
using System;
using System.IO;
using LanlaZa.Mobile.DataStructures.ThreeD;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Collections.Generic;
using LanlaZa.Mobile.DataStructures.Algebra;
using System.Linq;

namespace Ciphers
{
    /// <summary>
    /// Reads the texture coordinates and texture objects of a *.dcm file into a facet model.
    /// </summary>
    internal class TextureFacetReader : IFacetModelValidator
    {
        /// <summary>
        /// Set from the resource blob at the end of the constructor; when false, IsValid returns at
        /// once without touching the model.
        /// </summary>
        private readonly bool mhasDeltaUV;

        /// <summary>
        /// Navigators to child nodes of the geometry section; all stay null when the constructor
        /// finds no such section, and any one of them is null when its node is absent.
        /// </summary>
        private readonly XPathNavigator mSTTGFscalars;
        private readonly XPathNavigator mtextureChunk;
        private readonly XPathNavigator mparametricVerticesIndex;
        private readonly XPathNavigator mdeltaUV;
        private readonly XPathNavigator mchangedFacets;
        private readonly DcmStreamCipher mstreamCipher;

        private static class UvPacking
        {
            private const uint C_vertexIdxBitSet = 0x8000;
            private const uint C_vertexIdxUsedBitsMask = 0x7FFF;
            private const float C_uvScale = 3.051851e-05f;
            private const float C_uvOffset = 0.015625477f;

            /// <summary>
            /// Computes a checksum over the facet's vertex coordinates, placed in the given vertex order.
            /// </summary>
            /// <param name="data">Facet model holding the vertices.</param>
            /// <param name="f">Facet to hash.</param>
            /// <param name="indices">Positions of the three vertices.</param>
            static public uint ComputeFacetHash(IFacetModel data, Facet f, Vector3i indices)
            {
                // The X, Y and Z of the three vertices go into a float array at slots derived from
                // indices, so the argument decides which vertex comes first in the hashed bytes;
                // the same facet passed in a rotated order gives a different byte sequence and
                // usually a different checksum.
                Adler32Checksum checksum = new Adler32Checksum();
                MemoryStream ms = new MemoryStream();
                float[] all_data = new float[ResourceBlob.ReadInt32(9407)];
                byte[] all_bytes = new byte[all_data.Length * ResourceBlob.ReadInt32(9411)];
                Vector3f v = data.Verts[f.V0Idx];
                all_data[indices.X * ResourceBlob.ReadInt32(9415)] = v.X;
                all_data[indices.X * ResourceBlob.ReadInt32(9419) + ResourceBlob.ReadInt32(9423)] = v.Y;
                all_data[indices.X * ResourceBlob.ReadInt32(9427) + ResourceBlob.ReadInt32(9431)] = v.Z;

                v = data.Verts[f.V1Idx];
                all_data[indices.Y * ResourceBlob.ReadInt32(9435)] = v.X;
                all_data[indices.Y * ResourceBlob.ReadInt32(9439) + ResourceBlob.ReadInt32(9443)] = v.Y;
                all_data[indices.Y * ResourceBlob.ReadInt32(9447) + ResourceBlob.ReadInt32(9451)] = v.Z;


                v = data.Verts[f.V2Idx];
                all_data[indices.Z * ResourceBlob.ReadInt32(9455)] = v.X;
                all_data[indices.Z * ResourceBlob.ReadInt32(9459) + ResourceBlob.ReadInt32(9463)] = v.Y;
                all_data[indices.Z * ResourceBlob.ReadInt32(9467) + ResourceBlob.ReadInt32(9471)] = v.Z;

                // BlockCopy copies the raw bytes of the floats in machine byte order, so the
                // checksum depends on the exact bit patterns of the coordinates, not on rounded
                // values.
                Buffer.BlockCopy(all_data, ResourceBlob.ReadInt32(9475), all_bytes, ResourceBlob.ReadInt32(9479), all_bytes.Length);

                ms.Write(all_bytes, ResourceBlob.ReadInt32(9483), all_bytes.Length);

                checksum.UpdateFromStream(ms);
                return checksum.Checksum;
            }

            /// <summary>
            /// Unpacks a uv coordinate stored in a 32-bit word.
            /// </summary>
            /// <param name="stuv">Packed uv coordinate.</param>
            /// <returns>The uv coordinate.</returns>
            static public Vector2f UnpackUv(uint stuv)
            {
                Vector2f uv = new Vector2f();
                // Each axis is decoded on its own: a flag bit chosen by a mask decides whether the
                // masked bits are only scaled, or scaled and then shifted down by an offset.
                if (((int)stuv & ResourceBlob.ReadInt32(9487)) == 0)
                {
                    uv.X = (uint)((int)stuv & ResourceBlob.ReadInt32(9491)) * ResourceBlob.ReadSingle(9495);
                }
                else
                {
                    uv.X = (uint)((int)stuv & ResourceBlob.ReadInt32(9499)) * ResourceBlob.ReadSingle(9503) - ResourceBlob.ReadSingle(9507);
                }
                if (((int)stuv & ResourceBlob.ReadInt32(9511)) == 0)
                {
                    // U comes from the low bits of the word and V from the bits shifted down; in
                    // this branch the shifted word is scaled without a further mask.
                    uv.Y = (stuv >> ResourceBlob.ReadInt32(9515)) * ResourceBlob.ReadSingle(9519);
                }
                else
                {
                    uv.Y = (uint)((int)(stuv >> ResourceBlob.ReadInt32(9523)) & ResourceBlob.ReadInt32(9527)) * ResourceBlob.ReadSingle(9531) - ResourceBlob.ReadSingle(9535);
                }
                return uv;
            }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="TextureFacetReader"/> class.
        /// </summary>
        /// <param name="xGeometry">The dentitioning section of the *.dcm file.</param>
        public TextureFacetReader(XPathNavigator xGeometry)
        {
            mstreamCipher = new DcmStreamCipher();
            // A null input raises XmlSchemaException, so callers see the same exception type as
            // for a malformed document.
            if (xGeometry == null) throw new XmlSchemaException(StringTable.GetString(675));
            // Moving to the root and then to its first child makes the lookups relative to the
            // document element, wherever the caller left the navigator.
            xGeometry.MoveToRoot();

            //We are in Body beginning of the file the pointer will be moved to DcmFile
            xGeometry.MoveToFirstChild();

            //We are in DcmFile, we should find the next node to query (Dentitioning). 
            XPathNavigator dentitioning = xGeometry.SelectSingleNode(StringTable.GetString(2295));
            XPathNavigator scan = dentitioning;

            // If the first section name is not found, a second name is tried as a fallback.
            if (dentitioning == null)
            {
                scan = xGeometry.SelectSingleNode(StringTable.GetString(2318));
            }
            // With neither section present, only the flag is set before returning, and every
            // navigator stays null.
            if (scan == null)
            {
                mhasDeltaUV = (ResourceBlob.ReadInt32(280) != 0);
                return;
            }

            mchangedFacets = scan.SelectSingleNode(StringTable.GetString(2343));
            mtextureChunk = scan.SelectSingleNode(StringTable.GetString(2370));
            mdeltaUV = scan.SelectSingleNode(StringTable.GetString(2397));
            mparametricVerticesIndex = scan.SelectSingleNode(StringTable.GetString(2440));
            mSTTGFscalars = scan.SelectSingleNode(StringTable.GetString(2475));

            // At least one coordinate encoding must be present, the delta UV stream or the
            // parametric index table, and the index table cannot be used without its STTGF
            // triples, which the second check enforces.
            if (mparametricVerticesIndex == null && mdeltaUV == null)
            {
                throw new XmlSchemaException(StringTable.GetString(2512));
            }
            if (mparametricVerticesIndex != null && mSTTGFscalars == null)
            {
                throw new XmlSchemaException(StringTable.GetString(2563));
            }
            mhasDeltaUV = (ResourceBlob.ReadInt32(284) != 0);
        }

        public bool IsValid(IFacetModel model)
        {
            // When the flag is false, the method returns a value read from the resource blob and
            // leaves the model unchanged.
            if (!mhasDeltaUV) return ResourceBlob.ReadInt32(136) != 0;

            // The delta UV stream takes precedence. The parametric path runs only when that node
            // is absent, and the constructor's checks then ensure that the index table and its
            // triples exist.
            if (mdeltaUV == null)
            {
                //Read binary data for parametric vertices:
                uint[] facetHashes = getVxVyVzInit(model);
                FacetTextureCoordinates[] s = getSTTGFScalars();
                // addScale only validates sizes here; it must run before GroupFacets, whose
                // indexing into s relies on that check.
                addScale(model, s);

                GroupFacets(model, facetHashes, s);
            }
            else
            {
                ReadBinaryAndAddUvCoordinates(model, GetContentStream());
            }

            // The texture chunk needs at least one child; the stored navigator itself is moved
            // through the children and ends on the last sibling.
            if (!mtextureChunk.MoveToFirstChild()) throw new XmlSchemaException(StringTable.GetString(1462));
            do
            {
                if (mtextureChunk.Name == StringTable.GetString(1515))
                {
                    // The element text is base64, and the decoded bytes are passed whole to
                    // TextureContainer as the image.
                    byte[] bytes = Convert.FromBase64String(mtextureChunk.Value);

                    // The format is chosen by comparing a single byte at a fixed position of the
                    // image with a constant from the resource blob; one value selects one format
                    // and any other byte selects the other.
                    TextureContainer.Format format = (TextureContainer.Format)(bytes[ResourceBlob.ReadInt32(140)] == ResourceBlob.ReadInt32(144) ? ResourceBlob.ReadInt32(152) : ResourceBlob.ReadInt32(148));

                    string idString = mtextureChunk.GetAttribute(StringTable.GetString(1540), "");
                    // Elements without the id attribute are skipped silently, because GetAttribute
                    // returns an empty string for a missing attribute.
                    if (!string.IsNullOrEmpty(idString))
                    {
                        TextureContainer texture = new TextureContainer(bytes, bytes.Length, format, idString, ResourceBlob.ReadInt32(156));
                        // The numeric attributes are parsed with Convert.ToInt32, so a missing one
                        // arrives as an empty string and raises FormatException, and a non-numeric
                        // one fails the same way.
                        texture.Id = System.Convert.ToInt32(mtextureChunk.GetAttribute(StringTable.GetString(1563), ""));
                        int width = System.Convert.ToInt32(mtextureChunk.GetAttribute(StringTable.GetString(1594), ""));
                        int heigth = System.Convert.ToInt32(mtextureChunk.GetAttribute(StringTable.GetString(1605), ""));
                        int bpp = System.Convert.ToInt32(mtextureChunk.GetAttribute(StringTable.GetString(1618), ""));
                        texture.Heigth = heigth;
                        texture.Width = width;
                        texture.BytesPerPixel = bpp;
                        model.AddTextureObject(texture);
                    }
                }
            } while (mtextureChunk.MoveToNext());

            // Finishing with no texture in the model is an error even after every child was
            // visited; texture objects already in the model before this call count toward the
            // total.
            if (model.TextureObjects.Count == 0)
            {
                throw new Exception(StringTable.GetString(1645));
            }

            return ResourceBlob.ReadInt32(160) != 0;
        }
        private string reverseString(string str)
        {
            // The characters are taken in reverse order, and each is XORed with a value from the
            // resource blob before they are joined back into a string.
            return string.Concat(str.Reverse().Select(c => (char) (c ^ ResourceBlob.ReadInt32(9539))));
        }

        /// <summary>
        /// Creates a stream that points to the beginning of the texture information.
        /// </summary>
        /// <returns> A stream pointing to the beginning of the texture information.</returns>
        private Stream GetContentStream()
        {
            Stream s = new MemoryStream(Convert.FromBase64String(mdeltaUV.Value));
            // The stream starts at a fixed header offset read from the resource blob, so
            // ReadBinaryAndAddUvCoordinates begins reading at its first flag byte.
            s.Position = ResourceBlob.ReadInt32(164);
            return s;
        }

        /// <summary>
        /// Reads out all the uv coordinates and associates them with the correct facet
        /// </summary>
        /// <param name="model">Facet model</param>
        /// <param name="stream">Stream positioned at the uv coordinates</param>
        private void ReadBinaryAndAddUvCoordinates(IFacetModel model, Stream stream)
        {
            // Disposing the reader also closes the stream returned by GetContentStream.
            using (BinaryReader binaryReader = new BinaryReader(stream))
            {
                // Routes a coordinate to the UV0, UV1 or UV2 slot of a facet, according to which
                // corner the vertex occupies in that facet; if the vertex reports none of these
                // orders, the value is dropped.
                Action<Vertex, int, Vector2f> action = (vertex, facetIndex, uv) =>
                {
                    switch (vertex.GetVertexOrderForFacetID(model.GetFacet(facetIndex).Index))
                    {
                        case VertexOrder.V0:
                            model.Facets[facetIndex].UV0 = uv;
                            break;
                        case VertexOrder.V1:
                            model.Facets[facetIndex].UV1 = uv;
                            break;
                        case VertexOrder.V2:
                            model.Facets[facetIndex].UV2 = uv;
                            break;
                    }
                };

                // The stream holds one record per vertex in the model's vertex order, so a vertex
                // count that differs from the writer's misaligns every later record or ends in an
                // EndOfStreamException.
                foreach (var v in model.Vertices)
                {
                    byte parameterFlag = binaryReader.ReadByte();
                    List<int> connectedFacets = v.ConnectedFacetIDs;

                    // One flag value means a single packed word shared by every facet around the
                    // vertex; a word equal to a sentinel from the resource blob carries no
                    // coordinate, and those facets keep their current values.
                    if (parameterFlag == ResourceBlob.ReadInt32(168))
                    {
                        uint stuv = binaryReader.ReadUInt32();
                        if ((int)stuv == ResourceBlob.ReadInt32(172))
                            continue;

                        Vector2f st = UvPacking.UnpackUv(stuv);

                        foreach (int facetIndex in connectedFacets)
                        {
                            action(v, facetIndex, st);
                        }
                    }
                    else
                    {
                        // Otherwise one word follows per connected facet. A flag below a limit
                        // also states that facet count, which must match the model or
                        // ArgumentOutOfRangeException is thrown; larger flags skip this check.
                        if (parameterFlag < ResourceBlob.ReadInt32(176))
                        {
                            if (connectedFacets.Count != parameterFlag)
                            {
                                throw new ArgumentOutOfRangeException(StringTable.GetString(1690));
                            }
                        }
                        // Facets must be ordered with the lowest Id first
                        connectedFacets.Sort();

                        // Words are consumed in ascending facet id order, as set by the sort; a
                        // sentinel word still uses up its four bytes before it is skipped.
                        foreach (int facetIdx in connectedFacets)
                        {
                            uint stuv = binaryReader.ReadUInt32();
                            if ((int)stuv == ResourceBlob.ReadInt32(180))
                                continue;

                            Vector2f st = UvPacking.UnpackUv(stuv);
                            action(v, facetIdx, st);
                        }
                    }
                }
            }

        }
 


 
        /// <summary>
        /// Reads the STTGF texture coordinates, three uv coordinates per entry.
        /// </summary>
        /// <returns>Array of texture coordinates</returns>
        FacetTextureCoordinates[] getSTTGFScalars()
        {
            // The count attribute is checked against the decoded length at 12 bytes per triple;
            // for example, 36 bytes admit at most 3 entries, and a negative or larger count raises
            // XmlSchemaException before any word is read.
            int scalar_indexes = Convert.ToInt32(mSTTGFscalars.GetAttribute(StringTable.GetString(1983), ""));
            byte[] bytes = Convert.FromBase64String(mSTTGFscalars.Value);
            if (scalar_indexes < 0 || scalar_indexes > bytes.Length / (3 * sizeof(uint)))
            {
                throw new XmlSchemaException("STTGF scalar count exceeds the encoded data.");
            }

            FacetTextureCoordinates[] scalar_bundels = new FacetTextureCoordinates[scalar_indexes];

            // j is the byte offset into the decoded data and advances after each of the three
            // words, while i indexes the result array.
            int j = ResourceBlob.ReadInt32(196);
            for (int i = ResourceBlob.ReadInt32(200); i < scalar_indexes; i += ResourceBlob.ReadInt32(216))
            {
                uint s_scalars = System.BitConverter.ToUInt32(bytes, j);
                scalar_bundels[i].UV0 = UvPacking.UnpackUv(s_scalars);
                j += ResourceBlob.ReadInt32(204);

                uint t_scalars = System.BitConverter.ToUInt32(bytes, j);
                scalar_bundels[i].UV1 = UvPacking.UnpackUv(t_scalars);
                j += ResourceBlob.ReadInt32(208);

                uint gf_scalars = System.BitConverter.ToUInt32(bytes, j);
                scalar_bundels[i].UV2 = UvPacking.UnpackUv(gf_scalars);
                j += ResourceBlob.ReadInt32(212);
            }

            return scalar_bundels;
        }

        /// <summary>
        /// Get the indexes into the array of STTGF words.
        /// </summary>
        /// <param name="model">Facet model.</param>
        /// <returns>Array of parametric index values</returns>
        uint[] getVxVyVzInit(IFacetModel model)
        {

            // The table must hold exactly one entry per facet, because GroupFacets reads
            // facetHashes by facet position.
            int index_count = Convert.ToInt32(mparametricVerticesIndex.GetAttribute(StringTable.GetString(1824), ""));
            if (model.FacetCount != index_count)
            {
                throw new Exception(StringTable.GetString(1845));
            }

            byte[] bytes = Convert.FromBase64String(mparametricVerticesIndex.Value);
            // Each entry needs four bytes, so 10 facets require at least 40 decoded bytes; extra
            // trailing bytes are ignored.
            if (index_count < 0 || bytes.Length / sizeof(uint) < index_count)
            {
                throw new XmlSchemaException("Parametric vertex index count exceeds the encoded data.");
            }

            uint[] index_array = new uint[index_count];

            for (int i = ResourceBlob.ReadInt32(184); i < index_count; i += ResourceBlob.ReadInt32(192))
            {
                // Each entry is a stored checksum that GroupFacets compares with ComputeFacetHash
                // for the facet at the same position.
                index_array[i] = BitConverter.ToUInt32(bytes, i * ResourceBlob.ReadInt32(188));
            }
            return index_array;
        }

        private enum UvLayout
        {
            Default = 0,
            Rotated = 1,
        };

        private void addScale(IFacetModel model, FacetTextureCoordinates[] s)
        {
            // Only one changed-facet count is supported; any other value raises
            // NotImplementedException.
            int changedFacetCount = Convert.ToInt32(mchangedFacets.GetAttribute(StringTable.GetString(2010), ""));
            if (changedFacetCount != ResourceBlob.ReadInt32(220))
            {
                throw new NotImplementedException(StringTable.GetString(2031));
            }

            byte[] bytes = Convert.FromBase64String(mchangedFacets.Value);
            int[] facet_indexes = new int[changedFacetCount];

            for (int i = ResourceBlob.ReadInt32(224); i < changedFacetCount; i += ResourceBlob.ReadInt32(232))
            {
                // The decoded values are read as 32-bit integers into facet_indexes, and the check
                // below uses the array's length.
                facet_indexes[i] = BitConverter.ToInt32(bytes, i * ResourceBlob.ReadInt32(228));
            }

            // s must hold one triple per facet for each changed-facet entry; with 100 facets and a
            // count of 2, 200 triples are required, otherwise an exception is thrown.
            if ((model.FacetCount * facet_indexes.Length) != s.Length)
            {
                throw new Exception(StringTable.GetString(2104));
            }
        }

        private void GroupFacets(IFacetModel model, uint[] facetHashes, FacetTextureCoordinates[] s)
        {
            // j is the facet position, kept in step with the foreach so that it indexes both
            // model.Facets and facetHashes.
            int j = ResourceBlob.ReadInt32(236);
            int index_count = Convert.ToInt32(mchangedFacets.GetAttribute(StringTable.GetString(2010), ""));

            foreach (Facet f in model.Facets)
            {
                // Facet j's stored triple sits at j times the changed-facet count. addScale has
                // already checked that s holds FacetCount times that count entries, so the offset
                // stays in range for every facet. getVxVyVzInit guarantees one checksum per facet,
                // so facetHashes[j] also exists.
                int offset = j * index_count;
                // The facet is hashed with its vertices placed in three different orders; the
                // order that reproduces the stored checksum shows how the stored triple is rotated
                // against the facet's corners.
                if (facetHashes[j] == UvPacking.ComputeFacetHash(model, f, new Vector3i(ResourceBlob.ReadInt32(240), ResourceBlob.ReadInt32(244), ResourceBlob.ReadInt32(248))))
                {
                    model.Facets[j].UV0 = s[offset].UV0;
                    model.Facets[j].UV1 = s[offset].UV1;
                    model.Facets[j].UV2 = s[offset].UV2;
                }
                else if (facetHashes[j] == UvPacking.ComputeFacetHash(model, f, new Vector3i(ResourceBlob.ReadInt32(252), ResourceBlob.ReadInt32(256), ResourceBlob.ReadInt32(260))))
                {
                    // Second match: the stored triple is rotated by one, so UV0 takes the stored
                    // UV1, UV1 the stored UV2 and UV2 the stored UV0.
                    model.Facets[j].UV0 = s[offset].UV1;
                    model.Facets[j].UV1 = s[offset].UV2;
                    model.Facets[j].UV2 = s[offset].UV0;
                }
                else if (facetHashes[j] == UvPacking.ComputeFacetHash(model, f, new Vector3i(ResourceBlob.ReadInt32(264), ResourceBlob.ReadInt32(268), ResourceBlob.ReadInt32(272))))
                {
                    // Third match: the opposite rotation, so UV0 takes the stored UV2, UV1 the
                    // stored UV0 and UV2 the stored UV1.
                    model.Facets[j].UV0 = s[offset].UV2;
                    model.Facets[j].UV1 = s[offset].UV0;
                    model.Facets[j].UV2 = s[offset].UV1;
                }
                else
                {
                    // A facet that matches none of the orders aborts the whole grouping, and the
                    // facets before it keep the coordinates already assigned.
                    throw new Exception(StringTable.GetString(2264));
                }
                j += ResourceBlob.ReadInt32(276);
            }
        }
    }
}
