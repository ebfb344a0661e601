// MoTalk call-back calls and the balance from the start, against the stand-in server; the MOCALLBACK and call-record rules.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Brinora.Telvonex.Component.MoTalk;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Stubs.Server;
using Brinora.Telvonex.Util;
using Xunit;
using static Brinora.Telvonex.Tests.AppFixture;
using MoTalkComponent = Brinora.Telvonex.Component.MoTalk.Component;

namespace Brinora.Telvonex.Tests
{
	public partial class AppJobTests
	{
		[Fact] public void OpenCallScreenShowsBalance() { Job(nameof(AppJobScenarios.OpenCallScreenShowsBalance)); }
		[Fact] public void CallRefusedForWantOfBalance() { Job(nameof(AppJobScenarios.CallRefusedForWantOfBalance)); }
		[Fact] public void CallAcceptedWithPayingPolicy() { Job(nameof(AppJobScenarios.CallAcceptedWithPayingPolicy)); }
		[Fact] public void EmptyNumberAsksForOne() { Job(nameof(AppJobScenarios.EmptyNumberAsksForOne)); }
		[Fact] public void CallAgainFromRecord() { Job(nameof(AppJobScenarios.CallAgainFromRecord)); }
		[Fact] public void PickNumberFromLocalContacts() { Job(nameof(AppJobScenarios.PickNumberFromLocalContacts)); }
		[Fact] public void CallFromContactDetail() { Job(nameof(AppJobScenarios.CallFromContactDetail)); }
		[Fact] public void SetMyNumberReadBack() { Job(nameof(AppJobScenarios.SetMyNumberReadBack)); }
		[Fact] public void BalanceThroughBillingStandIn() { Job(nameof(AppJobScenarios.BalanceThroughBillingStandIn)); }
		[Fact] public void CallRecordsTrimmedToTheNewest() { Job(nameof(AppJobScenarios.CallRecordsTrimmedToTheNewest)); }
	}

	public class MoTalkRuleTests
	{
		[Fact]
		public void CallbackEstimateAndResults()
		{
			Assert.Equal(new[] { 0, 0, 0, 1, 3 }, new[] { -5, 0, 9, 10, 39 }.Select(MoCallbackService.TalkMinutes));
			Assert.Equal(3, MoCallbackService.Accept("+", "+6590000001", 100));
			Assert.Equal(3, MoCallbackService.Accept("+6561234567", "", 100));
			Assert.Equal(1, MoCallbackService.Accept("+6561234567", "+6590000001", 9));
			Assert.Equal(0, MoCallbackService.Accept("+6561234567", "+6590000001", 10));
		}
	}

	// Pays for everything, with a fixed balance; test code only.
	class PayingPolicy : IBillingPolicy
	{
		private readonly int fBalance;
		public PayingPolicy(int balance) { fBalance = balance; }
		public string GetPrice(Account account) { return "5.00 USD"; }
		public byte RequestUpgradeCode(Account account, string mobile) { return 0; }
		public bool VerifyUpgrade(Account account, string code) { return true; }
		public int Topup(Account account, string pin) { return 100; }
		public int GetBalance(Account account) { return fBalance; }
	}

	public partial class AppJobScenarios
	{
		private static MoTalkComponent MoTalk { get { return (MoTalkComponent)App.ComponentManager.GetComponent("MOTALK"); } }
		private static MoTalkDataManager Records { get { return (MoTalkDataManager)Get(MoTalk, "DataManager"); } }
		private string CallLog { get { return Path.Combine(fApp.Dir, "server", "calls.txt"); } }

		private static string Text(object view, string widget)
		{
			return Ui(() => (string)Get(Get(view, widget), "Text"));
		}

		private MoTalkMainView OpenCallScreen(string number)
		{
			Online("bob");
			// from the home view, as its MOTALK tile opens it
			Ui(() => SmartRenderer.INST.SwitchToHome());
			Top<Component.ComponentMainView>();
			MoTalk.ShowBalance(-1);
			Ui(() => MoTalk.OpenMainView());
			MoTalkMainView view = Top<MoTalkMainView>();
			SetText(view, "fTextBoxDesNumber", number);
			return view;
		}

		// Places a call from the call screen and answers the talk-time confirmation with YES.
		private MoTalkMainView PlaceCall(string number, int minutes)
		{
			MoTalkMainView view = OpenCallScreen(number);
			Command(view, "fCmdMakeCall");
			string text = string.Format(S("ESTIMATED_TALK_TIME"), number, minutes);
			SmartMsgBox box = null;
			Wait(() => (box = Ui(() => Overlay) as SmartMsgBox) != null && box.Text == text);
			Assert.Equal(text, box == null ? null : box.Text);
			Press(box, "YES");
			return view;
		}

		public void OpenCallScreenShowsBalance()
		{
			Online("bob");
			fApp.Server.Accounts.Update("bob" + Postfix, a => a.Balance = 500);
			try
			{
				MoTalkMainView view = OpenCallScreen("+");
				Assert.True(Wait(() => Text(view, "fLabelBalance") == S("BALANCE") + " 0"), Text(view, "fLabelBalance"));
			}
			finally
			{
				fApp.Server.Accounts.Update("bob" + Postfix, a => a.Balance = 0);
			}
		}

		public void CallRefusedForWantOfBalance()
		{
			Online("bob");
			MoTalk.Setting.CallerNumber = "+6590000001";
			int records = Records.CallRecords.Count;
			PlaceCall("+6561234567", 0);
			Box("NOT_ENOUGH_MONEY");
			Assert.Equal(records, Records.CallRecords.Count);
			Assert.False(File.Exists(CallLog) && File.ReadAllText(CallLog).Contains("+6561234567"));
		}

		public void CallAcceptedWithPayingPolicy()
		{
			fApp.Server.BillingPolicy = new PayingPolicy(100);
			try
			{
				Online("bob");
				MoTalk.Setting.CallerNumber = "+6590000001";
				MoTalkMainView view = PlaceCall("+8613800000000", 10);
				Assert.True(Wait(() => Text(view, "fLabelStatus") == S("CALL_ENDED")), Text(view, "fLabelStatus"));
				Assert.Equal(S("BALANCE") + " 100", Text(view, "fLabelBalance"));
				Assert.Contains(Records.CallRecords.Cast<CallRecordEntry>(), r => r.CalledNumber == "+8613800000000");
				Assert.Contains(File.ReadAllLines(CallLog), l => l.EndsWith("\tbob" + Postfix + "\t+6590000001\t+8613800000000"));
			}
			finally
			{
				fApp.Server.BillingPolicy = new UnpaidBillingPolicy();
			}
		}

		public void EmptyNumberAsksForOne()
		{
			MoTalkMainView view = OpenCallScreen("+");
			Command(view, "fCmdMakeCall");
			Box("PLEASE_ENTER_THE_PHONE_NUMBER_WITH_COUNTRY_CODE");
		}

		public void CallAgainFromRecord()
		{
			Online("bob");
			Ui(() => Records.AddCallRecord(new CallRecordEntry("+6561110000", "Ann", TimeConverter.DateTimeToTimeStamp(DateTime.Now) + 1000)));
			MoTalkMainView view = OpenCallScreen("+");
			Command(view, "fCmdShowCallRecord");
			CallRecordView list = Top<CallRecordView>();
			Ui(() => ((SmartListControl)Get(list, "fListCtrl")).SelectedItemIdx = 0);
			Call(list, "OnItemClicked");
			Assert.Same(view, Top<MoTalkMainView>());
			Assert.True(Wait(() => Text(view, "fTextBoxDesNumber") == "+6561110000"), Text(view, "fTextBoxDesNumber"));
			Assert.Equal("Ann", view.CalledName);
		}

		public void PickNumberFromLocalContacts()
		{
			ContactJob(() =>
			{
				NewLocal("Bea", "Picked", "+6560000002");
				MoTalkMainView view = OpenCallScreen("+");
				Command(view, "fCmdShowLocalContact");
				Tap(Top<Component.Contact.ContactCategoryListView>(), e => ((Component.Contact.ContactCategory)e).Category == Component.Contact.ContactCategoryType.LOCAL);
				Tap(Top<Component.Contact.ContactListView>(), e => ((Component.Contact.ContactItem)e).Name == "Bea Picked");
				Assert.Same(view, Top<MoTalkMainView>());
				Assert.True(Wait(() => Text(view, "fTextBoxDesNumber") == "+6560000002"), Text(view, "fTextBoxDesNumber"));
				Assert.Equal("Bea Picked", view.CalledName);
			});
		}

		public void CallFromContactDetail()
		{
			ContactJob(() =>
			{
				Component.Contact.LocalContact cid = NewLocal("Cid", "Detail", "+6560000004");
				Ui(() => Contacts.OpenContactDetailView(cid));
				Tap(Top<Component.Contact.ContactDetailView>(), e => e is Component.Contact.MobileEntry);
				SmartMsgBox box = null;
				Assert.True(Wait(() => (box = Ui(() => Overlay) as SmartMsgBoxMakeCall) != null), "call box");
				Press(box, "MOTALK");
				MoTalkMainView view = Top<MoTalkMainView>();
				Assert.True(Wait(() => Text(view, "fTextBoxDesNumber") == "+6560000004"), Text(view, "fTextBoxDesNumber"));
				Assert.Equal("Cid Detail", view.CalledName);
			});
		}

		public void SetMyNumberReadBack()
		{
			// none set yet: empty, as every call request needs a string
			using (Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Telvonex\MoTalk"))
				k.DeleteValue("CallerNumber", false);
			Assert.Equal("", new MoTalkSetting().CallerNumber);
			MoTalkMainView view = OpenCallScreen("+");
			Command(view, "fCmdSetMyNumber");
			SetMyNumberEditorView editor = Top<SetMyNumberEditorView>();
			SetText(editor, "fTextBoxMyNumber", "+6590001234");
			Call(editor, "OnConfirmed");
			Assert.Equal("+6590001234", new MoTalkSetting().CallerNumber);
		}

		public void BalanceThroughBillingStandIn()
		{
			Online("bob");
			Net.MoNet.UserStatus status = ((Net.MoNet.Communicator)App.Communicator).UserStatus;
			fApp.Server.BillingPolicy = new PayingPolicy(70);
			try
			{
				App.BillingComponent.RequestGetMoDollars();
				Assert.True(Wait(() => status.Balance == 70), status.Balance.ToString());
			}
			finally
			{
				fApp.Server.BillingPolicy = new UnpaidBillingPolicy();
			}
		}

		public void CallRecordsTrimmedToTheNewest()
		{
			Online("bob");
			MoTalkDataManager records = Records;
			foreach (CallRecordEntry r in new ArrayList(records.CallRecords)) records.RemoveCallRecord(r);
			MoTalk.Setting.MaxNumberOfCallRecord = 3;
			try
			{
				foreach (int t in new[] { 1003, 1001, 1005, 1002, 1004 })
					records.AddCallRecord(new CallRecordEntry("+65" + t, "", t));
				Assert.Equal(new[] { 1003, 1004, 1005 }, records.CallRecords.Cast<CallRecordEntry>().Select(r => r.StartCallTime).OrderBy(t => t));
				Call(records, "Load");
				Assert.Equal(new[] { 1003, 1004, 1005 }, records.CallRecords.Cast<CallRecordEntry>().Select(r => r.StartCallTime).OrderBy(t => t));
			}
			finally
			{
				MoTalk.Setting.MaxNumberOfCallRecord = 20;
			}
		}
	}
}
