using System.Collections.Generic;

namespace LanlaZa.Mobile.DcmHandler.Encryption
{
	/// <summary>
	/// A callback which can be passed to a IDcmInputStream or OutputStream to allow callers to inject
	/// file encryption keys based on the values of the file's properties.
	/// </summary>
	/// <param name="fileProperties">The current file properties sent with the open request.</param>
	/// <param name="keyRetry">The retry attempt number of the key query should the prior key have failed.</param>
	public delegate string HpsAndDcmEncryptionKeyQueryCallback(IReadOnlyDictionary<string, string> fileProperties, int keyRetry);
}
