/*
 * Edits a local phone contact (a new one or one of the list): name, e-mail and the three phone
 * numbers. Confirming writes the fields back and saves the contact on the phone; a contact needs
 * a first or a last name.
 */
using Brinora.Telvonex.Native;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Contact
{
    public class LocalContactEditorView : BaseSmartEditorView
    {
        private Component fComponent;
        private LocalContact fContact;

        private SmartTextBox fFirstNameBox;
        private SmartTextBox fLastNameBox;
        private SmartTextBox fEmailBox;
        private SmartTextBox fMobileBox;
        private SmartTextBox fHomeBox;
        private SmartTextBox fOfficeBox;

        public LocalContactEditorView(Component component)
            : base(StringResources.INST.Get("CONTACT"), ImageResources.INST.Get("LOCAL"))
        {
            fComponent = component;
        }

        public LocalContact Contact
        {
            set
            {
                fContact = value;
                fFirstNameBox.Text = value.FirstName;
                fLastNameBox.Text = value.LastName;
                fEmailBox.Text = value.EmailAddress;
                fMobileBox.Text = value.MobileNumber;
                fHomeBox.Text = value.HomeNumber;
                fOfficeBox.Text = value.OfficeNumber;
                IsDirty = false;
            }
        }

        protected override void InitializeComponents()
        {
            fFirstNameBox = AddTextBox("FIRST_NAME", InputMode.SPELL);
            fLastNameBox = AddTextBox("LAST_NAME", InputMode.SPELL);
            fEmailBox = AddTextBox("EMAIL", InputMode.SPELL);
            fMobileBox = AddTextBox("MOBILE_NUMBER", InputMode.NUMBERS);
            fHomeBox = AddTextBox("HOME_NUMBER", InputMode.NUMBERS);
            fOfficeBox = AddTextBox("OFFICE_NUMBER", InputMode.NUMBERS);
            LayoutWidget();
        }

        private SmartTextBox AddTextBox(string labelKey, InputMode mode)
        {
            SmartLabel label = new SmartLabel();
            label.Font = BoldFont;
            label.Text = StringResources.INST.Get(labelKey);
            Add(label);
            SmartTextBox box = new SmartNormalTextBox();
            box.Font = Font;
            box.InputMode = mode;
            Add(box);
            return box;
        }

        protected override void OnConfirmed()
        {
            if (fFirstNameBox.Text.Trim().Length == 0 && fLastNameBox.Text.Trim().Length == 0)
            {
                SmartMsgBox.Error(StringResources.INST.Get("CONTACT_NAME_REQUIRED")).Show();
                return;
            }
            fContact.FirstName = fFirstNameBox.Text.Trim();
            fContact.LastName = fLastNameBox.Text.Trim();
            fContact.EmailAddress = fEmailBox.Text.Trim();
            fContact.MobileNumber = fMobileBox.Text.Trim();
            fContact.HomeNumber = fHomeBox.Text.Trim();
            fContact.OfficeNumber = fOfficeBox.Text.Trim();
            fComponent.AddOrUpdateContact(fContact);
            CanCloseEditor = true;
            SwitchBack();
        }

        protected internal override void OnShown()
        {
            base.OnShown();
            fFirstNameBox.Focus();
        }

        protected override bool ShowHeader
        {
            get { return true; }
        }
    }
}
