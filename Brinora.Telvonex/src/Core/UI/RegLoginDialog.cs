/*
 * Welcome dialog that offers login, registration and language setting, with each command
 * forwarding to the matching editor on the application object it was given. Commands go to the
 * base dialog first, and those it leaves unhandled are dispatched here.
 */
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Core.UI
{
    public class RegLoginDialog : SmartTextDialog, ISmartCommandListener
    {
        public RegLoginDialog(MoApp app)
            : base(StringResources.INST.Get("WELCOME"), null, StringResources.INST.Get("WIZARD_INFO"))
        {
            // The application object is kept for the dialog's lifetime and receives every action
            // chosen here.
            fMoApp = app;
            
            fCmdLogin = new SmartCommand(StringResources.INST.Get("LOGIN"));
            fCmdLogin.Listener = this;

            fCmdRegister = new SmartCommand(StringResources.INST.Get("REGISTER_NOW"));
            fCmdRegister.Listener = this;

            fCmdOffline = new SmartCommand(StringResources.INST.Get("STAY_OFFLINE"));
            fCmdOffline.Listener = this;

            fCmdLangSetting = new SmartCommand(StringResources.INST.Get("LANG_SETTING"));
            fCmdLangSetting.Listener = this;

            // Only these three commands are shown in the dialog.
            Commands = new SmartCommand[] { fCmdLogin, fCmdRegister, fCmdLangSetting };
        }

        public override void CommandFired(SmartCommand command, SmartCommandEventArgs e)
        {
            base.CommandFired(command, e);
            if (e.Handled)
                return;
            // The command is marked handled up front, and the final else clears the flag so that
            // commands not owned by this dialog keep propagating.
            e.Handled = true;

            if (command == fCmdLogin)
                fMoApp.ShowLoginSettingEditor();
            else if (command == fCmdRegister)
                fMoApp.ShowRegSettingEditor();
            else if (command == fCmdOffline)
                fMoApp.EnterOfflineMode();
            else if (command == fCmdLangSetting)
                fMoApp.ShowLangSettingEditor();
            else
                e.Handled = false;
        }

        private SmartCommand fCmdLogin;
        private SmartCommand fCmdRegister;
        private SmartCommand fCmdOffline;
        private SmartCommand fCmdLangSetting;
        private MoApp fMoApp;
    }
}
