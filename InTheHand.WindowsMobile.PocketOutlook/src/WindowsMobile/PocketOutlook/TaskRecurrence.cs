using InTheHand.PimStore;

namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// Represents the recurrence pattern of a recurring <see cref="PocketOutlook.Task"/>.
    /// </summary>
    public class TaskRecurrence : Recurrence
    {

        internal TaskRecurrence(Task t, IRecurrencePattern p)
            : base(t, p)
        {
        }

        /// <summary>
        /// Skips the next occurance of this recurring task.
        /// </summary>
        public void Skip()
        {
            ((Task)parent).SkipRecurrence();
        }


    }
}
