/*
 * Edits one email in a form of label and field rows for sending account, TO, CC, BCC, subject and
 * attachments, plus a word-wrapped body. Setting EmailToEdit calls Update, and DoUpdate copies the
 * mail into the fields. UpdateMail copies the fields back into that same Email and checks them,
 * and both sending and saving a draft go through it. Menu commands arrive in CommandFired, and the
 * contact and file pickers report back through the On…Selected handlers, which append addresses or
 * attachments. Only visible rows are read back, so which CC, BCC and attachment rows are shown
 * decides what is written to the mail.
 */
using System;
using System.Collections;
using System.Drawing;
using Brinora.Telvonex;
using Brinora.Telvonex.Component;
using Brinora.Telvonex.Component._Interfaces;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.IO;
using Brinora.Telvonex.Native;
using Brinora.Telvonex.Component.Files;
using Brinora.Telvonex.Resources;
using	Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.Email
{
	public class EmailEditorView : BaseSmartEditorView
	{
		/// <summary>
		/// The mail being edited, changed in place by UpdateMail, so sending or saving alters the
		/// object that was assigned to EmailToEdit.
		/// </summary>
		private Email fMail;		
		
		private Component fComponent;

		private SmartCommand fCmdSend;
		private SmartCommand fCmdAddTO;
		private SmartCommand fCmdAddCC;
		private SmartCommand fCmdAddBCC;

		private SmartCommand fCmdAddAttachment;		
		private SmartCommand fCmdClearAttachments;
		/// <summary>
		/// Only applied to the account combo box in OnShown, so a change takes effect the next time
		/// the view is shown.
		/// </summary>
		private bool bCanChooseSendingAccount;
				
		internal Email EmailToEdit 
		{
			set 
			{
				// Refills every field from the newly assigned mail.
				fMail = value;
				Update();
			}
			get
			{
				return fMail;
			}
		}

		public bool CanChooseSendingAccount
		{
			get
			{
				return bCanChooseSendingAccount;
			}
			set
			{
				bCanChooseSendingAccount = value;
			}
		}
		public SmartRenderer Renderer
		{
			get
			{
				return SmartRenderer.INST;
			}
		}

		/// <summary>
		/// Each command gets this view as listener so its firing reaches CommandFired; the widgets
		/// themselves are built later in InitializeComponents.
		/// </summary>
		public EmailEditorView(Component component)
			: base(StringResources.INSTANCE.Get("COMPOSE_EMAIL"))
		{			
			fComponent = component;
			
			fCmdSend = new SmartCommand(StringResources.INSTANCE.Get("SEND"));
			fCmdSend.Listener = this;
			fCmdAddTO = new SmartCommand(StringResources.INSTANCE.Get("ADD_TO"));
			fCmdAddTO.Listener = this;
			fCmdAddCC = new SmartCommand(StringResources.INSTANCE.Get("ADD_CC"));
			fCmdAddCC.Listener = this;
			fCmdAddBCC = new SmartCommand(StringResources.INSTANCE.Get("ADD_BCC"));
			fCmdAddBCC.Listener = this;
			fCmdAddAttachment = new SmartCommand(StringResources.INSTANCE.Get("ADD_ATTACHMENT"));
			fCmdAddAttachment.Listener = this;
			fCmdClearAttachments = new SmartCommand(StringResources.INSTANCE.Get("CLEAR_ATTACHMENTS"));
			fCmdClearAttachments.Listener = this;
		}

		private SmartLabel fLabelAccount;
		private SmartLabel fLabelTO;
		private SmartLabel fLabelCC;
		private SmartLabel fLabelBCC;
		private SmartLabel fLabelAttachment;
		private SmartLabel fLabelSubject;
		
		private SmartComboBox fComboBoxAccount;
		private SmartTextBox fTextBoxTO;
		private SmartTextBox fTextBoxCC;
		private SmartTextBox fTextBoxBCC;
		private SmartTextBox fTextBoxAttachment;
		private SmartTextBox fTextBoxBody;
		private SmartTextBox fTextBoxSubject;
		protected override void InitializeComponents()
		{
			fLabelAccount = new SmartLabel();
			fLabelAccount.Text = StringResources.INSTANCE.Get("EMAIL_ACCOUNT");;
			fLabelAccount.Font = SmartCanvas.BoldFont;
			Add(fLabelAccount);			

			fComboBoxAccount = new SmartComboBox();
			fComboBoxAccount.Font = SmartCanvas.Font;
			Add(fComboBoxAccount);

			fLabelTO = new SmartLabel();
			fLabelTO.Text = StringResources.INSTANCE.Get("TO");;
			fLabelTO.Font = SmartCanvas.BoldFont;
			Add(fLabelTO);			
			
			fTextBoxTO = new SmartNormalTextBox();
			fTextBoxTO.Font = SmartCanvas.Font;
			// Address rows use SPELL input, while subject and body use T9.
			fTextBoxTO.InputMode = InputMode.SPELL;
			Add(fTextBoxTO);

			fLabelCC = new SmartLabel();
			fLabelCC.Text = StringResources.INSTANCE.Get("CC");;
			fLabelCC.Font = SmartCanvas.BoldFont;
			Add(fLabelCC);			
			
			fTextBoxCC = new SmartNormalTextBox();
			fTextBoxCC.Font = SmartCanvas.Font;
			fTextBoxCC.InputMode = InputMode.SPELL;
			Add(fTextBoxCC);

			fLabelBCC = new SmartLabel();
			fLabelBCC.Text =  StringResources.INSTANCE.Get("BCC");;
			fLabelBCC.Font = SmartCanvas.BoldFont;
			Add(fLabelBCC);			
			
			fTextBoxBCC = new SmartNormalTextBox();
			fTextBoxBCC.Font = SmartCanvas.Font;
			fTextBoxBCC.InputMode = InputMode.SPELL;
			Add(fTextBoxBCC);

			fLabelSubject = new SmartLabel();
			fLabelSubject.Text =  StringResources.INSTANCE.Get("SUBJECT");
			fLabelSubject.Font = SmartCanvas.BoldFont;
			Add(fLabelSubject);			
			
			fTextBoxSubject = new SmartNormalTextBox();
			fTextBoxSubject.Font = SmartCanvas.Font;
            fTextBoxSubject.InputMode = InputMode.T9;
			Add(fTextBoxSubject);
			
			fLabelAttachment = new SmartLabel();
			fLabelAttachment.Text =  StringResources.INSTANCE.Get("ATTACHMENT");
			fLabelAttachment.Font = SmartCanvas.BoldFont;
			Add(fLabelAttachment);
			fTextBoxAttachment = new SmartNormalTextBox();
			fTextBoxAttachment.Font = SmartCanvas.Font;
			// Disabled because attachments are only added or cleared through the menu commands,
			// never by typing.
			fTextBoxAttachment.Enabled = false;
			Add(fTextBoxAttachment);

			fTextBoxBody = SmartTextBox.CreateWordWrapTextBox();
			fTextBoxBody.Font = SmartCanvas.Font;
			// The body takes half the visible region height; for example, a region 320 high gives
			// 320 >> 1 = 160.
			fTextBoxBody.Height = Renderer.VisibleRgnHeight >> 1;			
            fTextBoxBody.InputMode = InputMode.T9;
			Add(fTextBoxBody);

			LayoutWidget();
		}
		/// <summary>
		/// The account list is rebuilt on every update so it follows the component's current
		/// accounts. The method ends with IsDirty = false so that loading a mail does not count as
		/// an edit.
		/// </summary>
		protected override void DoUpdate()
		{
			base.DoUpdate();
			fComboBoxAccount.Clear();
			foreach (EmailAccount account in fComponent.Accounts)
			{
				fComboBoxAccount.AddItem( account.EmailAddr);
			}
			// Selection is made by address string, the same value UpdateMail later uses to look
			// the account up.
			fComboBoxAccount.SelectedItem = fMail.MailBox;

			fTextBoxSubject.Text = fMail.Subject;

			// TO is always filled, and unlike CC and BCC its row is not hidden here.
			fTextBoxTO.Text = Utils.ContactsToShortString(fMail.TOs);

			UpdateCCText();
			UpdateBCCText();
			UpdateAttachmentText();


			fTextBoxBody.Text =fMail.Body.Content;

			LayoutWidget();
			IsDirty = false;
		}
		private void UpdateTOText()
		{
			fTextBoxTO.Text = Utils.ContactsToShortString(fMail.TOs);
		}
		/// <summary>
		/// Shows the CC row only when the mail has CC contacts. When it is hidden the old text
		/// stays, but UpdateMail skips hidden rows, so the mail's CC list is left as it was.
		/// </summary>
		private void UpdateCCText()
		{
			if (fMail.CCs.Count > 0)
			{
				fTextBoxCC.Text = Utils.ContactsToShortString(fMail.CCs);
				fLabelCC.Visible = true;
				fTextBoxCC.Visible = true;
			}
			else
			{
				fLabelCC.Visible = false;
				fTextBoxCC.Visible = false;
			}
		}
		private void UpdateBCCText()
		{
			if (fMail.BCCs.Count > 0)
			{
				fTextBoxBCC.Text = Utils.ContactsToShortString(fMail.BCCs);
				fLabelBCC.Visible = true;
				fTextBoxBCC.Visible = true;
			}
			else
			{
				fLabelBCC.Visible = false;
				fTextBoxBCC.Visible = false;
			}
		}
		/// <summary>
		/// With no files component the attachment row stays hidden even if the mail carries
		/// attachments; otherwise it is shown only when there is at least one.
		/// </summary>
		private void UpdateAttachmentText()
		{
			if (fComponent.FilesComponent == null)
			{
				fTextBoxAttachment.Visible = false;
				fLabelAttachment.Visible = false;
			}
			else
			{
				if (fMail.Attachments.Count > 0)
				{
					fTextBoxAttachment.Text = Utils.AttachmentsToString(fMail.Attachments);
					fTextBoxAttachment.Visible = true;
					fLabelAttachment.Visible = true;
				}
				else
				{
					fTextBoxAttachment.Visible = false;
					fLabelAttachment.Visible = false;
				}
			}
		}
		/// <summary>
		/// Writes the form back into fMail and reports success. Checks run in order: account, TO,
		/// CC, BCC. The first failure shows a message and returns false, but changes made before
		/// it, such as From, MailBox and Subject, stay in the mail.
		/// </summary>
		private bool UpdateMail()
		{
			// The account is looked up by the address text selected in the combo box; null means
			// no account matches, which is reported with the selected text.
			EmailAccount account = fComponent.GetAccnt((string)fComboBoxAccount.SelectedItem);
			if (account != null)
			{
				fMail.MailBox = account.EmailAddr;
				fMail.From = account.ToEmailContact();
			}
			else
			{
				SmartMsgBox msgBox = SmartMsgBox.Info(StringResources.INSTANCE.Get("EMAIL_ACCOUNT_INVALID") + " " + fComboBoxAccount.SelectedItem);
				msgBox.Show();
				return false;
			}
			fMail.Subject = fTextBoxSubject.Text;
			
			
			
			
			if (fTextBoxTO.Visible)
			{
				// Trimmed first, so a TO field holding only spaces counts as empty and blocks the
				// update.
				string tos = fTextBoxTO.Text.Trim();
				if (AbstractStringResources.IsEmptyString(tos))
				{
					SmartMsgBox.Info(StringResources.INSTANCE.Get("PROMPT_EMAIL_TO_ADDR_EMPTY")).Show();
					return false;
				}

				try
				{
					// The text is parsed before ClearTOs runs, so a parse exception leaves the
					// existing TO list unchanged.
					EmailContact[] newTOs = Utils.StringToContacts(tos);
					fMail.ClearTOs();
					foreach (EmailContact toContact in newTOs)
					{
						fMail.AddTO(toContact);
					}
				}
				catch (Exception)
				{
					SmartMsgBox.Info(StringResources.INSTANCE.Get("EMAIL_ACCOUNT_INVALID") + " " + fTextBoxTO.Text).Show();
					return false;
				}
			}

			if (fTextBoxCC.Visible)
			{
				try
				{
					// Unlike TO, an empty CC text is not rejected here.
					EmailContact[] newCCs = Utils.StringToContacts(fTextBoxCC.Text);
					fMail.ClearCCs();
					foreach (EmailContact ccContact in newCCs)
					{
						fMail.AddCC(ccContact);
					}
				}
				catch (Exception)
				{
					SmartMsgBox.Info(StringResources.INSTANCE.Get("EMAIL_ACCOUNT_INVALID") + " " + fTextBoxCC.Text).Show();
					return false;
				}
			}

			if (fTextBoxBCC.Visible)
			{
				try
				{
					EmailContact[] newBCCs = Utils.StringToContacts(fTextBoxBCC.Text);
					fMail.ClearBCCs();
					foreach (EmailContact bccContact in newBCCs)
					{
						fMail.AddBCC(bccContact);
					}
				}
				catch (Exception)
				{
					SmartMsgBox.Info(StringResources.INSTANCE.Get("EMAIL_ACCOUNT_INVALID") + " " + fTextBoxBCC.Text).Show();
					return false;
				}
			}
			// Stamped with local time on every successful update, so saving a draft also changes
			// its date.
			fMail.Date = DateTime.Now ;
			fMail.Body.Content = fTextBoxBody.Text;
			return true;
		}
		/// <summary>
		/// The base class gets the command first, and a command it handles is not processed here.
		/// The Add TO, CC and BCC commands reveal their row and lay out again only if it was
		/// hidden, then open the contact picker with the matching callback. The attachment commands
		/// do not set Handled.
		/// </summary>
		public override void CommandFired(SmartCommand command, SmartCommandEventArgs e)
		{
			base.CommandFired (command, e);
			if (e.Handled) return;
			if (command == fCmdSend)
			{
				OnSend();
				e.Handled = true;
			}
			else if (command == fCmdAddTO)
			{
				if (!fLabelTO.Visible)
				{
					fLabelTO.Visible = true;
					fTextBoxTO.Visible = true;
					LayoutWidget();
				}
				// Without a contact component the row is still revealed, but no picker opens.
				if (fComponent.ContactComponent != null) fComponent.ContactComponent.SelectContact(new ContactSelectedHandler(OnToContactSelected),this, SmartCanvasSlidingMode.BACK);
				e.Handled = true;
			}
			else if (command == fCmdAddCC)
			{
				if (!fLabelCC.Visible)
				{
					fLabelCC.Visible = true;
					fTextBoxCC.Visible = true;
					LayoutWidget();
				}
				if (fComponent.ContactComponent != null) fComponent.ContactComponent.SelectContact(new ContactSelectedHandler(OnCCContactSelected), this, SmartCanvasSlidingMode.BACK);
				e.Handled = true;
			}
			else if (command == fCmdAddBCC)
			{
				if (!fLabelBCC.Visible)
				{
					fLabelBCC.Visible = true;
					fTextBoxBCC.Visible = true;
					LayoutWidget();
				}
				if (fComponent.ContactComponent != null) fComponent.ContactComponent.SelectContact(new ContactSelectedHandler(OnBCCContactSelected), this, SmartCanvasSlidingMode.BACK);
				e.Handled = true;
			}
			else if (command == fCmdAddAttachment)
			{
				if (fComponent.FilesComponent != null)
				{
					fComponent.FilesComponent.SelectFile(new FileSelectedHandler(OnAttachmentSelected));
				}
			}
			else if (command == fCmdClearAttachments)
			{
				fMail.ClearAttachments();
				// With no attachments left, UpdateAttachmentText hides the row, so a new layout is
				// needed.
				UpdateAttachmentText();
				LayoutWidget();
			}
		}
		
		/// <summary>
		/// Layout and menu are refreshed only when the count reaches 1. That is when the attachment
		/// row first appears and when ContributeMenuCmd starts offering Clear Attachments; later
		/// attachments only change the text.
		/// </summary>
		public void AttachFile(string fileID, string fileName, int fileSize)
		{
			fMail.AddAttachment(new EmailAttachment(fileID, fileName, fileSize));			
			UpdateAttachmentText();
			if (fMail.Attachments.Count == 1)
			{
				LayoutWidget();			
				UpdateMenu();
			}
		}

		private bool OnAttachmentSelected(string fileID, string fileName, int fileSize, FileSelectedType fileType)
		{
			// A remote file is attached at once. Any other file is handed to DoUploadFile and is
			// not attached here, yet true is returned in both cases.
			if (fileType == FileSelectedType.REMOTE)
				AttachFile(fileID, fileName, fileSize);
			else				
				fComponent.FilesComponent.DoUploadFile(fileID, fileName, fileSize, ".mail", "", FolderSelectedType.MOSPACE);
			return true;
		}

		/// <summary>
		/// Returns false and shows an error when the chosen contact has no email address. Otherwise
		/// it appends the address, comma-separated; for example "a@x" followed by "b@y" gives "a@x,
		/// b@y". Only emailAddr is used.
		/// </summary>
		private bool OnToContactSelected(string contactName, string emailAddr, string officeNumber, string homeNumber, string mobileNumber)
		{
			if (AbstractStringResources.IsEmptyString(emailAddr))
			{
				SmartMsgBox.Error(StringResources.INSTANCE.Get("CONTACT_WITH_EMAIL_ONLY")).Show();
				return false;
			}
			else
			{
                if (AbstractStringResources.IsEmptyString(fTextBoxTO.Text)) fTextBoxTO.Text = emailAddr; else fTextBoxTO.Text += ", " + emailAddr;
			}
			return true;
		}

		/// <summary>
		/// Same rule as OnToContactSelected, applied to the CC box.
		/// </summary>
		private bool OnCCContactSelected(string contactName, string emailAddr, string officeNumber, string homeNumber, string mobileNumber)
		{
			if (AbstractStringResources.IsEmptyString(emailAddr))
			{
				SmartMsgBox.Error(StringResources.INSTANCE.Get("CONTACT_WITH_EMAIL_ONLY")).Show();
				return false;
			}
			else
			{
                if (AbstractStringResources.IsEmptyString(fTextBoxCC.Text)) fTextBoxCC.Text = emailAddr; else fTextBoxCC.Text += ", " + emailAddr;
			}
			return true;
		}

		/// <summary>
		/// Same rule as OnToContactSelected, applied to the BCC box.
		/// </summary>
		private bool OnBCCContactSelected(string contactName, string emailAddr, string officeNumber, string homeNumber, string mobileNumber)
		{
			if (AbstractStringResources.IsEmptyString(emailAddr))
			{
				SmartMsgBox.Error(StringResources.INSTANCE.Get("CONTACT_WITH_EMAIL_ONLY")).Show();
				return false;
			}
			else
			{
                if (AbstractStringResources.IsEmptyString(fTextBoxBCC.Text)) fTextBoxBCC.Text = emailAddr; else fTextBoxBCC.Text += ", " + emailAddr;
			}
			return true;
		}

		protected internal override void OnShown ()
		{
			base.OnShown ();
			MoApp.INST.ComponentManager.AcitveComponent = fComponent;
			// Drafts open with focus on the subject, and other mails open with focus on the body.
			if (fMail != null && fMail.IsDraft) fTextBoxSubject.Focus();
			else fTextBoxBody.Focus();
			fComboBoxAccount.Enabled = bCanChooseSendingAccount;
		}
		/// <summary>
		/// Send and the three Add commands are always offered. Attachment commands need a files
		/// component, and Clear Attachments also needs at least one attachment.
		/// </summary>
		protected override void ContributeMenuCmd (ArrayList cmds)
		{
			cmds.Add(fCmdSend);
			cmds.Add(fCmdAddTO);
			cmds.Add(fCmdAddCC);
			cmds.Add(fCmdAddBCC);
			if (fComponent.FilesComponent != null)
			{
				cmds.Add(fCmdAddAttachment);
				if (fMail.Attachments.Count > 0) cmds.Add(fCmdClearAttachments);
			}

			base.ContributeMenuCmd (cmds);
		}

		/// <summary>
		/// Nothing is sent if UpdateMail fails. After sending, the canvas stack is popped to root,
		/// the email list and then this view are shown without sliding, and SwitchBack is called.
		/// </summary>
		protected void OnSend()
		{			
			if (UpdateMail())
			{
				fComponent.SendEmail(fMail);				
				CanCloseEditor = true;
				Renderer.PopCanvasToRoot();
                Renderer.ShowCanvas(fComponent.EmailListView,SmartCanvasSlidingMode.NONE);
				Renderer.ShowCanvas(this,SmartCanvasSlidingMode.NONE);
				SwitchBack();
			}
		}
		/// <summary>
		/// Runs the same validation as sending. The draft is saved only if it passes, and IsDirty
		/// is cleared first.
		/// </summary>
		protected override void OnConfirmed()
		{			//Save draft;
			if (UpdateMail())
			{
				IsDirty = false;
				fComponent.SaveDraft(fMail);
			}
		}
		protected override string ConfirmCmdText
		{
			get
			{
				return StringResources.INSTANCE.Get("SAVE");
			}
		}
		protected override bool ShowHeader
		{
			get
			{
				return true;
			}
		}
	}
}
