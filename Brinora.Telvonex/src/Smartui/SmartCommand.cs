/*
 * A menu command with display text and one listener. Firing it passes the command itself and the
 * event args to the listener's CommandFired; a command with no listener does nothing when fired.
 * The Text setter turns null into an empty string.
 */
using Brinora.Telvonex.Resources;

namespace Brinora.Telvonex.Smartui
{
    public class SmartCommand
    {
        private string fText;
        private ISmartCommandListener fListener;

        public ISmartCommandListener Listener
        {
            set{fListener = value;}
        }
        public string Text
        {
            get{return fText;}
            set
            {
                if ( value == null)
                    fText = "";
                else
                    fText = value;
            }
        }

        public SmartCommand(string text)
        {
            Text = text;
        }

        internal void FireCommand()
        {
            this.FireCommand(new SmartCommandEventArgs());
        }
        internal void FireCommand(SmartCommandEventArgs e)
        {
            if(fListener != null)
                fListener.CommandFired(this, e);
        }
    }
}
