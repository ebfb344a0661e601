/*
 * Supplies a preview entry for the current folder: a folder icon, an empty secondary image, and a
 * single text line holding the path given to the constructor.
 */
using System;
using System.Drawing;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Component.Files;

namespace Brinora.Telvonex.Component.Files
{
    public class CurFolderPreviewEntry : IComponentPreviewEntry
    {
        private String fCurPath;

        public CurFolderPreviewEntry(String curPath)
        {
            this.fCurPath=curPath;
        }

        #region IComponentPreviewEntry Members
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

        /// <summary>
        /// Any index returns the same path, since NumOfTextLines reports only one line.
        /// </summary>
        public string LineTextAt(int index)
        {
            return fCurPath;
        }

        public string AdditionalInfoText
        {
            get { return ""; }
        }

        #endregion

    }
}
