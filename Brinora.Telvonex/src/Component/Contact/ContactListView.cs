/*
 * List screen of contacts that sends user actions to an IContactReqProcessor and to the owning
 * Component. It has two modes. In normal browsing, a click opens the contact detail view. In pick
 * mode, a caller supplies a callback; a click hands the contact's fields to that callback and
 * returns to the caller when it accepts. While a callback is set, edit, delete, refresh and the
 * upload/download commands are withheld. The callback is cleared on an accepted pick or when
 * switching back succeeds.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Brinora.Telvonex.Data;
using Brinora.Telvonex.Logging;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Util;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Component._Interfaces;

namespace Brinora.Telvonex.Component.Contact
{
    public class ContactListView : BaseSmartListView
    {
        #region private const

        #endregion
        #region private properties
        /// <summary>
        /// Receives reload, remove, edit and create requests. When it is the same object as
        /// fComponent, the list shows local contacts and gains server upload/download.
        /// </summary>
        private IContactReqProcessor fReqProcessor;
        private Component fComponent;
        /// <summary>
        /// Makes sure the automatic reload on first display happens at most once per view instance.
        /// </summary>
        private bool fFirstShown = false;

        /// <summary>
        /// Non-null means pick mode; CanEditEntry, CanDeleteEntry, CanRefreshEntries and
        /// ContributeMenuCmd all test it.
        /// </summary>
        private ContactSelectedHandler fOnSelectedCallback;

        #region Menu Commands
        /// <summary>
        /// Both commands are created once in each constructor with this view as listener, so their
        /// clicks come back through CommandFired.
        /// </summary>
        private SmartCommand fCmdUploadContact;
        private SmartCommand fCmdDownloadContact;
        #endregion

        #endregion

        #region public properties
        #endregion

        #region constructors
        public ContactListView(Component component, IContactReqProcessor reqProcessor)
        {
            this.fComponent = component;
            this.fReqProcessor = reqProcessor;
            Title = StringResources.INST.Get("CONTACTS");
            Order = SmartListSortOrder.ASC;

            fCmdUploadContact = new SmartCommand((StringResources.INST.Get("UPLOAD_CONTACT")));
            fCmdUploadContact.Listener = this;
            fCmdDownloadContact = new SmartCommand((StringResources.INST.Get("DOWNLOAD_CONTACT")));
            fCmdDownloadContact.Listener = this;
        }

        /// <summary>
        /// Same setup as the other constructor except the title comes from the caller instead of
        /// the CONTACTS string resource.
        /// </summary>
        public ContactListView(Component component, IContactReqProcessor reqProcessor, string sTitle)
        {
            this.fComponent = component;
            this.fReqProcessor = reqProcessor;
            Title = sTitle;
            Order = SmartListSortOrder.ASC;

            fCmdUploadContact = new SmartCommand(StringResources.INST.Get("UPLOAD_CONTACT"));
            fCmdUploadContact.Listener = this;
            fCmdDownloadContact = new SmartCommand(StringResources.INST.Get("DOWNLOAD_CONTACT"));
            fCmdDownloadContact.Listener = this;

        }
        #endregion

        #region Implments of the super class

        protected internal override void OnShown()
        {
            base.OnShown();
            // On the first display, contacts are reloaded only if the list is still empty. A list
            // filled before showing is kept, and later displays never reload by themselves.
            if (!fFirstShown)
            {
                if (NumOfItems == 0)
                {
                    fReqProcessor.ReloadContacts();
                }
                fFirstShown = true;
            }

            // Runs on every display so the component manager treats this component as active
            // whenever the list is visible.
            MoApp.INST.ComponentManager.AcitveComponent = fComponent;
        }

        #region public methods
        internal void ShowWithSelctedCallbackAndCaller(ContactSelectedHandler onContactSelected, SmartCanvas callerCanvas, SmartCanvasSlidingMode slidingMode)
        {
            // Stored before showing, so even the first click already runs in pick mode.
            fOnSelectedCallback = onContactSelected;
            ShowWithCaller(callerCanvas, slidingMode);
        }
        #endregion public methodss

        protected override void OnItemClicked()
        {
            ContactItem member = SelectedEntry as ContactItem;
            // Selections that are not ContactItem are ignored.
            if (member == null) return;
            if (fOnSelectedCallback == null)
            {
                fComponent.OpenContactDetailView(member);
            }
            else
            {
                // If the callback returns false, the view stays open and the callback stays set,
                // so the user can pick again.
                if (fOnSelectedCallback(member.Name, member.EmailAddress, member.OfficeNumber, member.HomeNumber,
                                        member.MobileNumber))
                {
                    fOnSelectedCallback = null;
                    SwithBackToCaller();
                }
            }
        }

        protected override bool PreSwitchBack()
        {
            // The callback is cleared only when the base allows the switch back; a refused switch
            // leaves pick mode in place.
            if (base.PreSwitchBack())
            {
                fOnSelectedCallback = null;
                return true;
            }
            return false;
        }

        protected override void OnDeleteFired()
        {
            // Removes every checked entry, not just the selected one.
            fReqProcessor.RemoveContacts((ContactItem[])CheckedEntries.ToArray(typeof(ContactItem)));
        }

        protected override void OnOpenFired()
        {
            OnItemClicked();
        }

        protected override void OnEditFired()
        {
            ContactItem cInfo = SelectedEntry as ContactItem;
            if (cInfo != null)
            {
                fReqProcessor.OpenContactEditorView(cInfo);
            }
        }

        protected override void OnNewFired()
        {
            fReqProcessor.OpenNewContactView();
        }

        protected override void OnRefreshFired()
        {
            fReqProcessor.ReloadContacts();
        }

        protected override bool CanNewEntry
        {
            get { return true; }
        }

        protected override bool CanEditEntry
        {
            // Editing needs normal mode plus a selected ContactItem whose CanEdit is true;
            // LocalContact always returns true there.
            get { ContactItem item = SelectedEntry as ContactItem; return fOnSelectedCallback==null && item != null && item.CanEdit; }
        }

        protected override bool CanDeleteEntry
        {
            get { return fOnSelectedCallback == null; }
        }

        protected override bool CanOpenEntry
        {
            get { return true; }
        }

        protected override bool CanRefreshEntries
        {
            get { return fOnSelectedCallback == null; }
        }
        #endregion
        #region Menu Commends

        #region Overwrriten methods for Commands

        protected override void ContributeMenuCmd(ArrayList cmds)
        {
            base.ContributeMenuCmd(cmds);
            // the local list's contacts go to and come from the server
            if (fReqProcessor == fComponent && fOnSelectedCallback == null && !InMultiSelectMode)
            {
                cmds.Add(fCmdUploadContact);
                cmds.Add(fCmdDownloadContact);
            }
        }

        #endregion
        public override void CommandFired(SmartCommand command, SmartCommandEventArgs e)
        {
            // The base handles its own commands first; this view acts only on commands still
            // unhandled.
            base.CommandFired(command, e);
            if (!e.Handled)
            {
                if (command == fCmdUploadContact)
                {
                    fComponent.MoChatComp.SendSaveContactList(fComponent.LocalContacts);
                    e.Handled = true;
                }
                if (command == fCmdDownloadContact)
                {
                    // The progress box is created and shown here, then handed to the request along
                    // with the local contact list.
                    fComponent.MoChatComp.SendRetrieveContactList(
                        fComponent.LocalContacts,
                        SmartProgressMsgBox.Progress(StringResources.INST.Get("DOWNLOADING")));
                    e.Handled = true;
                }
            }
        }

        #endregion
    }
}
