/*
 * Adds a third-party chat account, or changes the password of one: the network, the ID and the
 * password go to the server, which checks them there (REGISTER_ACCOUNT). Only its SUCCEED answer
 * stores the account; any other answer keeps the editor open with an error.
 */
using System;

using Brinora.Telvonex.Core;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Chat
{
    public class ChatAccntEditorView : BaseSmartEditorView
    {
        private static readonly AccountType[] TYPES = { AccountType.MSN, AccountType.GTALK, AccountType.YAHOO, AccountType.QQ, AccountType.JABBER };

        private Component fComponent;
        private ChatAccount fAccntToEdit;
        private ChatAccount fPending;

        private SmartComboBox fTypeBox;
        private SmartTextBox fIDBox;
        private SmartTextBox fPwdBox;

        public ChatAccntEditorView(Component component)
            : base(StringResources.INST.Get("ADD_ACCOUNT"))
        {
            fComponent = component;
        }

        public ChatAccount AccntToEdit
        {
            set
            {
                fAccntToEdit = value;
                Title = StringResources.INST.Get(value == null ? "ADD_ACCOUNT" : "EDIT_ACCOUNT");
                fTypeBox.SelectedIdx = value == null ? 0 : Math.Max(0, Array.IndexOf(TYPES, value.Type));
                fIDBox.Text = value == null ? "" : value.ID;
                fPwdBox.Text = "";
                fTypeBox.Enabled = value == null;
                fIDBox.Enabled = value == null;
                IsDirty = false;
            }
        }

        protected override void InitializeComponents()
        {
            SmartLabel label = new SmartLabel();
            label.Font = BoldFont;
            label.Text = StringResources.INST.Get("ACCOUNT_TYPE");
            Add(label);
            fTypeBox = new SmartComboBox();
            fTypeBox.Font = Font;
            foreach (AccountType type in TYPES) fTypeBox.AddItem(type.ToString());
            fTypeBox.SelectedIdx = 0;
            Add(fTypeBox);

            label = new SmartLabel();
            label.Font = BoldFont;
            label.Text = StringResources.INST.Get("ACCOUNT_ID");
            Add(label);
            fIDBox = new SmartNormalTextBox();
            fIDBox.Font = Font;
            Add(fIDBox);

            label = new SmartLabel();
            label.Font = BoldFont;
            label.Text = StringResources.INST.Get("PASSWORD");
            Add(label);
            fPwdBox = new SmartNormalTextBox(true);
            fPwdBox.Font = Font;
            Add(fPwdBox);

            LayoutWidget();
        }

        protected override void OnConfirmed()
        {
            string id = fIDBox.Text.Trim();
            ChatAccount accnt = new ChatAccount(TYPES[fTypeBox.SelectedIdx], id, fPwdBox.Text);
            if (id.Length == 0 || fPwdBox.Text.Length == 0)
            {
                SmartMsgBox.Error(StringResources.INST.Get("ACCNT_ID_PWD_REQUIRED")).Show();
            }
            else if (fAccntToEdit == null && fComponent.HasAccnt(accnt))
            {
                SmartMsgBox.Error(StringResources.INST.Get("ACCNT_EXISTS")).Show();
            }
            else
            {
                fPending = accnt;
                fComponent.RequestRegisterAccnt(accnt);
            }
        }

        // the REGISTER_ACCOUNT answer, on the network thread
        public void DoProcessPacket(ChatPacket packet)
        {
            ChatAccount accnt = fPending;
            fPending = null;
            if (accnt == null || packet.Content.Count == 0) return;
            switch ((RegAccntResult)packet.Content[0])
            {
                case RegAccntResult.SUCCEED:
                    if (fAccntToEdit != null) fComponent.RemoveContactForAccnt(fAccntToEdit);
                    fComponent.UpdateAccnt(accnt);
                    CanCloseEditor = true;
                    // leaving the view belongs to the UI thread
                    MoApp.INST.UIInvoke(new EventHandler(OnRegistered));
                    break;
                case RegAccntResult.PWD_INVALID:
                    SmartMsgBox.Error(StringResources.INST.Get("CHAT_PWD_INVALID")).Show();
                    break;
                case RegAccntResult.NO_MORE_ACCNT:
                    SmartMsgBox.Error(StringResources.INST.Get("NO_MORE_ACCNT")).Show();
                    break;
                default:
                    SmartMsgBox.Error(StringResources.INST.Get("UNKNOWN_ERROR")).Show();
                    break;
            }
        }

        private void OnRegistered(object sender, EventArgs e)
        {
            SwitchBack();
        }

        protected internal override void OnShown()
        {
            base.OnShown();
            (fAccntToEdit == null ? fIDBox : fPwdBox).Focus();
        }

        protected override bool ShowHeader
        {
            get { return true; }
        }
    }
}
