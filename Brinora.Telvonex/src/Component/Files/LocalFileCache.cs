using System;
using System.IO;
using System.Windows.Forms;

using Brinora.Telvonex.Component;
using Brinora.Telvonex.Component.Files;
using Brinora.Telvonex.Logging;
using Brinora.Telvonex.Util;
using Brinora.Telvonex.Data;
using Brinora.Telvonex.Core;

using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Files
{
	public class LocalFileCache : BaseProgressProvider
	{
		private const int STEP_SIZE = 256000;
        private Component fComponent;

        private string fRemoteFileID;
        private FileInfo fLocalFile;
        private int fCurrentSize;
        private int fFullSize;

        private string fRemoteParentFileID;

        public bool IsFinished
        {
            get
            {
                return (fCurrentSize >= fFullSize) ? true : false;
            }
        }
        public FileInfo LocalFile
        {
            get { return fLocalFile; }
        }
        public string RemoteFileID
        {
            get { return fRemoteFileID; }
            set { fRemoteFileID = value; }
        }
        public string RemoteParentFileID
        {
            get { return fRemoteParentFileID; }
            set { fRemoteParentFileID = value; }
        }
        public LocalFileCache(Component component)
		{
            fComponent = component;
            Reset();
		}
        public void Reset()
        {
            fRemoteFileID = "";
            fCurrentSize = 0;
            fFullSize = 0;
            fRemoteParentFileID = "";
        }
        public void SetLocalFileInfo(FileInfo localFile)
        {
            fLocalFile = localFile;
            fCurrentSize = 0;
            fFullSize =(int) localFile.Length;
        }
        public bool IsReady()
        {
            return fRemoteFileID!="" && fFullSize!=0;
        }
        internal FilesPacket GetUploadRequest()
        {
            FileStream fileStream = null;
            Byte[] byteBuffer = null;
            try
            {
                fileStream = fLocalFile.Open(FileMode.Open, FileAccess.Read);
                if( fFullSize-fCurrentSize > STEP_SIZE )
                {
                    byteBuffer = new Byte[ STEP_SIZE ];
                    if ( fileStream.CanSeek )
                        fileStream.Seek(fCurrentSize, SeekOrigin.Begin);
                    if ( fileStream.CanRead )
                        fCurrentSize += fileStream.Read(byteBuffer, 0, STEP_SIZE);
                    fileStream.Close();
                    OnProgressChanged();
                    return new FilesPacket("append", new Object[]{fRemoteFileID, "0", byteBuffer});
                }
                else
                {
                    byteBuffer = new Byte[ fFullSize-fCurrentSize ];
                    if ( fileStream.CanSeek )
                        fileStream.Seek(fCurrentSize, SeekOrigin.Begin);
                    if ( fileStream.CanRead )
                        fCurrentSize += fileStream.Read(byteBuffer, 0, fFullSize-fCurrentSize);
                    fileStream.Close();
                    OnProgressChanged();
                    return new FilesPacket("append", new Object[]{fRemoteFileID, "1", byteBuffer});
                }
            }
            catch(Exception except)
            {
                if ( fileStream != null )
                    fileStream.Close();
                throw except;
            }
        }

        public override int TotalSteps { get { return fFullSize; } }
        public override int CurStep { get { return fCurrentSize; } }
    }
}
