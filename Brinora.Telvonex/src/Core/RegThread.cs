/*
 * Registers a new user with the server on a worker thread while a progress dialog is shown.
 * WorkerFunc first sends a GET to the register URL to learn a servlet URL. It then POSTs to that
 * URL once to get a cookie from the "sc" response header. Finally it POSTs the registration form
 * with that cookie and parses the "key=value" reply lines. The outcome appears in a message box;
 * when it is dismissed, the handler either logs in or returns to the registration/login dialog.
 */
using System;
using System.Net;
using System.Text;
using Brinora.Telvonex.Logging;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Core
{
	public sealed class RegThread : HttpRequestThread
	{
		#region Private Constants
		
		private const string PARAM_ACTION = "a";
        private const string PARAM_LANG = "l";
		private const string PARAM_USER_NAME = "e";
		private const string PARAM_PWD = "p";
		private const string PARAM_ALTERNATIVE_EMAIL = "ae";
		private const string PARAM_DOMAIN = "d";
		private const string PARAM_PREFIX = "p";
		private const string PARAM_COOKIE = "c";
		private const string PARAM_SET_COOKIE = "sc";
		private const string PARAM_REGISTER_RESULT = "r";
		
		private const string ACTION_REGISTER = "reg";
		private const string ACTION_GENERATE = "gen";
		
		private const char CR = '\r';
		private const char NL = '\n';
		
		#endregion

		/// <summary>
		/// Values of the "r=" reply line. Any other parsed byte falls to the default case and is
		/// reported as failure.
		/// </summary>
		private enum RegResult : byte
        {
			SUCCESS = 0,
			USERNAME_EXIST = 1,
			WRONG_COOKIE = 2,
			UNKNOWN = 0xFF
		}
		
		private static ILog Logger = LogManager.GetLogger(typeof(RegThread));
		
		private string fUserName;
		private string fPassword;
		private string fEmailAddr;
		
		private MoApp fMoApp;
		
		private SmartMsgBox fRegisteringDlg;
		
		public RegThread(MoApp moApp, string username, string password, string emailAddr)
		{
			fMoApp = moApp;
			
			fUserName = username;
			fPassword = password;
			fEmailAddr = emailAddr;
		}
		
		protected override void WorkerFunc()
		{
			// The finally block closes this dialog on every path, including exceptions.
			fRegisteringDlg = SmartProgressMsgBox.Progress(StringResources.INST.Get("REGISTERING"), false);
			fRegisteringDlg.Show();
			
			try
            {
				string url0 = "http://" + fMoApp.Setting.ServerAddr + ":8080/register";
				string reServlet = TextConverter.FromUTF8(SendHttpRequest(url0, GET, null, null, null));
				
	            // An empty reply means no servlet URL came back, so failure is reported without
	            // sending further requests.
	            if (reServlet.Length != 0)
	            {
					// The body of this POST is discarded; only its response headers are read, to
					// get the cookie.
					WebHeaderCollection responseHeaders = new WebHeaderCollection();
					SendHttpRequest(reServlet, POST, null, null, responseHeaders);
					
					string cookie = responseHeaders.Get(PARAM_SET_COOKIE);
					// Only the text before the first comma is kept; for example, "abc,def" becomes
					// "abc".
					int pos = cookie.IndexOf(',');
					if (pos != -1) cookie = cookie.Substring(0, pos);
					
					if (!AbstractStringResources.IsEmptyString(cookie))
	            	{
						string action = ACTION_REGISTER;
						string username = fUserName;
						string password = fPassword;
						string emailAddr = fEmailAddr;
										
						StringBuilder content = new StringBuilder();
						// The body is built as a=reg&l=...&e=...&p=...&ae=..., in that order.
						content.Append(PARAM_ACTION).Append("=").Append(action).Append("&");
						content.Append(PARAM_LANG).Append("=").Append(fMoApp.Setting.Language).Append("&");
						content.Append(PARAM_USER_NAME).Append("=").Append(username).Append("&");
						content.Append(PARAM_PWD).Append("=").Append(password).Append("&");
						content.Append(PARAM_ALTERNATIVE_EMAIL).Append("=").Append(emailAddr);
		                
						WebHeaderCollection headers = new WebHeaderCollection();
						headers.Add(PARAM_COOKIE, cookie);
						string req1 = TextConverter.FromUTF8(SendHttpRequest(reServlet, POST, headers, 
							TextConverter.ToUTF8(content.ToString()), null));
						// Splitting on both CR and NL leaves empty strings between "\r\n" pairs.
						// These match no prefix and are skipped.
						string[] resLns = req1.Split(new char[]{CR, NL});
						
						// The result stays UNKNOWN when no "r=" line arrives, and the failure
						// message is shown.
						RegResult result = RegResult.UNKNOWN;
						foreach (string line in resLns)
		                {
							// Each key is one letter, so Substring(2) drops the key and the '='.
							// For example, "r=1" parses to 1, which is USERNAME_EXIST, and "e=bob"
							// replaces the entered user name. A non-numeric or too-large value
							// makes Byte.Parse throw, which ends in the catch block.
							if (line.StartsWith(PARAM_REGISTER_RESULT + "="))
							{
								result = (RegResult) System.Byte.Parse(line.Substring(2));
							}
							else if (line.StartsWith(PARAM_USER_NAME + "="))
							{
								username = line.Substring(2);
							}
							else if (line.StartsWith(PARAM_PWD + "="))
							{
								password = line.Substring(2);
							}						
						}
					
						SmartMsgBox dlg;
						switch (result)
						{
							case RegResult.SUCCESS:
							{
								dlg = SmartMsgBox.Info(StringResources.INST.Get("REGISTRATION_SUCCEEDED"));
								// The stored name and password are the server's values when it
								// sent them, otherwise the entered ones. They are saved marked as
								// unverified.
								fMoApp.Setting.UserID = username;
								fMoApp.Setting.Password = password;
								fMoApp.Setting.UserVerified = false;
								fMoApp.Setting.SaveToRegistry();
								break;
							}
							
							case RegResult.UNKNOWN:
							{
								dlg = SmartMsgBox.Info(StringResources.INST.Get("REGISTRATION_FAILED"));
								break;
							}
							
							case RegResult.USERNAME_EXIST:
							{
								dlg = SmartMsgBox.Info(StringResources.INST.Get("USERNAME_EXISTS"));
								break;
							}
							
							case RegResult.WRONG_COOKIE:
							{
								dlg = SmartMsgBox.Info(StringResources.INST.Get("REGISTRATION_FAILED"));
								break;
							}
							
							default:
							{
								dlg = SmartMsgBox.Info(StringResources.INST.Get("REGISTRATION_FAILED"));
								break;
							}
						}
						
						// The chosen handler decides what follows when the dialog is dismissed:
						// login after success, otherwise a return to the registration/login
						// dialog.
						if (result == RegResult.SUCCESS) dlg.GotResult += new SmartMsgBoxEventHandler(OnSuceedMsgBoxGotResult);
						else dlg.GotResult += new SmartMsgBoxEventHandler(OnFailedMsgBoxGotResult);
						dlg.Show();
	            	}
	            	else
	            	{
	            		if (Logger.IsErrorEnabled) Logger.Error("Registration error");
						SmartMsgBox dlg = SmartMsgBox.Error(StringResources.INST.Get("REGISTRATION_FAILED"));
						dlg.GotResult += new SmartMsgBoxEventHandler(OnFailedMsgBoxGotResult);
						dlg.Show();
	            	}
	            }
	            else
	            {
	            	if (Logger.IsErrorEnabled) Logger.Error("Registration error");
					SmartMsgBox dlg = SmartMsgBox.Error(StringResources.INST.Get("REGISTRATION_FAILED"));
					dlg.GotResult += new SmartMsgBoxEventHandler(OnFailedMsgBoxGotResult);
					dlg.Show();
	            }
			}
			catch (Exception ex)
            {
				// Any exception from the requests or from parsing ends here; it is logged and the
				// same failure dialog is shown.
				if (Logger.IsErrorEnabled) Logger.Error("Registration error", ex);
				SmartMsgBox dlg = SmartMsgBox.Error(StringResources.INST.Get("REGISTRATION_FAILED"));
				dlg.GotResult += new SmartMsgBoxEventHandler(OnFailedMsgBoxGotResult);
				dlg.Show();
			}
			finally
			{
				fRegisteringDlg.Close();
			}
		}
		
		/// <summary>
		/// Runs when the success box is dismissed. It enables auto-login, saves that setting, then
		/// logs in with the credentials saved earlier.
		/// </summary>
		private void OnSuceedMsgBoxGotResult(SmartMsgBox msgBox)
		{
			fMoApp.Setting.AutoLogin = true;
			fMoApp.Setting.SaveToRegistry();
			fMoApp.Login();
		}
		
		/// <summary>
		/// Every failure path returns the user to the registration/login dialog.
		/// </summary>
		private void OnFailedMsgBoxGotResult(SmartMsgBox msgBox)
		{
			fMoApp.PopRegLoginDlg();
		}
	}	
}
