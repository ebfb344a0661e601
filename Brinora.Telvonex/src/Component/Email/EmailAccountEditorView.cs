/*
 * Editor screen for adding a new email account or editing an existing one. Setting Account to null
 * puts it in add mode; setting an account loads its values into the fields. The Add and Update
 * commands check the fields and send a request through the component. The reply comes back as an
 * EmailPacket in ProcessPacket, which moves to the renderer thread and matches the reply by email
 * address. It then hands the reply to the add or update handler, which shows a message and, where
 * the status calls for it, stores the returned account. A less/more toggle hides or shows the
 * status, server type, server address and user name widgets. In add mode, whether the status label
 * is hidden decides which fields are validated and which EmailAccount constructor is used.
 */
using System;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Native;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Logging;
using System.Collections;

namespace Brinora.Telvonex.Component.Email
{
    public class EmailAccountEditorView : BaseSmartEditorView
	{
        private static readonly ILog Logger = LogManager.GetLogger(typeof(EmailAccountEditorView));
        
        private Component fComponent;
        /// <summary>
        /// A null value means add mode; IsNewAccount tests exactly this.
        /// </summary>
        private EmailAccount fAccount;

        private SmartCommand fCmdUpate;
        private SmartCommand fCmdAdd;
        private SmartCommand fCmdMoreSetting;
        private SmartCommand fCmdLessSetting;

        private SmartLabel fLabelType;
        private SmartComboBox fComboBoxServerType;

        private SmartLabel fLabelMailAddr;
        private SmartNormalTextBox fTextBoxMailAddr;

        private SmartLabel fLabelServerAddr;
        private SmartNormalTextBox fTextBoxServerAddr;

        private SmartLabel fLabelUserName;
        private SmartNormalTextBox fTextBoxUserName;

        private SmartLabel fLabelPwd;
        private SmartNormalTextBox fTextBoxPwd;

        private SmartLabel fLabelStatus;

        /// <summary>
        /// True while the advanced widgets are visible, so the menu offers the less-setting
        /// command. AdjustWidgetForNewAccnt keeps this flag in step with the widgets.
        /// </summary>
        private Boolean bShowLessSetting;

        internal EmailAccount Account
        {
            set
            {
                // The refresh is skipped only when the same non-null instance is assigned again.
                // Assigning null always refreshes, even when the view is already in add mode.
                if (object.ReferenceEquals(value, fAccount) && value != null && fAccount != null) return;
                fAccount = value;
                Update();
            }
        }

        public EmailAccountEditorView(Component component)
        {
            this.fComponent = component;
            fCmdUpate = new SmartCommand(StringResources.INSTANCE.Get("UPDATE"));
            fCmdUpate.Listener = this;
            fCmdAdd = new SmartCommand(StringResources.INSTANCE.Get("ADD"));
            fCmdAdd.Listener = this;
            Account = null;
            fCmdMoreSetting = new SmartCommand(StringResources.INSTANCE.Get("MORE_SETTING"));
            fCmdMoreSetting.Listener = this;
            fCmdLessSetting = new SmartCommand(StringResources.INSTANCE.Get("LESS_SETTING"));
            fCmdLessSetting.Listener = this;
            bShowLessSetting = true;
        }

        protected internal override void OnShown()
        {
            base.OnShown();
            fTextBoxMailAddr.Focus();
            IsDirty = false;
            // Showing this view makes its component the active one in the application's component
            // manager.
            MoApp.INST.ComponentManager.AcitveComponent = fComponent;
        }

        protected override void DoUpdate()
        {
            base.DoUpdate();
			if (!IsNewAccount)
			{
				Title = fAccount.EmailAddr;
                AdjustWidgetForNewAccnt(true);
              
				// The account status is cast to a byte and used directly as the index into the
				// status text table.
				fLabelStatus.Text = Constants.ACCNT_STATUS_TEXT[(byte) fAccount.Status];

				// ServerType values start at 1 and combo indexes start at 0, so ServerType 2
				// selects index 1. The Add and Update handlers reverse this by adding 1.
				fComboBoxServerType.SelectedIdx = ((byte) fAccount.ServerType ) - 1;
				
				fTextBoxMailAddr.Text = fAccount.EmailAddr;
				
				fTextBoxServerAddr.Text = fAccount.ServerAddr;
				
				fTextBoxUserName.Text = fAccount.UserName;
				
				// The stored password is never loaded. Validation needs a non-empty password, so
				// every update requires typing it again.
				fTextBoxPwd.Text = "";
			}
			else
			{
				Title = StringResources.INSTANCE.Get("ADD_ACCOUNT");

                AdjustWidgetForNewAccnt(false);
				fTextBoxMailAddr.Text = "";
				fTextBoxPwd.Text = "";
				fTextBoxServerAddr.Text = "";
				fTextBoxUserName.Text = "";
			}
			// Clears the dirty flag because filling the fields in code is not a user edit.
			IsDirty = false;
        }

        protected override bool ShowHeader
        {
			get { return true;}
        }

        /// <summary>
        /// Add mode offers Add and edit mode offers Update. The second command is whichever of less
        /// or more reverses the current widget visibility.
        /// </summary>
        protected override void ContributeMenuCmd(ArrayList cmds)
        {
            if (IsNewAccount)
                cmds.Add(fCmdAdd);
			else
				cmds.Add(fCmdUpate);
           
            if(bShowLessSetting)
                cmds.Add(fCmdLessSetting);
            else
                cmds.Add(fCmdMoreSetting);

            base.ContributeMenuCmd(cmds);
        }

        internal void ProcessPacket( EmailPacket packet )
        {
            // Calls from another thread are wrapped in a ProcessPacketTask and run again on the
            // renderer thread, so widget text is read only there.
            if (InvokeNeeded)
            {
                Renderer.Invoke(new ProcessPacketTask(this,packet).TaskEventHandler);
            }
            else
            {
                // Any exception while handling the packet is logged at error level and not
                // rethrown.
                try 
			    { 
                    Object obj;
                    EmailAccount account;
                    switch ( packet.Action)
                    {
                        case Action.UPDATE_ACCOUNT:
                        {
                            if ( packet.Content.Count>0)
                            {
                                obj = packet.Content[0];
                                account = obj as EmailAccount;
                                if ( account != null )
                                {
                                    // A reply is used only when its address equals the text
                                    // currently in the address box; replies for any other address
                                    // are ignored. Add mode sends it to the add handler, edit mode
                                    // to the update handler.
                                    if ( account.EmailAddr == fTextBoxMailAddr.Text)
                                    {
                                        if ( IsNewAccount )
                                            OnAddAccntResultRecved(account);
                                        else
                                            OnUpdateAccntResultRecved(account);
                                    }
                                }
                            }
                        }
                        break;
                        default:break;
                    }
                }
                catch(Exception e)
                {
                    if (Logger.IsErrorEnabled)
                        Logger.Error("Processing packet", e); 
                }
            }
        }

        private void OnAddAccntResultRecved(EmailAccount account)
        {
            switch(account.Status)
            {
                case AccountStatus.CANT_DETECT_EMAIL_SETTING:
                {
                    SmartMsgBox.Error(StringResources.INSTANCE.Get("PROMPT_CANNOT_DETECT_EMAIL_SETTINGS")).Show();
                    // In simple add mode the advanced widgets are revealed and the status text at
                    // index 4 is shown, so the user can enter server settings. Because the status
                    // label is now visible, IsSimpleNewAccount turns false, and the next Add
                    // validates and sends every field.
                    if ( IsSimpleNewAccount )
                    {
                        fLabelStatus.Text =  Constants.ACCNT_STATUS_TEXT[4];
                        AdjustWidgetForNewAccnt(true);
                    }
                }
                break;
                case AccountStatus.LOGIN_FAIL:
                {
                    SmartMsgBox.Error(StringResources.INSTANCE.Get("LOGIN_FAILED")).Show();
                }
                break;
                case AccountStatus.SERVER_NOT_REACHABLE:
                {
                    SmartMsgBox.Error(StringResources.INSTANCE.Get("EMAIL_SERVER_NOT_REACHABLE")).Show();
                }
                break;
                // Only logged; the view stays in add mode.
                case AccountStatus.WAITING_FOR_VERIFICATION:
                {
                    if (Logger.IsWarnEnabled)
                        Logger.Warn("The received account status is waiting for verification");
                }
                break;
                case AccountStatus.OK:
                {
                    SmartMsgBox.Info(StringResources.INSTANCE.Get("EMAIL_ACCOUNT_ADDED")).Show();
                    // Storing the account switches the view to edit mode and reloads the fields
                    // before the component is told about it.
                    Account = account;
                    fComponent.UpdateAccount(account);
                }
                break;
                case AccountStatus.ONLY_ONE_EMAIL_ACCOUNT:
                    SmartMsgBox.Error(StringResources.INSTANCE.Get("ONLY_ONE_EMAIL_ACCOUNT")).Show();
                    break;
            }
        }

        private void OnUpdateAccntResultRecved(EmailAccount account)
        {
            // Every handled status except can't-detect stores the returned account and passes it
            // to the component. Statuses without a case, such as ONLY_ONE_EMAIL_ACCOUNT, do
            // nothing here.
            switch  (account.Status)
            {
                case AccountStatus.CANT_DETECT_EMAIL_SETTING:
                {
                    if (Logger.IsWarnEnabled)
                        Logger.Warn("The received account status is Can't detect");
                }
                break;
                case AccountStatus.LOGIN_FAIL:
                {
                    SmartMsgBox.Error(StringResources.INSTANCE.Get("LOGIN_FAILED")).Show();
                    Account = account;
                    fComponent.UpdateAccount(account);
                }
                break;
                case AccountStatus.SERVER_NOT_REACHABLE:
                {
                    SmartMsgBox.Error(StringResources.INSTANCE.Get("EMAIL_SERVER_NOT_REACHABLE")).Show();
                    Account = account;
                    fComponent.UpdateAccount(account);
                }
                break;
                case AccountStatus.WAITING_FOR_VERIFICATION:
                {
                    if (Logger.IsWarnEnabled)
                        Logger.Warn("The received account status is waiting for verification");
                    Account = account;
                    fComponent.UpdateAccount(account);
                }
                break;
                case AccountStatus.OK:
                {
                    SmartMsgBox.Info(StringResources.INSTANCE.Get("EMAIL_ACCOUNT_UPDATED")).Show();
                    Account = account;
                    fComponent.UpdateAccount(account);        
                }
                break;
            }
        }

        public override void  CommandFired(SmartCommand command, SmartCommandEventArgs e)
		{
			// The base class handles the command first. If it marks the event handled, this view
			// does nothing more.
			base.CommandFired(command, e);

			if (e.Handled)
				return ;

			if (object.ReferenceEquals(command, fCmdAdd))
			{
				
				// While offline, only the online-only dialog is shown and no request is sent.
				if (!MoApp.INST.Communicator.IsOnline)
					MoApp.INST.PopOnlineOnlyFeatureDlg();
				else if (ValiateField())
				{
					IsDirty = false;
                    // Simple mode sends just the address and password. Otherwise every field is
                    // sent, and combo index 1 becomes ServerType 2.
                    if (IsSimpleNewAccount)
                        fComponent.RequestAddAccount(new EmailAccount(fTextBoxMailAddr.Text, fTextBoxPwd.Text));
                    else
					    fComponent.RequestAddAccount(new EmailAccount(fTextBoxMailAddr.Text, fTextBoxUserName.Text, fTextBoxPwd.Text, fTextBoxServerAddr.Text, (ServerType) fComboBoxServerType.SelectedIdx + 1));
				}
				// The event is marked handled even when the user was offline or validation failed,
				// so no later handler acts on it.
				e.Handled = true;
			}
			else if (object.ReferenceEquals(command, fCmdUpate))
			{				
				if (!MoApp.INST.Communicator.IsOnline)
					MoApp.INST.PopOnlineOnlyFeatureDlg();
				else if (ValiateField())
				{
					IsDirty = false;
					// The field values are written straight into the held account object before it
					// is sent. That object therefore shows the edits even if the server later
					// rejects them.
					fAccount.EmailAddr = fTextBoxMailAddr.Text;
					fAccount.UserName = fTextBoxUserName.Text;
					fAccount.Password = fTextBoxPwd.Text;
					fAccount.ServerAddr = fTextBoxServerAddr.Text;
					fAccount.ServerType = (ServerType) fComboBoxServerType.SelectedIdx + 1;
					
					fComponent.RequestUpdateAccount(fAccount);
				}
				e.Handled = true;
			}
            else if (object.ReferenceEquals(command, fCmdLessSetting))
            {
                // Less hides the advanced widgets and more shows them. Each also flips the menu
                // through AdjustWidgetForNewAccnt.
                AdjustWidgetForNewAccnt(false);
				e.Handled = true;
            }
            else if (object.ReferenceEquals(command, fCmdMoreSetting))
            {
                AdjustWidgetForNewAccnt(true);
				e.Handled = true;
            }
			
		}

        protected override void InitializeComponents()
        {
            // Creates each label and input and adds it to the view, then lays them all out once at
            // the end.
            fLabelStatus = new SmartLabel();
            fLabelStatus.Font = SmartCanvas.BoldFont;
            Add(fLabelStatus);

            fLabelType = new SmartLabel();
            fLabelType.Font = SmartCanvas.BoldFont;
            fLabelType.Text = StringResources.INSTANCE.Get("SERVER_TYPE");
            Add(fLabelType);

            fComboBoxServerType = new SmartComboBox();
            fComboBoxServerType.Font = SmartCanvas.Font;
            fComboBoxServerType.AddItems(Constants.SERVER_TYPE_TEXT);
            Add(fComboBoxServerType);

            fLabelMailAddr = new SmartLabel();
            fLabelMailAddr.Font = SmartCanvas.BoldFont;
            fLabelMailAddr.Text = StringResources.INSTANCE.Get("EMAIL_ADDRESS");
            Add(fLabelMailAddr);

            fTextBoxMailAddr = new SmartNormalTextBox();
            fTextBoxMailAddr.Font = SmartCanvas.Font;
            fTextBoxMailAddr.InputMode = InputMode.SPELL;
            Add(fTextBoxMailAddr); 

            fLabelServerAddr = new SmartLabel();
            fLabelServerAddr.Font = SmartCanvas.BoldFont;
            fLabelServerAddr.Text = StringResources.INSTANCE.Get("SERVER_ADDRESS");
            Add(fLabelServerAddr);

            fTextBoxServerAddr = new SmartNormalTextBox();
            fTextBoxServerAddr.Font = SmartCanvas.Font;
            fTextBoxServerAddr.InputMode = InputMode.SPELL;
            Add(fTextBoxServerAddr);

            fLabelUserName = new SmartLabel();
            fLabelUserName.Font = SmartCanvas.BoldFont;
            fLabelUserName.Text = StringResources.INSTANCE.Get("USERNAME");
            Add(fLabelUserName);

            fTextBoxUserName = new SmartNormalTextBox();
            fTextBoxUserName.Font = SmartCanvas.Font;
            fTextBoxUserName.InputMode = InputMode.SPELL;
            Add(fTextBoxUserName);

            fLabelPwd = new SmartLabel();
            fLabelPwd.Font = SmartCanvas.BoldFont;
            fLabelPwd.Text = StringResources.INSTANCE.Get("PASSWORD");
            Add(fLabelPwd);

            fTextBoxPwd = new SmartNormalTextBox(true);
            fTextBoxPwd.Font = SmartCanvas.Font;
            fTextBoxPwd.InputMode = InputMode.SPELL;
            Add(fTextBoxPwd);

            LayoutWidget();
        }

        private void AdjustWidgetForNewAccnt( Boolean isVisible )
        {
            // The flag and menu are updated before the thread check. An off-thread call therefore
            // does this twice: once here and once again when the task runs on the renderer thread.
            bShowLessSetting = isVisible;
            UpdateMenu();
            if(InvokeNeeded)
            {
                Renderer.Invoke(new AdjustWidgetTask(this,isVisible).TaskEventHandler);
            }
            else
            {
                fLabelStatus.Visible = isVisible;
                fLabelServerAddr.Visible = isVisible;
                fTextBoxServerAddr.Visible = isVisible;
                fLabelType.Visible = isVisible;
                fComboBoxServerType.Visible = isVisible;
                fLabelUserName.Visible = isVisible;
                fTextBoxUserName.Visible = isVisible;

                // The address and password widgets stay visible in both modes, since simple mode
                // still needs them.
                fLabelMailAddr.Visible = true;
                fTextBoxMailAddr.Visible = true;
                fLabelPwd.Visible = true;
                fTextBoxPwd.Visible = true;

                // Clearing RegionUpdated before LayoutWidget makes the layout take in the
                // visibility changes just made.
                RegionUpdated = false;
                LayoutWidget();
            }
        }
        
        /// <summary>
        /// Carries the visibility argument so AdjustWidgetForNewAccnt can be called again through
        /// an EventHandler on the renderer thread.
        /// </summary>
        private class AdjustWidgetTask
        {
            private  Boolean fIsVisible;
            private EmailAccountEditorView fAccEditor;
            public  AdjustWidgetTask( EmailAccountEditorView accEditor, Boolean isVisible)
            {
                fAccEditor = accEditor;
                fIsVisible = isVisible;
                TaskEventHandler = new EventHandler( TaskFunc );
            }

            internal readonly EventHandler TaskEventHandler;
		
            private void TaskFunc(object sender, EventArgs args)
            {
                fAccEditor.AdjustWidgetForNewAccnt(fIsVisible);
            }
        }
        
        /// <summary>
        /// Carries the packet so ProcessPacket can be called again on the renderer thread through
        /// Renderer.Invoke.
        /// </summary>
        private class ProcessPacketTask
        {
            internal readonly EventHandler TaskEventHandler;
            
            private EmailPacket fPacket;
            private EmailAccountEditorView fAccEditor;

            public ProcessPacketTask(EmailAccountEditorView accEditor,EmailPacket packet)
            {
                fAccEditor = accEditor;
                fPacket = packet;
                TaskEventHandler = new EventHandler(TaskFunc);
            }
            
            private void TaskFunc(object sender, EventArgs args)
            {
                fAccEditor.ProcessPacket(fPacket);
            }
        }

        /// <summary>
        /// The fields are checked in order, and only the first missing one is reported, with false
        /// returned. In advanced mode, with both user name and password empty, only the user name
        /// prompt appears. Simple mode checks just the address and password.
        /// </summary>
        private Boolean ValiateField()
        {
            Boolean bRet = false;

            if ( IsSimpleNewAccount)
            {
                if (AbstractStringResources.IsEmptyString(fTextBoxMailAddr.Text))
                    SmartMsgBox.Info(StringResources.INSTANCE.Get("PLEASE_INPUT_EMAIL_ADDRESS")).Show();
                else if (AbstractStringResources.IsEmptyString(fTextBoxPwd.Text))
                    SmartMsgBox.Info(StringResources.INSTANCE.Get("PLEASE_INPUT_PASSWORD")).Show();
                else
                    bRet = true;
            }
            else
            {
                if (AbstractStringResources.IsEmptyString(fTextBoxMailAddr.Text))
                    SmartMsgBox.Info(StringResources.INSTANCE.Get("PLEASE_INPUT_EMAIL_ADDRESS")).Show();
                else if (AbstractStringResources.IsEmptyString(fTextBoxUserName.Text))
                    SmartMsgBox.Info(StringResources.INSTANCE.Get("PLEASE_INPUT_USERNAME")).Show();
                else if (AbstractStringResources.IsEmptyString(fTextBoxPwd.Text))
                    SmartMsgBox.Info(StringResources.INSTANCE.Get("PLEASE_INPUT_PASSWORD")).Show();
                else if (AbstractStringResources.IsEmptyString(fTextBoxServerAddr.Text))
                    SmartMsgBox.Info(StringResources.INSTANCE.Get("PLEASE_INPUT_SERVER_ADDRESS")).Show();
                else
                    bRet = true;
            }

            return bRet;
        }

        private  Boolean IsSimpleNewAccount
        {
            // Simple add mode means no account is held and the status label is hidden. The
            // less/more toggle controls that label along with the other advanced widgets.
            get { return ( IsNewAccount && !fLabelStatus.Visible ); }
        }

        private Boolean IsNewAccount
        {
            get
            {
                return fAccount == null;
            }
        }

        /// <summary>
        /// Nothing happens on confirm: ShowConfirm is false and ConfirmCmdText is empty. Adding and
        /// updating go only through the menu commands.
        /// </summary>
        protected override  void OnConfirmed()
        {
        }

        protected override  String ConfirmCmdText
        {
            get{return "";}
        }

        protected override  Boolean ShowConfirm
        {
            get{return false;}
        }
	}
}
