/*
 * Edits two RSS settings: the maximum items per feed, entered in a digits-only textbox, and a push
 * checkbox. Each time the view is shown it fills both from the component, and on confirm it
 * validates the number and writes both back together. Invalid input shows an error box and keeps
 * the view open.
 */
using System;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Native;

namespace Brinora.Telvonex.Component.Rss2
{
	/// <summary>
	/// Summary description for RssSettingEditorView.
	/// </summary>
	public class RssSettingEditorView : BaseSmartEditorView
	{
		private Component			fComponent;
		private SmartLabel			fLblMaxNumOfItemsPerFeed;
		private SmartTextBox		fTxtBoxMaxNumOfItemPerFeed;
		private SmartCheckBox fChkBoxPushable;

		public RssSettingEditorView(Component component):base(StringResources.INST.Get("RSS_SETTINGS"))
		{
			fComponent = component;
		}

		#region implimentations of BaseSmartEditorView and SmartView

		protected override void InitializeComponents()
		{
			fLblMaxNumOfItemsPerFeed = new SmartLabel();
			fLblMaxNumOfItemsPerFeed.Font = SmartCanvas.BoldFont;
			fLblMaxNumOfItemsPerFeed.Text = StringResources.INST.Get("MAX_ITEMS_PER_CHANNEL");
			Add(fLblMaxNumOfItemsPerFeed);
			
			fTxtBoxMaxNumOfItemPerFeed = new SmartNormalTextBox();
			fTxtBoxMaxNumOfItemPerFeed.Font = SmartCanvas.Font;
			fTxtBoxMaxNumOfItemPerFeed.DigitOnly = true;
			fTxtBoxMaxNumOfItemPerFeed.InputMode = InputMode.NUMBERS;
			Add(fTxtBoxMaxNumOfItemPerFeed);

			fChkBoxPushable = new SmartCheckBox();
			fChkBoxPushable.Font = SmartCanvas.BoldFont;
			fChkBoxPushable.Text = StringResources.INST.Get("ALLOW_PUSH");
			Add(fChkBoxPushable);


			LayoutWidget();
		}

		protected internal override void OnShown()
		{
			base.OnShown ();
			// Values are reloaded on every show, so edits left unsaved on an earlier visit are
			// replaced. IsDirty is cleared after the fill so the loaded values do not count as
			// edits.
			fTxtBoxMaxNumOfItemPerFeed.Text = fComponent.MaxNumOfItemPerFeed.ToString();
			fChkBoxPushable.Checked = fComponent.Pushable;
			fTxtBoxMaxNumOfItemPerFeed.Focus();
			IsDirty = false;
		}

		protected override void OnConfirmed()
		{
			try
			{
				// Empty or non-numeric text throws FormatException, and a value beyond int range
				// such as "99999999999" throws OverflowException. Both are caught below.
				int iMaxNumOfItemPerFeed = int.Parse(fTxtBoxMaxNumOfItemPerFeed.Text);
				// Zero is accepted. A negative value shows the error and leaves the settings
				// unchanged.
				if(iMaxNumOfItemPerFeed >= 0)
				{
					// Clearing the flag before SwitchBack means leaving after a save does not
					// count as unsaved changes.
					IsDirty = false;
					fComponent.MaxNumOfItemPerFeed = iMaxNumOfItemPerFeed;
					fComponent.Pushable = fChkBoxPushable.Checked;

					SwitchBack();
				}
				else
					SmartMsgBox.Error(string.Format(StringResources.INST.Get("POSITIVE_ONLY"), StringResources.INST.Get("MAX_ITEMS_PER_CHANNEL"))).Show();
			}
			catch(System.Exception ex) when (ex is System.FormatException || ex is System.OverflowException)
			{
				// Only format and overflow errors are caught here; any other exception propagates.
				SmartMsgBox.Error(string.Format(StringResources.INST.Get("NUMERIC_ONLY"), StringResources.INST.Get("MAX_ITEMS_PER_CHANNEL"))).Show();
			}
		}

		protected override bool ShowHeader
		{
			get{ return true; }
		}

		#endregion

	} // END_CLASS
} // END_NAMESPACE
