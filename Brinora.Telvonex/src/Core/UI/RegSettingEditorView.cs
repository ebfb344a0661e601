using System;

using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Core.UI
{
	public class RegSettingEditorView : BaseSmartEditorView
	{
		private MoApp fMoApp;
		private SmartLabel fLabelUserName;
		private SmartNormalTextBox fTextBoxUserName;
		private SmartLabel fLabelPwd;
		private SmartNormalTextBox fTextBoxPwd;
		private SmartLabel fLabelEmail;
		private SmartNormalTextBox fTextBoxEmail;
		private SmartLabel fLabelShowPostfig;
		public RegSettingEditorView(MoApp moApp):base(StringResources.INST.Get("REGISTRATION_SETTINGS")){
			this.fMoApp = moApp;
		}
		protected override void InitializeComponents()
		{
			fLabelUserName = new SmartLabel();
			fLabelUserName.Font = BoldFont;
			fLabelUserName.Text = StringResources.INST.Get("USERNAME");
			Add(fLabelUserName);
			
			fTextBoxUserName = new SmartNormalTextBox();
			fTextBoxUserName.Font = Font;
			fTextBoxUserName.Text = "";
			fTextBoxUserName.InputMode = Brinora.Telvonex.Native.InputMode.SPELL;
			Add(fTextBoxUserName);
				
			if(MoApp.INST.Setting.IsShowPartner && //only show userNamePostfix for non mogx servers 
				!Brinora.Telvonex.Resources.AbstractStringResources.IsEmptyString(MoApp.INST.Setting.UserNamePosfix)
				&& !MoApp.INST.Setting.UserNamePosfix.Equals("@chatservice.example"))
			{
				fLabelShowPostfig = new SmartLabel();
				fLabelShowPostfig.Font = Font;
				fLabelShowPostfig.Text = MoApp.INST.Setting.UserNamePosfix;
				Add(fLabelShowPostfig);
			}
				
				
			fLabelPwd = new SmartLabel();
			fLabelPwd.Font = BoldFont;
			fLabelPwd.Text = StringResources.INST.Get("PASSWORD");
			Add(fLabelPwd);
			
			fTextBoxPwd = new SmartNormalTextBox(true);
			fTextBoxPwd.Font = Font;
			fTextBoxPwd.Text = "";
			fTextBoxPwd.InputMode = Brinora.Telvonex.Native.InputMode.SPELL;
			Add(fTextBoxPwd);

			fLabelEmail = new SmartLabel();
			fLabelEmail.Font = BoldFont;
			fLabelEmail.Text = StringResources.INST.Get("EMAIL");
			Add(fLabelEmail);
			
			fTextBoxEmail = new SmartNormalTextBox();
			fTextBoxEmail.Font = Font;
			fTextBoxEmail.Text = "";
			fTextBoxEmail.InputMode = Brinora.Telvonex.Native.InputMode.SPELL;
			Add(fTextBoxEmail);
					
			LayoutWidget();
		}
		protected internal override void OnShown()
		{
			base.OnShown();
			
			fTextBoxUserName.Focus();
		}
		protected override void OnConfirmed()
		{
			string userName = fTextBoxUserName.Text.ToLower();
			string pwd = fTextBoxPwd.Text;
			string email = fTextBoxEmail.Text.ToLower();
			SmartMsgBox msgBox = null;
			
			if(Brinora.Telvonex.Resources.AbstractStringResources.IsEmptyString(userName) || Brinora.Telvonex.Resources.AbstractStringResources.IsEmptyString(pwd))
			{
				msgBox = SmartMsgBox.Error(StringResources.INST.Get("PLEASE_INPUT_USERNAME_AND_PASSWORD"));
				msgBox.GotResult += new SmartMsgBoxEventHandler(OnMsgBoxGotResult);
				msgBox.Show();
				return;
			}
			else if(Brinora.Telvonex.Resources.AbstractStringResources.IsEmptyString(email))
			{
				msgBox = SmartMsgBox.Error(StringResources.INST.Get("PLEASE_INPUT_EMAIL_ADDR"));
				msgBox.GotResult += new SmartMsgBoxEventHandler(OnMsgBoxGotResult);
				msgBox.Show();
				return;
			}
			else if(userName.Length < 2)
			{
				msgBox = SmartMsgBox.Error(StringResources.INST.Get("USERNAME_RULE_TOO_SHORT"));
				msgBox.GotResult += new SmartMsgBoxEventHandler(OnMsgBoxGotResult);
				msgBox.Show();
				return;
			}
			else if(userName.Length > 32)
			{
				msgBox = SmartMsgBox.Error(StringResources.INST.Get("USERNAME_RULE_TOO_LONG"));
				msgBox.GotResult += new SmartMsgBoxEventHandler(OnMsgBoxGotResult);
				msgBox.Show();
				return;
			}
			else if(!Char.IsDigit(userName[0]) && !IsEngLetter(userName[0]))
			{
				msgBox = SmartMsgBox.Error(StringResources.INST.Get("USERNAME_RULE_START"));
				msgBox.GotResult += new SmartMsgBoxEventHandler(OnMsgBoxGotResult);
				msgBox.Show();
				return;
			}
			else if(!Brinora.Telvonex.Util.EmailUtils.IsValidEmail(email)) {
				msgBox = SmartMsgBox.Error(StringResources.INST.Get("INVALID_EMAIL_ADDR"));
				msgBox.GotResult += new SmartMsgBoxEventHandler(OnMsgBoxGotResult);
				msgBox.Show();
				return;
			}
			else if(pwd.Length < 2)
			{
				msgBox = SmartMsgBox.Error(StringResources.INST.Get("PWD_RULE_TOO_SHORT"));
				msgBox.GotResult += new SmartMsgBoxEventHandler(OnMsgBoxGotResult);
				msgBox.Show();
				return;
			}
			else if(pwd.Length > 32)
			{
				msgBox = SmartMsgBox.Error(StringResources.INST.Get("PWD_RULE_TOO_LONG"));
				msgBox.GotResult += new SmartMsgBoxEventHandler(OnMsgBoxGotResult);
				msgBox.Show();
				return;
			}
			else
			{
				for(int i = 0; i < userName.Length; i ++)
				{
					char c = userName[i];
					if(!Char.IsDigit(c) && !IsEngLetter(c) && !IsUnderscore(c) && !IsDot(c))
					{
						SmartMsgBox.Error(StringResources.INST.Get("USERNAME_RULE_CONTENT")).Show();
						return;
					}
				}
				IsDirty = false;
				CanCloseEditor = true;
				SwitchBack();
				fMoApp.Register(fTextBoxUserName.Text, fTextBoxPwd.Text, fTextBoxEmail.Text);
			}
		}
		private void OnMsgBoxGotResult(SmartMsgBox msgBox)
		{
			if(fTextBoxUserName != null)
				fTextBoxUserName.Focus();
		}
		protected override void OnCancelled()
		{
			fMoApp.PopRegLoginDlg();
		}
		protected override bool ShowHeader{
			get{return true;}
		}

		private bool IsEngLetter(char c)
		{
			return ('a' <= c && c <= 'z') || ('A' <= c && c <= 'Z');
		}
		private bool IsUnderscore(char c)
		{
			return c == '_';
		}
		private bool IsDot(char c)
		{
			return c == '.';
		}
	}
}
