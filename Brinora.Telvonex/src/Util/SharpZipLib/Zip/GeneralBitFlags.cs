/*
 * Names the bits of a zip entry's general-purpose flag word.
 */
using System;

namespace Brinora.Telvonex.Util.SharpZipLib.Zip
{
	[Flags]
	enum GeneralBitFlags
	{
		Encrypted       = (1 << 0),
		/// <summary>
		/// This member is two bits wide: 3 &lt;&lt; 1 = 6, covering bits 1 and 2.
		/// </summary>
		Method          = (3 << 1),
		Descriptor      = (1 << 3),
		Reserved        = (1 << 4),
		Patched         = (1 << 5),
		StrongEncryption= (1 << 6),
		EnhancedCompress= (1 << 12),
		HeaderMasked    = (1 << 13),
	}
}
