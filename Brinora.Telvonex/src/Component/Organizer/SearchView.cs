/*
 * Presents a search form for the organizer: a folder choice, an optional subfolder name, an unread
 * flag, a keyword, and a start and end date. Changing the folder shows or hides fields and lays
 * out the form again. On confirm the inputs are checked and copied into the component's shared
 * SearchInfo, with paging reset to the first page, and StartSearch then sends an email search
 * request for the inbox or sent folder. A subfolder name that cannot be resolved does not stop the
 * search: the user is told, and the search continues once the message is dismissed.
 */
using System;
using System.Drawing;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.Organizer
{
    public class SearchView : BaseSmartEditorView
    {
        #region Variables
        private SmartLabel fLbSearchFolder;
        private SmartComboBox fCbBoxSearchFolder;
        private SmartCheckBox fChkBoxUnread;
        private SmartLabel fLblSubfolder;
        private SmartTextBox fTxtBoxSubfolder;
        private SmartLabel fLblKeyword;
        private SmartTextBox fTxtBoxKeyword;
        private SmartLabel fLblStartTime;
        private SmartDateControl fDateBoxStartTime;
        private SmartLabel fLblEndTime;
        private SmartDateControl fDateBoxEndTime;
        private Component fComponent;
        #endregion

        /// <summary>
        /// These labels are read once from string resources before the class is first used. The
        /// combo index of each entry plus one gives the FolderIndex value used by the handler and
        /// by OnConfirmed.
        /// </summary>
        private static readonly string[] SEARCH_FOLDER = new string[]{
                StringResources.INST.Get("INBOX"),
                StringResources.INST.Get("SENT_ITEMS")};

        public SearchView(Component component) : base(StringResources.INST.Get("SEARCH"))
        {
            fComponent = component;
        }

        protected override void InitializeComponents()
        {
            fLbSearchFolder = new SmartLabel();
            fLbSearchFolder.Font = SmartCanvas.BoldFont;
            fLbSearchFolder.Text = StringResources.INST.Get("SEARCH_IN_FOLDER");
            this.Add(fLbSearchFolder);

            fCbBoxSearchFolder = new SmartComboBox();
            fCbBoxSearchFolder.Font = SmartCanvas.Font;
            for (int i = 0; i < SEARCH_FOLDER.Length; ++i)
            {
                fCbBoxSearchFolder.AddItem(SEARCH_FOLDER[i]);
            }
            // The handler is attached before SelectedIdx is set, and its null checks cover the
            // widgets created later in this method.
            fCbBoxSearchFolder.SelectedItemChanged +=
                new ComboBoxEventHandler(fCbBoxSearchFolder_SelectedItemChanged);
            fCbBoxSearchFolder.SelectedIdx = 0;
            this.Add(fCbBoxSearchFolder);

            fLblSubfolder = new SmartLabel();
            fLblSubfolder.Font = SmartCanvas.BoldFont;
            fLblSubfolder.Text = StringResources.INST.Get("SUBFOLDER");
            this.Add(fLblSubfolder);
            fTxtBoxSubfolder = new SmartNormalTextBox();
            fTxtBoxSubfolder.Font = SmartCanvas.Font;
            this.Add(fTxtBoxSubfolder);

            fChkBoxUnread = new SmartCheckBox();
            fChkBoxUnread.Font = SmartCanvas.Font;
            fChkBoxUnread.Text = StringResources.INST.Get("UNREAD");
            this.Add(fChkBoxUnread);

            fLblKeyword = new SmartLabel();
            fLblKeyword.Font = SmartCanvas.BoldFont;
            fLblKeyword.Text = StringResources.INST.Get("KEYWORD");
            this.Add(fLblKeyword);
            fTxtBoxKeyword = new SmartNormalTextBox();
            fTxtBoxKeyword.Font = SmartCanvas.Font;
            this.Add(fTxtBoxKeyword);

            fLblStartTime = new SmartLabel();
            fLblStartTime.Font = SmartCanvas.BoldFont;
            fLblStartTime.Text = StringResources.INST.Get("START_TIME");
            this.Add(fLblStartTime);
            fDateBoxStartTime = new SmartDateControl();
            fDateBoxStartTime.Font = SmartCanvas.Font;
            // The default dates come from string resources through DateTime.Parse, so resource
            // text that does not parse throws here.
            fDateBoxStartTime.Value = DateTime.Parse(StringResources.INST.Get("DEFAULT_START_TIME"));
            this.Add(fDateBoxStartTime);


            fLblEndTime = new SmartLabel();
            fLblEndTime.Font = SmartCanvas.BoldFont;
            fLblEndTime.Text = StringResources.INST.Get("END_TIME");
            this.Add(fLblEndTime);
            fDateBoxEndTime = new SmartDateControl();
            fDateBoxEndTime.Font = SmartCanvas.Font;
            fDateBoxEndTime.Value = DateTime.Parse(StringResources.INST.Get("DEFAULT_END_TIME"));
            this.Add(fDateBoxEndTime);

            LayoutWidget();
        }

        private void fCbBoxSearchFolder_SelectedItemChanged(object sender, EventArgs e)
        {
            // All optional widgets are made visible first, so switching away from a folder that
            // hid some of them brings them back.
            ShowAllWidgets();
            // Combo index 0 maps to FolderIndex value 1, and index 1 maps to value 2.
            switch ((FolderIndex)(fCbBoxSearchFolder.SelectedIdx + 1))
            {
                case FolderIndex.INBOX:                                            
                case FolderIndex.SENT_MAIL:
                    break;
                case FolderIndex.CONTACT:
                    if (fLblStartTime != null) fLblStartTime.Visible = false;
                    if (fDateBoxStartTime != null) fDateBoxStartTime.Visible = false;
                    if (fLblEndTime != null) fLblEndTime.Visible = false;
                    if (fDateBoxEndTime != null) fDateBoxEndTime.Visible = false;
                    if (fChkBoxUnread != null) fChkBoxUnread.Visible = false;
                    // in the case of contact search, we simply ignore the setting of time
                    break;
                // Calendar and task searches keep the date range but hide the unread box.
                case FolderIndex.CALENDAR:
                case FolderIndex.TASK:
                    if (fChkBoxUnread != null) fChkBoxUnread.Visible = false;
                    break;                
            }
            // Lays out the form again after the visibility changes.
            LayoutWidget();
        }

        private void ShowAllWidgets()
        {
            if (fChkBoxUnread != null) fChkBoxUnread.Visible = true;
            if (fLblStartTime != null) fLblStartTime.Visible = true;
            if (fDateBoxStartTime != null) fDateBoxStartTime.Visible = true;
            if (fLblEndTime != null) fLblEndTime.Visible = true;
            if (fDateBoxEndTime != null) fDateBoxEndTime.Visible = true;
        }

        internal protected override void OnShown()
        {
            base.OnShown();
            MoApp.INST.ComponentManager.AcitveComponent = fComponent;
            if (fTxtBoxKeyword != null) fTxtBoxKeyword.Focus();
            // Each showing starts with IsDirty false, and PreSwitchBack clears it again before the
            // base check.
            IsDirty = false;
        }

        protected override bool PreSwitchBack()
        {
            IsDirty = false;
            return base.PreSwitchBack();
        }

        private void OnMsgBoxErrorGotResult(SmartMsgBox msgBox)
        {
            // After the empty-keyword error is dismissed, focus returns to the keyword box.
            fTxtBoxKeyword.Focus();
        }

        private void OnMsgBoxContinueGotResult(SmartMsgBox msgBox)
        {
            // Dismissing the missing-subfolder notice continues with the values already stored in
            // SearchInfo.
            StartSearch();
        }

        protected override void OnConfirmed()
        {
            try
            {
                IsDirty = false;
                SmartMsgBox msgBox;
                // An empty keyword stops the method here, before SearchInfo is touched.
                if (AbstractStringResources.IsEmptyString(fTxtBoxKeyword.Text))
                {
                    msgBox = SmartMsgBox.Error(StringResources.INST.Get("PLEASE_ENTER_THE_KEYWORD_TO_SEARCH"));
                    msgBox.GotResult +=
                        new SmartMsgBoxEventHandler(OnMsgBoxErrorGotResult);
                    msgBox.Show();
                    return;
                }

                fComponent.SearchInfo.FolderIndex = (FolderIndex)
                        (fCbBoxSearchFolder.SelectedIdx + 1);
                fComponent.SearchInfo.Keyword = fTxtBoxKeyword.Text;
                // The unread flag is copied even when the checkbox is hidden for the chosen
                // folder.
                fComponent.SearchInfo.Unread = fChkBoxUnread.Checked;                
                fComponent.SearchInfo.StartTime = TimeConverter.DateTimeToTimeStamp(fDateBoxStartTime.Value);
                fComponent.SearchInfo.EndTime = TimeConverter.DateTimeToTimeStamp(fDateBoxEndTime.Value);

                // Paging restarts at offset 0, and both CurrentCount and TotalCount start at one
                // page, Constants.SEARCH_RESULT_PER_PAGE.
                fComponent.SearchInfo.CurrentOffset = 0;
                fComponent.SearchInfo.CurrentCount = Constants.SEARCH_RESULT_PER_PAGE;
                fComponent.SearchInfo.TotalCount = Constants.SEARCH_RESULT_PER_PAGE;

                // An empty SubFolderID for a non-empty name means the lookup found nothing. In
                // that case the notice shows the name and the selected folder's label, and the
                // search proceeds when it is dismissed. An empty name goes straight to
                // StartSearch.
                fComponent.SearchInfo.SubFolderID = fComponent.DataManager.GetFolderID(fTxtBoxSubfolder.Text);
                if (!AbstractStringResources.IsEmptyString(fTxtBoxSubfolder.Text)
                    && AbstractStringResources.IsEmptyString(fComponent.SearchInfo.SubFolderID))
                {
                    msgBox = SmartMsgBox.Info(StringResources.INST.Get("THE_SUBFOLDER")+" "+ 
                            fTxtBoxSubfolder.Text+" "+
                            StringResources.INST.Get("DOES_NOT_EXIST. THE_SEARCH_WILL_PROCEED_IN")+" "+
                            (string)(fCbBoxSearchFolder.SelectedItem));


                    msgBox.GotResult +=
                        new SmartMsgBoxEventHandler(OnMsgBoxContinueGotResult);
                    msgBox.Show();
                }
                else
                    StartSearch();
            }
            catch (Exception)
            {
                // Any exception in the try block ends here, including one from date conversion,
                // the folder lookup or a StartSearch call made directly, and it shows the generic
                // invalid-conditions notice.
                SmartMsgBox.Info(StringResources.INST.Get("THE_INPUT_SEARCH_CONDITIONS_ARE_INVALID")).Show();
            }
        }

        private void StartSearch()
        {
            // Only inbox and sent-mail searches send a request, paired with a progress box; the
            // other folder values leave the switch with no action.
            switch (fComponent.SearchInfo.FolderIndex)
            {
                case FolderIndex.INBOX:
                case FolderIndex.SENT_MAIL:

                    SmartProgressMsgBox progMsgBox = 
                        SmartProgressMsgBox.Progress(StringResources.INST.Get("SEARCHING"));
                    fComponent.RequestSearchEmails(fComponent.SearchInfo, progMsgBox);                    
                    break;
                case FolderIndex.CONTACT:
                    break;
                case FolderIndex.CALENDAR:
                case FolderIndex.TASK:
                    break;
            }
        }

        internal protected override void OnHidden()
        {
            base.OnHidden();
            // When the view is hidden, both date controls get HidePicker after the base handling.
            fDateBoxEndTime.HidePicker();
            fDateBoxStartTime.HidePicker();
        }

        protected override bool ShowHeader
        {
            get { return true; }
        }
    }
}
