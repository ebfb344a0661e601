using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.MoTalk
{
	/// <summary>
	/// Sets the caller number sent with every call request; the setting keeps it in the registry.
	/// </summary>
	public class SetMyNumberEditorView : BaseSmartEditorView
	{
		private Component fComponent;
		private SmartLabel fLabelMyNumber;
		private SmartNormalTextBox fTextBoxMyNumber;

		public SetMyNumberEditorView(Component component) : base(StringResources.INST.Get("SETTINGS"))
		{
			fComponent = component;
		}

		protected override void InitializeComponents()
		{
			fLabelMyNumber = new SmartLabel();
			fLabelMyNumber.Font = SmartCanvas.BoldFont;
			fLabelMyNumber.Text = StringResources.INST.Get("MY_NUMBER");
			Add(fLabelMyNumber);

			fTextBoxMyNumber = new SmartNormalTextBox();
			fTextBoxMyNumber.Font = SmartCanvas.Font;
			fTextBoxMyNumber.InputMode = Brinora.Telvonex.Native.InputMode.NUMBERS;
			Add(fTextBoxMyNumber);

			LayoutWidget();
		}

		protected internal override void OnShown()
		{
			base.OnShown();
			fTextBoxMyNumber.Text = fComponent.Setting.CallerNumber;
			fTextBoxMyNumber.Focus();
			IsDirty = false;
		}

		protected override void OnConfirmed()
		{
			IsDirty = false;
			fComponent.Setting.CallerNumber = fTextBoxMyNumber.Text.Trim();
			SwitchBack();
		}

		protected override bool ShowHeader
		{
			get { return true; }
		}
	}
}
