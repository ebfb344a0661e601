/*
 * Contract for the contact module: picking a contact through a callback, checking and adding
 * entries, looking up a name by number and showing or hiding the local list. It also raises an
 * event when the desktop client goes online or offline.
 */
using System.Windows.Forms;

using Microsoft.WindowsCE.Forms;

using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Component.MoChat;

namespace Brinora.Telvonex.Component._Interfaces
{
    public delegate bool ContactSelectedHandler(string contactName, string emailAddr, string officeNumber, string homeNumber, string mobileNumber);
    public delegate void DesktopClientStatusChangedHandler(bool isOnline);

	public interface IContactComponent
	{
        MoChatComponent MoChatComp { get; }

        event DesktopClientStatusChangedHandler DesktopClientStatusChanged;

		bool IsEmpty { get; }
		/// <summary>
		/// The selection comes back through onSelectedCallback, which receives the contact's name,
		/// email and three phone numbers, not through a return value.
		/// </summary>
		void SelectContact(ContactSelectedHandler onSelectedCallback, SmartCanvas callerCanvas, SmartCanvasSlidingMode mode);
		bool HasContact (string contactName, string emailAddress);
		void AddContact (string contactName, string emailAddress);
        string LookupName(string contactNumber);

        void OpenLocalContactListView();
        void HideLocalContactListView();
	}
}
