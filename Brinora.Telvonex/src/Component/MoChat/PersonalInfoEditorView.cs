/*
 * An editor for the user's own profile: nick, name, email, phone, homepage, gender, birthday and
 * picture. PreShown loads the picture from the file named in the component's settings, and OnShown
 * then fills the fields from the component's MyContact and clears IsDirty. OnConfirmed checks the
 * email, writes the fields back to the contact and sends it with SendUpdateMyUIR. A picture is
 * taken with the camera dialog and uploaded as soon as it is captured, apart from Save. It can
 * also be removed from the menu.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.WindowsMobile.Forms;

using Brinora.Telvonex;
using Brinora.Telvonex.Util;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Net;
using Brinora.Telvonex.Native;

namespace Brinora.Telvonex.Component.MoChat
{
	public class PersonalInfoEditorView : BaseSmartEditorView
	{
		private SmartTextBox fTxtBoxNick;
		private SmartTextBox fTxtBoxName;
		private SmartTextBox fTxtBoxEmail;
		private SmartTextBox fTxtBoxPhone;
		private SmartTextBox fTxtBoxHomepage;
		private SmartComboBox fCbBoxGender;
    private SmartDateControl fDateCtrlBDay;
    private SmartImageButton fImgButtonMyPict;

    private SmartCommand fCmdChangeMyPicture;
    private SmartCommand fCmdRemovePicture;

		private MoChatComponent fComponent;

    /// <summary>
    /// Both commands are built once and reach CommandFired through their Listener;
    /// ContributeMenuCmd decides on each call which of them to show.
    /// </summary>
    public PersonalInfoEditorView(MoChatComponent component) : base(StringResources.INST.Get("PER_INFO"), (Image)ImageResources.INST.Get("HOME"))
     {
       fComponent = component;
       fCmdChangeMyPicture = new SmartCommand(StringResources.INST.Get("CHANGE_MY_PICTURE"));
       fCmdChangeMyPicture.Listener = this;
       fCmdRemovePicture = new SmartCommand(StringResources.INST.Get("REMOVE_PICTURE"));
       fCmdRemovePicture.Listener = this;
    }

    protected override void InitializeComponents() {
			SmartLabel label = new SmartLabel();
			label.Font = BoldFont;
			label.Text = StringResources.INST.Get("NICK");
			Add(label);
			fTxtBoxNick = new SmartNormalTextBox();
			fTxtBoxNick.Font = Font;
			Add(fTxtBoxNick);

			label = new SmartLabel();
			label.Font = BoldFont;
			label.Text = StringResources.INST.Get("NAME");
			Add(label);
			fTxtBoxName = new SmartNormalTextBox();
			fTxtBoxName.Font = Font;
			Add(fTxtBoxName);

			label = new SmartLabel();
			label.Font = BoldFont;
			label.Text = StringResources.INST.Get("EMAIL");
			Add(label);
			fTxtBoxEmail = new SmartNormalTextBox();
			fTxtBoxEmail.Font = Font;
			Add(fTxtBoxEmail);
			
			label = new SmartLabel();
			label.Font = BoldFont;
			label.Text = StringResources.INST.Get("PHONE");
			Add(label);
			fTxtBoxPhone = new SmartNormalTextBox();
			fTxtBoxPhone.Font = Font;
			fTxtBoxPhone.InputMode = InputMode.NUMBERS;
			Add(fTxtBoxPhone);

			label = new SmartLabel();
			label.Font = BoldFont;
			label.Text = StringResources.INST.Get("HOMEPAGE");
			Add(label);
			fTxtBoxHomepage = new SmartNormalTextBox();
			fTxtBoxHomepage.Font = Font;
			Add(fTxtBoxHomepage);

			label = new SmartLabel();
			label.Font = BoldFont;
			label.Text = StringResources.INST.Get("GENDER");
			Add(label);
			fCbBoxGender = new SmartComboBox();
			fCbBoxGender.Font = Font;
			// Item order matters: OnShown and OnConfirmed cast between the selected index and
			// Gender, so positions 0, 1 and 2 must equal the numeric Gender values for unknown,
			// female and male.
			fCbBoxGender.AddItem(StringResources.INST.Get("UNKNOWN"));
			fCbBoxGender.AddItem(StringResources.INST.Get("FEMALE"));
			fCbBoxGender.AddItem(StringResources.INST.Get("MALE"));
			Add(fCbBoxGender);

			label = new SmartLabel();
			label.Font = BoldFont;
			label.Text = StringResources.INST.Get("BDAY");
			Add(label);
			fDateCtrlBDay = new SmartDateControl();
			fDateCtrlBDay.Font = Font;
			Add(fDateCtrlBDay);

      label = new SmartLabel();
			label.Font = BoldFont;
			label.Text = StringResources.INST.Get("MY_PICTURE");
			Add(label);
      fImgButtonMyPict = new SmartImageButton(ImageResources.INST.Get("SET_MY_PICTURE"));
      // Pressing Enter on the button and clicking it both start the camera capture.
      fImgButtonMyPict.KeyDown += new KeyEventHandler(MyPict_KeyDown);
      fImgButtonMyPict.Clicked += new EventHandler(MyPict_Clicked);
      fImgButtonMyPict.Align = HAlign.CENTER;
      Add(fImgButtonMyPict);

      LayoutWidget();
		}

    private void MyPict_KeyDown(object sender, KeyEventArgs e)
    {
      if ( e.KeyCode == Keys.Return )
      {
        SetMyPicture();
      }
    }
    private void MyPict_Clicked(object sender, EventArgs e)
    {
      SetMyPicture();
    }

    private void SetMyPicture()
    {
      try
      {
        using ( CameraCaptureDialog dlg = new CameraCaptureDialog() )
        {
        dlg.Owner = null;
        dlg.InitialDirectory = "\\Program Files\\telvonex\\";
        dlg.DefaultFileName = "Telvonex_myPict.jpg";
        dlg.Title = "Captured by Telvonex";
        dlg.Resolution = new System.Drawing.Size(160, 120);
        dlg.Mode = CameraCaptureMode.Still;
        if ( dlg.ShowDialog() == DialogResult.OK )
        {
          // The file name is saved in settings before the image is read, so it is stored even if
          // ReadImageData returns null.
          fComponent.Setting.MyPictFilename = dlg.FileName;
          byte[] buf = IOUtils.ReadImageData(dlg.FileName);
          if ( buf != null )
          {
            // The upload starts as soon as a readable picture is captured, whether or not the
            // profile is later saved.
            fComponent.RequestUploadPicture(buf, null);
            MemoryStream ms = new MemoryStream(buf);
            fImgButtonMyPict.Image = new Bitmap(ms);
            LayoutWidget();
          }
        }
        }
        // The menu is rebuilt so that Remove Picture appears once the saved picture file can be
        // read.
        UpdateMenu();
      }
      catch ( Exception ) // no camera!!
      {
        // Any exception from the dialog, the file read, the upload or the bitmap step ends here
        // and shows the camera message.
        SmartMsgBox.Info(StringResources.INST.Get("CAN_NOT_ACCESS_THE_CAMERA")).Show();
      }
    }

    private void RemovePicture()
    {
      // Clearing the file name makes PreShown and ContributeMenuCmd find no picture; only the
      // local setting and the button image change here.
      fComponent.Setting.MyPictFilename = "";
      fImgButtonMyPict.Image = ImageResources.INST.Get("SET_MY_PICTURE");
      LayoutWidget();
      UpdateMenu();
    }

    protected internal override void OnShown()
		{
			base.OnShown();
			MoContact contact = fComponent.MyContact;
			if ( contact != null ) 
			{
				fTxtBoxNick.Text = contact.Nick;
				fTxtBoxName.Text = contact.FullName;
				fTxtBoxPhone.Text = contact.Phone;
				fTxtBoxEmail.Text = contact.Email;
				fTxtBoxHomepage.Text = contact.HomePage;
				fCbBoxGender.SelectedIdx = (byte) contact.Gender;
			    try 
				{
				    // If the stored birthday does not parse, the picker shows today's date
				    // instead.
				    fDateCtrlBDay.Value = DateTime.Parse(contact.Birthday);
				} 
				catch ( Exception ) 
				{
				    fDateCtrlBDay.Value = DateTime.Today;
				}
			}
			fTxtBoxNick.Focus();
			// Cleared after the fields are filled, so the loaded values do not count as unsaved
			// edits.
			IsDirty = false;
		}

    protected internal override void PreShown(SmartCanvas canvasToHide)
    {
      // Runs before OnShown; when the picture file is missing or cannot be read, the placeholder
      // image is shown.
      Image image = IOUtils.ReadImage(fComponent.Setting.MyPictFilename);
      if ( image != null )
        fImgButtonMyPict.Image = image;
      else
        fImgButtonMyPict.Image = ImageResources.INST.Get("SET_MY_PICTURE");
		LayoutWidget();
      base.PreShown(canvasToHide);
    }

		protected internal override void OnHidden()
		{
			base.OnHidden();
			fDateCtrlBDay.HidePicker();
		}

		protected override void OnConfirmed()
		{
			// An empty email is accepted; a non-empty one must pass EmailUtils.IsValidEmail, or
			// the error is shown and the editor stays open.
			if ( !AbstractStringResources.IsEmptyString(fTxtBoxEmail.Text) && !EmailUtils.IsValidEmail(fTxtBoxEmail.Text) ) 
			{
				SmartMsgBox.Error(StringResources.INST.Get("INVALID_EMAIL_ADDR")).Show();
			} 
			else 
			{
				MoContact contact = fComponent.MyContact;
				// With no contact, confirming does nothing and the editor stays open.
				if ( contact == null )
					return;
				contact.Nick = fTxtBoxNick.Text;
				contact.FullName = fTxtBoxName.Text;
				contact.Phone = fTxtBoxPhone.Text;
				contact.Email = fTxtBoxEmail.Text;
				contact.HomePage = fTxtBoxHomepage.Text;
				contact.Gender = (Gender) (byte) fCbBoxGender.SelectedIdx;
				// Stored as a short date string, which OnShown parses back with DateTime.Parse.
				contact.Birthday = fDateCtrlBDay.Value.ToShortDateString();
				fComponent.MyContact = contact;
				IsDirty = false;
				fComponent.SendUpdateMyUIR(contact);
				SwitchBack();
			}
		}

		protected override bool ShowHeader
		{
			get { return true; }
		}

		protected override String ConfirmCmdText
		{
			get { return StringResources.INST.Get("SAVE"); }
		}

    protected override void ContributeMenuCmd(ArrayList cmds)
    {
      cmds.Add(fCmdChangeMyPicture);
      // The picture is opened only to test that it can be read, then disposed at once; Remove
      // Picture is offered only when the read succeeds.
      Image pict = IOUtils.ReadImage(fComponent.Setting.MyPictFilename);
      if ( pict != null )
      {
        pict.Dispose();
        cmds.Add(fCmdRemovePicture);
      }
      base.ContributeMenuCmd(cmds);
    }

    public override void CommandFired(SmartCommand command, SmartCommandEventArgs e)
    {
      // The base class handles its own commands first, and only commands it leaves unhandled reach
      // the picture actions.
      base.CommandFired(command, e);
      if ( e.Handled )
      {
        return;
      }
      if ( command == fCmdChangeMyPicture )
        SetMyPicture();
      else if ( command == fCmdRemovePicture )
        RemovePicture();
    }
	}
}
