using System;
using Brinora.Telvonex.Net;
using Brinora.Telvonex.Smartui;
using MoNet = Brinora.Telvonex.Net.MoNet;
namespace Brinora.Telvonex.Core {
    
    public class SystemMenuCmdHandler : ISmartMenuCommandProvider, ISmartCommandListener, ICommunicatorStatusListener {
        private MoApp fMoApp;

        private SmartCommand fCmdGoOnline;
        private SmartCommand fCmdGoOffline;
        private SmartCommand fCmdStayOffline;
        private SmartCommand fCmdSetting;
        private SmartCommand fCmdExit;
        private SmartCommand fCmdRtnToDesktop;
        private SmartCommand fCmdUpgradeAccount;
        private SmartCommand fCmdHelp;
        private SmartCommand fCmdTopup;
        
        public SystemMenuCmdHandler(MoApp app) {
            fMoApp = app;
            fCmdStayOffline = new SmartCommand(StringResources.INST.Get("STAY_OFFLINE"));
            fCmdStayOffline.Listener = this;

            fCmdGoOnline = new SmartCommand(StringResources.INST.Get("GO_ONLINE"));
            fCmdGoOnline.Listener = this;

            fCmdGoOffline = new SmartCommand(StringResources.INST.Get("GO_OFFLINE"));
            fCmdGoOffline.Listener = this;

            fCmdExit = new SmartCommand(StringResources.INST.Get("EXIT"));
            fCmdExit.Listener = this;

            fCmdSetting = new SmartCommand(StringResources.INST.Get("GENERAL_SETTINGS"));
            fCmdSetting.Listener = this;

            fCmdRtnToDesktop = new SmartCommand(StringResources.INST.Get("RTN_DESKTOP"));
            fCmdRtnToDesktop.Listener = this;

            fCmdUpgradeAccount = new SmartCommand(StringResources.INST.Get("UPGRADE_ACCOUNT"));
            fCmdUpgradeAccount.Listener = this;

            fCmdHelp = new SmartCommand(StringResources.INST.Get("HELP_MENU"));
            fCmdHelp.Listener = this;

            fCmdTopup = new SmartCommand(StringResources.INST.Get("TOPUP"));
            fCmdTopup.Listener = this;
        }


        public void CommandFired(SmartCommand command, SmartCommandEventArgs e) {
            
            e.Handled = true;
            if (command == fCmdGoOnline) {
                 fMoApp.Login();               
                
            } else if (command == fCmdGoOffline) {
                 fMoApp.Logout();
              
            } else if (command == fCmdExit) {
                 SmartMsgBox msgBox = SmartMsgBox.Confirm(StringResources.INST.Get("CONFIRM_EXIT"));
                msgBox.GotResult += new SmartMsgBoxEventHandler(OnConfirmExitGotResult);
                msgBox.Show();
            } else if (command == fCmdSetting) {
                 fMoApp.ShowSettingEditor();
              
            } else if (command == fCmdStayOffline) {
                 fMoApp.CancelLogin();
                 
             } else if (command == fCmdRtnToDesktop) {
                 fMoApp.Hide();

             } else if (command == fCmdUpgradeAccount) {
                 fMoApp.ShowUpgradeAccountPriceView();
             } else if (command == fCmdTopup) {
                 fMoApp.ShowTopupSettingEditor();
             } else if (command == fCmdHelp) {
                 fMoApp.ShowHelpWindow();

             } else {
                e.Handled = false;
            }
        }

        private void OnConfirmExitGotResult(SmartMsgBox msgBox) {
            if (msgBox.Result == SmartMsgBoxStyle.YES) fMoApp.Exit();
        }

        private void OnGoOfflineGotResult(SmartMsgBox msgBox) {
            if (msgBox.Result == SmartMsgBoxStyle.YES) fMoApp.Logout();            
        }

        public SmartCommand[] MenuCmds {
            get {
                System.Collections.ArrayList al = new System.Collections.ArrayList();
                if (!fMoApp.Renderer.HasOverlay) {
                    if (fMoApp.Setting.UserVerified) {
                        if (fMoApp.Communicator.IsOnline) {
                            al.Add(fCmdGoOffline);
                        } else if (fMoApp.Communicator.IsOffline) {
                            al.Add(fCmdGoOnline);
                        } else {
                            //connecting
                            al.Add(fCmdStayOffline);
                        }
                    }
                    al.Add(fCmdSetting);
                    if (fMoApp.Setting.UserVerified) al.Add(fCmdTopup); // nothing else opens the top-up editor

                    try {
                        MoNet.UserStatus status = ((MoNet.Communicator)MoApp.INST.Communicator).UserStatus;

                        if (status.UserLevel == MoNet.UserLevel.NORMAL || (status.UserLevel == MoNet.UserLevel.VIP && status.UserFlag == MoNet.UserFlag.GIFT))
                            al.Add(fCmdUpgradeAccount);
                    } catch (Exception) { }
                }

                al.Add(SmartMenu.SEPERATOR);

                al.Add(fCmdHelp);
                al.Add(fCmdRtnToDesktop);
                al.Add(fCmdExit);
                return (SmartCommand[])al.ToArray(typeof(SmartCommand));
            }
        }

        public void CommunicatorStatusChanged(ICommunicator communicator, 
                                              CommunicatorStatus status) {
                fMoApp.Renderer.UpdateMenu();
        }
    }
}
