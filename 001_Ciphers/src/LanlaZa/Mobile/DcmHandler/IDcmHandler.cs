using System.IO;
using System.Threading.Tasks;
using LanlaZa.Mobile.DataStructures.ThreeD;

namespace LanlaZa.Mobile.DcmHandler
{
	/// <summary>
	/// Loads facet models from streams. Cancel stops a load in progress, so its task ends cancelled
	/// instead of completing.
	/// </summary>
	public interface IDcmHandler
	{
		/// <summary>
		/// Load a <see cref="IFacetModel"/> from a <see cref="Stream"/>
		/// </summary>
		/// <param name="mdl">The <see cref="IFacetModel"/> that will be loaded with the contents of the stream.</param>
		/// <param name="stream">The stream of formatted JAW info.</param>
		/// <returns>An asynctask than can be used to wait for the model to load, or is cancelled.</returns>
		Task LoadModelFromStream(IFacetModel mdl, Stream stream);

		/// <summary>
		/// Cancel a current LoadFromStream/XmlReader.
		/// </summary>
		void Cancel();
	}
}
