/*
 * Runs a two-step account upgrade editor. The first screen shows a price and asks for a mobile
 * number, and the second asks for a verification code. Continue sends the same textbox text to the
 * component, and bFirstScreen chooses whether that is a code request or a verify-and-upgrade
 * request. Each request gets a progress box whose result returns focus to the textbox. SetPrice
 * and ChangeToVerificationCodeScreen do not touch widgets directly; they hand a small task
 * object's handler to Renderer.Invoke, so the label changes run later. Going back resets the view
 * to the price screen.
 */
using System;
using System.Collections;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Native;

namespace Brinora.Telvonex.Component.Billing
{
	/// <summary>
	/// Summary description for AccountUpgradeView.
	/// </summary>
	public class AccountUpgradeView : BaseSmartEditorView
	{
		private Component			fComponent;
		private SmartLabel			fLabelPromptFirst;
		private SmartLabel			fLabelPromptSecond;
		private SmartLabel			fLabelTextbox;
		private SmartNormalTextBox	fTextBox;
		private SmartCommand		fCmdContinue;

		/// <summary>
		/// True while the price and mobile-number screen is active, and it decides which request
		/// Continue sends. Only ChangeToVerCodeScreenTask clears it, and only ChangeToPriceScreen
		/// sets it again.
		/// </summary>
		private bool bFirstScreen;
		/// <summary>
		/// Null until SetPrice stores a value, and OnShown treats null as the sign to request the
		/// price. It is concatenated into the prompt, so while it is null the prompt is just the
		/// begin and end texts joined.
		/// </summary>
		private string fPrice;

		public AccountUpgradeView(Component component) : base(StringResources.INST.Get("UPGRADE_ACCOUNT"))
		{
			fComponent = component;
			fCmdContinue = new SmartCommand(StringResources.INST.Get("CONTINUE"));
			fCmdContinue.Listener = this;
			bFirstScreen = true;
		}

		protected override void ContributeMenuCmd(ArrayList cmds) 
		{
			cmds.Add(fCmdContinue);
			base.ContributeMenuCmd (cmds);
		}

		public override void CommandFired(SmartCommand command, SmartCommandEventArgs e)
		{
			base.CommandFired (command, e);
			// Lets the base view act on commands first, so only commands it leaves unhandled reach
			// the Continue check.
			if(e.Handled) return ;

			if ( command == fCmdContinue )
			{
				SmartProgressMsgBox msg = null;
				// Both branches send fTextBox.Text: a mobile number on the first screen and a
				// verification code on the second. The screen does not switch here; it switches
				// only when ChangeToVerificationCodeScreen is called.
				if(bFirstScreen)
				{
					msg = SmartProgressMsgBox.Progress(StringResources.INST.Get("GETTING_THE_VERIFICATION_CODE"));
					msg.GotResult += new SmartMsgBoxEventHandler(OnMsgBoxGotResult);
					fComponent.RequestGetUpgradeVerificationCode(fTextBox.Text, msg);
				}
				else
				{
					msg = SmartProgressMsgBox.Progress(StringResources.INST.Get("VERIFYING"));
					msg.GotResult += new SmartMsgBoxEventHandler(OnMsgBoxGotResult);
					fComponent.RequestGetVerifyAndUpgrade(fTextBox.Text, msg);
				}
				e.Handled = true;
			}
		}
		
		#region Interit class implimentation

		protected override bool ShowConfirm
		{
			get{ return false; }
		}

		protected override void InitializeComponents()
		{
			fLabelPromptFirst = new SmartLabel();
			fLabelPromptFirst.Font = SmartCanvas.Font;
			// fPrice may still be null at this point; ChangeFirstLabelTask rebuilds this text once
			// a price arrives.
			fLabelPromptFirst.Text = StringResources.INST.Get("PRICE_PROMPT_FIRST_BEGIN") + fPrice + StringResources.INST.Get("PRICE_PROMPT_FIRST_END");
			Add (fLabelPromptFirst);

			SmartLabel fLabelSpaceLine = new SmartLabel();
			fLabelSpaceLine.Font = SmartCanvas.Font;
			fLabelSpaceLine.Text = " ";
			Add (fLabelSpaceLine);

			fLabelPromptSecond = new SmartLabel();
			fLabelPromptSecond.Font = SmartCanvas.Font;
			fLabelPromptSecond.Text = StringResources.INST.Get("PRICE_PROMPT_SECOND");
			Add (fLabelPromptSecond);
			
			this.Add(fLabelSpaceLine);
			
			fLabelTextbox = new SmartLabel();
			fLabelTextbox.Font = SmartCanvas.BoldFont;
			fLabelTextbox.Text = StringResources.INST.Get("MOBILE_NUMBER");
			Add(fLabelTextbox);
			
			fTextBox = new SmartNormalTextBox();
			fTextBox.Font = SmartCanvas.Font;
			fTextBox.Text = "";
			fTextBox.InputMode = InputMode.NUMBERS;
			Add(fTextBox);

			LayoutWidget();
		}

		// 
		// how to update laber/textbox value in a controlled peer model? defer update until GUI Thread is free from input events.
		// 
		public void ChangeToVerificationCodeScreen()
		{
			// The switch runs through the task's handler, so bFirstScreen stays true until that
			// handler runs.
			Renderer.Invoke(new UpdateUpgradeViewTask(this,UpgradeViewChanges.VER_CODE_VIEW).TaskEventHandler);
		}

		private void ChangeToVerCodeScreenTask()
		{
			fLabelPromptFirst.Text = StringResources.INST.Get("VER_PROMPT_FIRST");
			fLabelPromptSecond.Text = StringResources.INST.Get("VER_PROMPT_SECOND");
			fLabelTextbox.Text = StringResources.INST.Get("VERIFICATION_CODE");
			fTextBox.Text = string.Empty;
			bFirstScreen = false;
			fTextBox.Focus();
			Invalidate();
		}
        /// <summary>
        /// Called directly rather than through Renderer, and it neither invalidates nor refocuses.
        /// It keeps fPrice, so the rebuilt prompt still shows the known price.
        /// </summary>
        private void ChangeToPriceScreen()
        {
            fLabelPromptFirst.Text = StringResources.INST.Get("PRICE_PROMPT_FIRST_BEGIN") + fPrice + StringResources.INST.Get("PRICE_PROMPT_FIRST_END");
            fLabelPromptSecond.Text = StringResources.INST.Get("PRICE_PROMPT_SECOND");
            fLabelTextbox.Text = StringResources.INST.Get("MOBILE_NUMBER");
            fTextBox.Text = string.Empty;
            bFirstScreen = true;
        }
        protected internal override void OnShown()
		{
			base.OnShown ();
			fTextBox.Focus();
			// The price is requested only on the first screen and only while none is known. After
			// SetPrice stores a value, later shows skip the request.
			if(fPrice == null && bFirstScreen == true)
			{
                SmartProgressMsgBox msg = SmartProgressMsgBox.Progress(StringResources.INST.Get("LOADING"));
                msg.GotResult += new SmartMsgBoxEventHandler(OnMsgBoxGotResult);
                fComponent.RequestGetPrice(1, msg);
            }
		}

		/// <summary>
		/// Every progress box that this view creates ends by refocusing the textbox, whatever its
		/// result.
		/// </summary>
		private void OnMsgBoxGotResult(SmartMsgBox msgBox)
		{
			fTextBox.Focus();
		}
        protected override void OnCancelled()
        {
            IsDirty = false;
        }

        protected override bool ShowHeader
		{
			get { return true; }
		}

        protected override bool PreSwitchBack()
        {
            // Resets the view to the price screen and clears the dirty flag before the base class
            // decides whether to leave, so the next show starts at the first screen.
            ChangeToPriceScreen();
            IsDirty = false;
            return base.PreSwitchBack();
        }
        #endregion

        #region interthread operation peer delegate task
        public void SetPrice(string price)
		{
			// The value is stored at once on the calling thread, while the label rebuild is
			// deferred through Renderer.Invoke.
			fPrice = price;
			Renderer.Invoke(new UpdateUpgradeViewTask(this, UpgradeViewChanges.PRICE).TaskEventHandler);
		}

		// peer thread task 1
		public void ChangeFirstLabelTask(){
			fLabelPromptFirst.Text = StringResources.INST.Get("PRICE_PROMPT_FIRST_BEGIN") + fPrice + StringResources.INST.Get("PRICE_PROMPT_FIRST_END");
			fTextBox.Focus();
			Invalidate();
		}

		// peer delegate task
		private class UpdateUpgradeViewTask
		{
			private AccountUpgradeView fView;
			internal System.EventHandler TaskEventHandler;

			/// <summary>
			/// Maps the change kind to one handler. Any other value leaves TaskEventHandler null.
			/// </summary>
			public UpdateUpgradeViewTask(AccountUpgradeView renderer, UpgradeViewChanges iUpgradeWhat)
			{
				fView = renderer;
				if(iUpgradeWhat == UpgradeViewChanges.PRICE)
					this.TaskEventHandler = new System.EventHandler(this.UpgradePrice);
				else if(iUpgradeWhat == UpgradeViewChanges.VER_CODE_VIEW)
					this.TaskEventHandler = new System.EventHandler(this.UpgradeVerCodeView);
			}

			private void UpgradePrice(object sender, EventArgs args)
			{
				fView.ChangeFirstLabelTask();
			}

			private void UpgradeVerCodeView(object sender, EventArgs args)
			{
				fView.ChangeToVerCodeScreenTask();
			}
		}
		#endregion

	} // END_CLASS
} // NAMESPACE
