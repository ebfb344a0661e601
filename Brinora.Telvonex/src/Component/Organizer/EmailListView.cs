using System.Collections;

using Brinora.Telvonex.Core;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Organizer
{
    public class EmailListView : BaseSmartListView
    {

        private Component fComponent;
        private SmartCommand fRefreshCmd, fDeleteCmd, fMarkAsCmd, fCmdNextResult, fCmdPreviousResult;
        private OrganizerMainViewCategory fCategory;
        private bool bShowNextResult, bShowPreviousResult;
        private int iTotalCount, iCurrentOffset, iCurrentCount;
        private bool fSearchMode;
        private Folder fCurrentFolder;


        internal OrganizerMainViewCategory Category
        {
            get { return fCategory; }
            set
            {
                if (value == null)
                    return;

                fCategory = value;
                string sInfo = "";
                if (iCurrentCount != 0 && iTotalCount != 0)
                {
                    int beginCount = iCurrentOffset + 1;
                    int endCount = iCurrentOffset + iCurrentCount;
                    sInfo = "(" + beginCount.ToString() + "-" + endCount.ToString() + "/" + iTotalCount + ")";
                }

                switch (fCategory.FolderIndex)
                {
                    case FolderIndex.INBOX:
                        Title = StringResources.INST.Get("INBOX") + sInfo;
                        break;
                    case FolderIndex.SENT_MAIL:
                        Title = StringResources.INST.Get("SENT_ITEMS") + sInfo;
                        break;
                    default:
                        Title = sInfo;
                        break;
                }
                fCurrentFolder.FolderIndex = fCategory.FolderIndex;
                fCurrentFolder.FolderEntryID = "";
                Sort();
            }
        }


        internal Folder CurrentFolder
        {
            get { return fCurrentFolder; }
            set
            {
                if (value == null)
                    return;
                if (!fCurrentFolder.FolderEntryID.Equals(value.FolderEntryID))
                {
                    fCurrentFolder = new Folder(value);                   
                }
            }
        }


        public EmailListView(Component component, bool showNextResult, bool showPreviousResult , bool bSearchMode)
        {
            this.fComponent = component;
            bShowNextResult = showNextResult;
            bShowPreviousResult = showPreviousResult;
            fSearchMode = bSearchMode;
            Title = StringResources.INST.Get("SEARCH_RESULT");

            fRefreshCmd = new SmartCommand(StringResources.INST.Get("REFRESH_LIST"));
            fRefreshCmd.Listener = this;

            fDeleteCmd = new SmartCommand(StringResources.INST.Get("DELETE"));
            fDeleteCmd.Listener = this;

            fMarkAsCmd = new SmartCommand(StringResources.INST.Get("MARK_AS_READ_UNREAD"));
            fMarkAsCmd.Listener = this;

            fCmdNextResult = new SmartCommand(StringResources.INST.Get("NEXT_RESULT"));
            fCmdNextResult.Listener = this;

            fCmdPreviousResult = new SmartCommand(StringResources.INST.Get("PREVIOUS_RESULT"));
            fCmdPreviousResult.Listener = this;

            bShowNextResult = false;
            bShowPreviousResult = false;

            Order = SmartListSortOrder.DESC;
            fCurrentFolder = new Folder();
        }

        private void ShowSearchNavigationMenu(bool showNextResult, bool showPreviousResult)
        {
            bShowNextResult = showNextResult;
            bShowPreviousResult = showPreviousResult;
            UpdateMenu();
        }

        public void SetOffsetAndCounts(int totalCount, int currentOffset, int currentCount)
        {
            iTotalCount = totalCount;
            iCurrentOffset = currentOffset;
            iCurrentCount = currentCount;
        }

        public void UpdateNextPreviousMenus()
        {
            if ( iCurrentOffset == 0)
                bShowPreviousResult = false;
            else
                bShowPreviousResult = true;

            if (iCurrentCount + iCurrentOffset < iTotalCount)
                bShowNextResult = true;
            else
                bShowNextResult = false;

            UpdateMenu();
        }


        protected internal override void OnShown()
        {
            base.OnShown();
            MoApp.INST.ComponentManager.AcitveComponent = this.fComponent;
            RequestItemsIfEmpty();
        }

        public void RequestItemsIfEmpty()
        {
            if ((NumOfItems == 0 || (NumOfItems == 1 && !AbstractStringResources.IsEmptyString(fCurrentFolder.FolderEntryID))) && fCategory != null && MoApp.INST.Communicator.IsOnline)
            {
                SmartProgressMsgBox progBox = SmartProgressMsgBox.Progress(StringResources.INST.Get("LOADING"));
                fComponent.RequestBrowseAllEmails(this.Category.FolderIndex, fCurrentFolder.FolderEntryID, progBox);
            }
        }

        public override void CommandFired(SmartCommand command, SmartCommandEventArgs e)
        {
            base.CommandFired(command, e);
            if (e.Handled)
                return;

            if (command == fRefreshCmd && fCategory != null)
            {
                e.Handled = true;
                SmartProgressMsgBox progBox = SmartProgressMsgBox.Progress(StringResources.INST.Get("LOADING"));
                fComponent.RequestBrowseAllEmails(this.Category.FolderIndex, fCurrentFolder.FolderEntryID, progBox);
            }
            else if (command == fDeleteCmd)
            {
                SmartMsgBox msgBox = SmartMsgBox.Confirm(StringResources.INST.Get("CONFIRM_DELETION"));
                msgBox.GotResult += new SmartMsgBoxEventHandler(OnConfirmDelGotResult);
                msgBox.Show();
            }
            else if (command == fMarkAsCmd)
            {
                fComponent.RequestMarkEmail((Email) SelectedEntry, !((Email) SelectedEntry).IsUnread);
            }
            else if (command == fCmdNextResult)
            {
                this.OnNextResult();
            }
            else if (command == fCmdPreviousResult)
            {
                this.OnPreviousResult();
            }
        }

        private void OnPreviousResult()
        {
            if ( fComponent.SearchInfo.CurrentOffset < fComponent.SearchInfo.CurrentCount)
                return;
            
            fComponent.SearchInfo.CurrentOffset -= fComponent.SearchInfo.CurrentCount;
            SmartProgressMsgBox progressBar = SmartProgressMsgBox.Progress(StringResources.INST.Get("SEARCHING"));
            fComponent.RequestSearchEmails(fComponent.SearchInfo, progressBar);
        }

        private void OnNextResult()
        {
            fComponent.SearchInfo.CurrentOffset += fComponent.SearchInfo.CurrentCount;
            SmartProgressMsgBox progressBar = SmartProgressMsgBox.Progress(StringResources.INST.Get("SEARCHING"));
            fComponent.RequestSearchEmails(fComponent.SearchInfo, progressBar);
        }

        private void OnConfirmDelGotResult(SmartMsgBox msgBox)
        {
            if (msgBox.Result == SmartMsgBoxStyle.YES)
                fComponent.RequestDeleteEmail((Email) SelectedEntry);
        }
        
        protected override void OnItemClicked()
        {
            AbstractEmailItem item = SelectedEntry as AbstractEmailItem;
            if (item != null)
            {
                SmartProgressMsgBox progressBar = SmartProgressMsgBox.Progress(StringResources.INST.Get("LOADING"));
                switch (item.Type)
                {
                    case EmailItemType.EMAIL:
                        fComponent.OpenEmailContentView((Email)item);
                        break;                        

                    case EmailItemType.FOLDER:
                        fComponent.OpenEmailListView(((Folder)SelectedEntry).FolderEntryID);
                        break;
                    case EmailItemType.PARENT_DIR_IND:
                        fComponent.OpenEmailListView(fCurrentFolder.ParentFolderID);
                        break;
                }                
            }
        }
        protected override void ContributeMenuCmd(ArrayList cmds)
        {
            base.ContributeMenuCmd(cmds);
            
            AbstractEmailItem item = SelectedEntry as AbstractEmailItem;

            if (!fSearchMode)
                cmds.Add(fRefreshCmd);

            if (item != null && item.IsEmail)
            {
                cmds.Add(fMarkAsCmd);
                cmds.Add(fDeleteCmd);
            }
            
            if (bShowNextResult )
                cmds.Add(fCmdNextResult);
            if (bShowPreviousResult )
                cmds.Add(fCmdPreviousResult);
            
        }

        protected override void OnSelectedEntryChanged(ISmartListEntry prevEntry)
        {
            base.OnSelectedEntryChanged(prevEntry);
            UpdateMenu();
        }
    }
}
