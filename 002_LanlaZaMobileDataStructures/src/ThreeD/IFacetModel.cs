/*
 * Describes a triangle mesh: vertices are created from points and facets from three vertex ids,
 * each create call returning an int, alongside splines and texture objects.
 */
using System.Collections.Generic;
using LanlaZa.Mobile.DataStructures.Algebra;

namespace LanlaZa.Mobile.DataStructures.ThreeD
{
	public interface IFacetModel {
		void Clear();
		int VertexCreate(Vector3f point);
		int FacetCreate(int v0, int v1, int v2);
		int VertexCount {get;}
		int FacetCount {get;}
		List<Vector3f> Verts {get;}
		List<Facet> Facets {get;}
		IEnumerable<Vertex> Vertices {get;}
		Facet GetFacet(int id);
		List<Spline> Splines {get;}
		List<TextureContainer> TextureObjects {get;}
		void AddTextureObject(TextureContainer textureContainer);
	}
}
