/*
 * Shows the verification code image the server sends for an account whose login needs one, and
 * sends back what the user reads there (CONTINUE_LOGIN_WITH_VCODE); the login answer follows as
 * usual. "Refresh" asks for a new image; cancelling gives the login up.
 */
using System.Collections;
using System.Drawing;

using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Chat
{
    public class ChatVerificationCodeView : BaseSmartEditorView
    {
        private Component fComponent;
        private ChatAccount fAccount;
        private bool fNeedToShow;
        private bool fSent;

        private SmartPictureBox fCodeImage;
        private SmartTextBox fCodeBox;
        private SmartCommand fCmdRefresh;

        public ChatVerificationCodeView(Component component)
            : base(StringResources.INST.Get("VERIFICATION_CODE"))
        {
            fComponent = component;
            fCmdRefresh = new SmartCommand(StringResources.INST.Get("REFRESH"));
            fCmdRefresh.Listener = this;
        }

        public ChatAccount ChatAccount
        {
            get { return fAccount; }
            set { fAccount = value; }
        }

        public bool NeedToShow
        {
            get { return fNeedToShow; }
            set { fNeedToShow = value; }
        }

        // the image, on the network thread
        public void SetVCode(Image image)
        {
            fCodeImage.Image = image;
            Invalidate();
        }

        protected override void InitializeComponents()
        {
            SmartLabel label = new SmartLabel();
            label.Font = BoldFont;
            label.Text = StringResources.INST.Get("INPUT_VERIFICATION_CODE");
            Add(label);
            fCodeImage = new SmartPictureBox();
            fCodeImage.Height = 40;
            Add(fCodeImage);
            fCodeBox = new SmartNormalTextBox();
            fCodeBox.Font = Font;
            Add(fCodeBox);

            LayoutWidget();
        }

        protected internal override void OnShown()
        {
            base.OnShown();
            fNeedToShow = false;
            fSent = false;
            fCodeBox.Text = "";
            fCodeImage.Image = null;
            IsDirty = false;
            fComponent.RequestGetVerCode(fAccount, VerCodeNeedRefreshType.NO_NEED_REFRESH);
            fCodeBox.Focus();
        }

        protected override void ContributeMenuCmd(ArrayList cmds)
        {
            base.ContributeMenuCmd(cmds);
            cmds.Add(fCmdRefresh);
        }

        public override void CommandFired(SmartCommand command, SmartCommandEventArgs e)
        {
            base.CommandFired(command, e);
            if (e.Handled) return;
            if (command == fCmdRefresh)
            {
                fComponent.RequestGetVerCode(fAccount, VerCodeNeedRefreshType.NEED_REFRESH);
                e.Handled = true;
            }
        }

        protected override void OnConfirmed()
        {
            if (fCodeBox.Text.Trim().Length == 0) return;
            fSent = true;
            fComponent.RequestContinueLoginWithVCode(fAccount, fCodeBox.Text.Trim());
            CanCloseEditor = true;
            SwitchBack();
        }

        protected override void OnCancelled()
        {
            if (!fSent && fAccount != null && fAccount.IsLoggingin)
                fComponent.ChangeAccountPresence(fAccount, ContactPresence.OFFLINE);
        }

        protected override bool ShowHeader
        {
            get { return true; }
        }
    }
}
