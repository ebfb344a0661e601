using InTheHand.PimStore;
using InTheHand.Runtime.InteropServices;

namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// Represents a Tasks folder on the Pocket PC.
    /// </summary>
    public class TaskFolder : Folder
    {
        internal TaskFolder(IPOutlookApp application)
            : base(application, FolderType.Task)
        {
        }
        /// <summary>
        /// Gets a collection of items in the folder. Items will be of type <see cref="PocketOutlook.Task"/>.
        /// </summary>
        public TaskCollection Items
        {
            get
            {
                if ((itemCollection == null) || (itemCollection.collection == null))
                {
                    if (folder == null)
                    {
                        application.GetDefaultFolder(FolderType.Task, out folder);
                    }
                    itemCollection = new TaskCollection(application, this);
                }
                return (TaskCollection)itemCollection;
            }
        }
    }
}
