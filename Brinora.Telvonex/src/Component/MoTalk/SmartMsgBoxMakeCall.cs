/*
 * Offers three choices: dial a number directly, open it in the MoTalk component, or cancel. The
 * constructor replaces the dialog's commands with three built from string resources. CommandFired
 * closes the box first and then acts on whichever command fired, using the number and name
 * captured at construction.
 */
using System.Collections;

using Brinora.Telvonex.Core;
using Brinora.Telvonex.Native;

using Brinora.Telvonex.Smartui;

using Brinora.Telvonex.Component._Interfaces;

namespace Brinora.Telvonex.Component.MoTalk
{
	public class SmartMsgBoxMakeCall: SmartMsgBox
	{
		// commands
		private SmartCommand fCmdCall;
		private SmartCommand fCmdCallBack;
		private SmartCommand fCmdCancel;
		
		private string fNumberToCall;
		private string fNameToCall;
		
		public SmartMsgBoxMakeCall(string title, string text, string numberToCall, string nameToCall)
			: base(title, text, SmartMsgBoxStyle.OPEN_CANCEL)
		{
			fCmdCall = new SmartCommand(StringResources.INST.Get("DIRECT_CALL"));
			fCmdCallBack = new SmartCommand(StringResources.INST.Get("MOTALK"));
			fCmdCancel = new SmartCommand(StringResources.INST.Get("CANCEL"));
			
			fNumberToCall = numberToCall;
			fNameToCall = nameToCall;
			
			ArrayList cmds = new ArrayList(3);
			cmds.Add(fCmdCall);
			cmds.Add(fCmdCallBack);
			cmds.Add(fCmdCancel);
			// The order added here (direct call, MoTalk, cancel) is the order of the resulting
			// Commands array.
			Commands = (SmartCommand[]) cmds.ToArray(typeof(SmartCommand));
		}
		
		public override void CommandFired(SmartCommand command, SmartCommandEventArgs e)
		{
			Close();
			
			if(command == fCmdCall)
			{
				Phone.MakeCall(fNumberToCall, true);
			}
			else if(command == fCmdCallBack)
			{
				// Nothing happens unless both the MOTALK and CONTACT components are registered,
				// and the local contact list is hidden before MoTalk opens.
				if(MoApp.INST.ComponentManager.HasComponent("MOTALK") && MoApp.INST.ComponentManager.HasComponent("CONTACT"))
				{
					IContactComponent cc = MoApp.INST.ComponentManager.GetComponent("CONTACT") as IContactComponent;
					cc.HideLocalContactListView();
					
					IMoTalkComponent mc = MoApp.INST.ComponentManager.GetComponent("MOTALK") as IMoTalkComponent;
					mc.OpenMoTalk(fNameToCall, fNumberToCall);
				}
			}
			else if(command == fCmdCancel)
			{
				
			}
		}
	}
}
