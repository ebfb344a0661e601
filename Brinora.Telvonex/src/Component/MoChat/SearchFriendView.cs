/*
 * Shows the friend-search form and copies its inputs into the component's shared SearchFriendsInfo
 * before asking the component to search. InitializeComponents builds the check boxes, combo boxes
 * and text boxes in display order; OnShown focuses the nickname box and clears the dirty flag.
 * OnConfirmed copies each control into the info object, checks the location index, parses the age
 * range, then calls SendSearchFriends with a progress box. Any unexpected failure during
 * confirmation shows one invalid-conditions message instead of propagating.
 */
using System;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui;

namespace  Brinora.Telvonex.Component.MoChat
{
    public class SearchFriendView : BaseSmartEditorView
    {
        /// <summary>
        /// Display keys are looked up through StringResources; position i matches GENDER_CODES[i],
        /// so the selected combo index picks the code sent, e.g. index 1 sends "1".
        /// </summary>
        private static readonly string[] GENDER = {"Any", "Female", "Male" };
        private static readonly string[] GENDER_CODES = { "0", "1", "2"};
        /// <summary>
        /// Index 0 is written for an unchecked box and index 1 for a checked one.
        /// </summary>
        private static readonly string[] CHECK_BOX_STATUS = { "0", "1"};

        private SmartCheckBox fChkBoxOnlineUser;
        private SmartCheckBox fChkBoxWithPicture;
        private SmartLabel fLblGender;
        private SmartComboBox fCbBoxGender;
        private SmartLabel fLblLocation;
        private SmartComboBox fCbBoxLocation;
        private SmartLabel fLblNickname;
        private SmartTextBox fTxtBoxNickname;
        private SmartLabel fLblAge;
        private SmartTextBox fTxtBoxAge;

        /// <summary>
        /// Owner whose SearchFriendsInfo is filled in place and reused, so values from an earlier
        /// confirm stay until overwritten.
        /// </summary>
        private MoChatComponent fComponent;

        public SearchFriendView(MoChatComponent component)
            : base(StringResources.INST.Get("SEARCH_FRIENDS"))
        {
            fComponent = component;
        }

        protected override void InitializeComponents()
        {
            // Location data is loaded before LOCATION_INST is read to fill the location combo
            // below.
            AbstractStringResources.LoadLocation();
            // components put here will be automatically added and layout 
            // the first component added will be focused when this view is activited

            fChkBoxOnlineUser = new SmartCheckBox();
            fChkBoxOnlineUser.Font = SmartCanvas.Font;
            fChkBoxOnlineUser.Text = StringResources.INST.Get("ONLINE_USER");
            Add(fChkBoxOnlineUser);

            fChkBoxWithPicture = new SmartCheckBox();
            fChkBoxWithPicture.Font = SmartCanvas.Font;
            fChkBoxWithPicture.Text = StringResources.INST.Get("WITH_PICTURE");
            Add(fChkBoxWithPicture);

            fLblGender = new SmartLabel();
            fLblGender.Font = SmartCanvas.BoldFont;
            fLblGender.Text = StringResources.INST.Get("GENDER");
            Add(fLblGender);

            fCbBoxGender = new SmartComboBox();
            fCbBoxGender.Font = SmartCanvas.Font;
            for (int i = 0; i < GENDER.Length; i++)
            {
                fCbBoxGender.AddItem(StringResources.INST.Get(GENDER[i]));
            }
            // Starts on the first entry, which maps to gender code "0".
            fCbBoxGender.SelectedIdx = 0;
            Add(fCbBoxGender);

            fLblLocation = new SmartLabel();
            fLblLocation.Font = SmartCanvas.BoldFont;
            fLblLocation.Text = StringResources.INST.Get("LOCATION");
            Add(fLblLocation);

            fCbBoxLocation = new SmartComboBox();
            fCbBoxLocation.Font = SmartCanvas.Font;
            // Combo item i is later paired with key i from GetAllSortedKeys in OnConfirmed.
            fCbBoxLocation.AddItems(StringResources.LOCATION_INST.GetAllSortedValues());
            fCbBoxLocation.SelectedIdx = 0;
            Add(fCbBoxLocation);

            fLblNickname = new SmartLabel();
            fLblNickname.Font = SmartCanvas.BoldFont;
            fLblNickname.Text = StringResources.INST.Get("NICK_NAME");
            Add(fLblNickname);

            fTxtBoxNickname = new SmartNormalTextBox();
            fTxtBoxNickname.Font = SmartCanvas.Font;
            Add(fTxtBoxNickname);

            fLblAge = new SmartLabel();
            fLblAge.Font = SmartCanvas.BoldFont;
            fLblAge.Text = StringResources.INST.Get("AGE");
            Add(fLblAge);

            fTxtBoxAge = new SmartNormalTextBox();
            fTxtBoxAge.Font = SmartCanvas.Font;
            // Pre-filled with a localized default; OnConfirmed only keeps a value in the form
            // start-end.
            fTxtBoxAge.Text = StringResources.INST.Get("DEFAULT_AGE");
            Add(fTxtBoxAge);

            LayoutWidget();
        }

        protected internal override void OnShown()
        {
            base.OnShown();
            // The null check covers a call made before InitializeComponents has created the box.
            if (fTxtBoxNickname != null)
                fTxtBoxNickname.Focus();
            // Cleared after focusing, so the freshly shown form counts as unchanged.
            IsDirty = false;
        }

        protected override bool PreSwitchBack()
        {
            // Cleared before the base check, so the base sees a clean view when going back.
            IsDirty = false;
            return base.PreSwitchBack();
        }

        protected override void OnConfirmed()
        {
            try
            {
                IsDirty = false;
                fComponent.SearchFriendsInfo.Presense = fChkBoxOnlineUser.Checked ? CHECK_BOX_STATUS[1] : CHECK_BOX_STATUS[0];
                fComponent.SearchFriendsInfo.WithPictureOnly = fChkBoxWithPicture.Checked ? CHECK_BOX_STATUS[1] : CHECK_BOX_STATUS[0];
                fComponent.SearchFriendsInfo.Gender = GENDER_CODES[fCbBoxGender.SelectedIdx];
                Array allKeys = StringResources.LOCATION_INST.GetAllSortedKeys();
                // Rejects an index outside the key array, including a negative one; the early
                // return comes after presence, picture and gender have already been written to the
                // shared info.
                if (fCbBoxLocation.SelectedIdx >=0 && fCbBoxLocation.SelectedIdx < allKeys.Length)
                    fComponent.SearchFriendsInfo.CountryCode = (string)allKeys.GetValue(fCbBoxLocation.SelectedIdx);
                else
                {
                   SmartMsgBox.Info(StringResources.INST.Get("THE_LOCATION_CODE_IS_INVALID")).Show();
                   return;
                }
                fComponent.SearchFriendsInfo.NickName = fTxtBoxNickname.Text;
                string start = "";
                string end = "";
                try
                {
                    // Only a dash after at least one character counts: "18-30" gives start "18"
                    // and end "30", while "-5" or "25" leaves both empty.
                    int currentIdx = fTxtBoxAge.Text.IndexOf('-');
                    if (currentIdx > 0)
                    {
                        start = fTxtBoxAge.Text.Substring(0, currentIdx);
                        end = fTxtBoxAge.Text.Substring(currentIdx + 1);
                        // to test the input age is valid or not
                        int startI = int.Parse(start);
                        int endI = int.Parse(end);
                    }
                }
                catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                {
                    start = "";
                    end = "";
                }
                finally
                {
                    // Runs on every path, so this confirm always replaces the old bounds, with
                    // blanks when parsing failed or no dash was found.
                    fComponent.SearchFriendsInfo.AgeStart = start;
                    fComponent.SearchFriendsInfo.AgeEnd = end;
                }

                // Passes 0 and 20 as the first two arguments, along with the filled shared info
                // and a progress box shown while searching.
                fComponent.SendSearchFriends(0, 20, fComponent.SearchFriendsInfo, SmartProgressMsgBox.Progress(StringResources.INST.Get("SEARCHING")));
            }
            catch (Exception)
            {
                // Covers other failures, such as a gender index outside GENDER_CODES, with one
                // generic message.
                SmartMsgBox.Info(StringResources.INST.Get("THE_INPUT_SEARCH_CONDITIONS_ARE_INVALID")).Show();
            }
        }

        protected override bool ShowHeader
        {
            get { return true; }
        }

    }
}
