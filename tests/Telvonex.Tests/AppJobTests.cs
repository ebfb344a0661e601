// The app's jobs from the start, through its own classes as Program.Main joins them, against the stand-in server.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Brinora.Telvonex.Component.Billing;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Core.Config;
using Brinora.Telvonex.Core.UI;
using Brinora.Telvonex.Net;
using Brinora.Telvonex.Stubs.Server;
using Brinora.Telvonex.Test;
using Xunit;
using static Brinora.Telvonex.Tests.AppFixture;

namespace Brinora.Telvonex.Tests
{
	// Each job runs in an application domain of its own, shared by the jobs: the app's singletons (MoApp, the
	// renderer) belong to the first thread that touches them, and other tests build theirs in the default domain.
	public partial class AppJobTests
	{
		private static AppDomain gDomain;

		private static void Job(string name)
		{
			lock (typeof(AppJobTests))
				if (gDomain == null) gDomain = AppDomain.CreateDomain("AppJobTests", null, AppDomain.CurrentDomain.SetupInformation);
			Runner runner = (Runner)gDomain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
			string failure = runner.Run(name);
			Assert.True(failure == null, failure);
		}

		public class Runner : MarshalByRefObject
		{
			public string Run(string name)
			{
				try
				{
					typeof(AppJobScenarios).GetMethod(name).Invoke(new AppJobScenarios(AppFixture.Instance), null);
					return null;
				}
				catch (Exception e)
				{
					return (e is TargetInvocationException ? e.InnerException : e).ToString();
				}
			}
		}

		[Fact] public void WelcomeDialogOnFirstStart() { Job(nameof(AppJobScenarios.WelcomeDialogOnFirstStart)); }
		[Fact] public void RegisterNewAccountThenLogIn() { Job(nameof(AppJobScenarios.RegisterNewAccountThenLogIn)); }
		[Fact] public void RegisterNameTaken() { Job(nameof(AppJobScenarios.RegisterNameTaken)); }
		[Fact] public void RegisterNameWithBadCharacter() { Job(nameof(AppJobScenarios.RegisterNameWithBadCharacter)); }
		[Fact] public void LogInWithSavedAccount() { Job(nameof(AppJobScenarios.LogInWithSavedAccount)); }
		[Fact] public void LogInWithWrongPassword() { Job(nameof(AppJobScenarios.LogInWithWrongPassword)); }
		[Fact] public void BackgroundLoginWithDashB() { Job(nameof(AppJobScenarios.BackgroundLoginWithDashB)); }
		[Fact] public void GoOfflineStaysOffline() { Job(nameof(AppJobScenarios.GoOfflineStaysOffline)); }
		[Fact] public void StayOfflineCancelsLogin() { Job(nameof(AppJobScenarios.StayOfflineCancelsLogin)); }
		[Fact] public void OfflineModeWhenServerUnreachable() { Job(nameof(AppJobScenarios.OfflineModeWhenServerUnreachable)); }
		[Fact] public void SilentReconnectWhenServerDrops() { Job(nameof(AppJobScenarios.SilentReconnectWhenServerDrops)); }
		[Fact] public void KickedWhenLoggedInElsewhere() { Job(nameof(AppJobScenarios.KickedWhenLoggedInElsewhere)); }
		[Fact] public void GeneralSettingsSavedAndReadBack() { Job(nameof(AppJobScenarios.GeneralSettingsSavedAndReadBack)); }
		[Fact] public void LoginSettingsSavedAndReadBack() { Job(nameof(AppJobScenarios.LoginSettingsSavedAndReadBack)); }
		[Fact] public void ChangeLanguage() { Job(nameof(AppJobScenarios.ChangeLanguage)); }
		[Fact] public void Help() { Job(nameof(AppJobScenarios.Help)); }
		[Fact] public void TopupRefused() { Job(nameof(AppJobScenarios.TopupRefused)); }
		[Fact] public void UpgradeAccountRefusedAsUnpaid() { Job(nameof(AppJobScenarios.UpgradeAccountRefusedAsUnpaid)); }
		[Fact] public void ReturnToDesktop() { Job(nameof(AppJobScenarios.ReturnToDesktop)); }
		[Fact] public void ExitEndsProcessAndRemovesTemp() { Job(nameof(AppJobScenarios.ExitEndsProcessAndRemovesTemp)); }
		[Fact] public void TestFormConnectAndDisconnect() { Job(nameof(AppJobScenarios.TestFormConnectAndDisconnect)); }
	}

	public partial class AppJobScenarios
	{
		private readonly AppFixture fApp;
		private static MoApp App { get { return MoApp.INST; } }

		public AppJobScenarios(AppFixture app)
		{
			fApp = app;
			CloseOverlays();
		}

		private void Login(string user, string pwd)
		{
			if (LoggedIn(user) && App.Setting.UserID == user + Postfix) return;
			if (!App.Communicator.IsOffline) Logout();
			LoginSettingEditor editor = Ui(() => new LoginSettingEditor(App));
			Ui(() => editor.Show());
			Top<Smartui.SmartCanvas>();
			SetText(editor, "fTextBoxUserName", user);
			SetText(editor, "fTextBoxPwd", pwd);
			Call(editor, "OnConfirmed");
		}

		private void Online(string user)
		{
			Login(user, "secret");
			Sure(() => LoggedIn(user), "online " + user);
			CloseOverlays();
		}

		// Online at both ends, and the login done: just after it goes online the app watches for a drop
		// (PostLoginSucceeded), then loads the user's data, Billing last (it takes its packets from then on).
		private bool LoggedIn(string user)
		{
			System.Collections.ArrayList listeners = (System.Collections.ArrayList)Get(App.Communicator, "fStatusListeners");
			System.Collections.Hashtable processors = (System.Collections.Hashtable)Get(App.Communicator, "fP2PProcessors");
			lock (listeners.SyncRoot) lock (processors.SyncRoot)
				return App.Communicator.IsOnline && fApp.IsOnlineAtServer(user) && listeners.Contains(App) && processors.ContainsValue(App.BillingComponent);
		}

		private void Sure(Func<bool> cond, string what, int ms = 20000)
		{
			if (Wait(cond, ms)) return;
			object o = Ui(() => Overlay);
			Assert.True(false, what + ": " + string.Join(",", ((System.Collections.IDictionary)Get(fApp.Server, "fOnline")).Keys.Cast<string>()) + " " + App.Communicator.Status + " " + App.Setting.UserID + " " + Ui(() => Canvas) + " " + o
				+ " " + (o is Smartui.SmartMsgBox ? ((Smartui.SmartMsgBox)o).Text : ""));
		}

		// The top canvas once it is of type T and shown (OnShown runs when the slide-in is painted).
		private T Top<T>() where T : Smartui.SmartCanvas
		{
			T c = null;
			Sure(() => (c = Ui(() => Canvas) as T) != null && (bool)Get(c, "fShown"), "shown " + typeof(T).Name);
			return c;
		}

		private void Logout()
		{
			App.Logout();
			Sure(() => App.Communicator.IsOffline, "offline");
			// the reader of the old connection polls every 100 ms; one started sooner reads beside it
			Thread.Sleep(300);
		}

		private RegSettingEditorView Register(string user)
		{
			RegSettingEditorView editor = Ui(() => new RegSettingEditorView(App));
			Ui(() => editor.Show());
			Top<Smartui.SmartCanvas>();
			SetText(editor, "fTextBoxUserName", user);
			SetText(editor, "fTextBoxPwd", "pw12");
			SetText(editor, "fTextBoxEmail", user.Replace("#", "") + "@mail.example");
			Call(editor, "OnConfirmed");
			return editor;
		}

		public void WelcomeDialogOnFirstStart()
		{
			Assert.IsType<RegLoginDialog>(fApp.StartOverlay);
		}

		public void RegisterNewAccountThenLogIn()
		{
			Logout();
			Register("carol");
			Press(Box("REGISTRATION_SUCCEEDED"), "OK");
			Assert.Equal("pw12", fApp.Server.Accounts.Find("carol" + Postfix).Password);
			Sure(() => App.Communicator.IsOnline && fApp.IsOnlineAtServer("carol"), "2");
			Sure(() => App.Setting.AutoLogin && App.Setting.UserVerified, "verified");
		}

		public void RegisterNameTaken()
		{
			Register("bob");
			Box("USERNAME_EXISTS");
		}

		public void RegisterNameWithBadCharacter()
		{
			Register("e#ve");
			Box("USERNAME_RULE_CONTENT");
			Assert.Null(fApp.Server.Accounts.Find("e#ve" + Postfix));
		}

		public void LogInWithSavedAccount()
		{
			Online("bob");
			Logout();
			Fire("fCmdGoOnline");
			Sure(() => App.Communicator.IsOnline && fApp.IsOnlineAtServer("bob"), "3");
		}

		public void LogInWithWrongPassword()
		{
			Logout();
			Login("bob", "wrong");
			Box("UNABLE_TO_LOGIN", 30000);
			Assert.False(App.Setting.UserVerified);
			Assert.True(App.Communicator.IsOffline);
		}

		public void BackgroundLoginWithDashB()
		{
			Process child = fApp.StartChild("dave", "secret", "-b");
			try
			{
				Sure(() => fApp.IsOnlineAtServer("dave"), "4", 40000);
			}
			finally
			{
				child.Kill();
				child.WaitForExit(10000);
			}
		}

		public void GoOfflineStaysOffline()
		{
			Online("bob");
			Fire("fCmdGoOffline");
			Sure(() => App.Communicator.IsOffline && !fApp.IsOnlineAtServer("bob"), "5");
			Thread.Sleep(5000);
			Assert.True(App.Communicator.IsOffline);
		}

		public void StayOfflineCancelsLogin()
		{
			Online("bob");
			Logout();
			// the components' load requests may leave their progress boxes open when the logout cuts them short
			CloseOverlays();
			// a server that takes the connection and never answers keeps the login going
			TcpListener silent = new TcpListener(IPAddress.Parse("127.0.0.2"), fApp.Server.TcpPort);
			silent.Start();
			App.Setting.ServerAddr = "127.0.0.2";
			try
			{
				Fire("fCmdGoOnline");
				Sure(() => App.Communicator.IsLoginingToServer, "6");
				Fire("fCmdStayOffline");
				Sure(() => App.Communicator.IsOffline, "7", 45000);
				// the login closes its progress box just after it goes offline; no other box comes
				Sure(() => Ui(() => Overlay as Smartui.SmartMsgBox) == null, "login box closed");
			}
			finally
			{
				App.Setting.ServerAddr = "127.0.0.1";
				silent.Stop();
			}
		}

		public void OfflineModeWhenServerUnreachable()
		{
			Online("bob");
			Logout();
			App.Setting.ServerAddr = "127.0.0.3";
			try
			{
				App.Login();
				Box("PROMPT_CONN_FAILED_OFFLINE");
				Sure(() => App.DataStore.Opened, "8");
			}
			finally
			{
				App.Setting.ServerAddr = "127.0.0.1";
			}
		}

		public void SilentReconnectWhenServerDrops()
		{
			Online("bob");
			System.Collections.IDictionary online = (System.Collections.IDictionary)Get(fApp.Server, "fOnline");
			object session = online["bob" + Postfix];
			((Session)session).Close();
			Sure(() => App.Communicator.IsOnline && fApp.IsOnlineAtServer("bob") && online["bob" + Postfix] != session, "reconnected", 30000);
			Assert.Null(Ui(() => Overlay));
		}

		public void KickedWhenLoggedInElsewhere()
		{
			Online("bob");
			ICommunicator second = CommunicatorFactory.CreateCommunicator();
			try
			{
				second.StartWorkerThread();
				Assert.True(second.Connect("127.0.0.1", fApp.Server.TcpPort, false));
				Assert.Equal(AuthenticateResult.SUCCEEDED, second.Authenticate(second.GenPasskey("bob" + Postfix, "secret")));
				Box("KICKOUT");
				Sure(() => App.Communicator.IsOffline, "9");
				Thread.Sleep(5000);
				Assert.True(App.Communicator.IsOffline);
			}
			finally
			{
				second.Dispose();
			}
		}

		public void GeneralSettingsSavedAndReadBack()
		{
			Online("bob");
			Ui(() => App.ShowSettingEditor());
			SettingEditor editor = Top<SettingEditor>();
			Ui(() => ((Smartui.SmartCheckBox)Get(editor, "fChkBoxSound")).Checked = false);
			SetText(editor, "fTxtBoxShowScrnSaver", "3");
			Call(editor, "OnConfirmed");
			Ui(() => App.Setting.LoadFromRegistry());
			Assert.False(App.Setting.UseSoundNotify);
			Assert.Equal(3, App.Setting.IdleInterval);
			// no screen saver again for the jobs that follow, which give the app no input
			Ui(() => { App.Setting.IdleInterval = -1; App.Setting.SaveToRegistry(); App.Renderer.IdleInterval = -1; });
		}

		public void LoginSettingsSavedAndReadBack()
		{
			Logout();
			Login("bob", "secret");
			Sure(() => App.Communicator.IsOnline, "11");
			// the login marks the user verified just after it goes online
			Sure(() => { Ui(() => App.Setting.LoadFromRegistry()); return App.Setting.UserVerified; }, "verified");
			Assert.Equal("bob" + Postfix, App.Setting.UserID);
			Assert.True(App.Setting.AutoLogin);
			Assert.Equal(App.Communicator.GenPasskey("bob" + Postfix, "secret"), App.Setting.PassKey);
			Assert.Equal("Internet", App.Setting.GetConnectionTypeFromReg());
		}

		public void ChangeLanguage()
		{
			LangSettingEditorView editor = Ui(() => new LangSettingEditorView(App));
			Ui(() => editor.Show());
			Top<Smartui.SmartCanvas>();
			Ui(() => ((Smartui.SmartComboBox)Get(editor, "fCbBoxLang")).SelectedIdx = 1);
			Call(editor, "OnConfirmed");
			Press(Box("LANG_CHANGE_PROMPT"), "OK");
			Ui(() => App.Setting.LoadFromRegistry());
			Assert.Equal("CN", App.Setting.Language);
			App.Setting.Language = "EN";
			Ui(() => App.Setting.SaveToRegistry());
		}

		public void Help()
		{
			Fire("fCmdHelp");
			Top<HelpDialog>();
			Assert.False(string.IsNullOrEmpty(S("HELP_CONTENT")));
		}

		public void TopupRefused()
		{
			Online("bob");
			object menu = Get(App, "fSysMenuCmdHandler");
			Assert.Contains(Get(menu, "fCmdTopup"), Ui(() => ((Smartui.ISmartMenuCommandProvider)menu).MenuCmds));
			Fire("fCmdTopup");
			TopupSettingEditor editor = Top<TopupSettingEditor>();
			Assert.Equal("bob", Ui(() => (string)Get(Get(editor, "fTextBoxUserName"), "Text")));
			SetText(editor, "fTextBoxPin", "12345678");
			Call(editor, "OnConfirmed");
			Box("ERR_PIN");
			Assert.Equal(0, fApp.Server.Accounts.Find("bob" + Postfix).Balance);
		}

		public void UpgradeAccountRefusedAsUnpaid()
		{
			Online("bob");
			Ui(() => App.ShowUpgradeAccountPriceView());
			AccountUpgradeView view = Top<AccountUpgradeView>();
			Sure(() => Ui(() => (string)Get(Get(view, "fLabelPromptFirst"), "Text")).Contains("5.00 USD"), "15");
			CloseOverlays();
			SetText(view, "fTextBox", "6591234567");
			Ui(() => view.CommandFired((Smartui.SmartCommand)Get(view, "fCmdContinue"), new Smartui.SmartCommandEventArgs()));
			Sure(() => Ui(() => (string)Get(Get(view, "fLabelTextbox"), "Text")) == S("VERIFICATION_CODE"), "16");
			SetText(view, "fTextBox", "1234");
			Ui(() => view.CommandFired((Smartui.SmartCommand)Get(view, "fCmdContinue"), new Smartui.SmartCommandEventArgs()));
			Box("WRONG_VERIFICATION_CODE");
			Assert.Equal(0, fApp.Server.Accounts.Find("bob" + Postfix).Level);
		}

		public void ReturnToDesktop()
		{
			Form form = Ui(() => (Form)App.Renderer.TopLevelControl);
			Fire("fCmdRtnToDesktop");
			Assert.False(Ui(() => form.Visible));
			Ui(() => form.Show());
		}

		public void ExitEndsProcessAndRemovesTemp()
		{
			Process child = fApp.StartChild("erin", "secret");
			try
			{
				Sure(() => fApp.IsOnlineAtServer("erin"), "17", 40000);
				CloseOtherWindows();
				Assert.True(child.WaitForExit(30000), "exit");
				Assert.False(Directory.Exists(Path.Combine(Path.GetDirectoryName(typeof(MoApp).Assembly.Location), ".tmp")), ".tmp");
				Assert.False(fApp.IsOnlineAtServer("erin"), "erin online");
			}
			finally
			{
				if (!child.HasExited) child.Kill();
			}
		}

		public void TestFormConnectAndDisconnect()
		{
			Online("bob");
			StatusRecorder recorder = new StatusRecorder();
			App.Communicator.RegisterStatusListener(recorder);
			TestForm form = Ui(() => new TestForm());
			try
			{
				Click(form, "button1");
				Assert.True(App.Communicator.IsOnline);
				Click(form, "button2");
				Sure(() => recorder.SawOffline, "disconnected");
				// the app's own listener then logs in again silently
				Sure(() => App.Communicator.IsOnline && fApp.IsOnlineAtServer("bob"), "reconnected");
			}
			finally
			{
				App.Communicator.RemoveStatusListener(recorder);
				Ui(() => form.Dispose());
			}
		}

		private static void Click(Form form, string button)
		{
			Button b = (Button)Get(form, button);
			Ui(() => typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(b, new object[] { EventArgs.Empty }));
		}

		private class StatusRecorder : ICommunicatorStatusListener
		{
			public volatile bool SawOffline;
			public void CommunicatorStatusChanged(ICommunicator communicator, CommunicatorStatus status)
			{
				if (status == CommunicatorStatus.OFFLINE) SawOffline = true;
			}
		}
	}
}
