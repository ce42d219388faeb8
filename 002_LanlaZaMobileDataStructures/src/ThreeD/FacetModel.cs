/*
 * Builds indexed triangle meshes. Vertex positions live in Verts, with a parallel Normals list,
 * and each triangle is a Facet holding three indices into Verts. FacetCreate is the step that
 * links them: it records in VertexByIndex which facets use each vertex and in which corner, and it
 * adds the facet's unit normal into each corner's entry in Normals. Vertices must therefore be
 * added first, with VertexCreate or AddVertexCoord, both of which keep Verts and Normals the same
 * length. NormalizeAllNormals later turns those sums into vertex normals. SplineModel turns spline
 * control points into a mesh by appending one open cylinder per segment, and TextureContainer
 * holds its own copy of an image buffer.
 */
using System;
using System.Collections.Generic;

namespace LanlaZa.Mobile.DataStructures.ThreeD
{
	
	/// <summary>
	/// The indexer maps 0, 1 and 2 to UV0, UV1 and UV2; any other index throws
	/// ArgumentOutOfRangeException.
	/// </summary>
	public struct FacetTextureCoordinates {
		public Algebra.Vector2f UV0, UV1, UV2;
		public Algebra.Vector2f this[int index] {
			get {
				if (index == 0) return UV0;
				if (index == 1) return UV1;
				if (index == 2) return UV2;
				
				throw new ArgumentOutOfRangeException("Texture coordinates are given in 3D");
			
			}
		}
	}
	
	/// <summary>
	/// A triangle whose V0Idx, V1Idx and V2Idx index the owning FacetModel's Verts; Index is its
	/// position in Tris.
	/// </summary>
	public class Facet : IFacetHandle, IMinimalFacet, IHasNormal, IHasMark {
		
		public int Index { get; set; }
		
		public int V0Idx { get; set; }
		public int V1Idx { get; set; }
		public int V2Idx { get; set; }
		
		public Algebra.Vector2f UV0 { get; set; }
		public Algebra.Vector2f UV1 { get; set; }
		public Algebra.Vector2f UV2 { get; set; }
		
		#region handleability
		/// <summary>
		/// Attached data is not held on a facet: GetData yields default(T) for any attachment and
		/// SetData discards the value.
		/// </summary>
		public T GetData<T>(IAttachedFacetData<T> att) {
			return default(T);
		}
		
		public void SetData<T>(IAttachedFacetData<T> att, T value) {}
		#endregion handleability
		
		#region haveNormal
		/// <summary>
		/// FacetCreate sets this to the unit vector of (V1-V0)×(V2-V0), so the corner order decides
		/// which side it points to.
		/// </summary>
		public Algebra.Vector3f Normal {get;set;}
		#endregion
		
		#region hasMark
		public GeometryMark Mark {get;set;}
		#endregion hasMark
		
		public Facet() {}
		
		
		
	}
	
	public class FacetModel : IFacetModel {
		
		public List<Facet> Tris {get; set;}
		
		public List<Algebra.Vector3f> Verts {get;set;}
		
		/// <summary>
		/// Parallel to Verts: entry i sums the unit normals of every facet touching vertex i until
		/// NormalizeAllNormals rescales it.
		/// </summary>
		public List<Algebra.Vector3f> Normals {get;set;}
		/// <summary>
		/// Keyed by Verts index; a vertex gets an entry only once some facet uses it.
		/// </summary>
		public Dictionary<int, Vertex> VertexByIndex {get;set;}
		
		public List<TextureContainer> TextureObjects {get;set;}
		
		public List<Spline> Splines {get;set;}
		
		public IEnumerable<Vertex> Vertices {get {return VertexByIndex.Values; }}
		public List<Facet> Facets { get{return Tris;} }
		public bool HasTexture {get;private set;}
		
		/// <summary>
		/// Both counts are only capacity hints. TextureObjects stays null until AddTextureObject is
		/// called.
		/// </summary>
		public FacetModel(int facetCount, int vertexCount) {
			Tris = new List<Facet>();
			VertexByIndex = new Dictionary<int, Vertex>();
			Verts = new List<Algebra.Vector3f>(vertexCount);
			Normals = new List<Algebra.Vector3f>(facetCount);
			Splines = new List<Spline>();
		}
		
		public Vertex GetVertex(int id) {
			return VertexByIndex[id];
		}
		
		public Facet GetFacet(int id) {
			return Tris[id];
		}
		
		public int VertexCount {get{return Verts.Count;}}
		public int FacetCount {get{return Tris.Count;}}
		
		/// <summary>
		/// Empties the lists and releases their capacity; Splines, TextureObjects and HasTexture
		/// are left as they are.
		/// </summary>
		public void Clear() {
			Tris.Clear();
			Tris.Capacity = 0;
			
			Verts.Clear();
			Verts.Capacity = 0;
			
			Normals.Clear();
			Normals.Capacity = 0;
			
			VertexByIndex.Clear();
		}
		
		public Algebra.Vector3f CenterOfMassList {get; set;}
		
		/// <summary>
		/// Appends the point and a zero normal so that both lists stay aligned, and returns the new
		/// index (the third vertex gets 2).
		/// </summary>
		public int VertexCreate(Algebra.Vector3f point) {
			Verts.Add(point);
			Normals.Add(new Algebra.Vector3f(0,0,0));
			return (Verts.Count-1);
		}
		
		/// <summary>
		/// The mark is not stored; this behaves exactly like VertexCreate(point).
		/// </summary>
		public int VertexCreate(Algebra.Vector3f point, GeometryMark mark) {
			return VertexCreate(point);
		}
		
		/// <summary>
		/// v0, v1 and v2 must be existing Verts indices, or the list indexers throw
		/// ArgumentOutOfRangeException. Returns the new facet's index in Tris.
		/// </summary>
		public int FacetCreate(int v0, int v1, int v2) {
			// create facet
			Facet t = new Facet();
			t.Index = Tris.Count;
			t.V0Idx = v0;
			t.V1Idx = v1;
			t.V2Idx = v2;
			Tris.Add(t);
			
			// now we have to set a second temporary vertex list which knows
			// which facets are referenced back from the vertices
			Vertex vert0;
			// An existing Vertex is reused so that its facet list grows; a new one takes a copy of
			// the position.
			if (VertexByIndex.ContainsKey(v0)) {
				vert0 = VertexByIndex[v0];
			}
			else {
				vert0 = new Vertex();
				// the vertexpoint we only set, if there was not already a vertex created for this one point id
				vert0.Pt = new Algebra.Vector3f(Verts[v0].X, Verts[v0].Y, Verts[v0].Z);
			}
			vert0.AddVertexOrderForFacetID(VertexOrder.V0, t.Index);
			
			Vertex vert1;
			if (VertexByIndex.ContainsKey(v1)) {
				vert1 = VertexByIndex[v1];
			}
			else {
				vert1 = new Vertex();
				// the vertexpoint we only set, if there was not already a vertex created for this one point id
				vert1.Pt = new Algebra.Vector3f(Verts[v1].X, Verts[v1].Y, Verts[v1].Z);
			}
			vert1.AddVertexOrderForFacetID(VertexOrder.V1, t.Index);
			
			Vertex vert2;
			if (VertexByIndex.ContainsKey(v2)) {
				vert2 = VertexByIndex[v2];
			}
			else {
				vert2 = new Vertex();
				// the vertexpoint we only set, if there was not already a vertex created for this one point id
				vert2.Pt = new Algebra.Vector3f(Verts[v2].X, Verts[v2].Y, Verts[v2].Z);
			}
			vert2.AddVertexOrderForFacetID(VertexOrder.V2, t.Index);
			
			// New Vertex objects are registered only here, after all three corners have recorded
			// this facet.
			if (!VertexByIndex.ContainsKey(v0)) VertexByIndex.Add(v0, vert0);
			if (!VertexByIndex.ContainsKey(v1)) VertexByIndex.Add(v1, vert1);
			if (!VertexByIndex.ContainsKey(v2)) VertexByIndex.Add(v2, vert2);
			
			
			// now calculate normals for this facet
			Algebra.Vector3f edge1 = new Algebra.Vector3f(Verts[v1].X - Verts[v0].X, Verts[v1].Y - Verts[v0].Y, Verts[v1].Z - Verts[v0].Z);
			Algebra.Vector3f edge2 = new Algebra.Vector3f(Verts[v2].X - Verts[v0].X, Verts[v2].Y - Verts[v0].Y, Verts[v2].Z - Verts[v0].Z);
			// Example: v0=(0,0,0), v1=(1,0,0), v2=(0,1,0) give edge1=(1,0,0) and edge2=(0,1,0), so
			// the normal is (0,0,1), with the corners running counterclockwise when seen from +Z.
			Algebra.Vector3f normal = edge1.Cross(edge2);
			
			normal.NormalizeThis();
			t.Normal = normal;
			if (Normals!=null) {
				// The entries are changed in place, which compiles only because Vector3f is a
				// reference type. Each facet adds the same unit weight, whatever its area.
				Normals[v0].X += normal.X; Normals[v0].Y += normal.Y; Normals[v0].Z += normal.Z;
				Normals[v1].X += normal.X; Normals[v1].Y += normal.Y; Normals[v1].Z += normal.Z;
				Normals[v2].X += normal.X; Normals[v2].Y += normal.Y; Normals[v2].Z += normal.Z;
				
			}
			
			return t.Index;
		}
		
		/// <summary>
		/// The mark is ignored.
		/// </summary>
		public int FacetCreate(int v0, int v1, int v2, GeometryMark mark) {
			return FacetCreate(v0, v1, v2);
		}
		
		/// <summary>
		/// The mark and the passed normal are ignored; the normal is recomputed from the positions.
		/// </summary>
		public int FacetCreate(int v0, int v1, int v2, GeometryMark mark, Algebra.Vector3f normal) {
			return FacetCreate(v0, v1, v2);
		}
		

		
		/// <summary>
		/// Creates the list on first use. HasTexture has a private setter and is set only here, so
		/// once true it stays true.
		/// </summary>
		public void AddTextureObject(TextureContainer textureContainer) {
			if (TextureObjects == null) TextureObjects = new List<TextureContainer>();
			TextureObjects.Add(textureContainer);
			
			HasTexture = true;
		}
		
		/// <summary>
		/// Call this after all facets exist, because a later FacetCreate adds a raw unit normal
		/// onto a value that has already been normalized.
		/// </summary>
		public void NormalizeAllNormals() {
			if (Normals != null && Verts.Count > 0) {
				// currently no hashtable of all the vertices is calculated, they simply get added and each vertex has an vertex normal
				// we just need to normalize
				for (int i = 0; i < Verts.Count; i++) {
					Normals[i].NormalizeThis();
				}
			}
		}
		
		/// <summary>
		/// Each facet's three positions are added as fresh vertices, so vertices shared in the
		/// source are duplicated: two facets sharing an edge add 6 vertices and 2 facets here.
		/// </summary>
		public void Append(FacetModel model) {
			List<Facet> facetsToAdd = model.Facets;
			for (int i = 0; i < facetsToAdd.Count; i++) {
				int id1 = facetsToAdd[i].V0Idx;
				int id2 = facetsToAdd[i].V1Idx;
				int id3 = facetsToAdd[i].V2Idx;
				Algebra.Vector3f v1 = model.Verts[id1];
				Algebra.Vector3f v2= model.Verts[id2];
				Algebra.Vector3f v3 = model.Verts[id3];
				
				int newid1 = AddVertexCoord(v1);
				int newid2 = AddVertexCoord(v2);
				int newid3 = AddVertexCoord(v3);
				FacetCreate(newid1, newid2, newid3);
			}
			
		}
		
		/// <summary>
		/// Appends the positions and matching zero normals but creates no facets, so the new
		/// vertices get no VertexByIndex entry.
		/// </summary>
		public void AddVertexCoords(List<Algebra.Vector3f> verts) {
			// add points to the list
			for (int i = 0; i < verts.Count; i++) {
				Verts.Add(verts[i]);
			}
			
			// we don't know, but add some default empty normal
			for (int i = 0; i < verts.Count; i++) {
				Normals.Add(new Algebra.Vector3f(0,0,0));
			}
		}
		
		public int AddVertexCoord(Algebra.Vector3f vert) {
			// add points to the list
			Verts.Add(vert);
			
			// we don't know, but add some default empty normal
			Normals.Add(new Algebra.Vector3f(0,0,0));
			
			return Verts.Count - 1;
		}
	}
	
	/// <summary>
	/// A polyline of control points. SplineModel uses TubeRadius as the cylinder radius; the
	/// defaults are 0.1 for the ball radius and 0.07 for the tube radius.
	/// </summary>
	public class Spline {
		
		public bool IsCyclic { get; set; }
		public float BallRadius { get; set; }
		public float TubeRadius { get; set; }
		public string Name { get; set; }
		public int Misc { get; set; }
		
		
		
		public List<Algebra.Vector3f> ControlPoints { get; set; }

		public Spline() {

			ControlPoints = new List<Algebra.Vector3f>();
			IsCyclic = false;
			BallRadius = 0.1f;
			TubeRadius = 0.07f;
		}
		
		/// <summary>
		/// Returns the last/end control point of the spine
		/// </summary>
		public Algebra.Vector3f GetEndPoint() {
			// Throws ArgumentOutOfRangeException when there are no control points.
			return ControlPoints[ControlPoints.Count - 1];
		}
		
		
		public int Count() {
			return ControlPoints.Count;
		}
		
		/// <summary>
		/// The list is new, but its Vector3f elements are the same objects as the original's, so
		/// changing a point in place affects both splines.
		/// </summary>
		public Spline Clone() {
			Spline r = new Spline();
			r.IsCyclic = this.IsCyclic;
			r.BallRadius = this.BallRadius;
			r.TubeRadius = this.TubeRadius;
			r.Name = this.Name;
			r.Misc = this.Misc;
			List<Algebra.Vector3f> cloneControlPoints = new List<Algebra.Vector3f>();
			foreach (Algebra.Vector3f vector in this.ControlPoints) {
				cloneControlPoints.Add(vector);
			}
			
			r.ControlPoints = cloneControlPoints;
			return r;
		}
		
		
	}
	
	
	
	
	
	public class SplineModel {


		public SplineModel() {
		}

		/// <summary>
		/// This function returns simply the facetModel, but priorily it update the facetmodel with new splines/updated ones
		/// </summary>
		public static FacetModel CreateOrUpdateSplinesFacetModel(HashSet<Spline> splines) {
			// A new model is built from all the splines on every call. Splines with fewer than
			// three points have their points cleared, which changes the caller's object, and are
			// then skipped.
			FacetModel facetModel = new FacetModel(0, 0);
			foreach (Spline spline in splines) {
				if (spline.ControlPoints.Count < 3) {
					// we aren't allowed to run with only two control or less of them wohoo
					spline.ControlPoints.Clear();
					continue;
				}
				CreateOrUpdateSplineFacetModel(facetModel, spline);
			}
			
			return facetModel;
		}
		
		public static void CreateOrUpdateSplineFacetModel(FacetModel facetModel, Spline spline, int cylinderSlices=32) {
			if (spline.Count() > 2) {
				UpdateWithSpline(facetModel, spline, cylinderSlices);
			}
		}
		
		private static void UpdateWithSpline(FacetModel facetModel, Spline spline, int cylinderSlices = 32) {
			
			if (spline.Count() < 3) { return; }
			
			float tubeRadius = spline.TubeRadius;
			
			List<Algebra.Vector3f> points = spline.ControlPoints;
			
			// generate cylinders
			Algebra.Vector3f lastpoint = points[0];
			FacetModel smallModel = null;
			// Each pair of consecutive points gives an open cylinder of 2×slices facets, and
			// Append adds 3 vertices per facet. For example, 3 points with 32 slices give 128
			// facets and 384 vertices.
			for (int i = 1; i < points.Count; i++) {
				try {
				// ConstructTube throws when the two points are equal. This returns early, keeping
				// the cylinders already appended and skipping the closing segment.
				smallModel = Algebra.SimpleGeometry.ConstructCylinder(lastpoint, points[i], tubeRadius, cylinderSlices, false);
				} catch (Exception ) { return; }
				facetModel.Append(smallModel);
				lastpoint = points[i];
			}
			// create the last tube between the first and the last, for a closed (cyclic) spline only
			if (spline.IsCyclic) {
				lastpoint = points[points.Count-1];
				smallModel = Algebra.SimpleGeometry.ConstructCylinder(lastpoint, points[0], tubeRadius, cylinderSlices, false);
				facetModel.Append(smallModel);
			}
		}
		
	}
	
	/// <summary>
	/// The constructor copies the first dataLen bytes and leaves Width, Heigth and BytesPerPixel at
	/// 0. Array.Copy throws if data is null or shorter than dataLen.
	/// </summary>
	public class TextureContainer {
		
		public enum Format { Png, Jpeg }
		
		public int Id {get;set;}
		public byte[] ImageData {get;set;}
		public int DataLength {get;set;}
		public string Name {get;set;}
		public int Width {get;set;}
		public int Heigth {get;set;}
		public int BytesPerPixel {get;set;}
		public Format StreamFormat {get;set;}
		
		public TextureContainer(byte[] data, int dataLen, Format format, string name="Texture", int id=0) {
			Id = id;
			StreamFormat = format;
			Name = name;
			ImageData = new byte[dataLen];
			Array.Copy(data, ImageData, dataLen);
			DataLength = dataLen;
		}
	}
	
	/// <summary>
	/// Pt is copied from Verts when the vertex is first used. VertexOrders maps a facet id to the
	/// corner this vertex fills in that facet, and ConnectedFacetIDs lists those facets in creation
	/// order.
	/// </summary>
	public class Vertex : IVertexHandle, IMinimalVertex, IHasMark {
		
		public Algebra.Vector3f Pt {get;set;}
		
		public Dictionary<int, VertexOrder> VertexOrders;
		public List<int> ConnectedFacetIDs {get;set;}

		public Vertex() {
			VertexOrders = new Dictionary<int, VertexOrder>();
			ConnectedFacetIDs = new List<int>();
		}
		
		/// <summary>
		/// Throws KeyNotFoundException for a facet that does not use this vertex.
		/// </summary>
		public VertexOrder GetVertexOrderForFacetID(int facetID) {
			return VertexOrders[facetID];
		}
		
		// Sets the vertex order (index0, 1, 2) and also the facetID counts towards this vertex 
		public void AddVertexOrderForFacetID(VertexOrder vertexFacetRelation, int facetID) {
			// Dictionary.Add throws ArgumentException if facetID is already recorded, so a vertex
			// holds at most one corner per facet.
			VertexOrders.Add(facetID, vertexFacetRelation);
			ConnectedFacetIDs.Add(facetID);
		}
		
		
		
		
		#region interfaces
		/// <summary>
		/// The value comes from the attachment's GetT; SetData ignores its value.
		/// </summary>
		public T GetData<T>(IAttachedVertexData<T> att) {
			return att.GetT();
		}
		public void SetData<T>(IAttachedVertexData<T> att, T value) {
		}
		
		public GeometryMark Mark {get;set;}
		
		#endregion interfaces
	}
}
