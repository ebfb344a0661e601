/*
 * A file or folder on the phone itself.
 */
using System.IO;

namespace Brinora.Telvonex.Component.Files
{
    public class LocalFile : AbstractFile
    {
        private FileSystemInfo fInfo;

        public FileSystemInfo FileSysInfo
        {
            get { return fInfo; }
        }

        public LocalFile(FileSystemInfo info, LocalFile parent)
            : this(info, parent, null)
        {
        }

        /// <summary>
        /// The root folder of a local disk.
        /// </summary>
        public LocalFile(FileSystemInfo info, LocalDisk ownerDisk)
            : this(info, null, ownerDisk)
        {
        }

        private LocalFile(FileSystemInfo info, LocalFile parent, LocalDisk ownerDisk)
            : base(info.Name, info is DirectoryInfo, (info.Attributes & FileAttributes.Hidden) != 0,
                   info is FileInfo ? (int)((FileInfo)info).Length : 0, info.LastWriteTime, parent, ownerDisk)
        {
            fInfo = info;
        }

        public void Delete()
        {
            if (fInfo is DirectoryInfo)
                ((DirectoryInfo)fInfo).Delete(true);
            else
                fInfo.Delete();
        }
    }
}
