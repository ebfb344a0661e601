using System;
using InTheHand.PimStore;
using InTheHand.WindowsCE;
using InTheHand.Runtime.InteropServices;

namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// An item in PocketOutlook <see cref="PocketOutlook.TaskFolder"/> representing a task.
    /// </summary>
    public sealed class Task : PimItem, IDisposable
    {
        internal ITask task;

        #region Constructors

        internal Task(ITask iTask)
        {
            task = iTask;
        }

        /// <summary>
        /// Constructor, creates a new Task in the Tasks folder.
        /// </summary>
        public Task()
            : this(Utilities.PoomStore.Tasks)
        {
            isAdded = false;
            addedRefCount = true;
        }

        /// <summary>
        /// Opens a Task with the specified <see cref="PocketOutlook.ItemId"/>.
        /// </summary>
        /// <param name="itemId">The <see cref="PocketOutlook.ItemId"/> of the Task to open.</param>
        public Task(ItemId itemId)
        {
            addedRefCount = true;
            isAdded = true;

            object item = Utilities.PoomStore.GetItemFromOid(itemId.poomId);
            if (item == null)
            {
                throw new ArgumentException("Item referred to by ItemId is not a Task");
            }
            else if (item is ITask)
            {
                task = (ITask)item;
            }
            else
            {
                throw new ArgumentException("Item referred to by ItemId is not a Task");
            }
        }

        internal Task(Folder folder)
            : base(folder)
        {
            if (folder == null)
            {
                throw new ArgumentNullException("folder", "This parameter should not be null");
            }
            else if (folder.folderType != FolderType.Task)
            {
                throw new ArgumentException("Cannot create a task in a non-task folder", "folder");
            }
            else
            {
                task = (ITask)Utilities.PoomStore.CreateItem(ItemType.Task);
            }
        }
        #endregion

        #region IDisposable

        protected override void Dispose(bool disposing)
        {
            if (recurrencePattern != null)
            {
                recurrencePattern.Dispose();
                recurrencePattern = null;
            }
            if (task != null)
            {
                Marshal2.ReleaseComObject(task);
                task = null;
            }

            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Gets or sets the subject field of the Task.
        /// </summary>
        public string Subject
        {
            get
            {
                string val;
                task.get_Subject(out val);
                return val;
            }
            set
            {
                task.put_Subject(value);
                if (SubjectChanged != null)
                {
                    SubjectChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Raised when the task Subject is changed.
        /// </summary>
        public event EventHandler SubjectChanged;

        /// <summary>
        /// Gets or sets the body of the task.
        /// </summary>
        public string Body
        {
            get
            {
                string val;
                task.get_Body(out val);
                return val;
            }
            set
            {
                task.put_Body(value);
                if (BodyChanged != null)
                {
                    BodyChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Raised when the task body changes.
        /// </summary>
        public event EventHandler BodyChanged;

        /// <summary>
        /// Gets or sets the categories for this task.
        /// </summary>
        public string Categories
        {
            get
            {
                string val;
                task.get_Categories(out val);
                return val;
            }
            set
            {
                task.put_Categories(value);
                if (CategoriesChanged != null)
                {
                    CategoriesChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Raised when the task categories change.
        /// </summary>
        public event EventHandler CategoriesChanged;

        /// <summary>
        /// Gets or sets the sensitivity of the appointment. See <see cref="InTheHand.WindowsMobile.PocketOutlook.Sensitivity"/> for more details.
        /// </summary>
        public Sensitivity Sensitivity
        {
            get
            {
                Sensitivity val;
                task.get_Sensitivity(out val);
                return val;
            }
            set
            {
                task.put_Sensitivity(value);
                if (SensitivityChanged != null)
                {
                    SensitivityChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Raised when the task sensitivity changes.
        /// </summary>
        public event EventHandler SensitivityChanged;

        /// <summary>
        /// Gets or sets a boolean value stating whether this Task has reminder set.
        /// </summary>
        public bool ReminderSet
        {
            get
            {
                bool val;
                task.get_ReminderSet(out val);
                return val;
            }
            set
            {
                task.put_ReminderSet(value);
                if (ReminderSetChanged != null)
                {
                    ReminderSetChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Raised when the ReminderSet property changes.
        /// </summary>
        public event EventHandler ReminderSetChanged;

        /// <summary>
        /// Gets or sets whether the Task is a team task.
        /// </summary>
        public bool TeamTask
        {
            get
            {
                bool val;
                task.get_TeamTask(out val);
                return val;
            }
            set
            {
                task.put_TeamTask(value);
                if (TeamTaskChanged != null)
                {
                    TeamTaskChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Raised when the TeamTask property changes.
        /// </summary>
        public event EventHandler TeamTaskChanged;

        /// <summary>
        /// Gets whether the Task occurs multiple times.
        /// </summary>
        public bool IsRecurring
        {
            get
            {
                bool val;
                task.get_IsRecurring(out val);
                return val;
            }
        }

        /// <summary>
        /// Gets or sets whether the Task has been completed.
        /// </summary>
        public bool Complete
        {
            get
            {
                bool val;
                task.get_Complete(out val);
                return val;
            }
            set
            {
                task.put_Complete(value);
                if (CompleteChanged != null)
                {
                    CompleteChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Raised when the Complete property changes.
        /// </summary>
        public event EventHandler CompleteChanged;

        /// <summary>
        /// Gets or sets the reminder sound file for the Task.
        /// </summary>
        public string ReminderSoundFile
        {
            get
            {
                string val;
                task.get_ReminderSoundFile(out val);
                return val;
            }
            set
            {
                task.put_ReminderSoundFile(value);
                if (ReminderSoundFileChanged != null)
                {
                    ReminderSoundFileChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Raised when the ReminderSoundFile property changes.
        /// </summary>
        public event EventHandler ReminderSoundFileChanged;

        /// <summary>
        /// Gets or sets whether to activate the pocket PC LED indicator. 
        /// </summary>
        public bool ReminderLed
        {
            get
            {
                return ((ReminderOptions & ReminderOptions.Led) == ReminderOptions.Led);
            }
            set
            {
                if (value)
                {
                    ReminderOptions |= ReminderOptions.Led;
                }
                else
                {
                    ReminderOptions = ReminderOptions ^ (ReminderOptions & ReminderOptions.Led);
                }
                if (ReminderLedChanged != null)
                {
                    ReminderLedChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Raised when the ReminderLed property changes.
        /// </summary>
        public event EventHandler ReminderLedChanged;

        /// <summary>
        /// Gets or sets whether to activate the Pocket PC vibrate mode.
        /// </summary>
        public bool ReminderVibrate
        {
            get
            {
                return ((ReminderOptions & ReminderOptions.Vibrate) == ReminderOptions.Vibrate);
            }
            set
            {
                if (value)
                {
                    ReminderOptions |= ReminderOptions.Vibrate;
                }
                else
                {
                    ReminderOptions = ReminderOptions ^ (ReminderOptions & ReminderOptions.Vibrate);
                }
                if (ReminderVibrateChanged != null)
                {
                    ReminderVibrateChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Raised when the ReminderVibrate property changes.
        /// </summary>
        public event EventHandler ReminderVibrateChanged;

        /// <summary>
        /// Gets or sets whether to display a dialog box to notify the user about this Task.
        /// </summary>
        public bool ReminderDialog
        {
            get
            {
                return ((ReminderOptions & ReminderOptions.Dialog) == ReminderOptions.Dialog);
            }
            set
            {
                if (value)
                {
                    ReminderOptions |= ReminderOptions.Dialog;
                }
                else
                {
                    ReminderOptions = ReminderOptions ^ (ReminderOptions & ReminderOptions.Dialog);
                }
                if (ReminderDialogChanged != null)
                {
                    ReminderDialogChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Raised when the ReminderDialog property changes.
        /// </summary>
        public event EventHandler ReminderDialogChanged;

        /// <summary>
        /// Gets or sets whether to use the reminder sound for the Task.
        /// </summary>
        public bool ReminderSound
        {
            get
            {
                return ((ReminderOptions & ReminderOptions.Sound) == ReminderOptions.Sound);
            }
            set
            {
                if (value)
                {
                    ReminderOptions |= ReminderOptions.Sound;
                }
                else
                {
                    ReminderOptions = ReminderOptions ^ (ReminderOptions & ReminderOptions.Sound);
                }
                if (ReminderSoundChanged != null)
                {
                    ReminderSoundChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Raised when the ReminderSound property changes.
        /// </summary>
        public event EventHandler ReminderSoundChanged;

        /// <summary>
        /// Gets or sets whether to have the reminder repeat every ten minutes.
        /// </summary>
        public bool ReminderRepeat
        {
            get
            {
                return ((ReminderOptions & ReminderOptions.Repeat) == ReminderOptions.Repeat);
            }
            set
            {
                if (value)
                {
                    ReminderOptions |= ReminderOptions.Repeat;
                }
                else
                {
                    ReminderOptions = ReminderOptions ^ (ReminderOptions & ReminderOptions.Repeat);
                }
                if (ReminderRepeatChanged != null)
                {
                    ReminderRepeatChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Raised when the ReminderRepeat property changes.
        /// </summary>
        public event EventHandler ReminderRepeatChanged;
        /// <summary>
        /// Gets or sets the importance level for a Task. See the <see cref="InTheHand.WindowsMobile.PocketOutlook.Importance"/> enumeration for additional details.
        /// </summary>
        public Importance Importance
        {
            get
            {
                Importance val;
                task.get_Importance(out val);
                return val;
            }
            set
            {
                task.put_Importance(value);
                if (ImportanceChanged != null)
                {
                    ImportanceChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Raised when the Importance property changes.
        /// </summary>
        public event EventHandler ImportanceChanged;

        /// <summary>
        /// Gets or sets the start date for the task.
        /// </summary>
        public DateTime StartDate
        {
            get
            {
                DateTime val;
                task.get_StartDateTime(out val);
                return val;
            }
            set
            {
                task.put_StartDateTime(value);
                if (StartDateChanged != null)
                {
                    StartDateChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Raised when the StartDate property changes.
        /// </summary>
        public event EventHandler StartDateChanged;

        /// <summary>
        /// Gets or sets the deadline for this Task.
        /// </summary>
        public DateTime DueDate
        {
            get
            {
                DateTime val;
                task.get_DueDateTime(out val);
                return val;
            }
            set
            {
                task.put_DueDateTime(value);
                if (DueDateChanged != null)
                {
                    DueDateChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Raised when the DueDateChanged property changes.
        /// </summary>
        public event EventHandler DueDateChanged;


        /// <summary>
        /// Gets the date the task was completed, or <see cref="DateTime.MinValue"/> if the Task has not been completed.
        /// </summary>
        public DateTime DateCompleted
        {
            get
            {
                DateTime val;
                task.get_DateTimeCompleted(out val);
                return val;
            }
        }

        /// <summary>
        /// Gets or sets the date when the task reminder is to occur.
        /// </summary>
        /// <remarks>
        /// An exception is thrown if the ReminderTime is set to a time in the past, or if attempting to read the property before the reminder has been displayed or dismissed. 
        /// </remarks>
        public DateTime ReminderTime
        {
            get
            {
                DateTime val;
                task.get_ReminderTime(out val);
                return val;
            }
            set
            {
                task.put_ReminderTime(value);
            }
        }

        /// <summary>
        /// Gets or sets the Task Reminder options.
        /// </summary>
        internal ReminderOptions ReminderOptions
        {
            get
            {
                ReminderOptions val;
                task.get_ReminderOptions(out val);
                return val;
            }
            set
            {
                task.put_ReminderOptions(value);
            }
        }

        internal override void ClearRecurrencePattern()
        {
            task.ClearRecurrencePattern();
        }

        TaskRecurrence recurrencePattern;

        /// <summary>
        /// Gets a recurrence pattern for the current Task.
        /// </summary>
        public TaskRecurrence RecurrencePattern
        {
            get
            {
                if (recurrencePattern == null)
                {
                    IRecurrencePattern p;
                    task.GetRecurrencePattern(out p);
                    if (p != null)
                    {
                        recurrencePattern = new TaskRecurrence(this, p);
                    }
                }
                return recurrencePattern;
            }
        }

        /// <summary>
        /// The body of the message as a handwritten ink memo. A body is read-only once the memo has been converted to text.
        /// </summary>
        public byte[] BodyInk
        {
            get
            {
                CEBlob b;
                task.get_BodyInk(out b);
                byte[] a = b.ToByteArray();
                b.Free();
                return a;
            }
            set
            {
                CEBlob p = CEBlob.FromByteArray(value);
                try
                {
                    task.put_BodyInk(ref p);
                }
                finally
                {
                    p.Free();
                }
            }
        }

        internal override int GetOid()
        {
            int oid;
            task.get_Oid(out oid);
            return oid;
        }

        /// <summary>
        /// Saves any changes to the Task to the Outlook store. This method is called implicitly when disposing the object instance when using C# use statements.
        /// </summary>
        public override void Update()
        {
            if (isAdded)
            {
                task.Save();
            }
            base.Update();
        }

        /// <summary>
        /// Deletes a Task.
        /// </summary>
        public override void Delete()
        {
            task.Delete();
            this.Dispose();
        }

        internal void SkipRecurrence()
        {
            task.SkipRecurrence();
        }

        /// <summary>
        /// Creates a copy of a task, excluding any recurrence propert, and saves it to the Tasks folder.
        /// </summary>
        /// <returns></returns>
        public Task Copy()
        {
            ITask t;
            task.Copy(out t);
            if (t != null)
            {
                return new Task(t);
            }
            else
            {
                return null;
            }
        }

        internal override void Display()
        {
            if (Utilities.IsMagneto)
            {
                GetItem(task).Display(IntPtr.Zero);
            }
            else
            {
                task.Display();
            }
        }

        /// <summary>
        /// Returns the Task <see cref="PocketOutlook.Subject"/>.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.Subject;
        }

    }


}
