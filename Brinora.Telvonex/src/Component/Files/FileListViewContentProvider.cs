/*
 * Supplies the rows of a smart list view for the object being browsed: a local directory, a remote
 * file's listing or a disk list. GetEntries tests the runtime type of the object and builds an
 * array for it. Local and remote listings get a parent-directory indicator as their first row
 * unless the object is the root given to the constructor. Any other object type yields no rows.
 */
using System;
using System.Windows.Forms;
using Brinora.Telvonex.Smartui;
using System.IO;

namespace Brinora.Telvonex.Component.Files
{
    public class FileListViewContentProvider : ISmartListContentProvider
    {
        /// <summary>
        /// GetEntries compares this by reference to decide whether to add a parent-directory row,
        /// so only this exact instance counts as the root.
        /// </summary>
        private Object fRoot;

        public FileListViewContentProvider(Object root)
        {
            fRoot = root;
        }

        public ISmartListEntry[] GetEntries(Object obj)
        {
            if (obj is LocalFile)
            {
                LocalFile file = obj as LocalFile;

                // A missing path or a plain file gives an empty list, so the directory contents
                // are never read for it.
                if (!file.FileSysInfo.Exists || !Utils.IsDirectory(file.FileSysInfo))
                    return new ISmartListEntry[0];

                FileSystemInfo[] fileInfos = new DirectoryInfo(file.FileSysInfo.FullName).GetFileSystemInfos();

                ISmartListEntry[] ret;
                // Example: a non-root directory with 3 children gives an array of 4, with the
                // indicator at index 0 and the children at indices 1 to 3.
                if (obj != fRoot)
                {
                    ret = new ISmartListEntry[fileInfos.Length + 1];
                    // The shared indicator instance is placed first.
                    ret[0] = AbstractFile.PARENT_DIR_IND;
                    for (int i = 0; i < fileInfos.Length; i++)
                        ret[i + 1] = new LocalFile(fileInfos[i], file);
                }
                else
                {
                    ret = new ISmartListEntry[fileInfos.Length];
                    for (int i = 0; i < fileInfos.Length; i++)
                        ret[i] = new LocalFile(fileInfos[i], file);
                }
                
                return ret;
            }
            else if (obj is RemoteFile)
            {
                FileList files = ((RemoteFile)obj).Files;
                if (files.Count > 0)
                {
                    ISmartListEntry[] ret;
                    if (obj != fRoot)
                    {
                        ret = new ISmartListEntry[files.Count + 1];
                        ret[0] = AbstractFile.PARENT_DIR_IND;
                        for (int i = 0; i < files.Count; i++)
                            ret[i + 1] = files[i];
                    }
                    else
                    {
                        ret = new ISmartListEntry[files.Count];
                        for (int i = 0; i < files.Count; i++)
                            ret[i] = files[i];
                    }

                    return ret;
                }
                else // empty directory
                {
                    // With no remote entries, only the parent indicator is returned, and this
                    // branch does not check for the root.
                    ISmartListEntry[] ret = new ISmartListEntry[1];
                    ret[0] = AbstractFile.PARENT_DIR_IND;
                    return ret;
                }
            }
            else if (obj is DiskList)
            {
                // Disk lists are returned as they are, with no parent row.
                return ((DiskList)obj).ToArray();
            }
            else
            {
                return new ISmartListEntry[0];
            }
        }
    }
}
