using Brinora.Telvonex.Native;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Core.UI
{
    public class TopupSettingEditor : BaseSmartEditorView
    {
        private MoApp fMoApp;
        private bool fShowMainViewAfterClose;

        private SmartLabel fLabelUserName;
        private SmartNormalTextBox fTextBoxUserName;
        private SmartLabel fLabelPin;
        private SmartNormalTextBox fTextBoxPin;

        public TopupSettingEditor(MoApp moApp)
            : base(StringResources.INST.Get("TOPUP"))
        {
            fMoApp = moApp;
        }

        public void ShowWithOption(bool showMainViewAfterClose)
        {
            fShowMainViewAfterClose = showMainViewAfterClose;
            Show();
        }

        protected override void InitializeComponents()
        {
            fLabelUserName = new SmartLabel();
            fLabelUserName.Font = SmartCanvas.BoldFont;
            fLabelUserName.Text = StringResources.INST.Get("USERNAME");
            Add(fLabelUserName);

            fTextBoxUserName = new SmartNormalTextBox();
            fTextBoxUserName.Font = SmartCanvas.Font;
            fTextBoxUserName.Text = "";
            fTextBoxUserName.InputMode = InputMode.SPELL;
            Add(fTextBoxUserName);

            fLabelPin = new SmartLabel();
            fLabelPin.Font = SmartCanvas.BoldFont;
            fLabelPin.Text = StringResources.INST.Get("PIN");
            Add(fLabelPin);

            fTextBoxPin = new SmartNormalTextBox();
            fTextBoxPin.Font = SmartCanvas.Font;
            fTextBoxPin.Text = "";
            fTextBoxPin.InputMode = InputMode.NUMBERS;
            Add(fTextBoxPin);

            LayoutWidget();
        }

        protected internal override void OnShown()
        {
            base.OnShown();
            fTextBoxUserName.Text = fMoApp.Setting.ShortUserID;
            fTextBoxPin.Text = "";
            IsDirty = false;
            fTextBoxPin.Focus();
        }

        protected override void OnConfirmed()
        {
            if (AbstractStringResources.IsEmptyString(fTextBoxUserName.Text.Trim()) || AbstractStringResources.IsEmptyString(fTextBoxPin.Text.Trim()))
            {
                SmartMsgBox.Error(StringResources.INST.Get("PLEASE_INPUT_USERNAME_AND_PIN")).Show();
            }
            else
            {
                IsDirty = false;
                CanCloseEditor = true;
                SwitchBack();
                string user = fTextBoxUserName.Text.Trim();
                if (user.IndexOf('@') < 0)
                    user += fMoApp.Setting.UserNamePosfix; // the account's full ID, as Setting.UserID builds it
                fMoApp.Topup(user, fTextBoxPin.Text.Trim());
            }
        }

        protected override void OnCancelled()
        {
            if (fShowMainViewAfterClose)
                Renderer.SwitchToHome();
        }

        protected override bool ShowHeader
        {
            get { return true; }
        }
    }
}
