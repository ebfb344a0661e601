namespace Brinora.Telvonex.Component.Files
{
    public abstract class RemoteFile : AbstractFile
    {
		private FileList fFiles;
        
        public abstract string UID {get;}

        public FileList Files
        {
            get { return fFiles; }
        }
        public bool Previewable
        {
            get
            {
                return (Type == FileType.IMG || 
                        Type == FileType.DOC||
                        Type == FileType.TXT );
            } 
        }
        public RemoteFile(string name, bool isDir, bool isHidden, int size, int lastModified, RemoteFile parentFile, AbstractDisk ownerDisk)
            : base(name, isDir, isHidden, size, lastModified, parentFile, ownerDisk)
        {
            if (isDir)
                fFiles = new FileList(20);
            else
                fFiles = new FileList(0);
        }

        public void ClearFiles()
        {
            if (IsDir)
                fFiles.Clear();
        }

        public void RemoveChildFile(RemoteFile file)
        {
            if (!IsDir)
                return;
            if (fFiles.Contains(file))
                fFiles.Remove(file);
        }

        public void AddChildFile(RemoteFile file)
        {
            if (!this.IsDir)
                return;

            file.ParentDir = this;
            fFiles.Add(file);
        }

    }
}
