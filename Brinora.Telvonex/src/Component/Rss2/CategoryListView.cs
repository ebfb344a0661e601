/*
 * Shows the RSS categories for one language and opens the feed list of the category the user
 * picks. When the view is shown empty while online, or when refresh fires while online, it asks
 * the component to fetch categories for the current language. An offline refresh pops the
 * online-only dialog instead. A content filter hides one reserved category, and a separate switch
 * command leads to the component's own-feeds view.
 */
using System.Windows.Forms;
using System.Collections;

using Brinora.Telvonex.Core;
using Brinora.Telvonex.Util;

using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Rss2
{
	public class CategoryListView : BaseSmartListView
	{
		private Component fComponent;
		
		private SmartCommand[] fCmds;
		private SmartCommand fOpenCmd;
		private SmartCommand fRefreshCmd;
		private SmartCommand fSwitchCmd;
		
		private Language fLang;
		
		/// <summary>
		/// Changing the language does not fetch again by itself; it takes effect on the next
		/// request from OnShown or refresh.
		/// </summary>
		internal Language Lang
		{
			set { fLang = value; }
			get { return fLang; }
		}
		
		internal CategoryListView(Component component)
		{
            fLang = Language.ALL;
			fComponent = component;
			
			AddContentFilter(new CategoryListViewFilter());
			
			fOpenCmd = new SmartCommand(StringResources.INST.Get("OPEN"));
			fOpenCmd.Listener = this;
			
			fRefreshCmd = new SmartCommand(StringResources.INST.Get("REFRESH_LIST"));
			fRefreshCmd.Listener = this;

			fSwitchCmd = new SmartCommand(StringResources.INST.Get("MY_CHANNELS"));

			fCmds = new SmartCommand[] { fOpenCmd, fRefreshCmd };

            Title = StringResources.INST.Get("CATEGORIES");
			Order = SmartListSortOrder.ASC;
		}
		
		protected internal override void OnShown()
		{
			base.OnShown();
			
			MoApp.INST.ComponentManager.AcitveComponent = fComponent;
			
			// get feed list
			if(NumOfItems == 0 && (MoApp.INST.Communicator.IsOnline))
				fComponent.RequestListCategories(fLang);
		}
		
		public override void CommandFired(SmartCommand command, SmartCommandEventArgs e)
		{			
			base.CommandFired(command, e);
			if(e.Handled) return;			
			
			if(command == fSwitchCmd)
			{
				e.Handled = true;
				fComponent.OpenMyFeedView();
			} 
		}
		
		protected override void ContributeMenuCmd(ArrayList cmds)
		{
			base.ContributeMenuCmd(cmds);
		}
		
		protected override void OnItemClicked() 
		{
			ISmartListEntry entry = SelectedEntry;
			if(entry != null)
				fComponent.OpenCategoryFeedView((RssCategory)entry);
		} 
		
		protected override bool CanOpenEntry 
		{
			get { return true; }
		}
		
		protected override bool CanRefreshEntries
		{
			get { return true; }
		}
		
		protected override	void OnOpenFired()
		{
			OnItemClicked();
		}
		
		protected override	void OnRefreshFired()
		{   
			if(MoApp.INST.Communicator.IsOnline) 
				fComponent.RequestListCategories(fLang);
			else
				MoApp.INST.PopOnlineOnlyFeatureDlg();
		}
		
		// Inner classes
		private class CategoryListViewFilter: ISmartListContentFilter
		{
			public ISmartListEntry[] Filter(ISmartListEntry[] elements)
			{
				ArrayList cvFeeds = new ArrayList(elements.Length);
				RssCategory category;
				foreach(ISmartListEntry element in elements)
				{
					category = (RssCategory) element;
					// do not display view my feed category
					if(category.Name != "__%MyC")
					{
						cvFeeds.Add(category);
					}
				}
				
				return (ISmartListEntry[]) cvFeeds.ToArray(typeof(ISmartListEntry));
			}
			
			public bool IsFiltered(ISmartListEntry entry)
			{
				RssCategory feed = entry as RssCategory;
				// Uses as rather than a direct cast, so an entry that is not an RssCategory is
				// reported as not filtered.
				return feed != null && feed.Name == "__%MyC";
			}
		}		
	}
}
