using System.IO;
using System.IO.Compression;

namespace Brinora.Telvonex.Util
{
	/// <summary>
	/// Inflates gzip data read from the current position of a stream to its end; the source
	/// stream is left open for the caller to close.
	/// </summary>
	public class GZipUtils
	{
		public static byte[] Decompress(Stream src)
		{
			MemoryStream dst = new MemoryStream();
			DecompressToStream(src, dst);
			return dst.ToArray();
		}

		public static void DecompressToStream(Stream src, Stream dst)
		{
			using (GZipStream zip = new GZipStream(src, CompressionMode.Decompress, true))
			{
				byte[] buf = new byte[4096];
				int n;
				while ((n = zip.Read(buf, 0, buf.Length)) > 0)
					dst.Write(buf, 0, n);
			}
		}
	}
}
