/*
 * Manages email for the application by linking a local store of accounts and emails, a set of
 * views and a packet channel to the server. User actions arrive through the Open*, Request* and
 * Send* methods. These build or look up Email objects, update the shared manager and then send
 * EmailPacket requests, or buffer them while offline. Server replies and pushes come back through
 * DoProcessPacket, which decodes each packet and dispatches it by Action to a handler that updates
 * the manager and refreshes the bound views. The fStatus field drives the preview entries, CanOpen
 * and the unread indicator, and ChangeStatus raises PreviewChanged only when the status really
 * changes. The constructor only builds objects and subscribes to the renderer, screen plugin and
 * component manager. Load must run before the component is usable: it loads stored data, resolves
 * the optional contact and files components and registers with the communicator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Text;

using Brinora.Telvonex.Native;
using Brinora.Telvonex.Net;
using Brinora.Telvonex.Component._Interfaces;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.ScreenPlugin;

namespace Brinora.Telvonex.Component.Email
{
    public class Component : AbstractPacketProcessor, ISmartIndicatorProvider, IComponent, ICommunicatorStatusListener, IEmailComponent, Brinora.Telvonex.ScreenPlugin.IScreenPluginEventProvider
    {

        /// <summary>
        /// Shared logger for the whole type; ChildLogger hands the same instance to the base packet
        /// processor, so its messages are logged under this type too.
        /// </summary>
        private static readonly Brinora.Telvonex.Logging.ILog Logger = Brinora.Telvonex.Logging.LogManager.GetLogger(typeof(Component));

        #region Fields

        #region components
        // static views of the component, use method below for reuse
        private EmailAccountListView fAccntListView;
        /// <summary>
        /// Null until OpenNewAccntEditView or OpenAccntEditView creates it; OnUpdateAccntRecved
        /// checks for null before forwarding replies to it.
        /// </summary>
        private EmailAccountEditorView fAccntEditorView;
        /// <summary>
        /// Bound to the manager's email collection in the constructor, then refreshed after each
        /// change to that collection.
        /// </summary>
        private EmailListView fEmailListView;
        /// <summary>
        /// A single content view shared by every opened email; only its Input is swapped, so a new
        /// email replaces whatever the view was showing.
        /// </summary>
        private EmailContentView fEmailContentView;

        // the only one manager for this component
        private EmailDataManager fManager;
        /// <summary>
        /// The same instance is passed to the manager, so values loaded from the registry in Load
        /// and changed through MaxNumOfEmails are visible to both.
        /// </summary>
        private EmailSetting fSetting;

        /// <summary>
        /// Set in Load only when the component manager reports a "CONTACT" component; while null,
        /// compose skips the contact picker and opens the editor directly.
        /// </summary>
        private IContactComponent fContactComponent = null;
        /// <summary>
        /// Set in Load when a "FILES" component exists; its upload-finished event feeds attachments
        /// into the open editor.
        /// </summary>
        private IFilesComponent fFilesComponent = null;

        /// <summary>
        /// Starts INACCESSIBLE, so the preview is empty and CanOpen is false until Load moves the
        /// status through LOADING to NORMAL.
        /// </summary>
        private ComponentStatus fStatus = ComponentStatus.INACCESSIBLE;
        #endregion

        #region Activators
        /// <summary>
        /// Filled on first read of the EmailEditorView property. Code that reads the field
        /// directly, such as OnToContactSelected and OnUploadFinished, depends on that property
        /// having been read first.
        /// </summary>
        private EmailEditorView fEmailEditorView = null;
        #endregion

        #region Previews
        /// <summary>
        /// Built once on first use and reused, since its text never changes.
        /// </summary>
        private IComponentPreviewEntry fEntryNoUnreadEmail = null;
        /// <summary>
        /// Rebuilt on each PopulatePreview call with unread mail, because its text contains the
        /// current count.
        /// </summary>
        private IComponentPreviewEntry fEntryNumberOfUnreadEmail = null;
        /// <summary>
        /// Built once and kept, because OpenViewForEntry recognises a compose click by comparing
        /// references with this exact instance.
        /// </summary>
        private IComponentPreviewEntry fEntryComposeEmail = null;
        /// <summary>
        /// Holds the progress box created by RequestLoadAccounts; OnGetMyAccntRecved compares a
        /// reply parameter with this instance to tell a load the user asked for from any other
        /// account-list reply.
        /// </summary>
        private SmartMsgBox fDlgLoadingAccnts = null; // a flag to determine whether the Loading Accnt Request is initiated by this comp.
        #endregion

        #region Resources
        /// <summary>
        /// Remains null when the embedded sound cannot be loaded; it is still passed to
        /// MoApp.INST.Notify unchanged.
        /// </summary>
        private SoundPlayer fNotifySound;
        #endregion

        #endregion

        /// <summary>
        /// Raised through OnPreviewChanged when the status, the unread set or the opened entry
        /// changes, so listeners can call PopulatePreview again.
        /// </summary>
        public event ComponentChangedHandler PreviewChanged;


        internal EmailSetting Setting
        {
            get
            {
                return fSetting;
            }
        }

        internal IContactComponent ContactComponent
        {
            get
            {
                return fContactComponent;
            }
        }

        internal IFilesComponent FilesComponent
        {
            get
            {
                return fFilesComponent;
            }
        }

        /// <summary>
        /// collection of accouts
        /// </summary>
        public ICollection Accounts
        {
            get
            {
                // Returns the manager's live collection, the same object the account list view is
                // bound to.
                return fManager.Accounts;
            }
        }

        internal EmailListView EmailListView
        {
            get
            {
                return fEmailListView;
            }
        }

        #region subviews
        /// <summary>
        /// Creates the one editor view on first access and then returns it every time, so compose,
        /// reply, forward and contact selection all share it.
        /// </summary>
        private EmailEditorView EmailEditorView
        {
            get
            {
                if (fEmailEditorView == null)
                    fEmailEditorView = new EmailEditorView(this);
                return fEmailEditorView;
            }
        }
        #endregion

        private bool BeingUsed
        {
            get
            {
                // True only while the component manager reports this instance as the active
                // component; OnEmailPushed uses it to decide whether to raise attention.
                return MoApp.INST.ComponentManager.AcitveComponent == this;
            }
        }

        #region Constructor
        public Component()
        {

            // No stored data is loaded here; accounts and emails stay empty until Load calls the
            // manager.
            fStatus = ComponentStatus.INACCESSIBLE;

            fSetting = new EmailSetting();

            // The manager receives this component and the shared setting object; the views below
            // are bound to the manager's collections.
            fManager = new EmailDataManager(this, fSetting);

            // initialize views
            fAccntListView = new EmailAccountListView(this);
            fAccntListView.Input = fManager.Accounts;

            // The account editor is created later, when it is first needed.
            fAccntEditorView = null; // only on view used at a time

            fEmailListView = new EmailListView(this);
            fEmailListView.Input = fManager.Emails;

            fEmailContentView = new EmailContentView(this);

            fStatus = ComponentStatus.INACCESSIBLE;
            #region load notification sound
            // The sound comes from an embedded resource named after the Resources type; if loading
            // fails the error is logged and the component works on without sound.
            try
            {
                fNotifySound = new SoundPlayer(Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(Resources).FullName + ".sound.email.wav"));
            }
            catch (Exception e)
            {
                if (Logger.IsErrorEnabled) Logger.Error("Error while loading notification sound", e);
            }
            #endregion

            // Registered at construction, so the indicator and home-screen events are reachable
            // before Load runs.
            MoApp.INST.Renderer.AddIndicatorProvider(this);
            // Without a screen plugin nothing subscribes to EventPosted or EventDismissed, so
            // those posts do nothing.
            if (MoApp.INST.ScreenPlugin != null)
                MoApp.INST.ScreenPlugin.AddEventProvider(this);

            MoApp.INST.ComponentManager.ActiveComponentChanged += new CurComponentChangedEventHandler(OnCurComponentChanged);
        }

        /// <summary>
        /// Entering this component counts as seeing the new mail: attention falls back to NORMAL
        /// and any posted home-screen event is withdrawn.
        /// </summary>
        private void OnCurComponentChanged(IComponent cur)
        {
            if (cur == this)
            {
                ChangeStatus(ComponentStatus.NORMAL);
                DismissHomePluginEvent();
            }
        }

        /// <summary>
        /// Resends each stored email flagged ToBeDelivered and passes its MailID as the reply
        /// parameter, so the send reply can find it again. Does nothing while offline;
        /// CommunicatorStatusChanged calls it again when the connection comes back.
        /// </summary>
        private void SendUndeliveredMails()
        {
            if (MoApp.INST.Communicator.IsOnline)
            {
                foreach (Email email in fManager.Emails)
                {
                    if (email.ToBeDelivered)
                        SendRequest(new EmailPacket(Action.SEND_EMAIL, email), null, email.MailID);
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns early when the status is unchanged, so listeners get PreviewChanged only on real
        /// transitions.
        /// </summary>
        private void ChangeStatus(ComponentStatus status)
        {
            if (fStatus == status)
                return;
            fStatus = status;
            OnPreviewChanged();
        }

        #region on PUSH EMAIL
        /// <summary>
        /// Runs after pushed emails have been stored. Attention and the indicator are raised only
        /// when the user is elsewhere, and the home-screen event is posted only while the renderer
        /// is hidden. With 3 unread the event text is YOU_HAVE_GOT, then " 3 ", then NEW_EMAILS;
        /// with exactly 1 it uses NEW_EMAIL.
        /// </summary>
        private void OnEmailPushed()
        {
            if (!BeingUsed)
            {
                ChangeStatus(ComponentStatus.ATTENTION);
                OnIndicatorChanged();
            }

            if (!MoApp.INST.Renderer.IsShown)
                PostHomePluginEvent(StringResources.INSTANCE.Get("YOU_HAVE_GOT") + " " + fManager.GetNumOfUnreadEmails() + " " + ((fManager.GetNumOfUnreadEmails() == 1) ? StringResources.INSTANCE.Get("NEW_EMAIL") : StringResources.INSTANCE.Get("NEW_EMAILS")));
            OnUnreadEmailChanged();

            // The notification sound plays on every push, whatever the two checks above decided.
            MoApp.INST.Notify(fNotifySound);
        }
        #endregion

        private void OnUnreadEmailChanged()
        {
            OnPreviewChanged();
        }

        #region IComponent Members

        /// <summary>
        /// return the id String
        /// </summary>
        /// <returns></returns>
        public String Identifier
        {
            get
            {
                return "EMAIL";
            }
        }
        /// <summary>
        /// return the display name
        /// </summary>
        /// <returns></returns>
        public String DisplayName
        {
            get
            {
                return StringResources.INSTANCE.Get("EMAIL");
            }
        }
        /// <summary>
        /// return the icon
        /// </summary>
        /// <returns></returns>
        public Image Icon
        {
            get
            {
                return ImageResources.INSTANCE.Get("_ICON");
            }
        }

        /// <summary>
        /// return the current status
        /// </summary>
        /// <returns></returns>
        public ComponentStatus Status
        {
            get
            {
                return fStatus;
            }
        }

        /// <summary>
        /// Fills the entries according to fStatus: nothing while INACCESSIBLE, one loading entry
        /// while LOADING, otherwise a count line or a no-unread line, then unread emails, then the
        /// compose entry.
        /// </summary>
        public void PopulatePreview(ComponentPreviewEntryList entries)
        {
            if (fStatus == ComponentStatus.INACCESSIBLE)
            {
                // nothing should be done here
            }
            else if (fStatus == ComponentStatus.LOADING)
            {

                entries.Add(SimpleInfoPreviewEntry.LOADING_ENTRY);
            }
            else
            {
                IList unreadEmail = fManager.GetUnreadEmails();
                if (unreadEmail.Count == 0)
                {
                    if (fEntryNoUnreadEmail == null)
                        fEntryNoUnreadEmail = new SimpleTextPreviewEntry(StringResources.INSTANCE.Get("NO_UNREAD_EMAILS"));
                    entries.Add(fEntryNoUnreadEmail);
                }
                else
                {
                    fEntryNumberOfUnreadEmail = new SimpleTextPreviewEntry(unreadEmail.Count + " " + ((unreadEmail.Count == 1) ? StringResources.INSTANCE.Get("UNREAD_EMAIL") : StringResources.INSTANCE.Get("UNREAD_EMAILS")));
                    entries.Add(fEntryNumberOfUnreadEmail);

                    // Walks the unread list from its end and stops while one slot is still free,
                    // so the compose entry always fits. If the list starts empty with MaxSize 5,
                    // the count line makes 1, emails are added until Count reaches 4, and compose
                    // brings it to 5.
                    for (int i = unreadEmail.Count - 1; i >= 0 && entries.Count < entries.MaxSize - 1; --i)
                    {
                        entries.Add((Email)unreadEmail[i]);
                    }
                }
                if (fEntryComposeEmail == null)
                {
                    fEntryComposeEmail = new SimpleInfoPreviewEntry(StringResources.INSTANCE.Get("COMPOSE"));
                }
                entries.Add(fEntryComposeEmail);
            }
        }

        #endregion

        #region IComponent iteraction methods
        /**
         * this method will load locally saved data and perform a packet request.
         */
        public void Load()
        {
            // The order matters here. LOADING is set first so previews show progress, then local
            // data and settings are loaded, then the optional components, then server requests if
            // online, then registration for packets and status changes, and finally NORMAL.
            ChangeStatus(ComponentStatus.LOADING);

            fManager.Load();
            fEmailListView.Refresh();
            fAccntListView.Refresh();

            fSetting.LoadFromRegistry();

            // load the contact component if available
            if (MoApp.INST.ComponentManager.HasComponent("CONTACT"))
            {
                fContactComponent = MoApp.INST.ComponentManager.GetComponent("CONTACT") as IContactComponent;
            }

            if (MoApp.INST.ComponentManager.HasComponent("FILES"))
            {
                fFilesComponent = MoApp.INST.ComponentManager.GetComponent("FILES") as IFilesComponent;
                // Hooks upload completion so that a finished upload can become an attachment of
                // the mail being edited.
                fFilesComponent.UploadFinishedEvent += new UploadFinishedHandler(OnUploadFinished);
            }

            // When online, the mail service is started, new mail is requested and any pending
            // sends are retried. When offline, CommunicatorStatusChanged repeats these steps on
            // reconnect.
            if (MoApp.INST.Communicator.IsOnline)
            {
                StartMailService();
                RetrieveNewEmails();
                SendUndeliveredMails();
            }

            // Once registered, DoProcessPacket receives this component's packets and
            // CommunicatorStatusChanged gets online transitions.
            MoApp.INST.Communicator.RegisterProcessor(this);
            MoApp.INST.Communicator.RegisterStatusListener(this);

            ChangeStatus(ComponentStatus.NORMAL);
        }
        /**
         * bye bye world
         */
        public void Finalize()
        {

            // Ends the server-side mail service only when online; no local state is cleared.
            if (MoApp.INST.Communicator.IsOnline)
            {
                EndMailService();
            }
        }

        public void OpenMainView()
        {
            fEmailListView.Show();
        }


        /**
         * bring up the specified form
         */
        public void OpenViewForEntry(IComponentPreviewEntry entry)
        {
            // Compose is matched by reference and an Email entry opens its content. Any other
            // entry, such as the count or no-unread line, opens the list. The preview is rebuilt
            // afterwards because opening an email can mark it read.
            if (entry == fEntryComposeEmail)
            {
                OpenComposeNewEmail();
            }

            else if (entry is Email)
            {
                OpenEmailContentView((Email)entry);
            }

            else // default
            {
                OpenMainView();
            }

            OnPreviewChanged();
        }

        /**
         * return true if component is accessible, otherwise false
         */
        public bool CanOpen
        {
            get
            {
                // False while INACCESSIBLE or LOADING, so the component cannot be opened before
                // Load finishes.
                return fStatus != ComponentStatus.INACCESSIBLE && !(fStatus == ComponentStatus.LOADING);
            }
        }
        #endregion

        private void OnPreviewChanged()
        {
            if (PreviewChanged != null)
                PreviewChanged(this);
        }

        /// <summary>
        /// Opened when the indicator is noticed. Exactly one unread email opens straight into its
        /// content, two or more open the list, and none does nothing. theOnlyUnread keeps the last
        /// unread found, which is the only one when the count is 1.
        /// </summary>
        private void OpenForUnreadMails()
        {
            // first find out the number of unread emails
            int numOfUnread = 0;
            Email theOnlyUnread = null;

            foreach (Email email in fManager.Emails)
            {
                if (email.IsUnread)
                {
                    theOnlyUnread = email;
                    ++numOfUnread;
                }
            }
            // having the email as a param, since the content will be ready much faster
            if (numOfUnread == 1)
                OpenEmailContentView(theOnlyUnread);
            else if (numOfUnread >= 2)
                fEmailListView.Show();// this is used for showing the unread email from main menu.
        }


        #region public view access interfaces

        internal void OpenSettingView()
        {
            // A fresh settings editor is built on each call.
            EmailSettingEditorView v = new EmailSettingEditorView(this);
            v.Show();
        }

        /// <summary>
        /// Reuses the content view, refreshing it if it is already visible. An unread email is
        /// changed to READ, which also saves the header, redraws the list and updates the preview.
        /// </summary>
        internal void OpenEmailContentView(Email mail)
        {
            fEmailContentView.Input = mail;
            if (fEmailContentView.Visible)
                fEmailContentView.Refresh();
            else
                fEmailContentView.Show();
            if (mail.IsUnread)
            {
                ChangeMailStatus(mail, EmailStatus.READ);
                OnPreviewChanged();
            }
        }

        internal void OpenAccntListView()
        {
            fAccntListView.Show();
        }

        internal void OpenNewAccntEditView()
        {
            // Always replaces any earlier account editor with a new, empty one.
            fAccntEditorView = new EmailAccountEditorView(this);
            fAccntEditorView.Show();
        }

        /// <summary>
        /// Keeps the existing account editor when there is one and loads the given account into it.
        /// </summary>
        internal void OpenAccntEditView(EmailAccount account)
        {
            if (fAccntEditorView == null)
                fAccntEditorView = new EmailAccountEditorView(this);
            fAccntEditorView.Account = account;
            fAccntEditorView.Show();
        }

        /// <summary>
        /// Shows the need-account error when no account exists; otherwise loads the mail into the
        /// shared editor. Replies pass false for choosing the sending account, while new mail and
        /// forwards pass true.
        /// </summary>
        internal void OpenEditEmailView(Email mail, bool bCanChooseSendingAccount)
        {
            if (!HasAccnt)
            {
                PopNeedAccntDlg();
            }
            else
            {
                EmailEditorView.EmailToEdit = mail;
                EmailEditorView.CanChooseSendingAccount = bCanChooseSendingAccount;
                EmailEditorView.Show();
            }
        }

        internal void OpenComposeNewEmail()
        {
            OpenComposeNewEmail(null);
        }

        internal void OpenComposeNewEmail(Email mailToCompose)
        {
            if (!HasAccnt)
            {
                PopNeedAccntDlg();
            }
            else
            {
                // A null argument means a brand-new mail, so a draft is created here.
                if (mailToCompose == null)
                    mailToCompose = CreateDraft();
                

                // this actually begins a cycling of multiple components
                if (fContactComponent != null && !fContactComponent.IsEmpty)
                {
                    // Reading the EmailEditorView property here also creates fEmailEditorView,
                    // which is passed on the next line as the view to return to.
                    EmailEditorView.EmailToEdit = mailToCompose;
                    fContactComponent.SelectContact(new ContactSelectedHandler(OnToContactSelected), fEmailEditorView, SmartCanvasSlidingMode.FORWARD);
                }
                else
                {
                    OpenEditEmailView(mailToCompose, true);
                }
            }
        }

        /// <summary>
        /// Returns false after showing an error when the chosen contact has no email address, so
        /// the picker can keep going. Otherwise the contact becomes a TO recipient, the body is
        /// replaced by the formatted greeting (overwriting any existing body), and the editor
        /// redraws.
        /// </summary>
        private bool OnToContactSelected(string contactName, string emailAddr, string officeNumber, string homeNumber, string mobileNumber)
        {
            if (AbstractStringResources.IsEmptyString(emailAddr))
            {
                SmartMsgBox.Error(StringResources.INSTANCE.Get("CONTACT_WITH_EMAIL_ONLY")).Show();
                return false;
            }
            Email mail = fEmailEditorView.EmailToEdit;
            mail.AddTO(new EmailContact(contactName, emailAddr));
            mail.Body.Content = String.Format(StringResources.INSTANCE.Get("EMAIL_GREETING"), contactName);
            fEmailEditorView.Update();
            return true;
        }

        /// <summary>
        /// The draft's sender is the first account when any exist; it is marked DRAFT with an empty
        /// subject.
        /// </summary>
        private Email CreateDraft()
        {
            Email mail;
            if (fManager.Accounts.Count > 0)
            {
                mail = new Email(fManager.GetAccnt(0));
            }
            else
            {
                mail = new Email();
            }

            mail.Status = EmailStatus.DRAFT;
            mail.Subject = "";
            return mail;
        }

        /// <summary>
        /// Builds a reply. The sender is the original's MailBox when the original had TO recipients
        /// and that mailbox is a known account, otherwise the first account. The reply goes to
        /// ReplyTo when it has an address, else to From.
        /// </summary>
        internal void OpenReplyEmail(Email mail)
        {
            if (!HasAccnt)
            {
                PopNeedAccntDlg();
            }
            else
            {
                Email newMail;
                if (mail.NumOfTO() > 0 && fManager.HasAccnt(mail.MailBox))
                {
                    newMail = new Email(mail.MailBox, new EmailContact(mail.MailBox, mail.MailBox));
                }
                else if (fManager.Accounts.Count > 0)
                {
                    newMail = new Email(fManager.GetAccnt(0));
                }
                else
                {
                    newMail = new Email();
                }

                if (mail.ReplyTo != null && !AbstractStringResources.IsEmptyString(mail.ReplyTo.Address))
                {
                    newMail.AddTO(mail.ReplyTo);
                }
                else
                {
                    newMail.AddTO(mail.From);
                }


                // The subject becomes the localized RE text, then ": ", then the original subject;
                // the body starts with a separator line followed by the original content.
                StringBuilder buf = new StringBuilder(StringResources.INSTANCE.Get("RE"));
                newMail.Subject = buf.Append(": ").Append(mail.Subject).ToString();

                buf = new StringBuilder("\r\n----- Original Message -----\r\n");
                buf.Append(mail.Body.Content);
                newMail.Body.Content = buf.ToString();

                // Recording the original mailbox and ID lets SendEmail mark the original REPLIED
                // once this reply is sent.
                newMail.OriginalMailBox = mail.MailBox;
                newMail.OriginalMailID = mail.MailID;

                OpenEditEmailView(newMail, false);
            }
        }

        /// <summary>
        /// Builds a reply to everyone. It works like OpenReplyEmail, except the sender choice does
        /// not check for a known account, and every other recipient is added too.
        /// </summary>
        internal void OpenReplyAllEmail(Email mail)
        {
            if (!HasAccnt)
            {
                PopNeedAccntDlg();
            }
            else
            {


                Email newMail;
                if (mail.NumOfTO() > 0)
                {
                    newMail = new Email(mail.MailBox, new EmailContact(mail.MailBox, mail.MailBox));
                }
                else if (fManager.Accounts.Count > 0)
                {
                    newMail = new Email(fManager.GetAccnt(0));
                }
                else
                {
                    newMail = new Email();
                }


                if (mail.ReplyTo != null && !AbstractStringResources.IsEmptyString(mail.ReplyTo.Address))
                {
                    newMail.AddTO(mail.ReplyTo);
                }
                else
                {
                    newMail.AddTO(mail.From);
                }

                // The first pass only checks whether the own mailbox is among the TOs; if it is,
                // the copy below leaves it out. With mailbox a and TOs a and b, only b is added
                // alongside the reply address.
                bool filterOut = false;
                foreach (EmailContact contact in mail.TOs)
                {
                    if (contact.Address.Equals(mail.MailBox))
                    {
                        filterOut = true;
                        break;
                    }
                }

                if (filterOut)
                {
                    foreach (EmailContact contact in mail.TOs)
                    {
                        if (!contact.Address.Equals(mail.MailBox))
                        {
                            newMail.AddTO(contact);
                        }
                    }
                }
                else
                {
                    foreach (EmailContact contact in mail.TOs)
                    {
                        newMail.AddTO(contact);
                    }
                }

                // CC recipients of the original are added as TO recipients of the reply.
                foreach (EmailContact contact in mail.CCs)
                    newMail.AddTO(contact);

                StringBuilder buf = new StringBuilder(StringResources.INSTANCE.Get("RE"));
                newMail.Subject = buf.Append(": ").Append(mail.Subject).ToString();

                buf = new StringBuilder("\r\n----- Original Message -----\r\n");
                buf.Append(mail.Body.Content);
                newMail.Body.Content = buf.ToString();

                newMail.OriginalMailBox = mail.MailBox;
                newMail.OriginalMailID = mail.MailID;

                OpenEditEmailView(newMail, false);
            }
        }

        /// <summary>
        /// Builds a forward. The sender is the original mailbox paired with its first TO contact,
        /// and the original attachments are added to the new mail. No original mailbox or ID is
        /// recorded, so the original's status stays unchanged.
        /// </summary>
        internal void OpenForwardEmail(Email mail)
        {
            if (!HasAccnt)
            {
                PopNeedAccntDlg();
            }
            else
            {
                Email newMail;
                if (mail.NumOfTO() > 0)
                {
                    newMail = new Email(mail.MailBox, mail.GetTO(0));
                }
                else if (fManager.Accounts.Count > 0)
                {
                    newMail = new Email(fManager.GetAccnt(0));
                }
                else
                {
                    newMail = new Email();
                }
                foreach (EmailAttachment attachment in mail.Attachments)
                    newMail.AddAttachment(attachment);

                StringBuilder buf = new StringBuilder(StringResources.INSTANCE.Get("FW"));
                newMail.Subject = buf.Append(": ").Append(mail.Subject).ToString();

                buf = new StringBuilder("\r\n----- Original Message -----\r\n");
                buf.Append(mail.Body.Content);
                newMail.Body.Content = buf.ToString();

                OpenEditEmailView(newMail, true);
            }
        }

        private void PopNeedAccntDlg()
        {
            SmartMsgBox.Error(StringResources.INSTANCE.Get("PROMPT_NEED_EMAIL_ACC")).Show();
        }

        private bool HasAccnt
        {
            get
            {
                return fManager.Accounts.Count > 0;
            }
        }
        /// <summary>
        /// The setter writes the new value to the registry, then purges stored mail only when the
        /// new limit is positive and either lower than the old one or the old one was 0. Going from
        /// 50 to 20 purges, from 20 to 50 does not, and a new value of 0 never purges.
        /// </summary>
        internal int MaxNumOfEmails
        {
            get
            {
                return fSetting.MaxNumOfEmails;
            }
            set
            {
                int oldMax = fSetting.MaxNumOfEmails;
                fSetting.MaxNumOfEmails = value;
                fSetting.StoreToRegistry();
                if (value > 0 && (oldMax > value || oldMax == 0))
                    fManager.PurgeRedundantMails();

                fEmailListView.Refresh();
            }
        }

        #endregion

        #region request interface between core and manager
        internal int NumOfEmails
        {
            get
            {
                return fManager.Emails.Count;
            }
        }

        internal EmailAccount GetAccnt(String emailAddr)
        {
            return fManager.GetAccnt(emailAddr);
        }

        /// <summary>
        /// Does nothing when the status is unchanged. Only an UNREAD to READ change updates the
        /// preview; every real change is saved to the manager's header and redraws the list.
        /// </summary>
        private void ChangeMailStatus(Email mail, EmailStatus status)
        {

            if (mail.Status == status)
                return;
            EmailStatus oldStatus = mail.Status;
            mail.Status = status;

            if (oldStatus == EmailStatus.UNREAD && status == EmailStatus.READ)
            {
                OnUnreadEmailChanged();
            }
            fManager.UpdateEmailHeader(mail);
            fEmailListView.Invalidate();
        }

        /// <summary>
        /// Updates the stored email when its Key is already known, otherwise inserts it.
        /// </summary>
        internal void SaveDraft(Email draft)
        {
            if (fManager.HasEmail(draft.Key))
                fManager.UpdateEmail(draft);
            else
                fManager.AddEmail(draft);

            fEmailListView.Refresh();
        }

        /// <summary>
        /// Stores the mail if it is new and marks it SENT. When both original fields are set and
        /// the original is still stored, that original becomes REPLIED. Online, the mail is sent
        /// with its MailID as reply parameter for OnSendWithOriginalRecved; offline, the user is
        /// only told it will go out when next online.
        /// </summary>
        internal void SendEmail(Email mail)
        {

            if (!fManager.HasEmail(mail.Key))
                fManager.AddEmail(mail);

            ChangeMailStatus(mail, EmailStatus.SENT);
            if (!AbstractStringResources.IsEmptyString(mail.OriginalMailBox) && !AbstractStringResources.IsEmptyString(mail.OriginalMailID))
            {
                Email originalEmail = fManager.GetEmail(mail.OriginalMailBox, mail.OriginalMailID);
                if (originalEmail != null) ChangeMailStatus(originalEmail, EmailStatus.REPLIED);
            }

            if (MoApp.INST.Communicator.IsOnline)
            {
                SendRequest(new EmailPacket(Action.SEND_EMAIL, mail), null, mail.MailID);
            }
            else
            {
                SmartMsgBox.Info(StringResources.INSTANCE.Get("EMAIL_SEND_NEXT_ONLINE")).Show();
            }
            fEmailListView.Refresh();
        }

        internal void SendWithOriginal(Email mail)
        {
            SendEmail(mail);
        }

        /// <summary>
        /// Drafts send no server request. Other mails send DELETE_EMAIL when online or buffer it
        /// otherwise. The local copy is removed right away in both cases.
        /// </summary>
        internal void RequestDeleteEmail(Email mail)
        {
            if (!mail.IsDraft)
            {
                if (MoApp.INST.Communicator.IsOnline)
                    SendPacket(new EmailPacket(Action.DELETE_EMAIL, mail));
                else
                    BufferPacket(new EmailPacket(Action.DELETE_EMAIL, mail));
            }
            fManager.RemoveEmail(mail);
            fEmailListView.Refresh();
            OnPreviewChanged();
        }

        /// <summary>
        /// Same rules as RequestDeleteEmail, applied per mail, with one refresh and one preview
        /// update at the end.
        /// </summary>
        internal void RequestDeleteEmails(Email[] mails)
        {
            foreach (Email mail in mails)
            {
                if (!mail.IsDraft)
                {
                    if (MoApp.INST.Communicator.IsOnline)
                        SendPacket(new EmailPacket(Action.DELETE_EMAIL, mail));
                    else
                        BufferPacket(new EmailPacket(Action.DELETE_EMAIL, mail));
                }
                fManager.RemoveEmail(mail);
            }
            fEmailListView.Refresh();
            OnPreviewChanged();
        }

        /// <summary>
        /// Sends DELETE_ACCOUNT and removes the account locally by address.
        /// </summary>
        internal void RequestDeleteAccount(EmailAccount account)
        {
            SendPacket(new EmailPacket(Action.DELETE_ACCOUNT, account));
            fManager.RemoveAccnt(account.EmailAddr);
            fAccntListView.Refresh();
        }

        internal void SendDeleteAccounts(ICollection accounts)
        {
            foreach (EmailAccount account in accounts)
            {
                SendPacket(new EmailPacket(Action.DELETE_ACCOUNT, account));
                fManager.RemoveAccnt(account.EmailAddr);
            }
            fAccntListView.Refresh();
        }

        /// <summary>
        /// Reuses the same progress box until OnGetMyAccntRecved clears it. The box is passed both
        /// as the request's message box and as its reply parameter, so the reply can be recognised.
        /// The server's START_EMAIL_SERVICE reply goes through the account-list handler.
        /// </summary>
        internal void RequestLoadAccounts()
        {

            if (fDlgLoadingAccnts == null)
            {
                fDlgLoadingAccnts = SmartProgressMsgBox.Progress(StringResources.INSTANCE.Get("LOADING_EMAIL_ACCOUNTS"));

            }
            SendRequest(new EmailPacket(Action.START_EMAIL_SERVICE), fDlgLoadingAccnts, fDlgLoadingAccnts);
        }

        internal void UpdateAccount(EmailAccount account)
        {
            if (fManager.HasAccnt(account.EmailAddr))
                fManager.UpdateAccnt(account);
            else
                fManager.AddAccnt(account);
            fAccntListView.Refresh();
        }

        /// <summary>
        /// The account is the reply parameter; its presence tells OnUpdateAccntRecved to forward
        /// the reply to the account editor and close the verification box.
        /// </summary>
        internal void RequestAddAccount(EmailAccount account, AccountFieldType[] fields)
        {
            SendRequest(new EmailPacket(Action.UPDATE_ACCOUNT, account, fields), SmartProgressMsgBox.Progress(StringResources.INSTANCE.Get("WAITING_FOR_VERIFICATION")), account);
        }

        internal void RequestAddAccount(EmailAccount account)
        {
            SendRequest(new EmailPacket(Action.UPDATE_ACCOUNT, account), SmartProgressMsgBox.Progress(StringResources.INSTANCE.Get("WAITING_FOR_VERIFICATION")), account);
        }

        internal void RequestUpdateAccount(EmailAccount account)
        {
            SendRequest(new EmailPacket(Action.UPDATE_ACCOUNT, account), SmartProgressMsgBox.Progress(StringResources.INSTANCE.Get("WAITING_FOR_VERIFICATION")), account);
        }

        /// <summary>
        /// The progress box doubles as the reply parameter, so OnGetEmailContentRecved can close it
        /// when the content arrives.
        /// </summary>
        internal void RequestGetContent(Email email)
        {
            SmartMsgBox dialog = SmartProgressMsgBox.Progress(StringResources.INSTANCE.Get("LOADING_CONTENT"));
            SendRequest(new EmailPacket(Action.GET_EMAIL_CONTENT, email), dialog, dialog);
        }

        #region Actions to Server
        /// <summary>
        /// Holds the details of one finished upload so the attachment can be added on the
        /// renderer's thread through Invoke; TaskEventHandler wraps UpdateAttachment for that call.
        /// </summary>
        private class UpdateAttachmentTask
        {
            private EmailEditorView fView;
            private string fFileID;
            private string fFileName;
            private int fFileSize;
            internal EventHandler TaskEventHandler;

            public UpdateAttachmentTask(EmailEditorView renderer, string fileID, string fileName, int fileSize)
            {
                fView = renderer;
                fFileID = fileID;
                fFileName = fileName;
                fFileSize = fileSize;
                TaskEventHandler = new EventHandler(UpdateAttachment);
            }

            private void UpdateAttachment(Object sender, EventArgs args)
            {
                fView.AttachFile(fFileID, fFileName, fFileSize);
            }
        }

        /// <summary>
        /// Asks the server for new mail across all accounts, limited by the per-push mail count and
        /// characters per mail from settings.
        /// </summary>
        internal void RetrieveNewEmails()
        {
            SendRequest(new EmailPacket(Action.ON_NEW_EMAIL_FOR_ALL_ACCOUNTS, fSetting.NumOfMailToPush, fSetting.CharPerMail));
        }


        internal void StartMailService()
        {
            SendRequest(new EmailPacket(Action.START_EMAIL_SERVICE));
        }

        internal void EndMailService()
        {
            SendRequest(new EmailPacket(Action.END_EMAIL_SERVICE));
        }
        #endregion

        #endregion

        /**
         * We have 3 types of actions:
         * 1. recved -> received packets
         * 2. push -> actions from the server
         * 3. notify -> report status
         */

        protected override void DoProcessPacket(IPacket p2pPacket, string msgID)
        {
            // Decodes the payload and dispatches on Action. START_EMAIL_SERVICE replies share the
            // account-list handler and SEND_EMAIL shares the send-with-original handler. Other
            // actions are ignored. Any exception is logged and swallowed, leaving whatever a
            // handler had already changed.
            try
            {


                EmailPacket packet = EmailPacket.FromByte(p2pPacket.Payload);
                switch (packet.Action)
                {
                    case Action.DELETE_ACCOUNT:
                        OnDeleteAccnt(packet, msgID);
                        break;
                    case Action.UPDATE_ACCOUNT:
                        OnUpdateAccntRecved(packet, msgID);
                        break;
                    case Action.DELETE_EMAIL:
                        OnDeleteEmailRecved(packet, msgID);
                        break;
                    case Action.GET_EMAIL_CONTENT:
                        OnGetEmailContentRecved(packet, msgID);
                        break;
                    case Action.GET_MY_ACCOUNTS:
                        OnGetMyAccntRecved(packet, msgID);
                        break;
                    case Action.ON_PUSH_EMAIL:
                        OnPushEmailRecved(packet, msgID);
                        break;
                    case Action.START_EMAIL_SERVICE: // same processing as get all accounts
                        OnGetMyAccntRecved(packet, msgID);
                        break;
                    case Action.SEND_EMAIL:
                        OnSendEmailRecved(packet, msgID);
                        break;
                    case Action.SEND_WITH_ORIGINAL:
                        OnSendWithOriginalRecved(packet, msgID);
                        break;
                    case Action.ON_NEW_EMAIL_FOR_ALL_ACCOUNTS:
                        OnNewEmailForAllAccounts(packet, msgID);
                        break;
                    case Action.CHANLLENGE:
                        OnChanllengeRecved(packet, msgID);
                        break;
                }
            }
            catch (Exception e)
            {
                if (Logger.IsErrorEnabled) Logger.Error("Process Packet Error", e);
            }
        }

        /// <summary>
        /// A challenge from the server is answered by starting the mail service again.
        /// </summary>
        private void OnChanllengeRecved(EmailPacket packet, string msgID)
        {
            StartMailService();
        }

        private void OnNewEmailForAllAccounts(EmailPacket packet, string msgID)
        {
            RetrieveNewEmails();
        }


        /// <summary>
        /// Each account in the packet is removed by address, then the account list redraws once.
        /// </summary>
        private void OnDeleteAccnt(EmailPacket packet, string msgID)
        {
            foreach (EmailAccount account in packet.Content)
            {
                fManager.RemoveAccnt(account.EmailAddr);
            }
            fAccntListView.Refresh();
        }

        /// <summary>
        /// A reply parameter means this answers RequestAddAccount or RequestUpdateAccount: the
        /// packet goes to the account editor and the waiting box closes. Without one, it is a
        /// server-side update applied to each listed account.
        /// </summary>
        private void OnUpdateAccntRecved(EmailPacket packet, String msgID)
        {
            if (HasReplyParam(msgID))
            { // the reply param is actually the account

                if (fAccntEditorView != null)
                    fAccntEditorView.ProcessPacket(packet);

                if (HasRequestMsgBox(msgID))
                {
                    // sepecial handling for loading
                    GetRequestMsgBox(msgID).Close();
                }
            }
            else
            {
                foreach (EmailAccount account in packet.Content)
                    fManager.UpdateAccnt(account);
                fAccntListView.Refresh();
            }
        }

        /// <summary>
        /// Content holds the mailbox address at index 0 and the mail ID at index 1; the list
        /// refreshes without losing its scroll position.
        /// </summary>
        private void OnDeleteEmailRecved(EmailPacket packet, String msgID)
        {
            String addr = (String)packet.Content[0];
            String mailID = (String)packet.Content[1];
            fManager.RemoveEmail(addr, mailID);
            fEmailListView.RefreshWithViewPortPreserved();
        }

        /// <summary>
        /// Content holds the address, the mail ID and a body part. The progress box is closed even
        /// if the email is no longer stored. The part is appended rather than replacing the body,
        /// and an open view of the same email refreshes while keeping its scroll position.
        /// </summary>
        private void OnGetEmailContentRecved(EmailPacket packet, String msgID)
        {
            String addr = (String)packet.Content[0];
            String mailID = (String)packet.Content[1];
            EmailBody body = (EmailBody)packet.Content[2];
            Email email = fManager.GetEmail(addr, mailID);
            Object replyParam = GetReplyParam(msgID);
            if (replyParam is SmartMsgBox)
            {
                ((SmartMsgBox)replyParam).Close();
            }
            if (email != null)
            {
                email.Body.AppendContent(body);
                fManager.UpdateEmailBody(email);
                if (fEmailContentView.Visible && fEmailContentView.Input == email)
                {
                    fEmailContentView.PreserveViewPort = true;
                    fEmailContentView.Refresh();
                }
            }
        }

        /// <summary>
        /// Brings local accounts in line with the server list. Locals missing from the packet are
        /// removed, matched with the list's Contains. Accounts whose address is unknown are
        /// collected for adding. The locals are copied to an array first so removal does not
        /// disturb the loop.
        /// </summary>
        private void OnGetMyAccntRecved(EmailPacket packet, String msgID)
        {
            EmailAccount[] accounts = new EmailAccount[fManager.Accounts.Count];
            fManager.Accounts.CopyTo(accounts, 0);

            for (int i = 0; i < accounts.Length; i++)
            { // for accounts that doesn't exist on server side, remove them also on
                // client side
                if (!packet.Content.Contains(accounts[i]))
                {
                    fManager.RemoveAccnt(accounts[i].EmailAddr);
                }
            }

            ArrayList toBeAdded = new ArrayList(packet.Content.Count);
            foreach (EmailAccount account in packet.Content)
            {
                if (!fManager.HasAccnt(account.EmailAddr))
                {
                    toBeAdded.Add(account);
                }
            }
            // For a load started by RequestLoadAccounts, new accounts are added under a
            // cancellable progress dialog; cancelling stops the remaining additions. The progress
            // total is the packet's account count, while one step is taken per new account.
            if (HasReplyParam(msgID) && GetReplyParam(msgID) == fDlgLoadingAccnts)
            {
                if (toBeAdded.Count > 0)
                {
                    SimpleProgressProvider progress = new SimpleProgressProvider(packet.Content.Count);
                    SmartProgressMsgBox dlg = SmartProgressMsgBox.Progress(StringResources.INSTANCE.Get("LOADING_EMAIL_ACCOUNTS"), progress);
                    dlg.Show();

                    foreach (EmailAccount account in toBeAdded)
                    {
                        if (dlg.Result == SmartMsgBoxStyle.CANCEL)
                            break;
                        progress.IncreCurStep();
                        fManager.AddAccnt(account);
                    }

                    // close the msgBox for request
                    if (fDlgLoadingAccnts != null)
                        fDlgLoadingAccnts.Close();
                    // Cleared so the next RequestLoadAccounts creates a fresh box.
                    fDlgLoadingAccnts = null;
                    // close the loading dialog also
                    dlg.Close();
                }
                else
                {
                    if (fDlgLoadingAccnts != null)
                        fDlgLoadingAccnts.Close();
                }

            }

            else
            {
                // Replies not tied to the user's load request add all new accounts at once, with
                // no dialog.
                foreach (EmailAccount account in toBeAdded)
                {
                    fManager.AddAccnt(account);
                }
            }
            fAccntListView.Refresh();
        }


        /// <summary>
        /// Stores each pushed email. When its mailbox is not a known account, the account list is
        /// requested again, once per such email. After the list refreshes, OnEmailPushed raises
        /// attention and notification.
        /// </summary>
        private void OnPushEmailRecved(EmailPacket packet, String msdID)
        { // a list of emails
            foreach (Email email in packet.Content)
            {
                if (!fManager.HasAccnt(email.MailBox))
                {
                    SendRequest(new EmailPacket(Action.GET_MY_ACCOUNTS));
                }
                fManager.AddEmail(email);
            }

            fEmailListView.Refresh();
            OnEmailPushed();
        }

        private void OnSendEmailRecved(EmailPacket packet, String msgID)
        {
            OnSendWithOriginalRecved(packet, msgID);
        }

        /// <summary>
        /// Content index 0 is the SendResult, and the reply parameter is the MailID given at send
        /// time, used to find the mail. When the mail is gone, nothing happens. SUCCESS marks it
        /// DELIVERED with no message; each error result sets the matching status and shows a
        /// message only while the list view is visible.
        /// </summary>
        private void OnSendWithOriginalRecved(EmailPacket packet, String msgID)
        {
            if (packet.Content.Count > 0)
            {
                SendResult sendResult = (SendResult)packet.Content[0];
                SmartDialog successMsg = null;
                Email mail = fManager.GetMailWithMailID((String)GetReplyParam(msgID));
                if (mail == null)
                    return;

                switch (sendResult)
                {
                    case SendResult.SUCCESS:
                        ChangeMailStatus(mail, EmailStatus.DELIVERED);
                        break;

                    case SendResult.UNKNOWN:
                        ChangeMailStatus(mail, EmailStatus.UNKNOWN_ERR);
                        successMsg = SmartMsgBox.Error(StringResources.INSTANCE.Get("EMAIL_SEND_UNKNOWN_ERR"));
                        break;

                    case SendResult.RETRIEVE_ATTACHMENT_ERR:
                        ChangeMailStatus(mail, EmailStatus.RETRIEVE_ATTACHMENT_ERR);
                        successMsg = SmartMsgBox.Info(StringResources.INSTANCE.Get("EMAIL_SEND_RETRIEVE_ATTACHMENT_ERR"));
                        break;

                    case SendResult.RETRIEVE_ORIGINAL_ERR:
                        ChangeMailStatus(mail, EmailStatus.RETRIEVE_ORIGINAL_ERR);
                        successMsg = SmartMsgBox.Info(StringResources.INSTANCE.Get("EMAIL_SEND_RETRIEVE_ORIGINAL_ERR"));
                        break;
                }
                if (successMsg != null && fEmailListView.Visible)
                    successMsg.Show();
            }
        }

        protected override Brinora.Telvonex.Logging.ILog ChildLogger
        {
            get
            {
                return Logger;
            }
        }

        /// <summary>
        /// The route table comes from a shared constant rather than from this instance's state.
        /// </summary>
        public override RouteInfo[] GetPacketsRouteInfo()
        {
            return Constants.PACKETS_ROUTE_INFO;
        }


        #region ISmartIndicatorProvider members

        public event SmartIndicatorChangedHandler IndicatorChanged;
        /// <summary>
        /// True only while fStatus is ATTENTION, which OnEmailPushed sets and activation of this
        /// component clears.
        /// </summary>
        public bool ShowIndicator
        {
            get
            {
                return fStatus == ComponentStatus.ATTENTION;
            }
        }

        public Image IndicatorImage
        {
            get
            {
                return ImageResources.INSTANCE.Get("UNREAD");
            }
        }

        /// <summary>
        /// Seeing the indicator opens the single unread email or the list.
        /// </summary>
        public void OnIndicatorNoticed()
        {
            OpenForUnreadMails();
        }

        private void OnIndicatorChanged()
        {
            if (IndicatorChanged != null)
                IndicatorChanged(this);
        }
        #endregion

        #region ICommunicateStatusListener members
        /// <summary>
        /// Going online repeats what Load does when already online: start the service, fetch new
        /// mail and resend pending mail.
        /// </summary>
        public void CommunicatorStatusChanged(ICommunicator communicator, CommunicatorStatus status)
        {
            if (status == CommunicatorStatus.ONLINE)
            {
                StartMailService();
                RetrieveNewEmails();
                SendUndeliveredMails();
            }
        }
        #endregion

        #region IEmailComponent members
        /// <summary>
        /// Opens the editor with a recipient, subject and body supplied by another component; the
        /// sender defaults to the first account and may be changed.
        /// </summary>
        void IEmailComponent.ComposeForContact(string toName, string toEmail, string subject, string body)
        {
            if (!HasAccnt)
            {
                PopNeedAccntDlg();
            }
            else
            {
                Email newMail;
                if (fManager.Accounts.Count > 0)
                {
                    newMail = new Email(fManager.GetAccnt(0));
                }
                else
                {
                    newMail = new Email();
                }
                newMail.AddTO(new EmailContact(toName, toEmail));
                newMail.Subject = subject;
                newMail.Body.Content = body;
                OpenEditEmailView(newMail, true);
            }
        }

        /// <summary>
        /// Wraps an already uploaded file as an attachment on a new draft, then goes through the
        /// normal compose flow, which may show the contact picker first.
        /// </summary>
        void IEmailComponent.ComposeForAttachment(string fileID, string fileName, int fileSize)
        {
            if (!HasAccnt)
            {
                PopNeedAccntDlg();
            }
            else
            {
                Email newMail = CreateDraft();

                newMail.AddAttachment(new EmailAttachment(fileID, fileName, fileSize));
                OpenComposeNewEmail(newMail);
            }
        }

        bool IEmailComponent.CanComposeMail
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region Listener for files component
        /// <summary>
        /// The attachment is added only when the editor exists and is the top canvas, and it is
        /// marshalled onto the renderer's thread; otherwise the finished upload is not attached.
        /// </summary>
        private void OnUploadFinished(String fileID, String fileName, int fileSize, String parentFileID)
        {
            if (fEmailEditorView != null)
            {

                if (MoApp.INST.Renderer.TopCanvas is EmailEditorView)
                    fEmailEditorView.Renderer.Invoke(new UpdateAttachmentTask(fEmailEditorView, fileID, fileName, fileSize).TaskEventHandler);
            }
        }
        #endregion

        #region IScreenPlugin events manipulation
        public event ScreenPluginEventPostedHandler EventPosted;
        public event ScreenPluginEventDismissedHandler EventDismissed;
        /// <summary>
        /// Counts unread mail like OpenForUnreadMails but opens views without a slide animation. A
        /// single unread email is marked READ before it is shown. With two or more unread emails
        /// the list is shown, unless the content view is visible, in which case the list is only
        /// refreshed.
        /// </summary>
        void Brinora.Telvonex.ScreenPlugin.IScreenPluginEventProvider.OnEventNoticed()
        {
            // first find out the number of unread emails
            int numOfUnread = 0;
            Email theOnlyUnread = null;

            foreach (Email email in fManager.Emails)
            {
                if (email.IsUnread)
                {
                    theOnlyUnread = email;
                    ++numOfUnread;
                }
            }
            if (numOfUnread == 1)
            {
                if (theOnlyUnread.IsUnread)
                {  // Since it is brought to the very top, it is now being read.
                    ChangeMailStatus(theOnlyUnread, EmailStatus.READ);
                    OnPreviewChanged();
                }
                // Input is set before Refresh or Show so the view draws the chosen email and not
                // the previous one.
                fEmailContentView.Input = theOnlyUnread; // do this first
                if (fEmailContentView.Visible)
                    fEmailContentView.Refresh();
                else
                    fEmailContentView.Show(SmartCanvasSlidingMode.NONE);
            }
            else if (numOfUnread >= 2)
            {
                if (!fEmailContentView.Visible)
                    fEmailListView.Show(SmartCanvasSlidingMode.NONE);
                else
                    fEmailListView.Refresh();
            }
        }
        #endregion

        /// <summary>
        /// Does nothing when nobody has subscribed, for example when no screen plugin exists.
        /// </summary>
        private void PostHomePluginEvent(string eventMsg)
        {
            if (EventPosted != null)
                EventPosted(this, eventMsg);
        }

        private void DismissHomePluginEvent()
        {
            if (EventDismissed != null)
                EventDismissed(this);
        }
    }
}
