/*
 * Editor of the e-mail settings: the maximum number of mails kept on the phone.
 */
using System;

using Brinora.Telvonex.Core;
using Brinora.Telvonex.Native;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Email
{
    public class EmailSettingEditorView : BaseSmartEditorView
    {
        private SmartLabel fLabelMaxNumOfEmails;
        private SmartTextBox fTextBoxMaxNumOfEmails;
        private Component fComponent;

        public EmailSettingEditorView(Component component)
            : base(StringResources.INSTANCE.Get("EMAIL_SETTINGS"))
        {
            fComponent = component;
        }

        protected override void InitializeComponents()
        {
            fLabelMaxNumOfEmails = new SmartLabel();
            fLabelMaxNumOfEmails.Font = SmartCanvas.BoldFont;
            fLabelMaxNumOfEmails.Text = StringResources.INSTANCE.Get("MAX_EMAIL_COUNT");
            Add(fLabelMaxNumOfEmails);

            fTextBoxMaxNumOfEmails = new SmartNormalTextBox();
            fTextBoxMaxNumOfEmails.Font = SmartCanvas.Font;
            fTextBoxMaxNumOfEmails.DigitOnly = true;
            fTextBoxMaxNumOfEmails.InputMode = InputMode.NUMBERS;
            Add(fTextBoxMaxNumOfEmails);
            LayoutWidget();
        }

        protected internal override void OnShown()
        {
            base.OnShown();
            MoApp.INST.ComponentManager.AcitveComponent = fComponent;
            fTextBoxMaxNumOfEmails.Text = fComponent.MaxNumOfEmails.ToString();
            fTextBoxMaxNumOfEmails.Focus();
            IsDirty = false;
        }

        protected override void OnConfirmed()
        {
            int maxEmails;
            if (!Int32.TryParse(fTextBoxMaxNumOfEmails.Text, out maxEmails))
                SmartMsgBox.Error(string.Format(StringResources.INSTANCE.Get("NUMERIC_ONLY"), StringResources.INSTANCE.Get("MAX_EMAIL_COUNT"))).Show();
            else if (maxEmails < Constants.MIN_NUMBER_OF_EMAIL)
                SmartMsgBox.Error(string.Format(StringResources.INSTANCE.Get("MIN_EMAIL_COUNT"), Constants.MIN_NUMBER_OF_EMAIL)).Show();
            else
            {
                IsDirty = false;
                fComponent.MaxNumOfEmails = maxEmails;
                SwitchBack();
            }
        }

        protected override bool ShowHeader
        {
            get { return true; }
        }
    }
}
