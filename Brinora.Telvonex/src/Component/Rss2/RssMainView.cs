/*
 * The RSS home: the two entries My channels and Categories, each opening its list.
 */
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Rss2
{
	public class RssMainView : BaseSmartListView
	{
		private Component fComponent;

		public RssMainView(Component component)
		{
			fComponent = component;
			Title = StringResources.INST.Get("RSS");
		}

		protected override void OnItemClicked()
		{
			base.OnItemClicked();
			RssMainViewCategory category = SelectedEntry as RssMainViewCategory;
			if (category == null)
				return;
			if (category.Category == RssMainViewCategoryType.MY_CHANNEL)
				fComponent.OpenMyFeedView();
			else
				fComponent.OpenCategoryLangView();
		}

		internal protected override void OnShown()
		{
			base.OnShown();
			MoApp.INST.ComponentManager.AcitveComponent = fComponent;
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
