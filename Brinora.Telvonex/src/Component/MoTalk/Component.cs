using System;
using System.Drawing;

using Brinora.Telvonex.Core;
using Brinora.Telvonex.Logging;
using Brinora.Telvonex.Net;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Util;
using Brinora.Telvonex.Component._Interfaces;

namespace Brinora.Telvonex.Component.MoTalk
{
	/// <summary>
	/// Call-back calls (MessageType.MOCALLBACK): the server rings both numbers. The talk time and the
	/// call's acceptance are the server's, from the user's balance.
	/// </summary>
	public class Component : AbstractPacketProcessor, IComponent, IMoTalkComponent
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(Component));

		private MoTalkSetting fSetting;
		private MoTalkDataManager fDataManager;
		private MoTalkMainView fMainView;
		private CallRecordView fCallRecordView;
		private SetMyNumberEditorView fSetMyNumberView;
		private ComponentStatus fStatus;

		public Component()
		{
			fStatus = ComponentStatus.INACCESSIBLE;
			fSetting = new MoTalkSetting();
			fDataManager = new MoTalkDataManager(fSetting);
			fMainView = new MoTalkMainView(this);
			fCallRecordView = new CallRecordView(this);
			fCallRecordView.Input = fDataManager.CallRecords;
			fSetMyNumberView = new SetMyNumberEditorView(this);
		}

		internal MoTalkDataManager DataManager
		{
			get { return fDataManager; }
		}

		#region IComponent

		public event ComponentChangedHandler PreviewChanged;

		public string Identifier
		{
			get { return "MOTALK"; }
		}

		public string DisplayName
		{
			get { return StringResources.INST.Get("MOTALK"); }
		}

		public Image Icon
		{
			get { return ImageResources.INSTANCE.Get("_ICON"); }
		}

		public ComponentStatus Status
		{
			get { return fStatus; }
		}

		private void ChangeStatus(ComponentStatus status)
		{
			if (fStatus != status)
			{
				fStatus = status;
				if (PreviewChanged != null) PreviewChanged(this);
			}
		}

		public bool CanOpen
		{
			get { return fStatus != ComponentStatus.INACCESSIBLE && fStatus != ComponentStatus.LOADING; }
		}

		public void PopulatePreview(ComponentPreviewEntryList entries)
		{
			if (fStatus == ComponentStatus.LOADING)
				entries.Add(SimpleInfoPreviewEntry.LOADING_ENTRY);
		}

		public void Load()
		{
			ChangeStatus(ComponentStatus.LOADING);
			fDataManager.Load();
			MoApp.INST.Communicator.RegisterProcessor(this);
			ChangeStatus(ComponentStatus.NORMAL);
		}

		public void Finalize()
		{
		}

		public void OpenMainView()
		{
			fMainView.Show();
		}

		public void OpenViewForEntry(IComponentPreviewEntry entry)
		{
			OpenMainView();
		}

		#endregion

		#region IMoTalkComponent

		public MoTalkSetting Setting
		{
			get { return fSetting; }
		}

		public void ShowBalance(int moDollars)
		{
			fMainView.ShowBalance(moDollars);
		}

		public void OpenMoTalk(string calledName, string calledNumber)
		{
			fMainView.CalledName = calledName;
			fMainView.CalledNumber = calledNumber;
			OpenMainView();
		}

		public void OpenMoTalkMainView(string calledNumber, string calledName)
		{
			OpenMoTalk(calledName, calledNumber);
		}

		public void OpenMoTalkCallRecordView()
		{
			fCallRecordView.Refresh();
			fCallRecordView.Show();
		}

		public void OpenSetMyNumberView()
		{
			fSetMyNumberView.Show();
		}

		/// <summary>
		/// The picked contact's mobile number, else the office or home one, goes into the call screen.
		/// </summary>
		public void OpenLocalContactView()
		{
			IContactComponent contact = MoApp.INST.ComponentManager.GetComponent("CONTACT") as IContactComponent;
			if (contact != null)
				contact.SelectContact(new ContactSelectedHandler(OnContactSelected), fMainView, SmartCanvasSlidingMode.BACK);
		}

		private bool OnContactSelected(string contactName, string emailAddr, string officeNumber, string homeNumber, string mobileNumber)
		{
			string number = !AbstractStringResources.IsEmptyString(mobileNumber) ? mobileNumber :
				!AbstractStringResources.IsEmptyString(officeNumber) ? officeNumber : homeNumber;
			if (AbstractStringResources.IsEmptyString(number))
				return false;
			fMainView.CalledName = contactName;
			fMainView.CalledNumber = number;
			return true;
		}

		/// <summary>
		/// The reply param keeps the call (number to call, my number, name) for the confirmation and the record.
		/// </summary>
		public void RequestEstimateCallTime(string numberToCall, string myNumber, SmartMsgBox msgBox)
		{
			SendRequest(new MoTalkPacket(Action.ESTIMATE_CALL_TIME, numberToCall, myNumber), msgBox,
				new string[] { numberToCall, myNumber, fMainView.CalledName == null ? "" : fMainView.CalledName });
		}

		#endregion

		public void RequestMakeCall(string[] call)
		{
			SendRequest(new MoTalkPacket(Action.MAKE_CALL, call[0], call[1]),
				SmartProgressMsgBox.Progress(StringResources.INST.Get("CALLING")), call);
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
			MoTalkPacket moTalkPacket = MoTalkPacket.FromByte(packet.Payload);
			SmartMsgBox requestBox = GetRequestMsgBox(messageID);
			string[] call = GetReplyParam(messageID) as string[];
			if (requestBox != null)
				requestBox.Close();

			switch (moTalkPacket.Action)
			{
				case Action.ESTIMATE_CALL_TIME:
					if (call != null)
						OnEstimateCallTimeRecved((int)moTalkPacket.Content[0], call);
					break;
				case Action.MAKE_CALL:
					if (call != null)
						OnMakeCallRecved((CallbackResult)(byte)moTalkPacket.Content[0], (int)moTalkPacket.Content[1], (string)moTalkPacket.Content[2], call);
					break;
				case Action.ON_CALL_ENDED:
					fMainView.ShowStatusString(StringResources.INST.Get("CALL_ENDED"), HAlign.CENTER);
					MoApp.INST.BillingComponent.RequestGetMoDollars();
					break;
			}
		}

		/// <summary>
		/// A talk time of zero or more is confirmed by the user before the call is placed.
		/// </summary>
		private void OnEstimateCallTimeRecved(int talkTime, string[] call)
		{
			if (talkTime < 0)
			{
				SmartMsgBox.Error(StringResources.INST.Get(talkTime == (int)EstimateCallTimeResult.SYSTEM_BUSY ? "SYSTEM_BUSY" : "SYSTEM_ERROR")).Show();
				return;
			}
			SmartMsgBox confirm = SmartMsgBox.Confirm(string.Format(StringResources.INST.Get("ESTIMATED_TALK_TIME"), call[0], talkTime));
			confirm.CustomObj = call;
			confirm.GotResult += new SmartMsgBoxEventHandler(OnCallConfirmed);
			confirm.Show();
		}

		private void OnCallConfirmed(SmartMsgBox msgBox)
		{
			if (msgBox.Result == SmartMsgBoxStyle.YES)
				RequestMakeCall((string[])msgBox.CustomObj);
		}

		/// <summary>
		/// The reply carries the result, the balance left and the server's message.
		/// </summary>
		private void OnMakeCallRecved(CallbackResult result, int balance, string message, string[] call)
		{
			ShowBalance(balance);
			if (result == CallbackResult.SUCCESS)
			{
				fDataManager.AddCallRecord(new CallRecordEntry(call[0], call[2], TimeConverter.DateTimeToTimeStamp(DateTime.Now)));
				fMainView.ShowStatusString(AbstractStringResources.IsEmptyString(message) ? StringResources.INST.Get("CALL_ACCEPTED") : message, HAlign.CENTER);
			}
			else
			{
				string key = Enum.IsDefined(typeof(CallbackResult), result) ? result.ToString() : CallbackResult.UNKNOWN_ERROR.ToString();
				SmartMsgBox.Error(StringResources.INST.Get(key)).Show();
			}
		}
	}
}
