/*
 * Editor view for starting a call: it shows a balance label, a number box prefilled with "+", a
 * status label and a call image button, plus menu commands for call, history, contacts and
 * settings. A call can start from the Call command, a click on the image button, or Return on that
 * button, which also requires MoApp's communicator to be online. Each path rejects a number that
 * is empty or only "+" with a message box that refocuses the number box, otherwise it hands the
 * number and the configured caller number to the component's RequestEstimateCallTime. Public
 * updates (balance, status, called number) are queued through Renderer.Invoke as
 * UpdateMoTalkMainViewTask objects that call the private Change methods. The contact name is
 * looked up before showing and whenever the number box loses focus, and feeds the number label.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Util;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Component._Interfaces;

namespace Brinora.Telvonex.Component.MoTalk
{
    public class MoTalkMainView : BaseSmartEditorView
	{
        private SmartLabel fLabelBalance;
        private SmartLabel fLabelDesNumber;
        private SmartNormalTextBox fTextBoxDesNumber;
        private SmartLabel fLabelStatus;
        private SmartCommand fCmdMakeCall;
        private SmartCommand fCmdShowCallRecord;
        private SmartCommand fCmdShowLocalContact;        
        private SmartCommand fCmdSetMyNumber;
        private SmartImageButton fImgBtnCall;
        /// <summary>
        /// Overwritten from the number box text whenever a command is handled or the call button is
        /// used, and by ChangeCalledNumber.
        /// </summary>
        private string fCalledNumber;
        private string fCalledName;
        private IMoTalkComponent fComponent;        

        public string CalledName
        {
            get { return fCalledName; }
            set { fCalledName = value; }
        }
        
        public string CalledNumber
        {
            get { return fCalledNumber; }
            // The setter does not store the value directly; the field and text box change only
            // when the queued task runs, so the getter can return the old number until then.
            set { Renderer.Invoke(new UpdateMoTalkMainViewTask(this,value).TaskEventHandler); }
        }

        /// <summary>
        /// Only the menu commands and component are set here; the widgets they act on are created
        /// in InitializeComponents.
        /// </summary>
        public MoTalkMainView(IMoTalkComponent component)
            : base(StringResources.INST.Get("MOTALK"))
        {
            fCmdMakeCall = new SmartCommand(StringResources.INST.Get("CALL"));
            fCmdMakeCall.Listener = this;

            fCmdShowCallRecord = new SmartCommand(StringResources.INST.Get("HISTORY"));
            fCmdShowCallRecord.Listener = this;

            fCmdShowLocalContact = new SmartCommand(StringResources.INST.Get("CONTACT"));
            fCmdShowLocalContact.Listener = this;
            
            fCmdSetMyNumber = new SmartCommand(StringResources.INST.Get("SETTINGS"));
            fCmdSetMyNumber.Listener = this;
            
            fComponent = component;
        }

        public void ShowBalance(int moDollars)
        {
            Renderer.Invoke(new UpdateMoTalkMainViewTask(this, moDollars).TaskEventHandler);
        }

        public void ShowStatusString(string statusString, HAlign align)
        {
            Renderer.Invoke(new UpdateMoTalkMainViewTask(this, statusString, align).TaskEventHandler);
        }

        /// <summary>
        /// Rebuilds the label as the BALANCE string, a space and the amount, then sizes it to the
        /// measured text plus 2 px before relaying out; repainting is skipped while hidden.
        /// </summary>
        private void ChangeBalance(int amount)
        {
            fLabelBalance.Text = StringResources.INST.Get("BALANCE") + " " +  amount.ToString();
            fLabelBalance.Width = StringUtils.MeasureString(fLabelBalance.Text, fLabelBalance.Font).Width + 2;
            LayoutWidget();
			if (Visible) Invalidate();
        }

        private void ChangeCalledNumber(string calledNumber)
        {
            fTextBoxDesNumber.Text = calledNumber;
            fCalledNumber = calledNumber;
            Invalidate();
        }

        /// <summary>
        /// Only non-left alignments get the width re-measured; a LEFT status keeps whatever width
        /// the label already had.
        /// </summary>
        private void ChangeStatusString(string statusString,HAlign align)
        {
            fLabelStatus.Text = statusString;
            fLabelStatus.Align = align;
            if(align != HAlign.LEFT)
                fLabelStatus.Width = StringUtils.MeasureString(fLabelStatus.Text,fLabelStatus.Font).Width + 2;
            LayoutWidget();
        }

        /// <summary>
        /// Menu order is call, history, contacts, settings, followed by anything the base class
        /// adds.
        /// </summary>
        protected override void ContributeMenuCmd(ArrayList cmds)
        {
            cmds.Add(fCmdMakeCall);
            cmds.Add(fCmdShowCallRecord);
            cmds.Add(fCmdShowLocalContact);
            cmds.Add(fCmdSetMyNumber);

            base.ContributeMenuCmd(cmds);
        }

        private void EnterPhoneToCallMsgBoxGotResult(SmartMsgBox msgBox)
        {
            fTextBoxDesNumber.Focus();
        }

        /// <summary>
        /// The base handler runs first and can consume the command. The number box is copied into
        /// fCalledNumber before any command is checked, so even history or settings refresh it.
        /// </summary>
        public override void CommandFired(SmartCommand command, SmartCommandEventArgs e)
        {
            base.CommandFired(command, e);

            if (e.Handled) return;

            fCalledNumber = fTextBoxDesNumber.Text;
            if (command == fCmdMakeCall)
            {
                // Trim means " + " is rejected like "+", while "+65..." passes; unlike
                // CallButton_KeyDown there is no online check here.
                if (AbstractStringResources.IsEmptyString(fCalledNumber) || fCalledNumber.Trim() == "+")
                {
                    SmartMsgBox m = SmartMsgBox.Info(StringResources.INST.Get("PLEASE_ENTER_THE_PHONE_NUMBER_WITH_COUNTRY_CODE"));
                    m.GotResult += this.EnterPhoneToCallMsgBoxGotResult;
                    m.Show();
                }
                else
                {
                    fComponent.RequestEstimateCallTime(fCalledNumber, fComponent.Setting.CallerNumber, SmartMsgBox.Info(StringResources.INST.Get("CALLING")));
                }
            }
            else if (command == fCmdShowCallRecord)
            {
                fComponent.OpenMoTalkCallRecordView();
            }
            else if (command == fCmdShowLocalContact)
            {
                // The view switches back before the contact view is opened.
                SwitchBack();
                fComponent.OpenLocalContactView();
            }
            else if (command == fCmdSetMyNumber)
            {
                fComponent.OpenSetMyNumberView();
            }
        }

        protected override bool ShowConfirm
        {
            get
            {
                return false;
            }
        }

        protected override void InitializeComponents()
        {
            fLabelBalance = new SmartLabel();
            fLabelBalance.Font = SmartCanvas.BoldFont;
            fLabelBalance.Text = StringResources.INST.Get("BALANCE");
            fLabelBalance.Align = HAlign.RIGHT;
            fLabelBalance.Width = StringUtils.MeasureString(fLabelBalance.Text, fLabelBalance.Font).Width + 2;
            Add(fLabelBalance);

            fLabelDesNumber = new SmartLabel();
            fLabelDesNumber.Font = SmartCanvas.BoldFont;
            fLabelDesNumber.Text = StringResources.INST.Get("PHONE_NUMBER");
            Add(fLabelDesNumber);

            fTextBoxDesNumber = new SmartNormalTextBox();
            fTextBoxDesNumber.Font = SmartCanvas.Font;
            // The "+" prefill invites a country code; the call checks treat a lone "+" as no
            // number.
            fTextBoxDesNumber.Text = "+";
            fTextBoxDesNumber.InputMode = Brinora.Telvonex.Native.InputMode.NUMBERS;
            fTextBoxDesNumber.LostFocus += new EventHandler(TextBoxDesNumber_LostFocus);            
            Add(fTextBoxDesNumber);

            fLabelStatus = new SmartLabel();
            fLabelStatus.Font = SmartCanvas.Font;
            fLabelStatus.Text = StringResources.INST.Get("PLEASE_ENTER_THE_PHONE_NUMBER_WITH_COUNTRY_CODE_EG_65_FOR_SINGAPORE_86_FOR_CHINA");
            Add(fLabelStatus);

            // A label holding a single space, added between the status label and the call button.
            SmartLabel l = new SmartLabel();
            l.Text = " ";
            l.Font = SmartCanvas.Font;
            Add(l);

            fImgBtnCall = new SmartImageButton(ImageResources.INSTANCE.Get("CALL"));
            fImgBtnCall.Align = HAlign.CENTER;
            fImgBtnCall.Clicked += new EventHandler(CallButton_Click);
            fImgBtnCall.KeyDown += new KeyEventHandler(CallButton_KeyDown);
            Add(fImgBtnCall);

            LayoutWidget();
        }

        /// <summary>
        /// The header label is rebuilt only when the lookup reports a different name, avoiding a
        /// relayout on every focus loss.
        /// </summary>
        private void TextBoxDesNumber_LostFocus(object sender, EventArgs e)
        {
            bool nameChanged = LookupCalledName(fTextBoxDesNumber.Text);
            if (nameChanged)
            {
                fLabelDesNumber.Text = AbstractStringResources.IsEmptyString(fCalledName) ?
                        StringResources.INST.Get("PHONE_NUMBER") :
                        StringResources.INST.Get("PHONE_NUMBER") + " [" + fCalledName + "]";
                LayoutWidget();
            }
        }

        /// <summary>
        /// Only Return is handled. Online, the event is marked handled whether or not the number is
        /// valid; offline, the online-only dialog is shown and the event stays unhandled.
        /// </summary>
        private void CallButton_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                if (MoApp.INST.Communicator.IsOnline)
                {
                    fCalledNumber = fTextBoxDesNumber.Text;
                    if (AbstractStringResources.IsEmptyString(fCalledNumber) || fCalledNumber.Trim() == "+")
                    {
                        SmartMsgBox m = SmartMsgBox.Info(StringResources.INST.Get("PLEASE_ENTER_THE_PHONE_NUMBER_WITH_COUNTRY_CODE"));
                        m.GotResult += this.EnterPhoneToCallMsgBoxGotResult;
                        m.Show();
                    }
                    else
                    {
                        fComponent.RequestEstimateCallTime(fCalledNumber, fComponent.Setting.CallerNumber, SmartMsgBox.Info(StringResources.INST.Get("CALLING")));
                    }
                    e.Handled = true;
                }
                else
                {
                    MoApp.INST.PopOnlineOnlyFeatureDlg();
                }
            }
        }

        /// <summary>
        /// Same validation as the Return path, without the online check.
        /// </summary>
        private void CallButton_Click(object sender, System.EventArgs e)
        {
            fCalledNumber = fTextBoxDesNumber.Text;
            if (AbstractStringResources.IsEmptyString(fCalledNumber) || fCalledNumber.Trim() == "+")
            {
                SmartMsgBox m = SmartMsgBox.Info(StringResources.INST.Get("PLEASE_ENTER_THE_PHONE_NUMBER_WITH_COUNTRY_CODE"));
                m.GotResult += this.EnterPhoneToCallMsgBoxGotResult;
                m.Show();
            }
            else
            {
                fComponent.RequestEstimateCallTime(fCalledNumber, fComponent.Setting.CallerNumber, SmartMsgBox.Info(StringResources.INST.Get("CALLING")));
            }
        }

        /// <summary>
        /// IsDirty is cleared first, so the base switch-back logic runs with the view marked clean.
        /// </summary>
        protected override bool PreSwitchBack()
        {
            IsDirty = false;
            return base.PreSwitchBack();
        }

        internal protected override void OnShown()
        {
            base.OnShown();

            fTextBoxDesNumber.Focus();
            fLabelDesNumber.Text = AbstractStringResources.IsEmptyString(fCalledName) ?
                        StringResources.INST.Get("PHONE_NUMBER") :
                        StringResources.INST.Get("PHONE_NUMBER") + " [" + fCalledName + "]";
        }

        /// <summary>
        /// Requests the balance and looks up the name before the base PreShown, so OnShown can
        /// display the name in the label.
        /// </summary>
        internal protected override void PreShown(SmartCanvas canvasToHide)
        {
            MoApp.INST.BillingComponent.RequestGetMoDollars();
            LookupCalledName(fTextBoxDesNumber.Text);
            base.PreShown(canvasToHide);
        }

        /// <summary>
        /// Returns true only when a lookup ran and its result differs from the stored name; e.g. a
        /// stored null and a lookup result of a name gives true. With an empty number or no CONTACT
        /// component, fCalledName is left untouched and false is returned.
        /// </summary>
        private bool LookupCalledName(string calledNumber)
        {
            bool nameChanged = false;
            if (!AbstractStringResources.IsEmptyString(calledNumber) && 
                MoApp.INST.ComponentManager.HasComponent("CONTACT"))
            {
                IContactComponent chatCompoenent = MoApp.INST.ComponentManager.GetComponent("CONTACT") as IContactComponent;
                string calledName = chatCompoenent.LookupName(calledNumber);
                if (!calledName.Equals(fCalledName))
                    nameChanged = true;
                else nameChanged = false;
                fCalledName = calledName;
            }
            return nameChanged;
        }

        /// <summary>
        /// Clears IsDirty without calling the base implementation.
        /// </summary>
        protected override void OnCancelled()
        {
            IsDirty = false;
        }

        protected override bool ShowHeader
        {
            get { return true; }
        }

        /// <summary>
        /// Holds the values for one queued update; each constructor fills only the fields its
        /// update needs and binds TaskEventHandler to the matching handler, which Renderer.Invoke
        /// then runs.
        /// </summary>
        private class UpdateMoTalkMainViewTask
        {
            private MoTalkMainView fView;
            private int fMoDollars;
            private string fCalledNumber;
            private string fStatusString;
            private HAlign fStatusStringAlign;

            internal EventHandler TaskEventHandler;

            public UpdateMoTalkMainViewTask(MoTalkMainView renderer, string calledNumber)
            {
                fView = renderer;
                fCalledNumber = calledNumber;
                TaskEventHandler = ChangeCalledNumber;
            }

            public UpdateMoTalkMainViewTask(MoTalkMainView renderer, int moDollars)
            {
                fView = renderer;
                TaskEventHandler = ChangeBalance;
                fMoDollars = moDollars;
            }

            public UpdateMoTalkMainViewTask(MoTalkMainView renderer, string statusString, HAlign align)
            {
                fView = renderer;
                fStatusString = statusString;
                fStatusStringAlign = align;
                TaskEventHandler = ChangeStatusString;
            }

            /// <summary>
            /// Passes the captured number on to the view's ChangeCalledNumber.
            /// </summary>
            private void ChangeCalledNumber(object sender, EventArgs args)
            {
                fView.ChangeCalledNumber(fCalledNumber);
            }

            /// <summary>
            /// Passes the captured status text and alignment on to the view's ChangeStatusString.
            /// </summary>
            private void ChangeStatusString(object sender, EventArgs args)
            {
                fView.ChangeStatusString(fStatusString,fStatusStringAlign);
            }

            /// <summary>
            /// Passes the captured amount on to the view's ChangeBalance.
            /// </summary>
            private void ChangeBalance(object sender, EventArgs args)
            {
                fView.ChangeBalance(fMoDollars);
            }
        }
	}
}
