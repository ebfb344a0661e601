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
            AddComponent(home, new Component.Chat.Component());
            AddComponent(home, new Component.Contact.Component());
            AddComponent(home, new Component.Rss2.Component());
            AddComponent(home, new Component.Email.Component());
            AddComponent(home, new Component.Files.Component());
            AddComponent(home, new Component.Organizer.Component());
            AddComponent(home, new Component.MoTalk.Component());
            SmartRenderer.INST.ShowCanvas(home);

            // the login threads show their boxes through the form's window: it must exist first
            form.Show();
            MoApp.INST.Initialize(Array.IndexOf(args, "-b") >= 0);
            SmartRenderer.INST.StartIdlePoller();
            form.Closing += new CancelEventHandler(OnFormClosing);
            Application.Run(form);
        }

        // registers the component with the app and puts it on the home carousel
        private static void AddComponent(ComponentMainView home, Component.IComponent component) {
            MoApp.INST.ComponentManager.AddComponent(component);
            home.AddComponent(component);
        }

        private static void OnFormClosing(object sender, CancelEventArgs e) {
            if (!MoApp.INST.Exited) {
                e.Cancel = true;
                MoApp.INST.Exit();
            }
        }
    }
}
