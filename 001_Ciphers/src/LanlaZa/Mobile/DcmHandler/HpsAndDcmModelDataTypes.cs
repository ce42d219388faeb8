using System;

namespace LanlaZa.Mobile.DcmHandler
{
	/// <summary>
	/// Bitfield of the typed model data found in *.Hps and *.Dcm Files.
	/// </summary>
	[Flags]
	public enum HpsAndDcmModelDataTypes
	{
		/// <summary>
		/// No typed data.
		/// </summary>
		None = 0x00000000,

		/// <summary>
		/// Annotations data.
		/// </summary>
		Annotations = 0x00000001,

		/// <summary>
		/// Splines data.
		/// </summary>
		Splines = 0x00000002,

		/// <summary>
		/// FacetMark data.
		/// </summary>
		FacetMarks = 0x00000004,

		/// <summary>
		/// Scene Objects data.
		/// </summary>
		Objects = 0x00000008,

		/// <summary>
		/// Model Quality Signature data.
		/// </summary>
		Signature = 0x00000010,

		/// <summary>
		/// Texture Data (textures maps and color cameos).
		/// </summary>
		Texture = 0x00000020,

		/// <summary>
		/// All typed data.
		/// </summary>
		All = 0x0000003F,
	}
}
