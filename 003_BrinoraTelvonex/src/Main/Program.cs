using System;
using System.ComponentModel;
using System.Windows.Forms;

using Brinora.Telvonex.Component;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Core.Config;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Main {
    public class Program {
        [STAThread]
        public static void Main(string[] args) {
            // before any StringResources exists: each copies the table of the language set now
            AbstractStringResources.Language = Setting.INST.Language;

            Form form = new Form();
            form.Text = "Telvonex";
            SmartRenderer.InitSingleton();
            SmartRenderer.INST.AppendToForm(form);
            form.ClientSize = SmartRenderer.INST.Size;
            SmartRenderer.INST.Start();

            MoApp.InitSingleton();
            // components are created after MoApp: their constructors use MoApp.INST
            ComponentMainView home = new ComponentMainView();
            Component.Chat.Component chat = new Component.Chat.Component();
            MoApp.INST.ComponentManager.AddComponent(chat);
            home.AddComponent(chat);
            Brinora.Telvonex.Component.IComponent rss = new Brinora.Telvonex.Component.Rss2.Component();
            MoApp.INST.ComponentManager.AddComponent(rss);
            home.AddComponent(rss);
            Brinora.Telvonex.Component.IComponent moTalk = new Brinora.Telvonex.Component.MoTalk.Component();
            MoApp.INST.ComponentManager.AddComponent(moTalk);
            home.AddComponent(moTalk);
            SmartRenderer.INST.ShowCanvas(home);

            // the login threads show their boxes through the form's window: it must exist first
            form.Show();
            MoApp.INST.Initialize(Array.IndexOf(args, "-b") >= 0);
            SmartRenderer.INST.StartIdlePoller();
            form.Closing += new CancelEventHandler(OnFormClosing);
            Application.Run(form);
        }

        private static void OnFormClosing(object sender, CancelEventArgs e) {
            if (!MoApp.INST.Exited) {
                e.Cancel = true;
                MoApp.INST.Exit();
            }
        }
    }
}
