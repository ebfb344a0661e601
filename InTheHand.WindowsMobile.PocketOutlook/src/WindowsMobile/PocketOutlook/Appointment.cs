using System;
using InTheHand.WindowsCE;
using InTheHand.PimStore;
using InTheHand.Runtime.InteropServices;

namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// Represents an Outlook appointment or meeting.
    /// </summary>
    public sealed class Appointment : PimItem, IDisposable
    {
        internal IAppointment appointment;

        /// <summary>
        /// Event that occurs when the Subject property of an appointment changes.
        /// </summary>
        public event EventHandler SubjectChanged;

        /// <summary>
        /// Event that occurs when the Body property of an appointment changes.
        /// </summary>
        public event EventHandler BodyChanged;

        /// <summary>
        /// Event that occurs when the Location property of an appointment changes.
        /// </summary>
        public event EventHandler LocationChanged;

        /// <summary>
        /// Event that occurs when the Categories property of an appointment changes.
        /// </summary>
        public event EventHandler CategoriesChanged;

        /// <summary>
        /// Event that occurs when the AllDayEvent property of an appointment changes.
        /// </summary>
        public event EventHandler AllDayEventChanged;

        /// <summary>
        /// Event that occurs when the ReminderSet property of an appointment changes.
        /// </summary>
        public event EventHandler ReminderSetChanged;

        /// <summary>
        /// Event that occurs when the Sensitivity property of an appointment changes.
        /// </summary>
        public event EventHandler SensitivityChanged;

        /// <summary>
        /// Event that occurs when the BusyStatus property of an appointment changes.
        /// </summary>
        public event EventHandler BusyStatusChanged;

        /// <summary>
        /// Event that occurs when the ReminderSoundFile property of an appointment changes.
        /// </summary>
        public event EventHandler ReminderSoundFileChanged;

        /// <summary>
        /// Event that occurs when the ReminderMinutesBeforeStart property of an appointment changes.
        /// </summary>
        public event EventHandler ReminderMinutesBeforeStartChanged;

        /// <summary>
        /// Event that occurs when the Start property of an appointment changes.
        /// </summary>
        public event EventHandler StartChanged;

        /// <summary>
        /// Event that occurs when the End property of an appointment changes.
        /// </summary>
        public event EventHandler EndChanged;

        /// <summary>
        /// Event that occurs when the ReminderLed property of an appointment changes.
        /// </summary>
        public event EventHandler ReminderLedChanged;

        /// <summary>
        /// Event that occurs when the ReminderVibrate property of an appointment changes.
        /// </summary>
        public event EventHandler ReminderVibrateChanged;

        /// <summary>
        /// Event that occurs when the ReminderDialog property of an appointment changes.
        /// </summary>
        public event EventHandler ReminderDialogChanged;

        /// <summary>
        /// Event that occurs when the ReminderSound property of an appointment changes.
        /// </summary>
        public event EventHandler ReminderSoundChanged;

        /// <summary>
        /// Event that occurs when the ReminderRepeat property of an appointment changes.
        /// </summary>
        public event EventHandler ReminderRepeatChanged;

        /// <summary>
        /// Event that occurs when the Duration property of an appointment changes.
        /// </summary>
        public event EventHandler DurationChanged;

        private RecipientCollection recipients;
        
        private AppointmentRecurrence recurrencePattern;

        /// <summary>
        /// Create a new Appointment.
        /// </summary>
        public Appointment()
            : this(Utilities.PoomStore.Appointments)
        {
            isAdded = false;
            addedRefCount = true;
        }

        /// <summary>
        /// Create an instance of Appointment, with the properties from an existing ItemId.
        /// </summary>
        /// <param name="itemId">The ItemId to use to create the new instance.</param>
        public Appointment(ItemId itemId)
            : base()
        {
            addedRefCount = true;
            isAdded = true;
            object o = Utilities.PoomStore.GetItemFromOid(itemId.poomId);
            if (o == null) { throw new ArgumentException("Item referred to by ItemId is not an Appointment"); }
            else if (o is IAppointment)
            {
                appointment = (IAppointment)o;
            }
            else { throw new ArgumentException("Item referred to by ItemId is not an Appointment"); }
        }

        /// <summary>
        /// This constructor is used when the RecurrencePattern property is queried.
        /// </summary>
        /// <param name="pIAppointment"></param>
        internal Appointment(IAppointment pIAppointment)
            : base()
        {
            appointment = pIAppointment;
        }

        internal Appointment(Folder folder)
            : base(folder)
        {
            if (folder == null)
            {
                throw new ArgumentNullException("folder", "This parameter should not be null");
            }
            if (folder.folderType != FolderType.Calendar)
            {
                throw new ArgumentException("Cannot create an apointment in a non-calendar folder", "folder");
            }
            appointment = (IAppointment)Utilities.PoomStore.CreateItem(ItemType.Appointment);
        }
        /// <summary>
        /// Releases resources associated with the current instance of an appointment. This method is called by the public Dispose method or by the Finalize method.
        /// </summary>
        /// <param name="disposing">True: release all resources. False: only release unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (recurrencePattern != null)
            {
                recurrencePattern.Dispose();
                recurrencePattern = null;
            }
            if (appointment != null)
            {
                Marshal2.ReleaseComObject(appointment);
                appointment = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets or sets the subject of an appointment.
        /// </summary>
        public string Subject
        {
            get
            {
                string tempReturn;
                appointment.get_Subject(out tempReturn);
                return tempReturn;
            }
            set
            {
                appointment.put_Subject(value);
                if (SubjectChanged != null)
                {
                    SubjectChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets the body text of an appointment.
        /// </summary>
        public string Body
        {
            get
            {
                string tempReturn;
                appointment.get_Body(out tempReturn);
                return tempReturn;
            }
            set
            {
                appointment.put_Body(value);
                if (BodyChanged != null)
                {
                    BodyChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets the location of an appointment.
        /// </summary>
        public string Location
        {
            get
            {
                string tempReturn;
                appointment.get_Location(out tempReturn);
                return tempReturn;
            }
            set
            {
                appointment.put_Location(value);
                if (LocationChanged != null)
                {
                    LocationChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets the categories assigned to an appointment.
        /// </summary>
        public string Categories
        {
            get
            {
                string tempReturn;
                appointment.get_Categories(out tempReturn);
                return tempReturn;
            }
            set
            {
                appointment.put_Categories(value);
                if (CategoriesChanged != null)
                {
                    CategoriesChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether an appointment is an all-day event.
        /// </summary>
        public bool AllDayEvent
        {
            get
            {
                bool tempReturn;
                appointment.get_AllDayEvent(out tempReturn);
                return tempReturn;
            }
            set
            {
                appointment.put_AllDayEvent(value);
                if (AllDayEventChanged != null)
                {
                    AllDayEventChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether an appointment is recurring.
        /// </summary>
        public bool IsRecurring
        {
            get
            {
                bool tempReturn;
                appointment.get_IsRecurring(out tempReturn);
                return tempReturn;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a reminder will occur before the specified start time of an appointment.
        /// </summary>
        public bool ReminderSet
        {
            get
            {
                bool tempReturn;
                appointment.get_ReminderSet(out tempReturn);
                return tempReturn;
            }
            set
            {
                appointment.put_ReminderSet(value);
                if (ReminderSetChanged != null)
                {
                    ReminderSetChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets the meeting status of an appointment.
        /// </summary>
        public MeetingStatus MeetingStatus
        {
            get
            {
                MeetingStatus tempReturn;
                appointment.get_MeetingStatus(out tempReturn);
                return tempReturn;
            }
        }

        /// <summary>
        /// Gets or sets the sensitivity value of an appointment.
        /// </summary>
        public Sensitivity Sensitivity
        {
            get
            {
                Sensitivity tempReturn;
                appointment.get_Sensitivity(out tempReturn);
                return tempReturn;
            }
            set
            {
                appointment.put_Sensitivity(value);
                if (SensitivityChanged != null)
                {
                    SensitivityChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets the busy status of an appointment.
        /// </summary>
        public BusyStatus BusyStatus
        {
            get
            {
                BusyStatus tempReturn;
                appointment.get_BusyStatus(out tempReturn);
                return tempReturn;
            }
            set
            {
                appointment.put_BusyStatus(value);
                if (BusyStatusChanged != null)
                {
                    BusyStatusChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets the path to a sound file to play when a reminder occurs.
        /// </summary>
        public string ReminderSoundFile
        {
            get
            {
                string tempReturn;
                appointment.get_ReminderSoundFile(out tempReturn);
                return tempReturn;
            }
            set
            {
                appointment.put_ReminderSoundFile(value);
                if (ReminderSoundFileChanged != null)
                {
                    ReminderSoundFileChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets the reminder time for an appointment, expressed in minutes.
        /// </summary>
        public int ReminderMinutesBeforeStart
        {
            get
            {
                int tempReturn;
                appointment.get_ReminderMinutesBeforeStart(out tempReturn);
                return tempReturn;
            }
            set
            {
                appointment.put_ReminderMinutesBeforeStart(value);
                if (ReminderMinutesBeforeStartChanged != null)
                {
                    ReminderMinutesBeforeStartChanged(this, EventArgs.Empty);
                }
            }
        }

        internal ReminderOptions ReminderOptions
        {
            get
            {
                ReminderOptions tempReturn;
                appointment.get_ReminderOptions(out tempReturn);
                return tempReturn;
            }
            set
            {
                appointment.put_ReminderOptions(value);
            }
        }

        /// <summary>
        /// Gets or sets the start of an appointment.
        /// </summary>
        public DateTime Start
        {
            get
            {
                DateTime tempReturn;
                appointment.get_Start(out tempReturn);
                return tempReturn;
            }
            set
            {
                appointment.put_Start(value);
                if (StartChanged != null)
                {
                    StartChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets the end of an appointment.
        /// </summary>
        public DateTime End
        {
            get
            {
                DateTime tempReturn;
                appointment.get_End(out tempReturn);
                return tempReturn;
            }
            set
            {
                appointment.put_End(value);
                if (EndChanged != null)
                {
                    EndChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a reminder notification will flash a blue LED light on the device.
        /// </summary>
        public bool ReminderLed
        {
            get { return (ReminderOptions & ReminderOptions.Led) == ReminderOptions.Led; }
            set
            {
                if (value)
                {
                    ReminderOptions |= ReminderOptions.Led;
                }
                else
                {
                    ReminderOptions ^= (ReminderOptions & ReminderOptions.Led);
                }
                if (ReminderLedChanged != null)
                {
                    ReminderLedChanged(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether a reminder notification will make the device vibrate.
        /// </summary>
        public bool ReminderVibrate
        {
            get { return (ReminderOptions & ReminderOptions.Vibrate) == ReminderOptions.Vibrate; }
            set
            {
                if (value)
                {
                    ReminderOptions |= ReminderOptions.Vibrate;
                }
                else
                {
                    ReminderOptions ^= (ReminderOptions & ReminderOptions.Vibrate);
                }
                if (ReminderVibrateChanged != null)
                {
                    ReminderVibrateChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a dialog box will open, to remind you of an appointment, when you turn on your device or after the specified start time.
        /// </summary>
        public bool ReminderDialog
        {
            get { return (ReminderOptions & ReminderOptions.Dialog) == ReminderOptions.Dialog; }
            set
            {
                if (value)
                {
                    ReminderOptions |= ReminderOptions.Dialog;
                }
                else
                {
                    ReminderOptions ^= (ReminderOptions & ReminderOptions.Dialog);
                }
                if (ReminderDialogChanged != null)
                {
                    ReminderDialogChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a notification sound will play when a reminder appears for a matter.
        /// </summary>
        public bool ReminderSound
        {
            get { return (ReminderOptions & ReminderOptions.Sound) == ReminderOptions.Sound; }
            set
            {
                if (value)
                {
                    ReminderOptions |= ReminderOptions.Sound;
                }
                else
                {
                    ReminderOptions ^= (ReminderOptions & ReminderOptions.Sound);
                }
                if (ReminderSoundChanged != null)
                {
                    ReminderSoundChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a message about an appointment will repeat when a reminder occurs.
        /// </summary>
        public bool ReminderRepeat
        {
            get { return (ReminderOptions & ReminderOptions.Repeat) == ReminderOptions.Repeat; }
            set
            {
                if (value)
                {
                    ReminderOptions |= ReminderOptions.Repeat;
                }
                else
                {
                    ReminderOptions ^= (ReminderOptions & ReminderOptions.Repeat);
                }
                if (ReminderRepeatChanged != null)
                {
                    ReminderRepeatChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets the duration of an appointment.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                int tempReturn;
                appointment.get_Duration(out tempReturn);
                return TimeSpan.FromMinutes(tempReturn);
            }
            set
            {
                if (value.TotalDays < 31)
                {
                    appointment.put_Duration((int)value.TotalMinutes);
                }
                else
                {
                    throw new ArgumentOutOfRangeException("value", "Duration property must be less than 31 days.");
                }
                if (DurationChanged != null)
                {
                    DurationChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets the list of recipients for a meeting request.
        /// </summary>
        public RecipientCollection Recipients
        {
            get
            {
                if (recipients == null)
                {
                    IRecipients pIRecipients;
                    appointment.get_Recipients(out pIRecipients);
                    if (pIRecipients != null) { recipients = new RecipientCollection(pIRecipients); }
                }
                return recipients;
            }
        }

        internal override void ClearRecurrencePattern()
        {
            appointment.ClearRecurrencePattern();
        }

        /// <summary>
        /// Gets an object that represents the recurrence for an appointment.
        /// </summary>
        public AppointmentRecurrence RecurrencePattern
        {
            get
            {
                if (recurrencePattern == null)
                {
                    IRecurrencePattern pIRecurrencePattern;
                    appointment.GetRecurrencePattern(out pIRecurrencePattern);
                    if (pIRecurrencePattern != null) { recurrencePattern = new AppointmentRecurrence(this, pIRecurrencePattern); }
                }
                return recurrencePattern;
            }
        }

        /// <summary>
        /// Gets or sets the ink data in the appointment.
        /// </summary>
        public byte[] BodyInk
        {
            get
            {
                CEBlob t;
                appointment.get_BodyInk(out t);
                byte[] returnBlob = t.ToByteArray();
                t.Free();
                return returnBlob;
            }
            set
            {
                CEBlob toSend = CEBlob.FromByteArray(value);
                try
                {
                    appointment.put_BodyInk(ref toSend);
                }
                finally
                {
                    toSend.Free();
                }
            }
        }

        internal override int GetOid()
        {
            int tempReturn;
            appointment.get_Oid(out tempReturn);
            return tempReturn;
        }

        /// <summary>
        /// Saves the current item.
        /// </summary>
        public override void Update()
        {
            if (isAdded)
            {
                appointment.Save();
            }
            base.Update();
        }

        /// <summary>
        /// Sends a meeting request to invitees. This method applies only to items for which the IsMeeting property is value.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Note: This is an instance of System.InvalidOperationException caused by an object that does not support the sending of appointments.</exception>
        public void Send()
        {
            appointment.Send();
        }

        /// <summary>
        /// Deletes an appointment from the specified calendar and moves it to the Deleted Items folder on the device.
        /// </summary>
        public override void Delete()
        {
            appointment.Delete();
            Dispose();
        }

        /// <summary>
        /// Cancels a meeting and sends a cancellation request to all invitees.
        /// </summary>
        public void Cancel()
        {
            appointment.Cancel();
        }

        /// <summary>
        /// Returns another instance of the current appointment.
        /// </summary>
        public Appointment Copy()
        {
            IAppointment newApt;
            appointment.Copy(out newApt);
            if (newApt != null) { return new Appointment(newApt); }
            return null;
        }

        internal override void Display()
        {
            if (Utilities.IsMagneto)
            {
                IItem i = this.GetItem(appointment);
                i.Display((IntPtr)0);
            }
            else
            {
                appointment.Display();
            }
        }
        /// <summary>
        /// Opens a message in the map program.
        /// </summary>
        public void FindOnMap()
        {
            Utilities.FindOnMap(this.ItemId.poomId,ItemType.Appointment);
        }
        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        public override string ToString()
        {
            return this.Subject;
        }
    }
}
