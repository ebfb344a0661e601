using System.Collections;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Component.Files;

namespace Brinora.Telvonex.Component.Email
{
	public class EmailContentView : SmartDocView
	{
		private Component fComponent;
		private SmartCommand fCmdReply, fCmdReplayAll, fCmdForward, fCmdSend, fCmdResend, fCmdDelete;
		private SmartCommand fCmdMore;
		private SmartCommand fCmdSaveSender;
		private SmartCommand fCmdAttachments;

		internal Email CurrentEmail
		{	get { return (Email) Input; }
			set { Input = value; }
		}

		public override ISmartDocument Input
		{
			get	{ return base.Input; }
			set	{ base.Input = value; 
			}
		}

		public EmailContentView(Component component)
		{
			fComponent = component;

			fCmdSaveSender = new SmartCommand (StringResources.INSTANCE.Get("SAVE_SENDER"));
			fCmdSaveSender.Listener = this;

			fCmdReplayAll = new SmartCommand (StringResources.INSTANCE.Get("REPLY_ALL"));
			fCmdReplayAll.Listener = this;

			fCmdReply = new SmartCommand (StringResources.INSTANCE.Get("REPLY"));
			fCmdReply.Listener = this;

			fCmdForward = new SmartCommand (StringResources.INSTANCE.Get("FORWARD"));
			fCmdForward.Listener = this;

			fCmdResend = new SmartCommand (StringResources.INSTANCE.Get("RESEND"));
			fCmdResend.Listener = this; 

			fCmdSend = new SmartCommand (StringResources.INSTANCE.Get("SEND"));
			fCmdSend.Listener = this;

			fCmdDelete = new SmartCommand (StringResources.INSTANCE.Get("DELETE"));
			fCmdDelete.Listener = this;

			fCmdMore = new SmartCommand(StringResources.INSTANCE.Get("SHOW_MORE"));
			fCmdMore.Listener = this;

			fCmdAttachments = new SmartCommand (StringResources.INSTANCE.Get("ATTACHMENTS"));
			fCmdAttachments.Listener = this;
		}

		// we don't need this,information is displayed in title
		protected override bool ShowHeader
		{	get { return false; }
		}

		protected internal override void OnShown()
		{
			base.OnShown ();
			MoApp.INST.ComponentManager.AcitveComponent = fComponent;
		}

		protected override void ContributeMenuCmd(System.Collections.ArrayList cmds)
		{
			base.ContributeMenuCmd (cmds);
			Email e = Input as Email;
			if (e != null)
			{
				if(fComponent.ContactComponent != null && e.IsIncoming && !fComponent.ContactComponent.HasContact(e.From.Name, e.From.Address))
				{
					cmds.Add(fCmdSaveSender);
				}
				if(fComponent.FilesComponent != null && e.Attachments.Count > 0)
				{
					cmds.Add(fCmdAttachments);
				}

				if (!e.Completed)
				{
					cmds.Add(fCmdMore);
				}

				if(e.IsDraft)
				{
					cmds.Add(fCmdSend);
				}
				else if(e.ToBeDelivered || e.IsErroneous)
				{
					cmds.Add(fCmdResend);
				}
				else if(e.IsIncoming)
				{
					// any incoming email can reply and reply all
					cmds.Add(fCmdReply);
					cmds.Add(fCmdReplayAll);
				}

				cmds.Add(fCmdForward);
				cmds.Add(fCmdDelete);
			}
		}

		public override void CommandFired(SmartCommand command, SmartCommandEventArgs e)
		{
			base.CommandFired (command, e);
			if (e.Handled)
				return;
			Email email = Input as Email;
			if (email != null)
			{
				if (command == fCmdSaveSender)
				{
					OnSaveSenderFired();
				}
				else if(command == fCmdAttachments)
				{
					if(fComponent.FilesComponent != null)
					{
						ArrayList ids = new ArrayList();
						ArrayList names = new ArrayList();
						ArrayList sizes = new ArrayList();

						for(int i = 0 ; i < email.Attachments.Count ; i++)
						{
							EmailAttachment attac = email.GetAttachment(
								i);
							ids.Add(attac.FileID);
							names.Add(attac.FileName);
							sizes.Add(attac.FileSize);
						}

						fComponent.FilesComponent.OpenVirtualFolder (StringResources.INSTANCE.Get("ATTACHMENTS"),
							FolderSelectedType.MOSPACE, ids, names, sizes);
					}
				}
				else if (command == fCmdSend || command == fCmdResend)
				{
					if (email.IsDraft || email.IsSent)
						fComponent.SendEmail(email);
					e.Handled = true;
				}
				else if (command == fCmdReply)
				{
					if (email.IsIncoming)
						fComponent.OpenReplyEmail (email);
					e.Handled = true;
				}
				else if(command == fCmdReplayAll)
				{
					if (email.IsIncoming)
						fComponent.OpenReplyAllEmail (email);
					e.Handled = true;
				}
				else if (command == fCmdForward)
				{
					fComponent.OpenForwardEmail (email);
					e.Handled = true;
				}
				else if (command == fCmdDelete)
				{
					SmartMsgBox mb = SmartMsgBox.Confirm(StringResources.INSTANCE.Get("CONFIRM_DELETION"));
					mb.GotResult += new SmartMsgBoxEventHandler (OnConfirmDelGotResult);
					mb.Show();
				}
				else if (command == fCmdMore)
				{
					fComponent.RequestGetContent (email);
				}
			}
		}

		private void OnConfirmDelGotResult (SmartMsgBox msgBox)
		{
			if (msgBox.Result == SmartMsgBoxStyle.YES)
			{
				fComponent.RequestDeleteEmail(CurrentEmail);
				SwitchBack();
			}
		}


		private void OnSaveSenderFired()
		{
			Email email = (Input as Email);
			if (fComponent.ContactComponent != null && email != null)
			{
				if(fComponent.ContactComponent.HasContact(email.From.Name, email.From.Address))
				{
					SmartMsgBox mb = SmartMsgBox.Confirm(StringResources.INSTANCE.Get("SAVE_CONTACT_EXITS"));
					mb.GotResult += new SmartMsgBoxEventHandler (OnConfirmSaveSenderGotResult);
					mb.Show();
				}
				else
				{
					fComponent.ContactComponent.AddContact(email.From.Name, email.From.Address);
				}
			}
		}

		void OnConfirmSaveSenderGotResult (SmartMsgBox msgBox)
		{
			Email email = (Input as Email);
			if (msgBox.Result == SmartMsgBoxStyle.YES && email != null)
			{
				fComponent.ContactComponent.AddContact(email.From.Name, email.From.Address);
			}
		}


	}
}
