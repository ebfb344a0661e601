/*
 * The contacts' main view: the local phone contacts, the MoChat friends, the friend search and
 * the personal info. Shown with a select callback, the two lists pass the picked contact to the
 * caller instead of opening it.
 */
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Component._Interfaces;

namespace Brinora.Telvonex.Component.Contact
{
    public class ContactCategoryListView : BaseSmartListView
    {
        private Component fComponent;
        private ContactSelectedHandler fOnSelectedCallback;
        private SmartCanvas fCallerCanvas;
        private SmartCanvasSlidingMode fCallerSlidingMode;

        public ContactCategoryListView(Component component)
        {
            fComponent = component;
            Title = StringResources.INST.Get("CONTACT");
        }

        public void ShowWithOnSelectCallback(ContactSelectedHandler onSelectedCallback, SmartCanvas callerCanvas, SmartCanvasSlidingMode mode)
        {
            fOnSelectedCallback = onSelectedCallback;
            fCallerCanvas = callerCanvas;
            fCallerSlidingMode = mode;
            ShowWithCaller(callerCanvas, mode);
        }

        protected internal override void OnShown()
        {
            base.OnShown();
            MoApp.INST.ComponentManager.AcitveComponent = fComponent;
        }

        protected override void OnItemClicked()
        {
            ContactCategory category = SelectedEntry as ContactCategory;
            if (category == null) return;
            ContactSelectedHandler callback = fOnSelectedCallback;
            bool toSelect = callback != null && (category.Category == ContactCategoryType.LOCAL || category.Category == ContactCategoryType.MOCONTACT);
            if (toSelect)
            {
                // the list takes this view's place above the caller
                SwitchBack(SmartCanvasSlidingMode.NONE);
            }
            switch (category.Category)
            {
                case ContactCategoryType.LOCAL:
                    if (toSelect) fComponent.ShowLocalWithSelectCallback(callback, fCallerCanvas, fCallerSlidingMode);
                    else fComponent.OpenLocalContactListView();
                    break;
                case ContactCategoryType.MOCONTACT:
                    if (toSelect) fComponent.ShowMoContactWithSelectCallback(callback, fCallerCanvas, fCallerSlidingMode);
                    else fComponent.OpenMoChatContactListView();
                    break;
                case ContactCategoryType.SEARCH_FRIEND:
                    fComponent.OpenSearchFriendView();
                    break;
                case ContactCategoryType.PERSONAL_INFO:
                    fComponent.OpenPersonInfoEditor();
                    break;
            }
        }

        protected override bool PreSwitchBack()
        {
            fOnSelectedCallback = null;
            return base.PreSwitchBack();
        }

        protected override bool CanOpenEntry
        {
            get { return true; }
        }

        protected override void OnOpenFired()
        {
            OnItemClicked();
        }
    }
}
