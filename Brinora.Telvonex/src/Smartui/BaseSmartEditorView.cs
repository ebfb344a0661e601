using System;
using System.Drawing;
using Brinora.Telvonex;
using Brinora.Telvonex.Smartui;

using Brinora.Telvonex.Smartui.CustContrl;

namespace Brinora.Telvonex.Smartui
{
	public abstract class BaseSmartEditorView : SmartView
	{
		private bool fIsDirty;//indicate whether the data has been modifed
		private bool fCanCloseEditor;//indicate whether the editor view could be close
		private EventHandler DirtinessChangedHandler;//the event handler as the input control
		private SmartCommand fCmdConfirm;//save the command
		private SmartCommand fCmdCancel;//cancel the command

		public BaseSmartEditorView(string title, Image titleImage):base(title, titleImage)
		{
			fIsDirty = false;
			fCanCloseEditor = false;
			
			fCmdConfirm = new SmartCommand(ConfirmCmdText);
			fCmdConfirm.Listener = this;
			fCmdCancel = new SmartCommand(StringResources.INST.Get("CANCEL"));
			fCmdCancel.Listener = this;

			DirtinessChangedHandler = new EventHandler(DirtinessChanged);

			InitializeComponents();
		}
		public BaseSmartEditorView(string title):this(title, null)
		{
		}
		public BaseSmartEditorView():this(null, null)
		{			
		}
		
		protected abstract void InitializeComponents();

		protected bool IsDirty
		{
			get{ return fIsDirty;}
			set{
				if(fIsDirty == value)
					return;//indicate haven't been change
				fIsDirty = value;
				UpdateMenu();// call for update
			}
		}
		protected bool CanCloseEditor
		{
			set{ fCanCloseEditor = value;}
		}

		protected internal override int WidgetWidth
		{
			get{return ContentRegion.Width - WIDGET_LEFT_MARGIN - SmartView.WIDGET_RIGHT_MARGIN;}
		}

		protected internal override bool AllowSIP
		{
			get{return true;}
		}
		
		protected internal override void OnShown()
		{
			base.OnShown();
			fCanCloseEditor = false;
		}

		protected override void Add(SmartWidget widget)
		{
			base.Add(widget);

			if(widget.NativeControl is System.Windows.Forms.TextBox)
			{
				widget.NativeControl.TextChanged += DirtinessChangedHandler;
			}
			else if(widget.NativeControl is System.Windows.Forms.CheckBox)
			{
				((System.Windows.Forms.CheckBox)widget.NativeControl).CheckStateChanged += DirtinessChangedHandler;
			}
			else if(widget.NativeControl is System.Windows.Forms.ComboBox)
			{
				((System.Windows.Forms.ComboBox)widget.NativeControl).SelectedIndexChanged += DirtinessChangedHandler;
			}
			else if(widget.NativeControl is CustWordWrapTextBox)
			{
				widget.NativeControl.TextChanged += DirtinessChangedHandler;
			}
		}
		protected override void Remove(SmartWidget widget)
		{
			base.Remove(widget);
			
			if(widget.NativeControl is System.Windows.Forms.TextBox)
			{
				widget.NativeControl.TextChanged -= DirtinessChangedHandler;
			}
			else if(widget.NativeControl is System.Windows.Forms.CheckBox)
			{
				((System.Windows.Forms.CheckBox)widget.NativeControl).CheckStateChanged -= DirtinessChangedHandler;
			}
			else if(widget.NativeControl is System.Windows.Forms.ComboBox)
			{
				((System.Windows.Forms.ComboBox)widget.NativeControl).SelectedIndexChanged -= DirtinessChangedHandler;
			}
			else if(widget.NativeControl is CustWordWrapTextBox)
			{
				widget.NativeControl.TextChanged -= DirtinessChangedHandler;
			}
		}

		protected override void ContributeMenuCmd(System.Collections.ArrayList cmds)
		{
			base.ContributeMenuCmd(cmds);
			
			if(ShowConfirm)
				cmds.Add(fCmdConfirm);
			if(ShowCancel)
				cmds.Add(fCmdCancel);
		}
		
		public override void CommandFired(SmartCommand command, SmartCommandEventArgs e)
		{
			base.CommandFired(command, e);
			
			if(e.Handled)
				return;

			if(command == fCmdConfirm)
			{
				OnConfirmed();
				e.Handled = true;
			}
			else if(command == fCmdCancel)
			{
				SwitchBack();
			}
		}

		protected override bool PreSwitchBack(){			
			if(fCanCloseEditor)
			{
				return true;
			}
			else if(!IsDirty)
			{
				OnCancelled();
				return true;
			}
			else
			{
				SmartMsgBox msgBox = SmartMsgBox.Confirm(StringResources.INST.Get("CONFIRM_CANCALLATION"));
				msgBox.GotResult += new SmartMsgBoxEventHandler(OnConfirmCancelDlgGotResult);
				msgBox.Show();
				return false;
			}
		}

		protected internal override bool SuppressIndicator(ISmartIndicatorProvider indProvider)
		{
			return true;//editor view need action buttons rather than 'save editing' button + indicator..
		}

		protected virtual void OnConfirmed()
		{
		}
	
		protected virtual void OnCancelled()
		{
		}
	
		protected virtual string ConfirmCmdText{
			get{return StringResources.INST.Get("OK");}
		}	
		protected virtual bool ShowCancel{
			get{return true;}
		}
		protected virtual bool ShowConfirm{
			get{return true;}
		}
		
		private void OnConfirmCancelDlgGotResult(SmartMsgBox msgBox)
		{
			if(msgBox.Result == SmartMsgBoxStyle.YES)
			{
				fCanCloseEditor = true;
				OnCancelled();
				SwitchBack();
			}
		}
		
		private void DirtinessChanged(object sender, EventArgs e){			
			IsDirty = true;
		}
	}
}
