/*
 * Lists the user's chat accounts and turns each list action into a call on the owning Component.
 * Opening an account shows its contact list, and editing goes through the request processor of the
 * selected account. Adding, editing, deleting and refreshing only run while the communicator is
 * online; otherwise the online-only dialog is shown.
 */
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Chat
{
	/// <summary>
	/// View listing the user's chat accounts.
	/// </summary>
	public class ChatAccntListView : BaseSmartListView
	{
		private Component fComponent;
		/// <summary>
		/// Replaced on every selection change from the selected account's processor, and used only
		/// by the edit action.
		/// </summary>
		private IChatRequestProcessor fReqProcessor;

		public ChatAccntListView(Component component) : base()
		{
			this.fComponent = component;

			this.Title = StringResources.INST.Get("CHAT");
		}

		protected override bool CanOpenEntry
		{
			get { return true; }
		}

		protected override void OnOpenFired()
		{
			// Opening an entry behaves exactly like clicking it.
			OnItemClicked();
		}
		
		protected override void OnItemClicked()
		{
			ChatAccount account = this.SelectedEntry as ChatAccount;
			// Entries that are not ChatAccount instances, or no selection, open nothing.
			if (account != null)
			{
				fComponent.OpenContactListView(account);
			}
		}

		// implement ISmartListView
		protected override string NewCmdText
		{
			get { return StringResources.INST.Get("ADD_ACCOUNT"); }
		}

		protected override bool CanNewEntry
		{
			get { return true; }
		}

		protected override void OnNewFired()
		{
			if (MoApp.INST.Communicator.IsOnline)
				fComponent.OpenAccntEditorView();
			else
				MoApp.INST.PopOnlineOnlyFeatureDlg();
		}

		protected override bool CanEditEntry
		{
			get { return true; }
		}

		protected override void OnEditFired()
		{
			ChatAccount account = this.SelectedEntry as ChatAccount;
			if (account != null)
			{
				if (MoApp.INST.Communicator.IsOnline)
					fReqProcessor.OpenAccntEditorView(account);
				else
					MoApp.INST.PopOnlineOnlyFeatureDlg();
			}
		}

		protected override bool CanDeleteEntry
		{
			get { return true; }
		}

		protected override void OnDeleteFired()
		{
			if (MoApp.INST.Communicator.IsOnline)
				fComponent.RequestDelAccnts((ChatAccount[])CheckedEntries.ToArray(typeof(ChatAccount)));
			else
				MoApp.INST.PopOnlineOnlyFeatureDlg();
		}

		protected override bool CanRefreshEntries
		{
			get { return true; }
		}

		protected override void OnRefreshFired()
		{
			if (MoApp.INST.Communicator.IsOnline)
				fComponent.RequestGetMyAccnts(false);
			else
				MoApp.INST.PopOnlineOnlyFeatureDlg();
		}

		protected override void OnSelectedEntryChanged(ISmartListEntry prevEntry)
		{
			// The selection is cast directly, so every entry in this list is expected to be a
			// ChatAccount.
			fReqProcessor = fComponent.GetProcessor((ChatAccount)SelectedEntry);
		}
	}
}
