/*
 * Shows one RSS item as a document view and drives its loading and menu actions. When the view is
 * shown, it makes its component active. If the item has no content yet, it asks the component for
 * the full-text or original body and for the resource list. The menu is rebuilt from the item's
 * current state. Fired commands go back to the component as requests, or to a delete confirmation
 * box whose YES result removes the item and returns to the previous view.
 */
using System.Collections;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Rss2
{
    public class ItemContentView : SmartDocView
    {
        /// <summary>
        /// Each of the five commands sends its CommandFired call back to this view.
        /// ContributeMenuCmd decides which of them appear at any moment.
        /// </summary>
        public ItemContentView(Component component)
        {
            fComponent = component;
            fRefreshCmd = new SmartCommand(StringResources.INST.Get("REFRESH"));
            fRefreshCmd.Listener = this;
            fDeleteCmd = new SmartCommand(StringResources.INST.Get("DELETE"));
            fDeleteCmd.Listener = this;
            fViewFullTextBodyCmd = new SmartCommand(StringResources.INST.Get("VIEW_FULL_TEXT"));
            fViewFullTextBodyCmd.Listener = this;
            fViewOrgBodyCmd = new SmartCommand(StringResources.INST.Get("VIEW_ORIGINAL"));
            fViewOrgBodyCmd.Listener = this;
            fGetAllImages = new SmartCommand(StringResources.INST.Get("VIEW_IMAGES"));
            fGetAllImages.Listener = this;
        }

        /// <summary>
        /// This is a typed view over the base Input, and the getter casts, so Input must hold an
        /// RssItem or null.
        /// </summary>
        internal RssItem Item
        {
            get { return (RssItem)Input; }
            set
            {
                Input = value;

                // Setting null keeps the previous title.
                if (value != null)
                {
                    Title = value.Title;
                }
            }
        }

        protected internal override void OnShown()
        {
            base.OnShown();
            MoApp.INST.ComponentManager.AcitveComponent = fComponent;
            // Content is fetched only when it is missing, so an item that is already loaded is
            // shown as it is.
            if (Item.Content == null)
            {
                if (MoApp.INST.Communicator.IsOnline)
                {
                    RssFeed feed = fComponent.DataManager.GetFeed(Item.ParentFeedID);
                    // A feed that is not found counts as not preferring full text, so the original
                    // body is requested.
                    if (feed != null && feed.PreferFullText)
                        fComponent.RequestGetItemFullText(Item);
                    else
                        fComponent.RequestGetItemOrg(Item);
                    // RscCnt is the item's reported resource count. The list is requested only
                    // when that count is positive and none are loaded yet, for example RscCnt 3
                    // with an empty RssResources.
                    if (Item.RscCnt > 0 && Item.RssResources.Count == 0)
                    {
                        fComponent.RequestListResources(Item);
                    }
                }
                else
                    MoApp.INST.PopOnlineOnlyFeatureDlg();
            }
        }

        /// <summary>
        /// When no item is set, only the base commands are contributed.
        /// </summary>
        protected override void ContributeMenuCmd(ArrayList cmds)
        {
            base.ContributeMenuCmd(cmds);
            if (Item != null)
            {
                cmds.Add(fRefreshCmd);
                if (fComponent.IsMyFeedItem(Item))
                    cmds.Add(fDeleteCmd);

                // This offers the body form that is not currently shown. Full-text content gets
                // the original command, and missing or original content gets the full-text
                // command.
                if (Item.Content != null && Item.Content.IsFullText)
                    cmds.Add(fViewOrgBodyCmd);
                else
                    cmds.Add(fViewFullTextBodyCmd);
                if (Item.HasAnyUnloadedResouceContent())
                    cmds.Add(fGetAllImages);
            }
        }

        protected override bool ShowHeader
        {
            get
            {
                // Returning false turns off the base view's header for this view.
                return false;
            }
        }

        public override void CommandFired(SmartCommand command, SmartCommandEventArgs e)
        {
            // The base class gets the first chance, and a command it marks handled is not
            // processed here.
            base.CommandFired(command, e);
            if (e.Handled)
                return;

            if (command == fRefreshCmd)
            {
                if (MoApp.INST.Communicator.IsOnline)
                {
                    this.RefreshItemView();
                }
                else
                    MoApp.INST.PopOnlineOnlyFeatureDlg();
                // Handled is set in both the online and the offline case, so a refresh never
                // propagates further.
                e.Handled = true;
            }
            else if (command == fDeleteCmd)
            {
                // Deletion waits for the confirmation result, which is processed in
                // OnConfirmDelGotResult.
                SmartMsgBox box = SmartMsgBox.Confirm(StringResources.INST.Get("CONFIRM_DELETION"));
                box.GotResult += new SmartMsgBoxEventHandler(OnConfirmDelGotResult);
                box.Show();
            }
            else if (command == fViewFullTextBodyCmd)
                fComponent.RequestGetItemFullText(Item);
            else if (command == fViewOrgBodyCmd)
                fComponent.RequestGetItemOrg(Item);
            else if (command == fGetAllImages)
            {
                if (Item != null)
                {
                    fComponent.GetPictureInResources(Item);
                }
            }
        }

        /// <summary>
        /// This re-requests the body form currently shown, so refreshing full-text content stays
        /// full text and anything else reloads the original.
        /// </summary>
        private void RefreshItemView()
        {
            if (Item.Content != null && Item.Content.IsFullText)
                fComponent.RequestGetItemFullText(Item);
            else
                fComponent.RequestGetItemOrg(Item);
        }

        void OnConfirmDelGotResult(SmartMsgBox msgBox)
        {
            // Any answer other than YES leaves the item untouched.
            if (msgBox.Result == SmartMsgBoxStyle.YES)
            {
                fComponent.RemoveItemFromDB(Item);
                // After the item is removed from the database, the view returns to the previous
                // one.
                this.SwitchBack();
            }
        }
        private Component fComponent;
        private SmartCommand fRefreshCmd;
        private SmartCommand fDeleteCmd;
        private SmartCommand fViewFullTextBodyCmd;
        private SmartCommand fViewOrgBodyCmd;
        private SmartCommand fGetAllImages;
    }
}
