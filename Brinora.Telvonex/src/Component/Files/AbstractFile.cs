using System;
using System.Drawing;
using System.IO;
using System.Text;

using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.Files
{
    /// <summary>
    /// The abstract file class that is the root of FileSystem.
    /// </summary>
	public class AbstractFile : ISmartListEntry, IComparable
	{
		public static readonly AbstractFile PARENT_DIR_IND;

		private FileType fType;
		private string fName, fExt;
		private bool fIsHidden;
		private int fSize;
		private DateTime fLastModified;
		private AbstractFile fParentDir;
        
        private AbstractDisk fOwnerDisk;

		static AbstractFile()
		{
			PARENT_DIR_IND = new AbstractFile();
			PARENT_DIR_IND.fIsHidden = false;
			PARENT_DIR_IND.fExt = "";
			PARENT_DIR_IND.fName = "..";
			PARENT_DIR_IND.fType = FileType.PARENT_DIR_IND;
		}

		#region Standard Propertyes

		public bool IsDir
		{
			get { return fType == FileType.FOLDER || fType == FileType.PARENT_DIR_IND; }
		}

		public FileType Type
		{
			get { return fType; }
		}

		public string Name
		{
			get 
            { 
                if (IsRoot)
                {
                    if (fOwnerDisk != null)
                        return fOwnerDisk.Name;
                    return fName;
                }
                return fName;
            }
		}

		public string Ext
		{
			get { return fExt; }
		}

		public AbstractFile ParentDir
		{
			get { return fParentDir; }
			set 
			{
                if (value != null && !value.IsDir)
                    throw new FilesException("The given parent directory is not a directory");
                fParentDir = value;
                if (fParentDir != null)
                    fOwnerDisk = fParentDir.OwnerDisk;
			}
		}

        public bool IsRoot
        {
            get
            {
                return fParentDir == null;
            }
        }

		public string Path
		{
			get 
            {
                if (IsRoot)
                    return fOwnerDisk.Name + "\\";
                else
                {
                    StringBuilder bdl = new StringBuilder(ParentDir.Path);
                    bdl.Append(fName);
                    if (IsDir)
                        bdl.Append("\\");
                    return bdl.ToString();
                 }
            }
		}

		public int Size
		{
			get { return fSize; }
		}

		public DateTime LastModified
		{
			get { return fLastModified; }
		}

        /// <summary>
        /// Indicates whether this file was marked as "hidden".
        /// All directory started with a '.' should be treated as hidden by most implementation.
        /// </summary>
		public bool IsHidden
		{
			get { return fIsHidden; }
		}

        public virtual bool IsDeletable
        {
            get { return fType!=FileType.PARENT_DIR_IND; }
        }

        #endregion


        public AbstractDisk OwnerDisk
        {
            get { return fOwnerDisk; }
            set { fOwnerDisk = value; }
        }

        /// <summary>
        /// Create a file instance with the given parameter.
        /// </summary>
        /// <remarks>
        /// The type, size all other assisting property will be set according
        /// to the given parameters.
        /// </remarks>
        /// <param name="isHidden">Hidden property. See AbstractFile.IsHidden</param>
        /// <param name="size">The file size in bytes</param>
        /// <param name="lastModified"></param>
        protected AbstractFile(string name, bool isDir, bool isHidden, int size, DateTime lastModified, AbstractFile parentDir, AbstractDisk ownerDisk)
        {
            fOwnerDisk = ownerDisk;
            ParentDir = parentDir;
            fSize = size;
            fLastModified = lastModified;
            fIsHidden = isHidden;

            fName = (name == null)? "" : name;
            if (!isDir)
            {
                fExt = Utils.GetExt(fName);

                if (Utils.IsImage(fExt))
                    fType = FileType.IMG;
                else if (Utils.IsTxt(fExt))
                {
                    if (Utils.IsDoc(fExt))
                        fType = FileType.DOC;
                    else
                        fType = FileType.TXT;
                }
                else if (Utils.IsXls(fExt))
                {
                    fType = FileType.XLS;
                }
                else
                    fType = FileType.UNKNOWN;
            }
            else
            {
                fExt = "";
                fType = FileType.FOLDER;
            }
        }

        protected AbstractFile(string name, bool isDir, bool isHidden, int size, int lastModified, AbstractFile parentDir, AbstractDisk ownerDisk)
            : this(name, isDir, isHidden, size, TimeConverter.TimeStampToDateTime(lastModified), parentDir, ownerDisk)
		{
		}


        /// <summary>
        /// A special instance indicating the parent directory.
        /// </summary>
        private AbstractFile()
        {
        }


        #region ISmartListEntry

        public Image Icon
        {
            get
            {
                switch (fType)
                {
                    case FileType.UNKNOWN:
                        return ImageResources.INSTANCE.Get("UNKNOWN");
                    case FileType.IMG:
                        return ImageResources.INSTANCE.Get("IMG");
                    case FileType.TXT:
                        return ImageResources.INSTANCE.Get("TXT");
                    case FileType.DOC:
                        return ImageResources.INSTANCE.Get("DOC");
                    case FileType.XLS:
                        return ImageResources.INSTANCE.Get("XLS");
                    case FileType.FOLDER:
                        return ImageResources.INSTANCE.Get("FOLDER");
                    case FileType.PARENT_DIR_IND:
                        return ImageResources.INSTANCE.Get("PARENT");
                    default:
                        return AbstractImageResources.BLANK_IMAGE_16_16;
                }
            }
        }

        public Image SecondaryIcon
        {
            get { return AbstractImageResources.EMPTY_IMAGE; }
        }

        public int NumOfTextLines
        {
            get { return 1; }
        }

        public string LineTextAt(int index)
        {
            return fName;
        }

        public Color LineForeColorAt(int index)
        {
            return Color.Black;
        }

        public string AdditionalInfoText
        {
            get
            {
                if (IsDir)
                    return "";
                return Util.SizeConverter.ByteCntToString(fSize);
            }
        }

        public Color AdditionalInfoForeColor
        {
            get { return Color.Black; }
        }

        public bool IsCheckable
        {
            get { return IsDeletable; }
        }

        #endregion


        #region IComparable

        public int CompareTo(object obj)
        {
            AbstractFile file = obj as AbstractFile;
            if (file != null)
            {
                if (obj == PARENT_DIR_IND)
                    return this == PARENT_DIR_IND ? 0 : 1;
                if (this == PARENT_DIR_IND)
                    return -1;

                if (file.IsDir && !IsDir)
                    return 1;
                if (!file.IsDir && IsDir)
                    return -1;
                
                if (file.ParentDir == this.ParentDir)
                    return fName.CompareTo(file.fName);
                else
                    return Path.CompareTo(file.Path);
            }
            else
                return -1;
        }

        public override bool Equals(object obj)
        {
            return CompareTo(obj) == 0;
        }

        public override int GetHashCode()
        {
            return fName.GetHashCode();
        }
        #endregion

    }
}
