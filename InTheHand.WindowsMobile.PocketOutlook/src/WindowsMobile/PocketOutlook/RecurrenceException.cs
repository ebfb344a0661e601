using System;

using InTheHand.Runtime.InteropServices;
using InTheHand.WindowsMobile.PocketOutlook;

namespace InTheHand.WindowsMobile.PocketOutlook
{
	/// <summary>
	/// Represents a single changed instance of an appointment
	/// </summary>
	public sealed class RecurrenceException : MarshalByRefObject, IDisposable
	{
		private Appointment appointment = null;
		private PimStore.IException exception = null;

		internal RecurrenceException(Appointment appointment, PimStore.IException pIException)
		{
			this.appointment = appointment;
			this.exception = pIException;
		}

		#region IDisposable Members

		/// <summary>
		/// Call this to release the COM interface 
		/// </summary>
		public void Dispose()
		{
      if (exception != null)
      {
				Marshal2.ReleaseComObject(exception);
        exception = null;
      }

			GC.SuppressFinalize(this);
		}

		#endregion

		/// <summary>
		/// Finalizer
		/// </summary>
		~RecurrenceException() 
		{
			Dispose();
		}

		/// <summary>
		/// Returns the revised appointment, if any
		/// </summary>
		public Appointment AppointmentItem
		{
			get
			{
		       PimStore.IAppointment a;
					exception.get_AppointmentItem(out a);
				if (a != null)
				{
					return new Appointment(a);
				}
				else	return null;
			}
		}

		/// <summary>
		/// A DateTime of the original start time
		/// </summary>
		public DateTime OriginalDate
		{
			get
			{
				DateTime t;
				exception.get_OriginalDate(out t);
				return t;
			}
		}

		/// <summary>
		/// True if the logical instance was deleted
		/// </summary>
		public bool Deleted
		{
			get
			{
				bool b;
				exception.get_Deleted(out b);
				return b;
			}
		}
	
	}
}
