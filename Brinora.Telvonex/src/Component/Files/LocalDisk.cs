/*
 * A disk of the phone itself. DeviceDisk is the phone's root folder: the folder that holds
 * "My Documents".
 */
using System.IO;

using Brinora.Telvonex.Native;

namespace Brinora.Telvonex.Component.Files
{
    public class LocalDisk : AbstractDisk
    {
        private static LocalDisk gDeviceDisk;

        public static LocalDisk DeviceDisk
        {
            get
            {
                if (gDeviceDisk == null)
                {
                    string personal = EnvironmentEx.GetFolderPath(EnvironmentEx.SpecialFolder.Personal);
                    gDeviceDisk = new LocalDisk(StringResources.INSTANCE.Get("MY_DEVICE"), Path.GetDirectoryName(personal));
                }
                return gDeviceDisk;
            }
        }

        private LocalFile fRoot;

        public LocalDisk(string name, string rootPath)
            : base(name)
        {
            fRoot = new LocalFile(new DirectoryInfo(rootPath), this);
        }

        public override AbstractFile Root { get { return fRoot; } }

        public override bool IsLocal { get { return true; } }

        protected override string Id { get { return fRoot.FileSysInfo.FullName; } }
    }
}
