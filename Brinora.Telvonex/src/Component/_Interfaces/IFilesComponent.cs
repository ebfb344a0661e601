/*
 * Contract for the file module: choosing remote or local files and folders through callbacks,
 * showing a virtual folder built from given lists and uploading a file into a remote folder.
 * DoUploadFile returns nothing, and completion is announced through UploadFinishedEvent, which
 * also carries the remote parent's ID.
 */
using Brinora.Telvonex.Component.Files;
using Brinora.Telvonex.Smartui;

using System;
using System.Collections;

namespace Brinora.Telvonex.Component._Interfaces
{
    public delegate bool FileSelectedHandler(string fileID, string fileName, int fileSize, FileSelectedType fileType);
    public delegate bool FolderSelectedHandler(string fileID, string fileName, FolderSelectedType folderType);
    public delegate void UploadFinishedHandler(string fileID, string fileName, int fileSize, string parentFileID);

	public interface IFilesComponent
	{
        void SelectRemoteFile(FileSelectedHandler onSelectedCallback);
        void SelectRemoteFolder(FolderSelectedHandler onSelectedCallback);
        void SelectLocalFile(FileSelectedHandler onSelectedCallback);
        void SelectLocalFolder(FolderSelectedHandler onSelectedCallback);
        /// <summary>
        /// The file IDs, names and sizes come as three separate untyped ArrayLists, so their
        /// element types are not checked at compile time.
        /// </summary>
        void OpenVirtualFolder(String folderName, FolderSelectedType type, ArrayList fileIDs, ArrayList fileName, ArrayList fileSizes);
        void DoUploadFile(string fileID, string fileName, int fileSize, string remoteParentName, string remoteParentID, FolderSelectedType remoteParentFolderType);
        void SelectFile(FileSelectedHandler onSelectedCallback);

        event UploadFinishedHandler UploadFinishedEvent;
    }
}
