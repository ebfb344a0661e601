using System;
using InTheHand.PimStore;

namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// The infrared folder: items added to it are beamed to another device by <see cref="Send"/>.
    /// </summary>
    public class BeamFolder : Folder
    {
        internal BeamFolder(IPOutlookApp application)
            : base(application, FolderType.Infrared)
        {
        }

        /// <summary>
        /// Adds an appointment, contact or task to the items to beam.
        /// </summary>
        /// <param name="item">The item to beam.</param>
        public void AddItem(PimItem item)
        {
            if (item is Appointment)
            {
                folder.AddItemToInfraredFolder(ItemType.Appointment, ((Appointment)item).appointment);
            }
            else if (item is Contact)
            {
                folder.AddItemToInfraredFolder(ItemType.Contact, ((Contact)item).contact);
            }
            else if (item is Task)
            {
                folder.AddItemToInfraredFolder(ItemType.Task, ((Task)item).task);
            }
            else
            {
                throw new ArgumentException("Only appointments, contacts and tasks can be beamed", "item");
            }
        }

        /// <summary>
        /// Beams the items added to the folder.
        /// </summary>
        public void Send()
        {
            folder.SendToInfrared();
        }
    }
}
