/*
 * Lets a chat pick a smiley from a list. ShowWithCallback stores a callback and shows the view,
 * and choosing an entry by click or by the Select menu command passes the Smiley to that callback.
 * The view closes itself only when the callback returns true, so the callback can reject a choice
 * and keep the picker open.
 */
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Resources;
using System.Collections;

namespace Brinora.Telvonex.Component.Chat
{
    public class SmileyListView : SmartListView
    {
        private SmileySelectedCallback fOnSmileySelected;

        private SmartCommand fCmdSelect;

        public SmileyListView():base()
        {
            fCmdSelect = new SmartCommand(StringResources.INST.Get("SELECT"));
            fCmdSelect.Listener = this;
            Title = StringResources.INST.Get("SMILEY");
        }

        public void ShowWithCallback(SmileySelectedCallback callback)
        {
            fOnSmileySelected = callback;
            Show();
        }

        protected override void OnItemClicked ()
        {
            base.OnItemClicked ();
            // Nothing happens without a callback or when the selected entry is not a Smiley. After
            // a true return the callback is cleared before SwitchBack, so a later click cannot
            // fire it again.
            if(fOnSmileySelected != null)
            {
                object i = this.SelectedEntry as Smiley;
                if(i != null)
                {
                    if(fOnSmileySelected((Smiley)i))
                    {
                        fOnSmileySelected = null;
                        SwitchBack();
                    }
                }
            }
        }

        protected override void ContributeMenuCmd (ArrayList cmds)
        {
            base.ContributeMenuCmd (cmds);
            cmds.Add(fCmdSelect);
        }

        public override void CommandFired(SmartCommand command, SmartCommandEventArgs e)
        {
            base.CommandFired (command, e);
            if(e.Handled) return;

            if(command == fCmdSelect)
            {
                this.OnItemClicked();
            }
        }
    }
}
