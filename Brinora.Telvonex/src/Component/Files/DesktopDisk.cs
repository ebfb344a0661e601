/*
 * A drive of the user's desktop, served by the desktop agent. Record: [u8 name][u8 root folder ID].
 */
using System.IO;

using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.Files
{
    public class DesktopDisk : RemoteDisk
    {
        private DesktopFile fRoot;

        public DesktopDisk(string name, string rootFileID)
            : base(name)
        {
            fRoot = new DesktopFile(rootFileID, name, true, false, 0, 0, null, this);
        }

        public override AbstractFile Root { get { return fRoot; } }

        public override bool IsDesktop { get { return true; } }

        protected override string Id { get { return fRoot.UID; } }

        public static DesktopDisk FromStream(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            string name = IOUtils.ReadUTF8WithByteLeng(reader);
            return new DesktopDisk(name, IOUtils.ReadUTF8WithByteLeng(reader));
        }
    }
}
