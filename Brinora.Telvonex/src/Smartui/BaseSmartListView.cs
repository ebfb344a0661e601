/*
 * Gives a list view the standard open, new, edit, delete, refresh and select all/none menu
 * commands. The Can properties decide which commands appear, and subclasses override the
 * On...Fired hooks to act on them. Deleting takes two steps: the first delete press enters
 * multi-select mode, and a second press with checked entries asks for confirmation. Only a Yes
 * answer calls OnDeleteFired. Hiding the view leaves delete mode.
 */
using System.Collections;
using System.Drawing;

namespace Brinora.Telvonex.Smartui {
    /// <summary> List view that offers the common open, new, edit, delete and refresh commands </summary>
    public abstract class BaseSmartListView : SmartListView {
        private SmartCommand fCmdEdit;
        private SmartCommand fCmdNew;
        private SmartCommand fCmdOpen;
        private SmartCommand fCmdCancelDel;
        private SmartCommand fCmdDel;
        private SmartCommand fCmdRefresh;
        private SmartCommand fSelectAllCmd;
        private SmartCommand fSelectNoneCmd;

        /// <summary> Deleting is done in multi-select mode </summary>
        protected bool InDeleteMode {
            // Delete mode and multi-select mode are the same flag, and setting an unchanged value
            // is skipped.
            get { return InMultiSelectMode; }
            set {
                if (value == InMultiSelectMode) return;
                InMultiSelectMode = value;
            }
        }

        public BaseSmartListView() : this(null, null) {
        }

        public BaseSmartListView(string title) : this(title, null) {
        }

        public BaseSmartListView(string title, Image titleImage) : base(title, titleImage) {
            fCmdOpen = new SmartCommand(StringResources.INST.Get("OPEN"));
            fCmdOpen.Listener = this;

            // NewCmdText is read here in the base constructor, so a subclass override runs before
            // the subclass's own constructor body and cannot rely on state that body sets.
            fCmdNew = new SmartCommand(NewCmdText);
            fCmdNew.Listener = this;

            fCmdEdit = new SmartCommand(StringResources.INST.Get("EDIT"));
            fCmdEdit.Listener = this;

            fCmdDel = new SmartCommand(StringResources.INST.Get("DELETE"));
            fCmdDel.Listener = this;

            fCmdCancelDel = new SmartCommand(StringResources.INST.Get("CANCEL"));
            fCmdCancelDel.Listener = this;

            fCmdRefresh = new SmartCommand(StringResources.INST.Get("REFRESH_LIST"));
            fCmdRefresh.Listener = this;

            fSelectAllCmd = new SmartCommand(StringResources.INST.Get("SELECT_ALL"));
            fSelectAllCmd.Listener = this;

            fSelectNoneCmd = new SmartCommand(StringResources.INST.Get("SELECT_NONE"));
            fSelectNoneCmd.Listener = this;
        }

        protected override void ContributeMenuCmd(ArrayList cmds) {
            // Because InDeleteMode reads InMultiSelectMode, delete and cancel are added whenever
            // the list is in multi-select mode, followed by select all and select none.
            if (InMultiSelectMode) {
                if (InDeleteMode) {
                    cmds.Add(fCmdDel);
                    cmds.Add(fCmdCancelDel);
                }
                cmds.Add(fSelectAllCmd);
                cmds.Add(fSelectNoneCmd);
            } else {
                if (CanNewEntry) cmds.Add(fCmdNew);
                // Open, edit and delete need at least one row, while new and refresh do not. The
                // base class's commands are appended after these.
                if (NumOfItems > 0) {
                    if (CanOpenEntry) cmds.Add(fCmdOpen);
                    if (CanEditEntry) cmds.Add(fCmdEdit);
                    if (CanDeleteEntry) cmds.Add(fCmdDel);
                }
                if (CanRefreshEntries) cmds.Add(fCmdRefresh);
            }
            base.ContributeMenuCmd(cmds);
        }

        public override void CommandFired(SmartCommand command, SmartCommandEventArgs e) {
            // The base view gets the command first, and if it marks the command handled nothing
            // here runs.
            base.CommandFired(command, e);
            if (e.Handled) return;

            if (command == fSelectAllCmd) {
                // Select all and select none check or uncheck every row, then repaint.
                CheckAllItems();
                e.Handled = true;
                Invalidate();
            } else if (command == fSelectNoneCmd) {
                UncheckAllItems();
                e.Handled = true;
                Invalidate();
            }

            // Each command in this chain except open is marked handled; open only calls
            // OnOpenFired.
            if (command == fCmdOpen) {
                OnOpenFired();
            } else if (command == fCmdDel) {
                // With delete mode already on but nothing checked, an info box is shown instead of
                // a confirmation.
                if (!InDeleteMode) {
                    // first press switches to selection of the entries to delete
                    InDeleteMode = true;
                } else if (CheckedEntries.Count > 0) {
                    SmartMsgBox confirm = SmartMsgBox.Confirm(StringResources.INST.Get("CONFIRM_DELETION"));
                    confirm.GotResult += new SmartMsgBoxEventHandler(ConfirmDelHandlerFunc);
                    confirm.Show();
                } else {
                    SmartMsgBox.Info(StringResources.INST.Get("NOTHING_TO_DELETE")).Show();
                }
                e.Handled = true;
            } else if (command == fCmdCancelDel) {
                InDeleteMode = false;
                e.Handled = true;
            } else if (command == fCmdEdit) {
                OnEditFired();
                e.Handled = true;
            } else if (command == fCmdNew) {
                OnNewFired();
                e.Handled = true;
            } else if (command == fCmdRefresh) {
                OnRefreshFired();
                e.Handled = true;
            }
        }

        private void ConfirmDelHandlerFunc(SmartMsgBox msgBox) {
            // Only a Yes answer deletes and leaves delete mode. Any other answer keeps the checked
            // rows and the mode.
            if (msgBox.Result == SmartMsgBoxStyle.YES) {
                OnDeleteFired();
                InDeleteMode = false;
            }
        }

        protected internal override void OnHidden() {
            base.OnHidden();
            // Leaving the view always exits delete mode, so it is shown again without the
            // selection state.
            InDeleteMode = false;
        }

        /// <summary>
        /// By default the hooks do nothing and the Can properties return false, so a subclass gets
        /// only the commands it enables.
        /// </summary>
        protected virtual void OnDeleteFired() {
        }

        protected virtual void OnOpenFired() {
        }

        protected virtual void OnNewFired() {
        }

        protected virtual void OnEditFired() {
        }

        protected virtual void OnRefreshFired() {
        }

        protected virtual bool CanDeleteEntry {
            get { return false; }
        }

        protected virtual bool CanOpenEntry {
            get { return false; }
        }

        protected virtual bool CanNewEntry {
            get { return false; }
        }

        protected virtual bool CanEditEntry {
            get { return false; }
        }

        protected virtual bool CanRefreshEntries {
            get { return false; }
        }

        /// <summary>
        /// Default caption of the new command, read once in the constructor.
        /// </summary>
        protected virtual string NewCmdText {
            get { return StringResources.INST.Get("NEW"); }
        }
    }
}
