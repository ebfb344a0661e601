/*
 * Edits the application language through a single combo box whose items follow the order of
 * AbstractStringResources.SUPPORTED_LANG, so combo index i stands for SUPPORTED_LANG[i]. OnShown
 * preselects the current language. OnConfirmed saves a changed choice and then returns to the
 * registration/login dialog.
 */
namespace Brinora.Telvonex.Core.UI
{
    using Brinora.Telvonex.Smartui;
    using Brinora.Telvonex.Resources;
    
	public class LangSettingEditorView : BaseSmartEditorView
	{
		private MoApp fMoApp;
		
		public LangSettingEditorView(MoApp platform) : base(StringResources.INST.Get("LANG_SETTING"))
		{
			fMoApp = platform;
		}
		
		protected internal override void OnShown()
		{
			base.OnShown();
			
			// When the current language is not in the list, the existing selection is kept.
			for (int i = 0; i < AbstractStringResources.SUPPORTED_LANG.Length; i++)
            {
				if (fMoApp.Setting.Language == AbstractStringResources.SUPPORTED_LANG[i])
				{
					fCbBoxLang.SelectedIdx = i;
					break;
				}
			}
            
			// Cleared after the preselection, so the editor opens with IsDirty false.
			IsDirty = false;
			
            fCbBoxLang.Focus();
		}
		
		#region Initialize
		
		private SmartLabel fLblLang;
		private SmartComboBox fCbBoxLang;
		
		protected override void InitializeComponents()
		{
            // Language label
            fLblLang = new SmartLabel();
            fLblLang.Font = SmartCanvas.BoldFont;
            fLblLang.Text = StringResources.INST.Get("LANGUAGE");
            this.Add(fLblLang);
			
            // Language combo box
			fCbBoxLang = new SmartComboBox();
			fCbBoxLang.Font = SmartCanvas.Font;
			
			for (int i = 0; i < AbstractStringResources.SUPPORTED_LANG.Length; i++)
            {
				// Each language code also serves as the string resource key for its display name.
				fCbBoxLang.AddItem(StringResources.INST.Get(AbstractStringResources.SUPPORTED_LANG[i]));
			}
			
			fCbBoxLang.SelectedIdx = 0;
			this.Add(fCbBoxLang);
			
			LayoutWidget();
		}
		
		#endregion
		
		protected override void OnConfirmed()
		{
			IsDirty = false;
			CanCloseEditor = true;
			
			
			// A changed language is saved immediately, but switching back waits until the prompt
			// is dismissed.
			if (fMoApp.Setting.Language != AbstractStringResources.SUPPORTED_LANG[fCbBoxLang.SelectedIdx])
			{
				SmartMsgBox msgBox = SmartMsgBox.Info(StringResources.INST.Get("LANG_CHANGE_PROMPT"));
				msgBox.GotResult += new SmartMsgBoxEventHandler(OnLangChangedMsgBoxGotResult);
				
				fMoApp.Setting.Language = AbstractStringResources.SUPPORTED_LANG[fCbBoxLang.SelectedIdx];
				fMoApp.Setting.SaveToRegistry();
	
				msgBox.Show();
			}
			else
			{
				SwitchBack();
				fMoApp.PopRegLoginDlg();
			}
		}
		
		/// <summary>
		/// Cancelling returns to the registration/login dialog without saving anything.
		/// </summary>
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
	
		private void OnLangChangedMsgBoxGotResult(SmartMsgBox msgBox)
		{
			SwitchBack();
			fMoApp.PopRegLoginDlg();
		}
	}
}
