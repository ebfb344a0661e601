/*
 * Contract for the call-back calling module: balance display, opening a call, call records,
 * own-number setup and call time estimates.
 */
using Brinora.Telvonex.Component.MoTalk;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component._Interfaces
{
	public interface IMoTalkComponent
	{
        MoTalkSetting Setting { get; }

		void ShowBalance (int moDollars);

		void OpenMoTalk (string calledName, string calledNumber);
		void OpenMoTalkCallRecordView ();
		void OpenSetMyNumberView ();
		void OpenLocalContactView();

		void RequestEstimateCallTime (string numberToCall, string myNumber, SmartMsgBox msgBox);
	}
}
