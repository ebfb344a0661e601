using Brinora.Telvonex.Component._Interfaces;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Logging;
using Brinora.Telvonex.Net;
using Brinora.Telvonex.Net.MoNet;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Billing
{
	/// <summary>
	/// Account upgrade and balance requests (MessageType.BILLING); price and rules are the server's.
	/// </summary>
	public class Component : AbstractPacketProcessor
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(Component));

		private AccountUpgradeView fUpgradeView;

		public Component()
		{
		}

		private AccountUpgradeView UpgradeView
		{
			get
			{
				if (fUpgradeView == null)
					fUpgradeView = new AccountUpgradeView(this);
				return fUpgradeView;
			}
		}

		public void Load()
		{
			MoApp.INST.Communicator.RegisterProcessor(this);
		}

		public void ShowAccountUpgradePriceView()
		{
			if (!MoApp.INST.Communicator.IsOnline)
			{
				MoApp.INST.PopOnlineOnlyFeatureDlg();
				return;
			}
			UpgradeView.Show();
		}

		public void RequestGetMoDollars()
		{
			SendRequest(new BillingPacket(Action.GET_MODOLLARS));
		}

		public void RequestGetPrice(int priceType, SmartMsgBox msg)
		{
			SendRequest(new BillingPacket(Action.GET_PRICE, priceType), msg);
		}

		public void RequestGetUpgradeVerificationCode(string mobileNumber, SmartMsgBox msg)
		{
			SendRequest(new BillingPacket(Action.GET_UPGRADE_VERIFICATION_CODE, mobileNumber), msg);
		}

		public void RequestGetVerifyAndUpgrade(string code, SmartMsgBox msg)
		{
			SendRequest(new BillingPacket(Action.VERIFY_AND_UPGRADE, code), msg);
		}

		public override RouteInfo[] GetPacketsRouteInfo()
		{
			return Constants.PACKETS_ROUTE_INFO;
		}

		protected override ILog ChildLogger
		{
			get { return Logger; }
		}

		protected override void DoProcessPacket(IPacket packet, string messageID)
		{
			BillingPacket billingPacket = BillingPacket.FromByte(packet.Payload);
			SmartMsgBox requestBox = GetRequestMsgBox(messageID);
			if (requestBox != null)
				requestBox.Close();

			switch (billingPacket.Action)
			{
				case Action.GET_PRICE:
					UpgradeView.SetPrice((string)billingPacket.Content[0]);
					break;
				case Action.GET_UPGRADE_VERIFICATION_CODE:
					switch ((GetVerCodeResult)(byte)billingPacket.Content[0])
					{
						case GetVerCodeResult.OK:
							UpgradeView.ChangeToVerificationCodeScreen();
							break;
						case GetVerCodeResult.TOO_FREQUENTLY:
							SmartMsgBox.Error(StringResources.INST.Get("VER_CODE_TOO_FREQUENTLY")).Show();
							break;
						case GetVerCodeResult.LIMITTED_UPDATE:
							SmartMsgBox.Error(StringResources.INST.Get("VER_CODE_LIMITTED_UPDATE")).Show();
							break;
						default:
							SmartMsgBox.Error(StringResources.INST.Get("UPGRADE_FAILED")).Show();
							break;
					}
					break;
				case Action.VERIFY_AND_UPGRADE:
					switch ((VerificationResult)(byte)billingPacket.Content[0])
					{
						case VerificationResult.OK:
							((Net.MoNet.Communicator)MoApp.INST.Communicator).UserStatus.UserLevel = UserLevel.VIP;
							SmartMsgBox.Info(StringResources.INST.Get("UPGRADE_SUCCEEDED")).Show();
							UpgradeView.SwitchBack();
							MoApp.INST.Renderer.UpdateMenu();
							break;
						case VerificationResult.WRONG_CODE:
							SmartMsgBox.Error(StringResources.INST.Get("WRONG_VERIFICATION_CODE")).Show();
							break;
						default:
							SmartMsgBox.Error(StringResources.INST.Get("UPGRADE_FAILED")).Show();
							break;
					}
					break;
				case Action.GET_MODOLLARS:
					((Net.MoNet.Communicator)MoApp.INST.Communicator).UserStatus.Balance = (int)billingPacket.Content[0];
					IMoTalkComponent moTalk = MoApp.INST.ComponentManager.GetComponent("MOTALK") as IMoTalkComponent;
					if (moTalk != null)
						moTalk.ShowBalance((int)billingPacket.Content[0]);
					break;
			}
		}
	}
}
