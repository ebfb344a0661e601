/*
 * A list view of email accounts, sorted in ascending order. When shown, it makes its owning
 * component the active one in the ComponentManager. Each edit, refresh, new and delete action
 * first checks Communicator.IsOnline. When online, the action is passed to the component; when
 * offline, the online-only feature dialog is shown instead.
 */
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Resources;

namespace Brinora.Telvonex.Component.Email
{
	public class EmailAccountListView : BaseSmartListView
	{
		private Component fComponent;
		
		public EmailAccountListView(Component component)
		{
			Order = SmartListSortOrder.ASC;
			
			fComponent = component;
			
			Title = StringResources.INSTANCE.Get("EMAIL_ACCOUNTS");
		}	
		
		protected internal override void OnShown()
		{
			base.OnShown();
			
			MoApp.INST.ComponentManager.AcitveComponent = fComponent;
		}
		
		protected override void OnEditFired()
		{
			if (MoApp.INST.Communicator.IsOnline)
			{
				// The `as` cast yields null when the selection is not an EmailAccount, and
				// OpenAccntEditView receives that null.
				EmailAccount entry = SelectedEntry as EmailAccount;
				fComponent.OpenAccntEditView(entry);
			}
			else
			{
				MoApp.INST.PopOnlineOnlyFeatureDlg();
			}
		}
		
		protected override void OnRefreshFired()
		{
			if (MoApp.INST.Communicator.IsOnline)
			{
				fComponent.RequestLoadAccounts();
			}
			else
			{
				MoApp.INST.PopOnlineOnlyFeatureDlg();
			}
		}
		
		protected override void OnNewFired()
		{
			if (MoApp.INST.Communicator.IsOnline)
			{
				fComponent.OpenNewAccntEditView();
			}
			else
			{
				MoApp.INST.PopOnlineOnlyFeatureDlg();
			}
		}
		
		protected override void OnDeleteFired()
		{
			if (MoApp.INST.Communicator.IsOnline)
			{
				// Deletion acts on the checked entries, not on the single selected entry.
				fComponent.SendDeleteAccounts(CheckedEntries);
			}
			else
			{
				MoApp.INST.PopOnlineOnlyFeatureDlg();
			}
		}
		
		/// <summary>
		/// All four Can* properties return true, which enables every action handled above.
		/// </summary>
		protected override bool CanEditEntry
		{
			get
			{
				return true;
			}
		}
		
		protected override bool CanDeleteEntry
		{
			get
			{
				return true;
			}
		}
		
		protected override bool CanNewEntry
		{
			get
			{
				return true;
			}
		}
		
		protected override bool CanRefreshEntries
		{
			get
			{
				return true;
			}
		}

	}
}
