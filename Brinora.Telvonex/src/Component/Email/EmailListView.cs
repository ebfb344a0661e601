/*
 * Shows the user's emails as a smart list in descending order and turns menu commands and item
 * clicks into calls on the owning Component. The constructor creates each command with a localized
 * label and makes this view its listener. CommandFired lets the base class act first and then
 * sends each remaining command to its handler. The menu depends on the selected email's state and
 * on whether the list is empty. OnSelectedEntryChanged and DoUpdate therefore call UpdateMenu only
 * when one of those inputs changes, and ContributeMenuCmd rebuilds the command set from them.
 */
using System.Collections;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Resources;

namespace Brinora.Telvonex.Component.Email
{
    public class EmailListView : BaseSmartListView
    {
        /// <summary>
        /// Owning component that every action in this view is passed to; it is also the indicator
        /// provider that SuppressIndicator matches.
        /// </summary>
        private Component fComponent;

        private SmartCommand fCmdOpenAccListView;
        private SmartCommand fCmdCompose;
        
        private SmartCommand fCmdReply;
        private SmartCommand fCmdReplyAll;
        private SmartCommand fCmdForward;
        
        private SmartCommand fCmdSettings;

        private SmartCommand fCmdSend;
        private SmartCommand fCmdResend;
        private SmartCommand fCmdRetrieve;

        public EmailListView(Component component)
        {
            fComponent = component;

            fCmdOpenAccListView =
                new SmartCommand(StringResources.INSTANCE.Get("EMAIL_ACCOUNTS"));
            fCmdOpenAccListView.Listener = this;

            fCmdCompose = new SmartCommand(StringResources.INSTANCE.Get("COMPOSE"));
            fCmdCompose.Listener = this;

            fCmdSettings = new SmartCommand(StringResources.INSTANCE.Get("EMAIL_SETTINGS"));
            fCmdSettings.Listener = this;

            fCmdReply = new SmartCommand(StringResources.INSTANCE.Get("REPLY"));
            fCmdReply.Listener = this;

            fCmdReplyAll = new SmartCommand(StringResources.INSTANCE.Get("REPLY_ALL"));
            fCmdReplyAll.Listener = this;

            fCmdForward = new SmartCommand(StringResources.INSTANCE.Get("FORWARD"));
            fCmdForward.Listener = this;

            fCmdResend = new SmartCommand(StringResources.INSTANCE.Get("RESEND"));
            fCmdResend.Listener = this;

            fCmdSend = new SmartCommand(StringResources.INSTANCE.Get("SEND"));
            fCmdSend.Listener = this;
            fCmdRetrieve = new SmartCommand(StringResources.INSTANCE.Get("GET_NEW_EMAILS"));
            fCmdRetrieve.Listener = this;

            Title = StringResources.INSTANCE.Get("EMAIL");
            Order = SmartListSortOrder.DESC;
        }

        /// <summary>
        /// A command the base class has already handled is skipped. Send and Resend share
        /// OnSendFired, and that branch does not set e.Handled.
        /// </summary>
        public override void  CommandFired(SmartCommand command, SmartCommandEventArgs e)
        {
            base.CommandFired(command, e);

            if (e.Handled) return;

            if (command == fCmdSettings)
            {
                fComponent.OpenSettingView();
                e.Handled = true;
            }
            else if (command == fCmdOpenAccListView)
            {
                fComponent.OpenAccntListView();
                e.Handled = true;
            }
            else if (command == fCmdRetrieve)
            {
                OnRetrieveFired();
                e.Handled = true;
            }
            else if (command == fCmdCompose)
            {
                OnComposeFired();
                e.Handled = true;
            }
            else if (command == fCmdSend || command == fCmdResend)
            {
                OnSendFired();
            }
            else if (command == fCmdForward)
            {
                OnForwardFired();
                e.Handled = true;
            }
            else if (command == fCmdReply)
            {
                OnReplyFired();
                e.Handled = true;
            }
            else if (command == fCmdReplyAll)
            {
                OnReplayAllFired();
                e.Handled = true;
            }
        }

        /// <summary>
        /// When the communicator is offline, no retrieval starts and the online-only dialog is
        /// shown instead.
        /// </summary>
        private void OnRetrieveFired()
        {
            if (MoApp.INST.Communicator.IsOnline)
            {
                fComponent.RetrieveNewEmails();
            }
            else
            {
                MoApp.INST.PopOnlineOnlyFeatureDlg();
            }
        }

        private void OnComposeFired()
        {
            fComponent.OpenComposeNewEmail();
        }

        /// <summary>
        /// Only a draft, queued or erroneous email is sent. These are the same states in which
        /// ContributeMenuCmd offers Send or Resend. Any other selection, or none, does nothing.
        /// </summary>
        private void OnSendFired()
        {
            Email email = this.SelectedEntry as Email;
            if (email != null)
            {
                
                if (email.IsDraft || email.ToBeDelivered || email.IsErroneous)
                {
                    fComponent.SendEmail(email);
                }
            }
        }

        private void OnForwardFired()
        {
            Email email = this.SelectedEntry as Email;
            if (email != null)
                fComponent.OpenForwardEmail(email);
        }

        private void OnReplyFired()
        {
            Email email = this.SelectedEntry as Email;
            if (email != null)
                fComponent.OpenReplyEmail(email);
        }

        private void OnReplayAllFired()
        {
            Email email = this.SelectedEntry as Email;
            if (email != null)
                fComponent.OpenReplyAllEmail(email);
        }

        /// <summary>
        /// The menu depends on three things: the incoming flag, the draft flag, and the combined
        /// queued-or-erroneous flag. It is rebuilt when any of these differs, or when either entry
        /// is not an Email. For example, moving between two ordinary incoming emails keeps the
        /// menu, while moving from a draft to an incoming email rebuilds it.
        /// </summary>
        protected override void OnSelectedEntryChanged(ISmartListEntry prevEntry)
        {
            base.OnSelectedEntryChanged(prevEntry);
            Email prevEmail = prevEntry as Email;
            Email curEmail = this.SelectedEntry as Email;

            if (prevEmail == null || curEmail == null ||
                prevEmail.IsIncoming != curEmail.IsIncoming ||
                prevEmail.IsDraft != curEmail.IsDraft ||
                (prevEmail.ToBeDelivered || prevEmail.IsErroneous) !=
                (curEmail.ToBeDelivered || curEmail.IsErroneous))
                UpdateMenu();
        }

        internal protected override void OnShown()
        {
            base.OnShown();
            // Showing this view makes its component the active one in the component manager.
            MoApp.INST.ComponentManager.AcitveComponent = fComponent;
        }

        /// <summary>
        /// The item count is read before and after the base update, so the menu is rebuilt only
        /// when the list goes from empty to non-empty or back. For example, 0 to 3 items rebuilds
        /// the menu, but 3 to 5 does not.
        /// </summary>
        protected override void DoUpdate()
        {
            int prevNumOfItems = NumOfItems;
            base.DoUpdate();
            int curNumOfItems = NumOfItems;
            if (prevNumOfItems == 0 && curNumOfItems != 0 ||
                prevNumOfItems != 0 && curNumOfItems == 0)
            {
                UpdateMenu();
            }
        }

        /// <summary>
        /// In delete mode, only the base commands are added. Otherwise a selected draft gets Send
        /// and a queued or erroneous email gets Resend. Any other email gets Forward, plus Reply
        /// and Reply All if it is incoming. Compose, Retrieve, Accounts and Settings are added
        /// whether or not the list is empty.
        /// </summary>
        protected override void ContributeMenuCmd(ArrayList cmds)
        {
            base.ContributeMenuCmd(cmds);
            if (!InDeleteMode)
            {
                if (!IsEmpty)
                {
                    Email email = SelectedEntry as Email;

                    if (email.IsDraft)
                    {
                        cmds.Add(fCmdSend);
                    }
                    else if (email.ToBeDelivered || email.IsErroneous)
                    {
                        cmds.Add(fCmdResend);
                    }
                    else
                    {
                        if (email.IsIncoming)
                        {
                            cmds.Add(fCmdReply);
                            cmds.Add(fCmdReplyAll);
                        }
                        cmds.Add(fCmdForward);
                    }
                }
                cmds.Add(fCmdCompose);
                cmds.Add(fCmdRetrieve);
                cmds.Add(fCmdOpenAccListView);
                cmds.Add(fCmdSettings);
            }
        }

        /// <summary>
        /// Drafts open in the edit view and all other emails open in the content view. With no
        /// Email selected, nothing opens.
        /// </summary>
        protected override void OnItemClicked()
        {
            Email email = this.SelectedEntry as Email;
            if (email != null)
            {
                if (email.IsDraft)
                    fComponent.OpenEditEmailView(email, true);
                else
                    fComponent.OpenEmailContentView(email);
            }
        }

        /// <summary>
        /// The Open command follows the same path as clicking the item.
        /// </summary>
        protected override void OnOpenFired()
        {
            OnItemClicked();
        }

        protected override void OnDeleteFired()
        {
            // All checked entries are passed in one array. ArrayList.ToArray(Type) throws
            // InvalidCastException if any checked entry is not an Email.
            Email[] emails = (Email[]) CheckedEntries.ToArray(typeof(Email));
            fComponent.RequestDeleteEmails(emails);
        }

        /// <summary>
        /// Returning true lets the base list offer Open for every entry, and CanDeleteEntry below
        /// does the same for Delete.
        /// </summary>
        protected override bool CanOpenEntry
        {
            get { return true; }
        }

        protected override bool CanDeleteEntry
        {
            get { return true; }
        }

        /// <summary>
        /// Only the indicator supplied by this view's own component is suppressed here.
        /// </summary>
        protected internal override bool SuppressIndicator(ISmartIndicatorProvider indProvider)
        {
            return indProvider == this.fComponent;
        }
    }
}
