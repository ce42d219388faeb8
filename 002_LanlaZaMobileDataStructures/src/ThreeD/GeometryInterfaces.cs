namespace LanlaZa.Mobile.DataStructures.ThreeD
{
	public interface IFacetHandle {}

	public interface IMinimalFacet {}

	public interface IHasNormal {}

	public interface IHasMark {}

	public interface IVertexHandle {}

	public interface IMinimalVertex {}

	public interface IAttachedFacetData<T> {}

	public interface IAttachedVertexData<T> {
		T GetT();
	}

	public enum GeometryMark { None }

	/// <summary>
	/// The corner (0, 1 or 2) at which a vertex sits in a facet.
	/// </summary>
	public enum VertexOrder { V0, V1, V2 }
}
