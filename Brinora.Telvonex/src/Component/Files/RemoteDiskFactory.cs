/*
 * Builds a RemoteDisk from a stream by choosing the reader from the device type: DesktopDisk for
 * DESKTOP and MoDisk for MOBILE. Any other type returns null.
 */
using System.IO;

using Brinora.Telvonex.Util;
using Brinora.Telvonex.Util.SharpZipLib.Zip;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Net;
using Brinora.Telvonex.IO;
using Brinora.Telvonex.Core.UI;

namespace Brinora.Telvonex.Component.Files
{
	public class RemoteDiskFactory
	{
		public static RemoteDisk CreateRemoteDiskFromStream(System.IO.Stream stream, DeviceType type)
		{
			if (type == DeviceType.DESKTOP) return DesktopDisk.FromStream(stream);
			else if (type == DeviceType.MOBILE) return MoDisk.FromStream(stream);
			else return null;
		}
	}
}
