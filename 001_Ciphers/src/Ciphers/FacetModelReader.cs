/*
 * Rebuilds a facet model from two memory streams: one of packed float triples read as vertices,
 * and one of byte-tagged records that create triangles. ReadFacets clears the model, then
 * ReadFacetsCore rewinds both streams, loads every vertex, and reads records until the face stream
 * runs out. Records work on a linked list of vertex indexes used as a ring with a cursor node;
 * start records reset the ring to one triangle, others add, remove or step over entries while
 * emitting triangles. A running sequential vertex offset supplies the new vertex for fan,
 * ring-step and skip records, so vertices must be stored in the order those records consume them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LanlaZa.Mobile.DataStructures;
using LanlaZa.Mobile.DataStructures.Algebra;
using LanlaZa.Mobile.DataStructures.ThreeD;

namespace Ciphers
{
  /// <summary>
  /// State lives in fields across record reads and is reset by ReadVertices, so one instance
  /// decodes one pair of streams at a time.
  /// </summary>
  internal class FacetModelReader
  {
    private int _vertexOffset;  // offset from beginning of all Vertices loaded.
    /// <summary>
    /// Ring of vertex indexes that the following records build on; each start record replaces it
    /// with exactly three entries.
    /// </summary>
    private LinkedList<RingEntry> _theCurrentVertexIndexes;
    /// <summary>
    /// Cursor into the ring; every record that does not end the stream sets it to the node held in
    /// tempNode.
    /// </summary>
    private LinkedListNode<RingEntry> _theCurrentNode;
    private int[] _myFacetOrderArray;

    public FacetModelReader()
    {
    }

    //----------------------------------------------------------------------Public ------------------------------------------------------//
    internal int[] FacetOrderArray
    {
      set { _myFacetOrderArray = value; }
      get { return _myFacetOrderArray; }
    }

    public void ReadFacets(MemoryStream colorDataInStream, MemoryStream faceDataInStream, IFacetModel geometry)
    {
      // Clearing first makes vertex indexes start at 0, matching _vertexOffset and the indexes
      // stored in the face stream.
      geometry.Clear();
      ReadFacetsCore(colorDataInStream, faceDataInStream, geometry);
    }

    //-------------------------------------------------------Protected-------------------------------------------------------------------//
    /// <summary>
    /// This is a function that assumes all vertices are in my color data stream and that they are normally ordered
    /// </summary>
    /// <param name="colorDataInStream"></param>
    /// <param name="faceDataInStream"></param>
    /// <param name="geometry"></param>
    protected void ReadFacetsCore(MemoryStream colorDataInStream, MemoryStream faceDataInStream, IFacetModel geometry)
    {
      // Rewinding lets callers pass streams that were just written, without seeking back
      // themselves.
      colorDataInStream.Position = 0L; //go to the indexOffset
      faceDataInStream.Position = 0L;

      var colorReader = new BinaryReader(colorDataInStream);
      var facetReader = new BinaryReader(faceDataInStream);

      // Vertices must be loaded first: CheckVertexIndex tests against geometry.VertexCount.
      // ReadVertices also creates the ring and resets _vertexOffset, which every record relies on.
      ReadVertices(colorReader, geometry);

      Boolean isDone = false;
      while (!isDone)
      {
        isDone = ReadNextFacetRecord(facetReader, geometry);
      }
    }

    /// <returns>True if there are no more polygons in the stream</returns>
    protected Boolean ReadNextFacetRecord(BinaryReader inFacesStream, IFacetModel geometry)
    {
      // Reaching the end of the face stream is the only way this method returns true.
      if (inFacesStream.BaseStream.Position >= inFacesStream.BaseStream.Length)
      {
        _theCurrentVertexIndexes.Clear();
        return true;
      }

      RecordKind polyType = RecordKind.RingStep;

      //Local variables for readability
      int index0 = 0;
      int index1 = 0;
      int index2 = 0;

      LinkedListNode<RingEntry> tempNode = null;

      ReadPolyTypeBasedOnIndexSize(inFacesStream, ref polyType, ref index0, ref index1, ref index2);

      switch (polyType)
      {
        // The three indexes just read are ignored; the next three sequential vertices are used.
        // Example: _vertexOffset 6 gives triangle (6,7,8) and leaves _vertexOffset at 9.
        case RecordKind.StartFan:
          CheckVertexIndex(_vertexOffset, geometry);
          CheckVertexIndex(_vertexOffset + 1, geometry);
          CheckVertexIndex(_vertexOffset + 2, geometry);
          _theCurrentVertexIndexes.Clear();
          geometry.FacetCreate(_vertexOffset, (_vertexOffset + 1), (_vertexOffset + 2));
          _theCurrentVertexIndexes.AddLast(new RingEntry(_vertexOffset));
          _theCurrentVertexIndexes.AddLast(new RingEntry(_vertexOffset + 1));
          _theCurrentVertexIndexes.AddLast(new RingEntry(_vertexOffset + 2));

          tempNode = _theCurrentVertexIndexes.First;

          _vertexOffset += 3;


          break;

        // Explicit indexes; _vertexOffset is not advanced.
        case RecordKind.StartTriangle:
        case RecordKind.StartTriangleAlt:
          CheckVertexIndex(index0, geometry);
          CheckVertexIndex(index1, geometry);
          CheckVertexIndex(index2, geometry);
          _theCurrentVertexIndexes.Clear();
          geometry.FacetCreate(index0, index1, index2);
          _theCurrentVertexIndexes.AddLast(new RingEntry(index0));
          _theCurrentVertexIndexes.AddLast(new RingEntry(index1));
          _theCurrentVertexIndexes.AddLast(new RingEntry(index2));
          tempNode = _theCurrentVertexIndexes.First;
          break;

        // Example: ring (0,1,2) with the cursor on 0 and _vertexOffset 3 emits triangle (3,1,0),
        // inserts 3 between 0 and 1, and moves the cursor to 1, because tempNode was taken before
        // the insertion.
        case RecordKind.RingStep:
          CheckVertexIndex(_vertexOffset, geometry);
          tempNode = CyclicLinkedList.NextCyclic(_theCurrentNode);
          geometry.FacetCreate(_vertexOffset, tempNode.Value.VertexIndex, _theCurrentNode.Value.VertexIndex);
          _theCurrentVertexIndexes.AddAfter(_theCurrentNode, new RingEntry(_vertexOffset));
          _vertexOffset += 1;
          break;

        // Emits the ear (current, previous, next), drops the current entry and moves the cursor to
        // the entry that followed it.
        case RecordKind.CloseEar:
          tempNode = CyclicLinkedList.NextCyclic(_theCurrentNode);
          geometry.FacetCreate(_theCurrentNode.Value.VertexIndex, CyclicLinkedList.PreviousCyclic(_theCurrentNode).Value.VertexIndex,
                               tempNode.Value.VertexIndex);
          _theCurrentVertexIndexes.Remove(_theCurrentNode);
          break;

        // Emits (current, second-next, next), removes the next entry and leaves the cursor on the
        // former second-next, which now directly follows current.
        case RecordKind.SkipAndClose:
          tempNode = CyclicLinkedList.NextCyclic(CyclicLinkedList.NextCyclic(_theCurrentNode));
          geometry.FacetCreate(_theCurrentNode.Value.VertexIndex, tempNode.Value.VertexIndex, CyclicLinkedList.NextCyclic(_theCurrentNode).Value.VertexIndex);
          _theCurrentVertexIndexes.Remove(CyclicLinkedList.NextCyclic(_theCurrentNode));
          break;

        // Moves the cursor one entry on without emitting a triangle or changing the ring.
        case RecordKind.Advance:
          tempNode = CyclicLinkedList.NextCyclic(_theCurrentNode);
          break;

        // Same as RingStep, but the vertex index comes from the record and _vertexOffset is unchanged.
        case RecordKind.AppendFacet:
        case RecordKind.AppendCheckedFacet:
          tempNode = CyclicLinkedList.NextCyclic(_theCurrentNode);

          CheckVertexIndex(index0, geometry);

          geometry.FacetCreate(index0, tempNode.Value.VertexIndex, _theCurrentNode.Value.VertexIndex);
          _theCurrentVertexIndexes.AddAfter(_theCurrentNode, new RingEntry(index0));
          break;

        // Emits no triangle; both branches drop current and move the cursor to the entry after it,
        // and the first also drops the previous entry when it holds the same vertex index as the
        // next.
        case RecordKind.RemoveOrAdvance:
          if (CyclicLinkedList.PreviousCyclic(_theCurrentNode).Value.VertexIndex == CyclicLinkedList.NextCyclic(_theCurrentNode).Value.VertexIndex)
          {
            tempNode = CyclicLinkedList.NextCyclic(_theCurrentNode); //must be called before removal of elements
            _theCurrentVertexIndexes.Remove(CyclicLinkedList.PreviousCyclic(_theCurrentNode)); // make sure we don't have next the same as previous
            _theCurrentVertexIndexes.Remove(_theCurrentNode);
          }
          else
          {
            tempNode = CyclicLinkedList.NextCyclic(_theCurrentNode); //must be called before removal of elements
            _theCurrentVertexIndexes.Remove(_theCurrentNode);
          }

          break;

        // Consumes one sequential vertex without a triangle, leaving the ring and the cursor as
        // they were.
        case RecordKind.SkipOffset:
          _vertexOffset += 1;
          tempNode = _theCurrentNode;
          break;

        // Any type byte outside the enum lands here, so a corrupt record stops the whole read with
        // an exception.
        default:
          throw new Exception("FacetStreamReader::HandleFacetStreamR() Unknown facet type.");
      }

      _theCurrentNode = tempNode;
      return false;
    }

    protected void ReadVertices(BinaryReader inVerticesRdr, IFacetModel geometry)
    {
      _theCurrentVertexIndexes = new LinkedList<RingEntry>();
      _vertexOffset = 0;

      // Each vertex takes 12 bytes (three 4-byte singles); the loop stops once fewer remain, so a
      // 30-byte stream yields 2 vertices and ignores its last 6 bytes.
      while (inVerticesRdr.BaseStream.Position <= (inVerticesRdr.BaseStream.Length - 12))
      {
        geometry.VertexCreate(ReadVertex(inVerticesRdr));
      }
    }

    /// <summary>
    /// Valid indexes run from 0 to VertexCount minus 1, which after ReadFacets clears the model
    /// means only vertices read from the color stream.
    /// </summary>
    private static void CheckVertexIndex(int index, IFacetModel geometry)
    {
      if (index < 0 || index >= geometry.VertexCount)
        throw new Exception("FacetStreamReader::HandleFacetStreamR() The index value is out of range.");
    }

    /// <summary>
    /// Reads X, Y and Z in that order as little-endian singles through BinaryReader.
    /// </summary>
    private Vector3f ReadVertex(BinaryReader binReader)
    {
      return new Vector3f {X = binReader.ReadSingle(), Y = binReader.ReadSingle(), Z = binReader.ReadSingle()};
    }

    /// <summary>
    /// Record layout is one type byte, then three Int32 indexes for start records, one for append
    /// records and none otherwise; unread indexes keep the caller's values.
    /// </summary>
    private void ReadPolyTypeBasedOnIndexSize(BinaryReader inFacesStream, ref RecordKind meshType, ref int index0, ref int index1, ref int index2)
    {
      meshType = (RecordKind) inFacesStream.ReadByte();

      switch (meshType)
      {
        case RecordKind.StartFan:
        case RecordKind.StartTriangle:
        case RecordKind.StartTriangleAlt:
          index0 = inFacesStream.ReadInt32();
          index1 = inFacesStream.ReadInt32();
          index2 = inFacesStream.ReadInt32();
          break;

        case RecordKind.AppendFacet:
        case RecordKind.AppendCheckedFacet:
          index0 = inFacesStream.ReadInt32();
          break;

        default:
          break;
      }

    }

    private void BinaryWriteFacetAndPolyType(BinaryWriter writer, RecordKind meshType, int ind0 = -1, int ind1 = -1, int ind2 = -1)
    {
      writer.Write((byte) meshType);
      switch (meshType)
      {
        case RecordKind.StartFan:
        case RecordKind.StartTriangle:
        case RecordKind.StartTriangleAlt:
          writer.Write(ind0);
          writer.Write(ind1);
          writer.Write(ind2);
          break;
        case RecordKind.AppendFacet:
        case RecordKind.AppendCheckedFacet:
          writer.Write(ind0);
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Ring element that holds one vertex index into the model.
    /// </summary>
    private class RingEntry
    {
      internal int VertexIndex;
      internal int Marker;

      internal RingEntry(int vertexIndex)
      {
        VertexIndex = vertexIndex;
      }
    }

    /// <summary>
    /// Type codes stored as the leading byte of each face record.
    /// </summary>
    private enum RecordKind : int
    {
      RingStep = 0,
      CloseEar = 1,
      SkipAndClose = 2,
      Advance = 3,
      StartFan = 4,
      StartTriangle = 5,
      StartTriangleAlt = 6,
      AppendFacet = 7,
      AppendCheckedFacet = 8,
      RemoveOrAdvance = 9,
      SkipOffset = 10,
    }
  }
}
