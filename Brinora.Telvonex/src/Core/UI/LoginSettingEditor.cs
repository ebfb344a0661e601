using System;
using System.Drawing;
using System.Windows.Forms;

using Brinora.Telvonex.Logging;
using Brinora.Telvonex.Native;
using Brinora.Telvonex.Net;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Core.UI
{
    public class LoginSettingEditor : BaseSmartEditorView
    {
        private MoApp fMoApp;

        private SmartCheckBox fChkBoxVip;
        private SmartLabel fLabelUserName;
        private SmartNormalTextBox fTextBoxUserName;
        private SmartLabel fLabelPwd;
        private SmartNormalTextBox fTextBoxPwd;
        private SmartCheckBox fChkBoxAutoLogin;
        private SmartLabel fLblConnectionType;
        private SmartComboBox fCbBoxConnectionType;

        private SmartLabel fLabelShowPostfig;

        public LoginSettingEditor(MoApp moApp)
            : base(StringResources.INST.Get("LOGIN"))
        {
            fMoApp = moApp;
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

            if (MoApp.INST.Setting.IsShowPartner
                && !AbstractStringResources.IsEmptyString(MoApp.INST.Setting.UserNamePosfix)
                && !MoApp.INST.Setting.UserNamePosfix.Equals("@telvonex.example"))
            {
                fLabelShowPostfig = new SmartLabel();
                fLabelShowPostfig.Font = SmartCanvas.Font;
                fLabelShowPostfig.Text = MoApp.INST.Setting.UserNamePosfix;
                Add(fLabelShowPostfig);
            }


            fLabelPwd = new SmartLabel();
            fLabelPwd.Font = SmartCanvas.BoldFont;
            fLabelPwd.Text = StringResources.INST.Get("PASSWORD");
            Add(fLabelPwd);

            fTextBoxPwd = new SmartNormalTextBox(true);
            fTextBoxPwd.Font = SmartCanvas.Font;
            fTextBoxPwd.Text = "";
            fTextBoxPwd.InputMode = InputMode.SPELL;
            Add(fTextBoxPwd);


            fChkBoxVip = new SmartCheckBox();
            fChkBoxVip.Font = SmartCanvas.Font;
            fChkBoxVip.Text = StringResources.INST.Get("VIP_LOGIN");

            fChkBoxAutoLogin = new SmartCheckBox();
            fChkBoxAutoLogin.Font = SmartCanvas.Font;
            fChkBoxAutoLogin.Text = StringResources.INST.Get("AUTO_LOGIN");
            Add(fChkBoxAutoLogin);

            SmartLineWidget aLineWidget = new SmartLineWidget(SmartDrawable.ColorScheme.LightShadow, 1);
            aLineWidget.Height = 3;
            Add(aLineWidget);

            fLblConnectionType = new SmartLabel();
            fLblConnectionType.Font = SmartCanvas.BoldFont;
            fLblConnectionType.Text = StringResources.INST.Get("CONNECTION_TYPE");
            Add(fLblConnectionType);

            fCbBoxConnectionType = new SmartComboBox();
            fCbBoxConnectionType.Font = SmartCanvas.Font;
            fCbBoxConnectionType.AddItem("Internet");
            fCbBoxConnectionType.AddItem("WAP");
            fCbBoxConnectionType.SelectedIdx = 0;
            Add(fCbBoxConnectionType);

            LayoutWidget();
        }

        protected internal override void OnShown()
        {
            base.OnShown();
            fTextBoxUserName.Text = fMoApp.Setting.DisplayName;
            fTextBoxPwd.Text = fMoApp.Setting.Password;
            fChkBoxAutoLogin.Checked = true;
            fChkBoxVip.Checked = fMoApp.Setting.VipLogin;
            fCbBoxConnectionType.SelectedItem = fMoApp.Setting.GetConnectionTypeFromReg();

            IsDirty = false;
            fTextBoxUserName.Focus();
        }

        protected override void OnConfirmed()
        {
            if (AbstractStringResources.IsEmptyString(fTextBoxUserName.Text.Trim()) || AbstractStringResources.IsEmptyString(fTextBoxPwd.Text.Trim()))
            {
                SmartMsgBox aMsgBox = SmartMsgBox.Error(StringResources.INST.Get("PLEASE_INPUT_USERNAME_AND_PASSWORD"));
                aMsgBox.GotResult += new SmartMsgBoxEventHandler(OnMsgBoxGotResult);
                aMsgBox.Show();
            }
            else
            {
                IsDirty = false;
                CanCloseEditor = true;

                fMoApp.Setting.UserID = fTextBoxUserName.Text;
                fMoApp.Setting.Password = fTextBoxPwd.Text;
                fMoApp.Setting.UserVerified = false;
                fMoApp.Setting.AutoLogin = fChkBoxAutoLogin.Checked;
                fMoApp.Setting.VipLogin = fChkBoxVip.Checked;
                //for welcome page connection setting
                fMoApp.Setting.MoConnectionType = (String)fCbBoxConnectionType.SelectedItem;
                fMoApp.Setting.StoreConnectionTypeToReg((String)fCbBoxConnectionType.SelectedItem);


                fMoApp.Setting.SaveToRegistry();

                SwitchBack();

                if (!fMoApp.Setting.UserVerified)
                {
                    fMoApp.Login();
                }
            }
        }

        private void OnMsgBoxGotResult(SmartMsgBox msgBox)
        {
            if (fTextBoxUserName != null)
                fTextBoxUserName.Focus();
        }

        protected override void OnCancelled()
        {
            fMoApp.PopRegLoginDlg();
        }

        protected override bool ShowHeader
        {
            get
            {
                return true;
            }
        }
    }
}
