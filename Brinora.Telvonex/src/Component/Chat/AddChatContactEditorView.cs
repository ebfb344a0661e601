/*
 * Adds a contact to a third-party chat account by its ID (ADD_CONTACT); an ID already in the
 * account's list is refused.
 */
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Chat
{
    public class AddChatContactEditorView : BaseSmartEditorView
    {
        private Component fComponent;
        private ChatAccount fAccount;
        private SmartTextBox fIDBox;

        public AddChatContactEditorView(Component component)
            : base(StringResources.INST.Get("ADD_FRIEND"))
        {
            fComponent = component;
        }

        public ChatAccount AccountToAddTo
        {
            set
            {
                fAccount = value;
                fIDBox.Text = "";
                IsDirty = false;
            }
        }

        protected override string ConfirmCmdText
        {
            get { return StringResources.INST.Get("ADD"); }
        }

        protected override void InitializeComponents()
        {
            SmartLabel label = new SmartLabel();
            label.Font = BoldFont;
            label.Text = StringResources.INST.Get("CONTACT_ID");
            Add(label);
            fIDBox = new SmartNormalTextBox();
            fIDBox.Font = Font;
            Add(fIDBox);

            LayoutWidget();
        }

        protected override void OnConfirmed()
        {
            string id = fIDBox.Text.Trim();
            ChatContact contact = new ChatContact(fAccount.Type, id, fAccount.Key);
            if (id.Length == 0)
            {
                SmartMsgBox.Error(StringResources.INST.Get("CONTACT_ID_REQUIRED")).Show();
            }
            else if (fComponent.HasContact(contact))
            {
                SmartMsgBox.Error(StringResources.INST.Get("CONTACT_EXISTS")).Show();
            }
            else
            {
                fComponent.RequestAddContact(fAccount, contact);
                CanCloseEditor = true;
                SwitchBack();
            }
        }

        protected internal override void OnShown()
        {
            base.OnShown();
            fIDBox.Focus();
        }

        protected override bool ShowHeader
        {
            get { return true; }
        }
    }
}
