using System;
using System.ComponentModel;

namespace InTheHand.WindowsMobile.PocketOutlook
{
	/// <summary>
	/// The exception that is thrown when one of the SMS methods of <see cref="SmsMessage"/> fails.
	/// </summary>
	public class SmsException : System.ComponentModel.Win32Exception
	{

		/// <summary>
		/// Initializes a new instance of the <see cref="InTheHand.WindowsMobile.PocketOutlook.SmsException"/> class.
		/// </summary>
		public SmsException() {}

		/// <summary>
		/// Initializes a new instance of the <see cref="InTheHand.WindowsMobile.PocketOutlook.SmsException"/> class with the specified message.
		/// </summary>
		/// <param name="message">A description of the error.</param>
		public SmsException(string message) : base(0, message) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="InTheHand.WindowsMobile.PocketOutlook.SmsException"/> class using the specified message and error code.
		/// </summary>
		/// <param name="message">A description of the error.</param>
		/// <param name="errorCode">The platform-specific error code.</param>
		public SmsException(int errorCode, string message) : base(errorCode, message) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="InTheHand.WindowsMobile.PocketOutlook.SmsException"/> class with the specified inner exception and message.
		/// </summary>
		/// <param name="message">A description of the error.</param>
		/// <param name="innerException">A reference to the inner exception that is the cause of this exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
		public SmsException(string message, Exception innerException) : base(0, message) { }
	}

	/// <summary>
	/// Thrown when the recipient of an SMS message is invalid.
	/// </summary>
	public class InvalidSmsRecipientException : SmsException
	{

		/// <summary>
		/// Initializes a new instance of the <see cref="InTheHand.WindowsMobile.PocketOutlook.InvalidSmsRecipientException"/> class.
		/// </summary>
		public InvalidSmsRecipientException() {}

		/// <summary>
		/// Initializes a new instance of the <see cref="InTheHand.WindowsMobile.PocketOutlook.InvalidSmsRecipientException"/> class with the specified message.
		/// </summary>
		/// <param name="message">A description of the error.</param>
		public InvalidSmsRecipientException(string message) : base(message) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="InTheHand.WindowsMobile.PocketOutlook.InvalidSmsRecipientException"/> class using the specified message and error code.
		/// </summary>
		/// <param name="message">A description of the error.</param>
		/// <param name="errorCode">The platform-specific error code.</param>
		public InvalidSmsRecipientException(int errorCode, string message) : base(errorCode, message) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="InTheHand.WindowsMobile.PocketOutlook.InvalidSmsRecipientException"/> class with the specified inner exception and message.
		/// </summary>
		/// <param name="message">A description of the error.</param>
		/// <param name="innerException">A reference to the inner exception that is the cause of this exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
		public InvalidSmsRecipientException(string message, Exception innerException) : base(message, innerException) { }
	}

	/// <summary>
	/// Thrown when an SMS message cannot be sent because the specified service center is not available.
	/// </summary>
	public class ServiceCenterException : SmsException
	{

		/// <summary>
		/// Initializes a new instance of the <see cref="InTheHand.WindowsMobile.PocketOutlook.ServiceCenterException"/> class.
		/// </summary>
		public ServiceCenterException() {}

		/// <summary>
		/// Initializes a new instance of the <see cref="InTheHand.WindowsMobile.PocketOutlook.ServiceCenterException"/> class with the specified message.
		/// </summary>
		/// <param name="message">A description of the error.</param>
		public ServiceCenterException(string message) : base(message) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="InTheHand.WindowsMobile.PocketOutlook.ServiceCenterException"/> class using the specified message and error code.
		/// </summary>
		/// <param name="message">A description of the error.</param>
		/// <param name="errorCode">The platform-specific error code.</param>
		public ServiceCenterException(int errorCode, string message) : base(errorCode, message) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="InTheHand.WindowsMobile.PocketOutlook.ServiceCenterException"/> class with the specified inner exception and message.
		/// </summary>
		/// <param name="message">A description of the error.</param>
		/// <param name="innerException">A reference to the inner exception that is the cause of this exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
		public ServiceCenterException(string message, Exception innerException) : base(message, innerException) { }
	}
}
