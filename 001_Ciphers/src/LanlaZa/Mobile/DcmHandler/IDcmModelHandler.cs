using LanlaZa.Mobile.DataStructures.ThreeD;

namespace LanlaZa.Mobile.DcmHandler
{
	/// <summary>
	/// Takes model data from an existing facet model instead of from a stream.
	/// </summary>
	public interface IDcmModelHandler
	{
		/// <summary>
		/// Obtain the model data from a <see cref="IFacetModel"/>
		/// </summary>
		/// <param name="model">The
		/// <see cref="IFacetModel"/> to obtain the data from.</param>
		void LoadDcmModel(IFacetModel model);
	}
}
