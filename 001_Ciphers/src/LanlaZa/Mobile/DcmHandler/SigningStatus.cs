namespace LanlaZa.Mobile.DcmHandler
{
	/// <summary>
	/// The model file signing status.
	/// </summary>
	/// <remarks>Only V1.1 Dcm files may be signed.</remarks>
	public enum SigningStatus
	{
		/// <summary>
		/// Could not determine signing status.
		/// </summary>
		Unknown,

		/// <summary>
		/// The file in question was not signed.
		/// </summary>
		NotSigned,

		/// <summary>
		/// The file was signed and the signature was valid.
		/// </summary>
		ValidSignature,

		/// <summary>
		/// The file was signed but the signature was not valid.
		/// </summary>
		InvalidSignature
	}
}
