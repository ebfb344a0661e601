/*
 * Lists the RSS feeds of one category and lets the user open a feed, subscribe to it or request
 * the list again. Setting Category retitles the view and reruns the content filter, which keeps
 * only entries whose category name matches. The feeds arrive through the component's
 * RequstListCategoryFeed request, issued when the view is shown empty or on refresh. The owning
 * component receives every request and also opens a selected feed's item list.
 */
using System;
using System.Collections;

using Brinora.Telvonex.Core;
using Brinora.Telvonex.Util;

using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Rss2
{
	public class CategoryFeedListView : SmartListView
	{
		private Component fComponent;
		
		private SmartCommand fRefreshCmd;
		private SmartCommand fOpenCmd;
		private SmartCommand fSubscribeCmd;
		
		// Msg Rss: current category
		private RssCategory fCategory;
		
		/// <summary>
		/// Set the Catgory to be shown in the ListView
		/// </summary>
		internal RssCategory Category
		{
			set 
			{
				// A null value is ignored, so the previous category, title and filtering stay in
				// place.
				if(value != null)
				{
					fCategory = value;
					Title = fCategory.Name;
					Filter();
					Invalidate();
				}
			}
			get { return fCategory; }
		}
		
		internal CategoryFeedListView(Component component)
		{
			fComponent = component;
			
			fOpenCmd = new SmartCommand(StringResources.INST.Get("OPEN"));
			fOpenCmd.Listener = this;
			
			fSubscribeCmd = new SmartCommand(StringResources.INST.Get("SUBSCRIBE"));
			fSubscribeCmd.Listener = this;
			
			fRefreshCmd = new SmartCommand(StringResources.INST.Get("REFRESH_LIST"));
			fRefreshCmd.Listener = this;
			
			AddContentFilter(new FeedListFilter(this));
			
			Order = SmartListSortOrder.ASC;
			TextWrap = false;
		}
		
		protected internal override void OnShown()
		{
			base.OnShown();
			
			MoApp.INST.ComponentManager.AcitveComponent = fComponent;
			
			// get feed list
			if(NumOfItems == 0 && fCategory != null && MoApp.INST.Communicator.IsOnline) { 
				// This request is sent only when the list is empty, a category is set and the
				// communicator is online, so reopening a filled view does not fetch again.
				fComponent.RequstListCategoryFeed(fCategory, 0, 0);
			}
		}
		
		public override void CommandFired(SmartCommand command, SmartCommandEventArgs e)
		{			
			base.CommandFired(command, e);
			if(e.Handled) return;			
			
			// The checks are not chained with else, but the three commands are distinct objects,
			// so at most one branch runs. Refresh is skipped when there is no category, and
			// subscribe is skipped when nothing is selected.
			if(command == fOpenCmd)
			{
				e.Handled = true;
				OnItemClicked();
			}
			
			if(command == fRefreshCmd && fCategory != null)
			{
				e.Handled = true;
				fComponent.RequstListCategoryFeed(fCategory, 0, 0);
			}
			
			if(command == fSubscribeCmd && SelectedEntry != null)
			{
				e.Handled = true;
				fComponent.RequestAddFeed((RssFeed)SelectedEntry);
			}
		}
		
		protected override void OnItemClicked() 
		{
			ISmartListEntry entry = SelectedEntry;
			if(entry != null)
				fComponent.OpenItemListView((RssFeed)entry);
		}
		
		protected override void ContributeMenuCmd(ArrayList cmds)
		{
			base.ContributeMenuCmd(cmds);
			cmds.Add(fOpenCmd);
			cmds.Add(fSubscribeCmd);
			cmds.Add(fRefreshCmd);
		}
		
		// **************
		// Inner Classes
		// **************		
		private class FeedListFilter: ISmartListContentFilter 
		{
			private CategoryFeedListView fListView;
			
			internal FeedListFilter(CategoryFeedListView listView) 
			{
				fListView = listView;
			}
			
			public ISmartListEntry[] Filter(ISmartListEntry[] entries)
			{
				RssCategory category = fListView.Category;
				// With no category set, the entries pass through unchanged.
				if(category == null) return entries;
				
				ArrayList cvFeeds = new ArrayList();
				foreach(ISmartListEntry entry in entries)
				{		
					// Entries are cast to RssFeed and matched by an ordinal, case-sensitive name
					// comparison. For category "News", feeds in "News" stay, while feeds in "news"
					// or "Sport" are dropped.
					if(((RssFeed)entry).CategoryName.Equals(category.Name)) 
						cvFeeds.Add(entry);
				}
								
				return (ISmartListEntry[]) cvFeeds.ToArray(typeof(ISmartListEntry));		}

			public bool IsFiltered(ISmartListEntry entry) 
			{
				RssCategory category = fListView.Category;
				// With no category set, every entry is reported as filtered.
				if(category == null) return true;
				
				if(!((RssFeed)entry).CategoryName.Equals(category.Name)) 
					return true;
				
				return false;
			}		
		}
	}
}
