/*
 * Shows the user's subscribed feeds as a list and turns list actions into calls on the owning
 * Component. Opening an entry opens its item list. Delete, refresh and new reach the server only
 * when the communicator is online; otherwise they show the online-only dialog. The update-all and
 * settings menu commands are created once and name this view as their listener, so firing them
 * comes back through CommandFired. Both are left out of the menu while the list is in delete mode.
 */
using System.Collections;

using Brinora.Telvonex.Core;
using Brinora.Telvonex.Data;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Component;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.Rss2
{
    public sealed class FeedlListView : BaseSmartListView
    {
        private int fCurUpdatingFeedIdx;

        private bool fEnteredOnce = false;
        /// <summary>
        /// Owning component: every request and navigation from this view goes through it, and it is
        /// made the active component each time the view is shown.
        /// </summary>
        private Component fComponent;
        private SmartCommand fCmdUpdateAll;
        private SmartCommand fCmdSetting;

        internal FeedlListView(Component component):base()
        {
            Order = SmartListSortOrder.ASC;
            fComponent = component;
            fCmdUpdateAll = new SmartCommand(StringResources.INST.Get(StringResources.IDs.UPDATE_ALL));
            fCmdUpdateAll.Listener = this;
            fCmdSetting = new SmartCommand(StringResources.INST.Get(StringResources.IDs.RSS_SETTINGS));
            fCmdSetting.Listener = this;

            Order = SmartListSortOrder.DESC;
            Title = StringResources.INST.Get(StringResources.IDs.MY_CHANNELS);

            this.TextWrap = false;

        }

        protected internal override void OnShown()
        {
            base.OnShown ();
            MoApp.INST.ComponentManager.AcitveComponent = fComponent;
            // The feed list is requested automatically only on the first show, and only when the
            // list is empty and the client is online; later shows keep what the list holds, and
            // refreshing is left to OnRefreshFired.
            if(!fEnteredOnce)
            {
                if(this.NumOfItems == 0 && MoApp.INST.Communicator.IsOnline)
                    fComponent.RequestListFeeds();
                fEnteredOnce = true;
            }
        }
        public override void CommandFired(SmartCommand command, SmartCommandEventArgs e)
        {
            // The base class sees the command first; if it marks the command handled, neither
            // command here runs.
            base.CommandFired (command, e);
            if(e.Handled) return;

            if(command == fCmdUpdateAll)
            {
                fComponent.RequestUpdateAllFeed();
                e.Handled = true;
            }
            else if(command == fCmdSetting)
            {
                new RssSettingEditorView(fComponent).Show();
                e.Handled = true;
            }
        }

        protected override void ContributeMenuCmd (ArrayList cmds)
        {
            base.ContributeMenuCmd (cmds);
            if(!InDeleteMode)
            {
                cmds.Add(fCmdUpdateAll);
                cmds.Add(fCmdSetting);
            }
        }

        protected override void OnItemClicked()
        {
            ISmartListEntry item = SelectedEntry;

            // Opening needs a selection; the selected entry is cast to RssFeed, which throws
            // InvalidCastException for any other entry type.
            if(item != null)
                fComponent.OpenItemListView((RssFeed)item);
        }

        protected override void OnDeleteFired()
        {
            if(MoApp.INST.Communicator.IsOnline)
            {
                // ToArray(typeof(RssFeed)) throws InvalidCastException if a checked entry is not
                // an RssFeed; with nothing checked, no request is sent and the channel count is
                // not updated.
                ArrayList list = CheckedEntries;
                if(list.Count > 0)
                {
                    fComponent.RequestDeleleFeeds((RssFeed[])list.ToArray(typeof(RssFeed)));
                    fComponent.OnNumberOfMyChannelChanged();
                }
            }
            else{
                MoApp.INST.PopOnlineOnlyFeatureDlg();
            }
        }
        protected override void OnOpenFired ()
        {
            this.OnItemClicked();
        }
        protected override void OnRefreshFired ()
        {
            if(MoApp.INST.Communicator.IsOnline)
                fComponent.RequestListFeeds();
            else
                MoApp.INST.PopOnlineOnlyFeatureDlg();
        }
        protected override void OnNewFired ()
        {
            if(MoApp.INST.Communicator.IsOnline)
                fComponent.OpenNewFeedEditorView();
            else
                MoApp.INST.PopOnlineOnlyFeatureDlg();
        }
        /// <summary>
        /// All four of these overrides return true, so the base list offers delete, open, refresh
        /// and new for every entry.
        /// </summary>
        protected override bool CanDeleteEntry
        {
            get{return true;}
        }
        protected override bool CanOpenEntry
        {
            get{return true;}
        }
        protected override bool CanRefreshEntries
        {
            get{return true;}
        }
        protected override bool CanNewEntry
        {
            get{return true;}
        }
    }
}
