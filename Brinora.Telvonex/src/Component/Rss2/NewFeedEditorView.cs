using System;
using System.Collections;

using Brinora.Telvonex.Core;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Rss2
{
	/// <summary>
	/// Summary description for NewFeedEditorView.
	/// </summary>
	public class NewFeedEditorView : SmartView
	{
		private SmartCommand fCmdAdd;
		private SmartCommand fCmdCancel;

		private Component fComponent;

		private SmartLabel fLabel;
		private SmartTextBox fURLTextBox;

		protected internal override bool AllowSIP{get{return true;}}

		public NewFeedEditorView(Component component) : base()
		{
			fComponent = component;

			fCmdAdd = new  SmartCommand(StringResources.INST.Get("ADD"));
			fCmdAdd.Listener = this;
			fCmdCancel = new SmartCommand(StringResources.INST.Get("CANCEL"));
			fCmdCancel.Listener = this;
			this.Title = StringResources.INST.Get("ADD_FEED");

			InitializeComponents();
		}

		private void InitializeComponents()
		{
			fLabel = new SmartLabel();
			fLabel.Font = SmartCanvas.BoldFont;
			fLabel.Text = StringResources.INST.Get("FEED_URL");
			Add(fLabel);
			
			fURLTextBox = new SmartNormalTextBox();
			// The text box uses the canvas font at 1.2 times its size, keeping its name and style.
			fURLTextBox.Font = new System.Drawing.Font(SmartCanvas.Font.Name, SmartCanvas.Font.Size*1.2f, SmartCanvas.Font.Style);
			fURLTextBox.Text = "http://";
			Add(fURLTextBox);

			LayoutWidget();
 
	   }

		/// <summary>
		/// Base commands come first, then Add and Cancel.
		/// </summary>
		protected override void ContributeMenuCmd(ArrayList cmds)
		{
			base.ContributeMenuCmd (cmds);

			cmds.Add(fCmdAdd);
			cmds.Add(fCmdCancel);
		}

		public override void CommandFired(SmartCommand command, SmartCommandEventArgs e)
		{
			base.CommandFired (command, e);
			// A command the base view has already handled is not looked at again.
			if (e.Handled) return;

			if (command == fCmdAdd)
			{
				fComponent.RequestAddFeed(fURLTextBox.Text.Trim());
				e.Handled = true;
			}
			else if (command == fCmdCancel)
			{
				SwitchBack();
				e.Handled = true;
			}
		}

		protected override bool ShowHeader
		{
			get 
			{
				return true;
			}
		}

		protected internal override void OnShown()
		{
			base.OnShown ();

			// Runs after base.OnShown so the address box gets focus each time the screen appears.
			fURLTextBox.Focus();
		}
	}
}
