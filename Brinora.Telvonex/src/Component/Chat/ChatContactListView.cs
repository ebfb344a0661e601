/*
 * Shows the contacts of one chat account, chosen through the Account property, and keeps the
 * header, title and menu in step with that account's presence. A content filter hides contacts
 * that belong to other accounts. The per-account request processor, fetched whenever the account
 * changes, handles sign-in and sign-out, contact requests, approval and refresh. Menu commands are
 * built in ContributeMenuCmd and dispatched in CommandFired, and several of them are gated on the
 * communicator being online. The nick/account display toggle is static on ChatContact, so it
 * applies to every contact.
 */
using System.Collections;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Smartui;
using System.Text;

namespace Brinora.Telvonex.Component.Chat
{
	/// <summary>
	/// View listing the contacts of a chat account.
	/// </summary>
	public class ChatContactListView : BaseSmartListView
	{
		private Component fComponent;
		private IChatRequestProcessor fReqProcessor;
		private ChatAccount fAccount;
		/// <summary>
		/// Delegate for presence changes, kept so it can be detached from the previous account when
		/// Account changes.
		/// </summary>
		private ChatAccountEventHandler fAccntPresenceChangedHandler;

		private SmartCommand fCmdLogin;
		private SmartCommand fCmdLogout;
		private SmartCommand fCmdGetOffline;
		private SmartCommand fCmdProperties;
		private SmartCommand fCmdWriteMail;
		private SmartCommand fCmdShowAccnt;
		private SmartCommand fCmdShowNick;

		public ChatAccount Account
		{
			get { return fAccount; }
			set 
			{
				// Assigning the same account again does nothing, so the handler is never
				// subscribed twice.
				if (fAccount == value) return;

				if (fAccount != null) fAccount.PresenceChanged -= fAccntPresenceChangedHandler;
				fAccount = value;
				if (fAccount != null)
				{
					fAccount.PresenceChanged += fAccntPresenceChangedHandler;
					HeaderImage = fAccount.Icon;
					Title = fAccount.Desc;
				}
				else
				{
					HeaderImage = null;
					Title = "";
				}

				// The processor must be replaced before UpdateMenu, because ContributeMenuCmd
				// reads fReqProcessor.NeedSignInOut whenever an account is set; Filter then
				// re-runs the owner-key filter for the new account.
				fReqProcessor = fComponent.GetProcessor(fAccount);
				UpdateMenu();
				Filter();
				Invalidate();
			}
		}

		public override string EmptyListPrompt
		{
			get 
			{
				// The presence value is cast to a byte and used as an index into the presence text
				// table.
				if (fAccount != null) return Constants.PRESENCE_TEXT[(byte) fAccount.Presence];
				return base.EmptyListPrompt;
			}
		}

		public override string Title
		{
			get { 
				// An empty list already shows the presence through EmptyListPrompt, so the
				// presence line is appended to the title only while signing in with contacts on
				// screen.
				if (fAccount != null && fAccount.Presence == ContactPresence.SIGNING_IN && !IsEmpty)
					// show presence to let user know what is happening
					return new StringBuilder(base.Title).Append("\n").Append(Constants.PRESENCE_TEXT[(byte) fAccount.Presence]).ToString();
				
				return base.Title; 
			}
			set
			{
				base.Title = value;
			}
		}

		public ChatContactListView(Component component) : base()
		{
			this.fComponent = component;

			// init event handler
			fAccntPresenceChangedHandler = new ChatAccountEventHandler(OnAccntPresenceChanged);

			// add content filter
			this.AddContentFilter(new ContactListFiler(this));
			
			// init cmds
			this.fCmdLogin = new SmartCommand(StringResources.INST.Get("LOGIN"));
			this.fCmdLogin.Listener = this;
			this.fCmdLogout = new SmartCommand(StringResources.INST.Get("LOGOUT"));
			this.fCmdLogout.Listener = this;
			this.fCmdGetOffline = new SmartCommand(StringResources.INST.Get("GET_OFFLINE_CNCT"));
			this.fCmdGetOffline.Listener = this;
			this.fCmdProperties = new SmartCommand(StringResources.INST.Get("PROPERTIES"));
			this.fCmdProperties.Listener = this;
			this.fCmdWriteMail = new SmartCommand(StringResources.INST.Get("WRITE_EMAIL"));
			this.fCmdWriteMail.Listener = this;
			fCmdShowAccnt = new SmartCommand(StringResources.INST.Get("SHOW_ACCNT"));
			fCmdShowAccnt.Listener = this;
			fCmdShowNick = new SmartCommand(StringResources.INST.Get("SHOW_NICK"));
			fCmdShowNick.Listener = this;

			this.TitleTextWrap = true;
			Order = SmartListSortOrder.ASC;
		}

		public override void CommandFired(SmartCommand command, SmartCommandEventArgs e)
		{
			// The base class gets the first chance; any command it marks handled is ignored here.
			base.CommandFired(command, e);

			if (e.Handled) return;
			if (command == fCmdLogin)
			{
				OnLoginFired();
				e.Handled = true;
			}
			else if (command == fCmdLogout)
			{
				OnLogoutFired();
				e.Handled = true;
			}
			else if (command == fCmdGetOffline)
			{
				OnGetOfflineFired();
				e.Handled = true;
			}
			else if (command == fCmdProperties)
			{
				OnPropertiesFired();
				e.Handled = true;
			}
			else if (command == fCmdWriteMail)
			{
				OnWriteEmailFired();
				e.Handled = true;
			}
			else if (command == fCmdShowAccnt)
			{
				// ShowNick is static, so the toggle changes how all contacts are drawn; the menu
				// is rebuilt so the opposite toggle command replaces this one.
				ChatContact.ShowNick = false;
				InvalidateWithViewPortPreserved();
				// show menu
				UpdateMenu();
				e.Handled = true;
			}

			else if (command == fCmdShowNick)
			{
				ChatContact.ShowNick = true;
				InvalidateWithViewPortPreserved();
				// show menu
				UpdateMenu();
				e.Handled = true;
			}
		}

		protected override void ContributeMenuCmd(ArrayList cmds)
		{
			// Without an account the list adds no commands of its own and only the base commands
			// appear.
			if (fAccount != null)
			{
				// add cmd only if there's an entry is selected
				if (SelectedEntry != null)
				{
					cmds.Add(fCmdProperties);
				}
				
				if (ChatContact.ShowNick)
				{
					cmds.Add(fCmdShowAccnt);
				}
				else
				{
					cmds.Add(fCmdShowNick);
				}


				if (fComponent.EmailComponent != null &&
					fComponent.EmailComponent.CanComposeMail &&
					SelectedEntry != null)
				{
					cmds.Add(fCmdWriteMail);
				}

				// Sign-in commands appear only for processors that need them: Get Offline only
				// when online, Logout when online or logging in, and Login otherwise.
				if (fReqProcessor.NeedSignInOut)
				{
					if (fAccount.IsOnline || fAccount.IsLoggingin)
					{
						if (fAccount.IsOnline) cmds.Add(fCmdGetOffline);
						cmds.Add(fCmdLogout);
					}
					else
					{
						cmds.Add(fCmdLogin);
					}
				}
			}

			base.ContributeMenuCmd(cmds);
		}

		private void OnWriteEmailFired()
		{
            if (fComponent.EmailComponent != null &&
                fComponent.EmailComponent.CanComposeMail)
            {
                ChatContact contact = this.SelectedEntry as ChatContact;
                if (contact != null)
                {
                    string id = contact.ID;
                    // The contact ID is passed as the second argument and the other three are left
                    // empty.
                    fComponent.EmailComponent.ComposeForContact("", id, "", "");
                }
            }
		}


		private void OnGetOfflineFired()
		{
			if (MoApp.INST.Communicator.IsOnline)
			{
				fReqProcessor.RequestGetOfflineContact(fAccount);
			}
			else
			{
				MoApp.INST.PopOnlineOnlyFeatureDlg();
			}
		}

		private void OnPropertiesFired()
		{
			PopProperiesDlg();
		}

		private void OnLoginFired()
		{
			if (MoApp.INST.Communicator.IsOnline)
			{
				LoginIfNeeded();
			}
			else
			{
				MoApp.INST.PopOnlineOnlyFeatureDlg();
			}
		}

		private void OnLogoutFired()
		{
			if (MoApp.INST.Communicator.IsOnline)
			{
				// Logout is confirmed first; the request is sent only when the box returns YES.
				SmartMsgBox msgBox = SmartMsgBox.Confirm(StringResources.INST.Get("CONFIM_LOGOUT_PROMPT"));
				msgBox.GotResult += new SmartMsgBoxEventHandler(OnConfirmLogoutMsgBoxGotResult);
				msgBox.Show();
			}
			else
			{
				MoApp.INST.PopOnlineOnlyFeatureDlg();
			}
		}

		private void OnConfirmLogoutMsgBoxGotResult(SmartMsgBox msgBox)
		{
			if (msgBox.Result == SmartMsgBoxStyle.YES)
			{
				// LogoutIfNeeded checks the account state again when the answer arrives, so
				// nothing is sent if the account is already offline.
				LogoutIfNeeded();
			}
		}

		protected override void OnSelectedEntryChanged(ISmartListEntry prevEntry)
		{
			base.OnSelectedEntryChanged(prevEntry);

			// update cmd list
			UpdateMenu();
		}

		// implement ISmartListView
		protected override string NewCmdText
		{
			get { return StringResources.INST.Get("ADD_FRIEND"); }
		}

		protected override bool CanNewEntry
		{
			// Adding and deleting contacts need the account itself to be online, apart from the
			// communicator check made when the action fires.
			get { return fAccount != null && fAccount.IsOnline; }
		}

		protected override void OnNewFired()
		{
			if (MoApp.INST.Communicator.IsOnline)
			{
				if (fAccount != null)
					fReqProcessor.OpenAddContactEditorView(fAccount);
			}
			else
			{
				MoApp.INST.PopOnlineOnlyFeatureDlg();
			}
		}

		protected override bool CanDeleteEntry
		{
			get { return fAccount != null && fAccount.IsOnline; }
		}

		protected override void OnDeleteFired()
		{
			if (MoApp.INST.Communicator.IsOnline)
			{
				// Deletes all checked contacts in a single request to the processor.
				if (fAccount != null)
					fReqProcessor.RequestDelContacts(fAccount, (ChatContact[]) CheckedEntries.ToArray(typeof(ChatContact)));
			}
			else
			{
				MoApp.INST.PopOnlineOnlyFeatureDlg();
			}
		}

		protected override bool CanOpenEntry
		{
			get { return true; }
		}

		protected override void OnOpenFired()
		{
			OnItemClicked();
		}

		protected override bool CanRefreshEntries
		{
			get
			{
                // Whether refresh is offered is left to the processor of the current account.
                return fReqProcessor.AllowRefreshContact;
			}
		}

		protected override void OnRefreshFired()
		{
			fReqProcessor.RefreshContact(fAccount);
		}
		
		protected override void OnItemClicked()
		{
			ChatContact contact = this.SelectedEntry as ChatContact;
			if (contact != null)
			{
				// APPROVED opens a chat session, TO_BE_APPROVED asks whether to approve,
				// WAITING_APPROVAL shows an error, and any other status does nothing.
				switch (contact.ApprStatus)
				{
					case ApproveStatus.APPROVED:
						fComponent.OpenSession(fAccount, contact);
						break;
					case ApproveStatus.TO_BE_APPROVED:
					{
						SmartMsgBox msgBox = SmartMsgBox.Confirm(StringResources.INST.Get("TO_APPRV_CNTC"));
						// The contact travels with the message box so the result handler knows
						// whom to approve.
						msgBox.CustomObj = contact;
						msgBox.GotResult += new SmartMsgBoxEventHandler(OnApprvMsgBoxGotResult);
						msgBox.Show();
						break;
					}
					case ApproveStatus.WAITING_APPROVAL:
						SmartMsgBox.Error(StringResources.INST.Get("WAITING_APPRV")).Show();
						break;
				}
			}
		}

		private void OnApprvMsgBoxGotResult(SmartMsgBox msgBox)
		{
			if (msgBox.Result == SmartMsgBoxStyle.YES)
			{
				fReqProcessor.ApproveContact((ChatContact)msgBox.CustomObj);
			}
		}

		private void OnAccntPresenceChanged(ChatAccount account)
		{
			// Events from other accounts are ignored; going online also asks the server for the
			// online contacts.
			if (account == fAccount && account != null)
			{
				HeaderImage = account.Icon;

				// get friend list from server
				if (account.IsOnline)
				{
					fReqProcessor.RequestGetOnlineContact(account);
				}

				UpdateTitle();
				// update cmd list
				UpdateMenu();

				// refresh display
				Invalidate();
			}
		}

		protected internal override void OnShown()
		{
			// The verification code view is shown only when it is pending and belongs to the
			// account this list shows.
			base.OnShown ();

			// check if we need to show verification code
			if (fComponent.ChatVerificationCodeView.NeedToShow &&
				fAccount == fComponent.ChatVerificationCodeView.ChatAccount)
				fComponent.ChatVerificationCodeView.Show();
		}

		protected internal override void OnHidden()
		{
			base.OnHidden ();
		}
	
		private void LoginIfNeeded()
		{
			ChatAccount account = this.fAccount;
			// Login is requested only when the account is neither online nor already logging in,
			// so repeated commands send no duplicate request.
			if (account != null && !account.IsOnline && !account.IsLoggingin)
			{
				fReqProcessor.RequestLogin(account);
			}
		}

		private void LogoutIfNeeded()
		{
			ChatAccount account = this.fAccount;
			if (account != null)
			{
				// login state
				if (account.IsOnline || account.IsLoggingin)
				{
					fReqProcessor.RequestLogout(account);
				}
			}
		}

		private void PopProperiesDlg()
		{
			ChatContact contact = this.SelectedEntry as ChatContact;
			// With no contact selected, the properties box still opens, with an empty body.
			StringBuilder sb = new StringBuilder();
			if (contact != null)
			{
				sb.Append(StringResources.INST.Get("NAME")).Append(": ").Append(contact.Nick).Append("\r\n");
				sb.Append(StringResources.INST.Get("ID")).Append(": ").Append(contact.ShortID).Append("\r\n");
			}
			SmartMsgBox msgBox = new SmartMsgBox(StringResources.INST.Get("PROPERTIES"), sb.ToString(), SmartMsgBoxStyle.OK);
			msgBox.Show();
		}

		/// <summary>
		/// Content filter that keeps only the contacts owned by the list's current account.
		/// </summary>
		private class ContactListFiler : ISmartListContentFilter
		{
			private ChatContactListView fListView;
			
			public ContactListFiler(ChatContactListView listView)
			{
				this.fListView = listView;
			}

			/// <summary>
			/// Builds a new array holding the entries that IsFiltered lets through, in their
			/// original order.
			/// </summary>
			public ISmartListEntry[] Filter(ISmartListEntry[] elements)
			{
				ArrayList temp = new ArrayList(elements.Length);
				for (int i = 0; i < elements.Length; i++)
				{
					if (!IsFiltered(elements[i]))
						temp.Add(elements[i]);
				}
				return (ISmartListEntry[]) temp.ToArray(typeof(ISmartListEntry));
			}

			public bool IsFiltered(ISmartListEntry entry)
			{
				ChatContact contact = entry as ChatContact;
				if (contact != null)
				{
					// A contact is kept when no account is set or its OwnerAccntKey equals the
					// account's Key; for example, with Key K, contacts owned by K stay and all
					// others are hidden. Entries that are not ChatContact are always hidden.
					if (fListView.fAccount == null || contact.OwnerAccntKey == fListView.fAccount.Key)
						return false;
				}
				return true;
			}


		}
	}
}
