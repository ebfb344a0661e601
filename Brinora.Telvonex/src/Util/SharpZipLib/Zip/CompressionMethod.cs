namespace Brinora.Telvonex.Util.SharpZipLib.Zip
{
	/// <summary>
	/// This enum represents the known compression methods.  It will
	/// be extended to cover all methods mentioned in the documentation
	/// of pkware
	/// </summary>
	public enum CompressionMethod
	{
		/// <summary>
		/// The file is stored (no compression)
		/// </summary>
		Stored       = 0,
		/// <summary>
		/// The file is Deflated
		/// </summary>
		Deflated     = 8,
		/// <summary>
		/// The file is compressed using the Deflate64 algorithm
		/// </summary>
		Deflate64    = 9,
		/// <summary>
		/// File is compressed using BZIP2 algorithm
		/// </summary>
		BZip2        = 11,
		/// <summary>
		/// Value used in WinZip AES encryption to signal that the algorithm
		/// extension field (0x9901) should be consulted instead.
		/// </summary>
		WinZipAES	 = 99
	}
}
