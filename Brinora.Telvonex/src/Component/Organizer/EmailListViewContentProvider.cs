using System;
using System.Collections;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Resources;

namespace Brinora.Telvonex.Component.Organizer {
    /// <summary>
    /// The content provider used with SmartListView to show emails.
    /// Lists the items of the current category that are in the current folder.
    /// </summary>
    public class EmailListViewContentProvider : ISmartListContentProvider {
        EmailListView fEmailListView;
        public EmailListViewContentProvider(EmailListView emailListView) {
            fEmailListView = emailListView;
        }

        public ISmartListEntry[] GetEntries(object obj) {
            ArrayList items = new ArrayList();
            try {
                String currentFolder = fEmailListView.CurrentFolder.FolderEntryID;
                FolderIndex currentIndex = fEmailListView.Category.FolderIndex;
                // Add up dir first
                if (!AbstractStringResources.IsEmptyString(fEmailListView.CurrentFolder.FolderEntryID))
                    items.Add(Folder.PARENT_DIR_IND);

                if (obj is ICollection) {
                    foreach (AbstractEmailItem item in (ICollection)obj) {
                        if (item != null && item.FolderIndex == currentIndex && item.ParentFolderID == currentFolder)
                            items.Add(item);
                    }
                }
                return (ISmartListEntry[])items.ToArray(typeof(ISmartListEntry));
            }
            catch (Exception) { /* do nothing if exception is caught, do not bring down system */ }
            return new ISmartListEntry[0];
        }
    }
}
