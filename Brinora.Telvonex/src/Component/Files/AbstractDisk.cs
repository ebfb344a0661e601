/*
 * A disk shown at the top of the file browser: the phone's own folder, the user's MoSpace, a
 * shared MoSpace of another user or a desktop's drive. Two disks are the same when they are of the
 * same kind and have the same root.
 */
using System;
using System.Drawing;

using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Files
{
    public abstract class AbstractDisk : ISmartListEntry
    {
        private string fName;

        protected AbstractDisk(string name)
        {
            fName = (name == null) ? "" : name;
        }

        public string Name
        {
            get { return fName; }
        }

        public abstract AbstractFile Root { get; }

        public virtual bool IsLocal { get { return false; } }
        public virtual bool IsRemote { get { return false; } }
        public virtual bool IsMospace { get { return false; } }
        public virtual bool IsDesktop { get { return false; } }

        /// <summary>
        /// What tells two disks of the same kind apart.
        /// </summary>
        protected abstract string Id { get; }

        public override bool Equals(object obj)
        {
            AbstractDisk disk = obj as AbstractDisk;
            return disk != null && disk.GetType() == GetType() && disk.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        #region ISmartListEntry

        public Image Icon
        {
            get { return ImageResources.INSTANCE.Get("FOLDER"); }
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

        public virtual string AdditionalInfoText
        {
            get { return ""; }
        }

        public Color AdditionalInfoForeColor
        {
            get { return Color.Black; }
        }

        public bool IsCheckable
        {
            get { return false; }
        }

        public int CompareTo(object obj)
        {
            AbstractDisk disk = obj as AbstractDisk;
            if (disk == null)
                return -1;
            if (disk.IsLocal != IsLocal)
                return IsLocal ? -1 : 1;
            return fName.CompareTo(disk.fName);
        }

        #endregion
    }

    public abstract class RemoteDisk : AbstractDisk
    {
        protected RemoteDisk(string name)
            : base(name)
        {
        }

        public override bool IsRemote { get { return true; } }
    }
}
