/*
 * Builds a settings screen for the MaxNumOfEmails value of the given component.
 * InitializeComponents builds a bold label and a digit-only numeric text box. OnShown makes the
 * component active, loads its current value into the box and clears the dirty flag. OnConfirmed
 * checks the typed number and writes it back to the component before switching back.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Native;

namespace Brinora.Telvonex.Component.Organizer
{
    public class OrganizerSettingEditorView : BaseSmartEditorView
    {
        
        private SmartLabel fLabelMaxNumOfEmails;
        private SmartTextBox fTextBoxMaxNumOfEmails;

		private Component fComponent;

        public OrganizerSettingEditorView(Component component) : base(StringResources.INST.Get("ORGANIZER_SETTING"))
        {
			fComponent = component;
        }

        protected override void InitializeComponents()
        {
			fLabelMaxNumOfEmails = new SmartLabel();
			fLabelMaxNumOfEmails.Font = SmartCanvas.BoldFont;
			fLabelMaxNumOfEmails.Text = StringResources.INST.Get("MAX_EMAIL_COUNT");
			Add(fLabelMaxNumOfEmails);

			fTextBoxMaxNumOfEmails = new SmartNormalTextBox();
			fTextBoxMaxNumOfEmails.Font = SmartCanvas.Font;
			fTextBoxMaxNumOfEmails.DigitOnly = true;
			fTextBoxMaxNumOfEmails.InputMode = InputMode.NUMBERS;
			
			Add(fTextBoxMaxNumOfEmails);
			
            // Positions the widgets, so it runs after both Add calls.
            LayoutWidget();
        }

        protected internal override void OnShown()
        {
            base.OnShown();
            MoApp.INST.ComponentManager.AcitveComponent = fComponent;
			
			fTextBoxMaxNumOfEmails.Text = fComponent.MaxNumOfEmails.ToString();
			
            fTextBoxMaxNumOfEmails.Focus();
			// Cleared after the text is loaded, so the screen starts out unmodified.
			IsDirty = false;
        }
		
        public override void CommandFired(SmartCommand command, SmartCommandEventArgs e)
        {
            base.CommandFired(command, e);
            if (e.Handled)
            {
              
            }
        }
		
		protected override void OnConfirmed()
		{
			try
			{
				// Int32.Parse throws FormatException for empty or non-numeric text and
				// OverflowException for values outside the Int32 range, such as 99999999999. The
				// catch below handles both.
				int maxEmails = Int32.Parse(fTextBoxMaxNumOfEmails.Text);
				
				// Zero passes this check. Only negative values are rejected, and the screen stays
				// open.
				if (maxEmails < 0)
				{
					SmartMsgBox.Error(string.Format(StringResources.INST.Get("POSITIVE_ONLY"),StringResources.INST.Get("MAX_EMAIL_COUNT"))).Show();
				}
				else
				{
					IsDirty = false;
					// The value is stored only after it has passed both the parse and the sign
					// check.
					fComponent.MaxNumOfEmails = maxEmails;
					
			   		SwitchBack();
				}
			}
			catch (Exception ex) when (ex is FormatException || ex is OverflowException)
			{
				// Either parse failure shows the numeric-only message and leaves the screen open
				// with its text unchanged.
				SmartMsgBox.Error(string.Format(StringResources.INST.Get("NUMERIC_ONLY"), StringResources.INST.Get("MAX_EMAIL_COUNT"))).Show();	
			}
		}
		
		
		/// <summary>
		/// Returns true unconditionally.
		/// </summary>
		protected override bool ShowHeader
		{
			get { return true;}
		}
    }
}
