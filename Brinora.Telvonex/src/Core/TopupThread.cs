using System;
using System.Net;
using Brinora.Telvonex.Logging;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Core {
    public class TopUpThread : HttpRequestThread {
        
        public TopUpThread(MoApp moApp, string username, string pin) {
            fMoApp = moApp;
            fUserName = username.ToLower();
            fPin = pin;
        }

        protected override void WorkerFunc() {
            fTopupDlg = SmartProgressMsgBox.Progress(StringResources.INST.Get("ADDING_CREDIT"));
            fTopupDlg.Show();
            try {
                string url = "http://" + fMoApp.Setting.ServerAddr + ":8080/addcredit";
                {
                    byte[] byteResp = SendHttpRequest(url, GET, null, null, null);
                    url = TextConverter.FromUTF8(byteResp);
                }
                WebHeaderCollection headers= new WebHeaderCollection();
                
                
                {
                    String urlReq = url + "?userid=" + fUserName + "&pin=" + fPin;
                    byte[] byteResp = SendHttpRequest(urlReq, POST, null, null, headers);
                    String respText = TextConverter.FromUTF8(byteResp);
                    TopupResult res = (TopupResult)byte.Parse(respText);
                    SmartMsgBox msgResult;
                    switch (res) {
                        case TopupResult.SUCCESS:
                            msgResult = SmartMsgBox.Info(StringResources.INST.Get("CREDIT_ADDED"));
                            break;
                        case TopupResult.FAILED_INVALID_PIN:
                            msgResult = SmartMsgBox.Info(StringResources.INST.Get("ERR_PIN"));
                            break;
                        default:
                            msgResult = SmartMsgBox.Error(StringResources.INST.Get("TOPUP_FAILED"));
                            break;
                    }
                    if (res == TopupResult.SUCCESS)
                        msgResult.GotResult += new SmartMsgBoxEventHandler(OnSuceedMsgBoxGotResult);
                    else
                        msgResult.GotResult += new SmartMsgBoxEventHandler(OnFailedMsgBoxGotResult);

                    msgResult.Show();
                }
            } catch (Exception) {
                if (Logger.IsErrorEnabled) Logger.Error("Topup error");
            } finally {
                fTopupDlg.Close();
            }
        }

        private void OnSuceedMsgBoxGotResult(SmartMsgBox msgBox) {

        }

        private void OnFailedMsgBoxGotResult(SmartMsgBox msgBox) {
            fMoApp.ShowTopupSettingEditor();
        }

        private const String POST = "POST";
        private const String GET = "GET";
        private const char CR = (char)13;
        private const char NL = (char)10;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(TopUpThread));
        private MoApp fMoApp;
        private string fUserName;
        private string fPin;
        private SmartMsgBox fTopupDlg;
    }
}
