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
            Component.Contact.Component contact = new Component.Contact.Component();
            MoApp.INST.ComponentManager.AddComponent(contact);
            home.AddComponent(contact);
            Component.Rss2.Component rss = new Component.Rss2.Component();
            MoApp.INST.ComponentManager.AddComponent(rss);
            home.AddComponent(rss);
            Component.Email.Component email = new Component.Email.Component();
            MoApp.INST.ComponentManager.AddComponent(email);
            home.AddComponent(email);
            Component.Files.Component files = new Component.Files.Component();
            MoApp.INST.ComponentManager.AddComponent(files);
            home.AddComponent(files);
            Component.Organizer.Component organizer = new Component.Organizer.Component();
            MoApp.INST.ComponentManager.AddComponent(organizer);
            home.AddComponent(organizer);
            Component.MoTalk.Component moTalk = new Component.MoTalk.Component();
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
