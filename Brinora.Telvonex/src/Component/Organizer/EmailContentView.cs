/*
 * Shows one email as a document view and offers commands to save the sender as a contact, fetch
 * attachments, load the rest of the body, and delete the email. Setting Input rebuilds the menu,
 * and ContributeMenuCmd picks which commands appear from the email's state and from which sibling
 * components exist. When the view is shown, an email without a body triggers a content request
 * limited to the configured character count; the More command later asks for the full length.
 * Requests go through the owning Component, each paired with a progress box, and deleting or
 * saving a duplicate contact waits for a confirm dialog.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using Brinora.Telvonex.Core;
using Brinora.Telvonex.Native;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Organizer
{
    public class EmailContentView : SmartDocView
    {
        #region Variables
        /// <summary>
        /// The owning component receives every request and supplies the settings and the sibling
        /// components.
        /// </summary>
        private Component fComponent;
       
        private SmartCommand fCmdDelete;
        private SmartCommand fCmdMore;
        private SmartCommand fCmdSaveSender;
        private SmartCommand fCmdAttachments;
        #endregion

        /// <summary>
        /// This is a hard cast of Input; the menu and command handlers use 'as' instead and do
        /// nothing when Input is not an Email.
        /// </summary>
        internal Email CurrentEmail
        {
            get { return (Email)Input; }
            set { Input = value; }
        }

        override public ISmartDocument Input
        {
            get
            {
                return base.Input;
            }
            set
            {
                // The base is updated first so that UpdateMenu works from the new email.
                base.Input = value;
                UpdateMenu();
            }
        }

        public EmailContentView(Component component)
        {
            fComponent = component;

            fCmdSaveSender = new SmartCommand(StringResources.INST.Get("SAVE_SENDER"));
            fCmdSaveSender.Listener = this;

            fCmdDelete = new SmartCommand(StringResources.INST.Get("DELETE"));
            fCmdDelete.Listener = this;

            fCmdMore = new SmartCommand(StringResources.INST.Get("SHOW_MORE"));
            fCmdMore.Listener = this;

            fCmdAttachments = new SmartCommand(StringResources.INST.Get("ATTACHMENTS"));
            fCmdAttachments.Listener = this;
        }

        protected override bool ShowHeader
        {
            get { return false; }
        }

        internal protected override void OnShown()
        {
            base.OnShown();
            // Marks the owning component as active whenever this view comes up.
            MoApp.INST.ComponentManager.AcitveComponent = fComponent;
            if (CurrentEmail.IsEmptyBody)
            {
                if (MoApp.INST.Communicator.IsOnline)
                {   
                    SmartProgressMsgBox progMsgBox = SmartProgressMsgBox.Progress(StringResources.INST.Get("LOADING"));
                    // Fetches characters from offset 0 up to the CharPerMail setting (5000 unless
                    // changed) rather than the whole body.
                    fComponent.RequestGetEmailContent(CurrentEmail, 0, fComponent.Setting.CharPerMail, progMsgBox);
                }
                else
                    MoApp.INST.PopOnlineOnlyFeatureDlg();
            }
        }

        protected override void ContributeMenuCmd(ArrayList cmds)
        {
            base.ContributeMenuCmd(cmds);
            Email email = this.Input as Email;
            if (email != null)
            {
                // Save Sender is offered only for incoming mail, only when a contact component
                // exists, and only when the sender's name and address are not already a contact.
                if (fComponent.ContactComponent!=null && email.IsIncoming
                    && !fComponent.ContactComponent.HasContact(email.SenderName, email.SenderEmail))
                {
                    cmds.Add(fCmdSaveSender);
                }
                // Attachments appear only when a files component exists and the email's attachment
                // text is not empty.
                if (fComponent.FilesComponent != null && !AbstractStringResources.IsEmptyString(email.Attachments))
                {
                    cmds.Add(fCmdAttachments);
                }
                // An incomplete email gets Show More. Delete is added last, so it appears for
                // every email.
                if (!email.Completed)
                {
                    cmds.Add(fCmdMore);                 
                }
                cmds.Add(fCmdDelete);                
            }
        }

        public override void CommandFired(SmartCommand command, SmartCommandEventArgs e)
        {
            base.CommandFired(command, e);

            // Stops if the base class has already handled the command.
            if (e.Handled) return;

            Email email = this.Input as Email;
            if (email != null)
            {
                if (command == fCmdSaveSender)
                {
                    OnSaveSenderFired();
                }
                else if (command == fCmdAttachments)
                {
                    SmartProgressMsgBox progMsgBox = 
                            SmartProgressMsgBox.Progress(StringResources.INST.Get("LOADING"));
                    fComponent.RequestGetEmailAttachment(email, progMsgBox);
                }
                else if (command == fCmdDelete)
                {
                    SmartMsgBox msgBox = SmartMsgBox.Confirm(StringResources.INST.Get("CONFIRM_DELETION"));
                    msgBox.GotResult += new SmartMsgBoxEventHandler(OnConfirmDelGotResult);
                    msgBox.Show();
                }
                else if (command == fCmdMore)
                {
                    SmartProgressMsgBox progMsgBox = 
                        SmartProgressMsgBox.Progress(StringResources.INST.Get("LOADING"));
                    // Requests the whole length, from offset 0 to FullLeng, instead of the
                    // CharPerMail limit used in OnShown.
                    fComponent.RequestGetEmailContent(CurrentEmail, 0, CurrentEmail.FullLeng,
                                             progMsgBox);
                }
            }
        }

        private void OnConfirmDelGotResult(SmartMsgBox msgBox)
        {
            if (msgBox.Result == SmartMsgBoxStyle.YES)
            {
                // The delete request is sent before the view is left; on No, nothing happens.
                fComponent.RequestDeleteEmail(CurrentEmail);
                SwitchBack();
            }
        }

        protected override bool PreSwitchBack()
        {
            // An unread email triggers a mark request with false before the view is left.
            if (this.CurrentEmail.IsUnread)
                this.fComponent.RequestMarkEmail(this.CurrentEmail, false);
            return base.PreSwitchBack();
        }

        // note we have a very simple logic for the email save : just add an entry
        // so, we may save a email content many times, resulting many contact entries as well...
        private void OnSaveSenderFired()
        {
            Email email = this.Input as Email;
            if (fComponent.ContactComponent!=null && email!=null)
            {
                // Checks again when the command fires, although the menu leaves out the command
                // for existing contacts. On a match the user must confirm, and a Yes adds another
                // entry.
                if (fComponent.ContactComponent.HasContact(email.SenderName, email.SenderEmail))
                {
                    SmartMsgBox msgBox = SmartMsgBox.Confirm(
                        StringResources.INST.Get("SAVE_CONTACT_EXITS"));
                    msgBox.GotResult += new SmartMsgBoxEventHandler(OnConfirmSaveSenderGotResult);
                    msgBox.Show();
                }
                else
                {
                    fComponent.ContactComponent.AddContact(
                            email.SenderName, email.SenderEmail);

                }
            }
        }

        private void OnConfirmSaveSenderGotResult(SmartMsgBox msgBox)
        {
            Email email = this.Input as Email;
            // Adds the contact only on Yes and only while Input is still an Email.
            if (msgBox.Result == SmartMsgBoxStyle.YES && email!=null)
            fComponent.ContactComponent.AddContact(
                email.SenderName, email.SenderEmail);
        }
    }
}
