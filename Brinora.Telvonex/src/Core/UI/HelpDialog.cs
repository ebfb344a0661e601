using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Core.UI
{
	public class HelpDialog : SmartDocView
	{
		private SmartCommand fCmdBack;

		public HelpDialog(string sTitle)
		{
			this.Title = sTitle;

			SimpleTextDocument doc = new SimpleTextDocument(StringResources.INST.Get("HELP_CONTENT"));
			Input = doc;
			
			fCmdBack = new SmartCommand (StringResources.INST.Get("BACK"));
			fCmdBack.Listener = this;
		}

		protected override bool ShowHeader
		{
			get { return true; }
		}

		protected override void ContributeMenuCmd(System.Collections.ArrayList cmds)
		{
			base.ContributeMenuCmd (cmds);
			cmds.Add(fCmdBack);
		}

		public override void CommandFired(SmartCommand command, SmartCommandEventArgs e)
		{
			base.CommandFired (command, e);
			if (e.Handled)
				return;
			if (command == fCmdBack)
			{
				SwitchBack();
				e.Handled = true;
			}
		}

	}

}
