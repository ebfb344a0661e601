/*
 * A file or folder on the user's desktop, served by the desktop agent. Its record is the one of a
 * MoFile: [u8 fileID][byte flags 1=dir 4=hidden][i32 lastModified][i32 size][u16 name][u8 parentFileID].
 */
using System.IO;

using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.Files
{
    public class DesktopFile : RemoteFile
    {
        private string fFileID;

        public override string UID
        {
            get { return fFileID; }
        }

        public DesktopFile(string fileID, string name, bool isDir, bool isHidden, int size, int lastModified, DesktopFile parent, DesktopDisk owner)
            : base(name, isDir, isHidden, size, lastModified, parent, owner)
        {
            fFileID = (fileID == null) ? "" : fileID;
        }

        public static DesktopFile FromStream(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            string fileID = IOUtils.ReadUTF8WithByteLeng(reader);
            byte flags = IOUtils.ReadByte(reader);
            int lastModified = IOUtils.ReadInt32(reader);
            int size = IOUtils.ReadInt32(reader);
            string name = IOUtils.ReadUTF8WithShortLeng(reader);
            IOUtils.ReadUTF8WithByteLeng(reader);
            return new DesktopFile(fileID, name, (flags & 1) != 0, (flags & 4) != 0, size, lastModified, null, null);
        }
    }
}
