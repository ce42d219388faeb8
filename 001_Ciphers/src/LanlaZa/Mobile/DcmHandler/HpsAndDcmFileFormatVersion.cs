namespace LanlaZa.Mobile.DcmHandler
{
	/// <summary>
	/// The available *.dcm and *.hps file format versions.
	/// </summary>
	public enum HpsAndDcmFileFormatVersion
	{
		/// <summary>
		/// The original V1.0 file format for both *.hps and *.dcm model files. (Mobile 2013-2015.x)<br/>
		/// DCM Format: Proprietary native binary format. Unencrypted.<br/>
		/// HPS Format: XML format compressed with the ZIP standard (deflate). AES 256 encrypted.<br/>
		/// </summary>
		V10,

		/// <summary>
		/// The V1.1 file format for both *.hps and *.dcm model files. (Mobile 2016.x)<br/>
		/// DCM Format: V1.0 format written in little endian and:<br/>
		///   - Model file authenticity verification via sha256 asymmetric key signing of the file checksum.<br/>
		///   - Embedded gzip compressed texture (binary cameo via deflate compression).<br/>
		/// HPS Format: V1.0 format but with embedded gzip compressed texture (binary cameo via deflate compression).<br/>
		/// </summary>
		V11,

		/// <summary>
		/// The V1.2 file format for both *.hps and *.dcm model files.  (Mobile 2018.x).<br/>
		/// DCM Format: V1.1 format with FacetMark, Object, Signature, Texture, and Annotation type flag info.<br/>
		/// HPS Format: V1.1 format with FacetMark, Object, Signature, Texture, and Annotation type flag info.<br/>
		/// </summary>
		V12,
	}
}
