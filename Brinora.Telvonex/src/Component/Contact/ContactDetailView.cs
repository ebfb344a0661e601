/*
 * Shows one contact's details as a list and turns clicks and menu commands into actions:
 * downloading a portrait, friend requests, composing mail, placing calls or opening chat. The
 * Contact setter must run before the view is used, because it hooks the change event, sets the
 * title and picks the request processor. Edit, delete and chat all go through that processor.
 * Change events for the shown contact repaint the list in place.
 */
using System;
using System.Collections;
using Brinora.Telvonex.Smartui;
using static Brinora.Telvonex.Component.MoChat.MoContact;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Component.Chat;
using Brinora.Telvonex.Component.MoTalk;

namespace Brinora.Telvonex.Component.Contact {
    public class ContactDetailView : SmartListView {
        private Component fComponent;
        private ContactItem fContact;
        private SmartCommand fCmdEdit;
        private SmartCommand fCmdDelete;
        /// <summary>
        /// Kept as a field so that the same delegate instance can be removed from the previous
        /// contact in the Contact setter.
        /// </summary>
        private ContactChangedHandler fContactChangedHandler;
        /// <summary>
        /// Starts as the component itself and is replaced for each contact by the Contact setter.
        /// </summary>
        private IContactReqProcessor fReqProcessor;

        public ContactItem Contact {
            set {
                // Detaching from the old contact first means only the shown contact's changes
                // reach OnContactChanged.
                if (fContact != null) fContact.ContactChanged -= fContactChangedHandler;
                fContact = value;
                fContact.ContactChanged += fContactChangedHandler;
                Title = fContact.DisplayName;
                fReqProcessor = fComponent.GetProcessor(fContact);
                Input = fContact;
            }
        }

        internal IContactReqProcessor ReqProcessor {
            get { return fReqProcessor; }
        }

        public ContactDetailView(Component component) {
            fContactChangedHandler = new ContactChangedHandler(OnContactChanged);
            fCmdEdit = new SmartCommand(StringResources.INST.Get("EDIT"));
            fCmdEdit.Listener = this;
            fCmdDelete = new SmartCommand(StringResources.INST.Get("DELETE"));
            fCmdDelete.Listener = this;
            fComponent = component;
            fReqProcessor = fComponent;
            ContentProvider = new ContactDetailViewContentProvider(component);
        }

        protected internal override void OnShown() {
            base.OnShown();
            // Each time the view is shown, it makes its own component the active one.
            MoApp.INST.ComponentManager.AcitveComponent = fComponent;
        }


        /// <summary>
        /// Hides the entry count that the list view would otherwise display.
        /// </summary>
        protected override bool ShowNumOfEntries {
            get { return false; }
        }

        protected override void OnItemClicked() {
            ContactDetailEntry entry = SelectedEntry as ContactDetailEntry;
            // Clicks on anything other than a detail row are ignored.
            if (entry == null) return;
            ContactItemAdapter contact = null;
            SmartMsgBoxMakeCall msgBox = null;
            switch (entry.Type) {
                case ContactEntryType.PORTRAIT:
                    contact = fContact as ContactItemAdapter;
                    // A download is requested only for adapter-backed contacts that have no
                    // portrait yet. The info box from SmartMsgBox.Info is passed along with the
                    // request.
                    if (contact != null && contact.Portrait == null) {
                        fComponent.MoChatComp.RequestGetPicture(contact.Adaptee, SmartMsgBox.Info(StringResources.INST.Get("DOWNLOADING_PICTURE")));
                    }
                    break;

                case ContactEntryType.APPROVE_AS_FRIEND:
                    contact = fContact as ContactItemAdapter;
                    if (contact != null) {
                        // A contact already in the chat data manager gets an approval. Any other
                        // contact gets a friend request, is marked as waiting for approval and is
                        // recorded as a temporary entry in the search-result manager.
                        if (fComponent.MoChatComp.MoChatDataManager.HasContact(contact.Adaptee.AccntName)) fComponent.MoChatComp.SendApprvFriend(contact.Adaptee);
                        else {
                            fComponent.MoChatComp.SendAddFriend(contact.Adaptee);
                            contact.Adaptee.ApprStatus = ApproveStatus.WAITING_APPROVAL;
                            fComponent.MoChatComp.MoChatSearchResultDataManager.AddOrUpdateContactTemp(contact.Adaptee);
                        }
                    }
                    break;

                case ContactEntryType.EMAIL:
                    // Mail is composed only when an email component exists and reports that it can
                    // compose. The EMAIL_GREETING text is filled in with the contact's last name
                    // by String.Format, and an empty string is passed as the third argument.
                    if (fComponent.EmailComponent != null && fComponent.EmailComponent.CanComposeMail) {
                        fComponent.EmailComponent.ComposeForContact(fContact.LastName, fContact.EmailAddress, "", String.Format(StringResources.INST.Get("EMAIL_GREETING"), fContact.LastName));
                    }
                    break;

                case ContactEntryType.HOME:
                    // The three phone rows open the same call-type dialog and differ only in which
                    // number is passed.
                    msgBox = new SmartMsgBoxMakeCall(StringResources.INST.Get("MAKE_A_CALL"), StringResources.INST.Get("WHAT_TYPE_OF_CALL_DO_YOU_WANT_TO_MAKE"), fContact.HomeNumber, fContact.DisplayName);
                    msgBox.Show();
                    break;

                case ContactEntryType.OFFICE:
                    msgBox = new SmartMsgBoxMakeCall(StringResources.INST.Get("MAKE_A_CALL"), StringResources.INST.Get("WHAT_TYPE_OF_CALL_DO_YOU_WANT_TO_MAKE"), fContact.OfficeNumber, fContact.DisplayName);
                    msgBox.Show();
                    break;

                case ContactEntryType.MOBILE:
                    msgBox = new SmartMsgBoxMakeCall(StringResources.INST.Get("MAKE_A_CALL"), StringResources.INST.Get("WHAT_TYPE_OF_CALL_DO_YOU_WANT_TO_MAKE"), fContact.MobileNumber, fContact.DisplayName);
                    msgBox.Show();
                    break;

                // Name and gender rows take no action when clicked.
                case ContactEntryType.NAME:
                    break;

                case ContactEntryType.CHAT:
                    // Chat goes through the per-contact processor chosen in the Contact setter.
                    fReqProcessor.RequestChat(fContact);
                    break;

                case ContactEntryType.GENDER:
                    break;
            }
        }

        protected override void ContributeMenuCmd(ArrayList cmds) {
            base.ContributeMenuCmd(cmds);
            // Edit is offered only for contacts that allow editing, while delete is always
            // offered.
            if (fContact.CanEdit) {
                cmds.Add(fCmdEdit);
            }
            cmds.Add(fCmdDelete);
        }

        public override void CommandFired(SmartCommand command, SmartCommandEventArgs e) {
            base.CommandFired(command, e);
            // Commands that the base view already handled are not processed again.
            if (e.Handled) return;
            if (command == fCmdEdit) {
                if (fContact != null) fReqProcessor.OpenContactEditorView(fContact);
            } else if (command == fCmdDelete) {
                // Deletion passes a one-element array. The view switches back even when no contact
                // was set.
                if (fContact != null) fReqProcessor.RemoveContacts(new ContactItem[] { fContact });
                SwitchBack();
            }
        }

        private void OnContactChanged(ContactItem contact) {
            // Events for other contacts are ignored, and the repaint keeps the current viewport.
            if (contact == fContact) InvalidateWithViewPortPreserved();
        }
    }
}
