using System.IO;

using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.Files
{
	/// <summary>
	/// A file class indicating a remote file in MoFileServer
	/// </summary>
    public class MoFile : RemoteFile
	{
		private string fFileID;
		private string fParentFileID;
		private bool fIsShared;

        #region Standard Property

        public override string UID
        {
            get { return fFileID; }
        }

        public string FileID
        {
            get { return fFileID; }
        }

        public string ParentFileID
        {
            get { return fParentFileID; }
        }

        public bool IsShared
        {
            get { return fIsShared; }
        }

        public override bool IsDeletable
        {
            get { return !fIsShared && (!IsHidden || !IsDir); }
        }

		#endregion
        
        public MoFile(string name, bool isDir, bool isHidden, bool isShared, int size, int lastModified, string fileID, string parentFileID, MoDisk ownerDisk)
            : base(name, isDir, isHidden, size, lastModified, null, ownerDisk)
		{
			fIsShared = isShared;
			fFileID = (fileID == null)? "" : fileID;
			fParentFileID = (parentFileID == null)? "" : parentFileID;
		}

		public static MoFile FromStream(Stream stream)
		{
            BinaryReader reader = new BinaryReader(stream);
			string fFileName = IOUtils.ReadUTF8WithByteLeng(reader);
			byte typebyte = IOUtils.ReadByte(reader);
			int lastModified = IOUtils.ReadInt32(reader);
			int fileSize = IOUtils.ReadInt32(reader);
            string title = IOUtils.ReadUTF8WithShortLeng(reader);
            string parentFileID = IOUtils.ReadUTF8WithByteLeng(reader);

            bool isDir = ((typebyte & 1) != 0);
            bool isShared = ((typebyte & 2) != 0);
            bool isHidden = ((typebyte & 4) != 0);

            return new MoFile(title, isDir, isHidden, isShared, fileSize, lastModified, fFileName, parentFileID, null);
		}
    }
}
