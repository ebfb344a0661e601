using Brinora.Telvonex.Core;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Rss2
{
	public class CategoryLangListView : SmartListView
	{
		private Component fComponent;

		public CategoryLangListView(Component component)
		{
			fComponent = component;
			Title = StringResources.INST.Get("SELECT_A_LANGUAGE");
		}

		protected internal override void OnShown()
		{
			base.OnShown ();
			MoApp.INST.ComponentManager.AcitveComponent = fComponent;
		}

		protected override void OnItemClicked()
		{
			SimpleListViewEntry entry = SelectedEntry as SimpleListViewEntry;
			if (entry != null)
			{
				fComponent.OpenCategoryView((Language)((byte)SelectedItemIdx));
			}
		}
	}
}
