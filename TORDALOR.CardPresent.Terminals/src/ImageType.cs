namespace TORDALOR.CardPresent.Terminals
{
	/// <summary>
	/// Contains the types or signature images supported 
	/// </summary>
	public enum ImageType
	{
		/// <summary>
		/// Signature image is a jpg image format
		/// </summary>
		JPG,

		/// <summary>
		/// Signature image is a gif image format
		/// </summary>
		GIF,

		/// <summary>
		/// Signature image is a Tiff image format
		/// </summary>
		TIFF,

		/// <summary>
		/// Signature image is a Bmp image format
		/// </summary>
		BMP,

		/// <summary>
		/// Signature image is a Pnf image format
		/// </summary>
		PNG
	}
}
