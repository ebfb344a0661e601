/*
 * Organizer component. It loads mail data, registers itself with the communicator as a packet
 * processor, sends email requests and turns each reply into updates of two OrganizerDataManager
 * stores: fDataManager for browsed folders and fSearchDataManager for search results.
 * DoProcessPacket routes each reply to an On...Received handler by its action, and that handler
 * closes the waiting request box, merges the data and refreshes the matching view. The constructor
 * builds every view except the main view, which is created the first time it is asked for. Status
 * starts INACCESSIBLE and moves through LOADING to NORMAL in Load, and each change is reported
 * through PreviewChanged.
 */
using System.Drawing;

using Brinora.Telvonex.Core;
using Brinora.Telvonex.Logging;
using Brinora.Telvonex.Net;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Organizer {

  public class Component: AbstractPacketProcessor, IComponent, ICommunicatorStatusListener, ISmartIndicatorProvider {

	#region Logger
	private static readonly ILog Logger = LogManager.GetLogger( typeof( Component ) );
	#endregion
	
	internal OrganizerDataManager DataManager {
		get { return fDataManager;}
	}
	
	internal int MaxNumOfEmails {
		get {
			return fSetting.MaxNumOfEmails;
		}
		// The new limit is written to the registry before any purge. The store is purged only when
		// the new limit is positive and either lower than the previous one or the previous one was
		// 0. For example, 50 to 20 purges, 20 to 50 does not, 0 to 30 purges, and any change to 0
		// does not.
		set {
			
			int preMaxNumOfEmails = fSetting.MaxNumOfEmails;
			fSetting.MaxNumOfEmails = value;			
			fSetting.StoreToRegistry();

			if( value > 0 && (preMaxNumOfEmails > value || preMaxNumOfEmails == 0))
				fDataManager.PurgeRedundantMails();

			fEmailListView.Refresh();
		}
	}

	private Brinora.Telvonex.Component._Interfaces.IContactComponent fContactComponent;

	internal Brinora.Telvonex.Component._Interfaces.IContactComponent ContactComponent {
		get { return fContactComponent; }
	}

	private Brinora.Telvonex.Component._Interfaces.IFilesComponent fFilesComponent;

	internal Brinora.Telvonex.Component._Interfaces.IFilesComponent FilesComponent {
		get { return fFilesComponent; }
	}

	public OrganizerSetting Setting { get {return fSetting;}}

	#region OrganizerMainView

	private OrganizerMainView fOrganizerMainView;
	
	/// <summary>
	/// The category array is filled only here, on first access. OnEmailSearchReceived reads it at
	/// FolderIndex minus one, so the slot order INBOX, SENT_MAIL, SEARCH must match that
	/// arithmetic.
	/// </summary>
	private OrganizerMainView OrganizerMainView {
		get {
			if( fOrganizerMainView == null ) {
				fOrganizerMainView = new OrganizerMainView( this );
				
				fCategories = new OrganizerMainViewCategory[ 3 ];
				fCategories[ 0 ] = new OrganizerMainViewCategory( FolderIndex.INBOX,
				                                                 ImageResources.INSTANCE.Get( "INBOX" ),
				                                                 StringResources.INST.Get( "INBOX" ),
				                                                 StringResources.INST.Get( "BROWSE_YOUR_OUTLOOK_INBOX" ) );
				fCategories[ 1 ] = new OrganizerMainViewCategory( FolderIndex.SENT_MAIL,
				                                                 ImageResources.INSTANCE.Get( "SENT_ITEMS" ),
				                                                 StringResources.INST.Get( "SENT_ITEMS" ),
				                                                 StringResources.INST.Get( "BROWSE_YOUR_SENT_ITEMS_FOLDER" ));
				fCategories[ 2 ] = new OrganizerMainViewCategory( FolderIndex.SEARCH,
				                                                 ImageResources.INSTANCE.Get( "SEARCH" ),
				                                                 StringResources.INST.Get( "SEARCH" ),
				                                                 StringResources.INST.Get( "SEARCH_YOUR_EMAIL_CONTACT_CALENDAR_TASK" ) );
				
				
				
				fOrganizerMainView.Input = fCategories;
			}
			return fOrganizerMainView;
		}
		set {
			fOrganizerMainView = value;
		}
	}
	
	internal void OpenOrganizerMainView() {
		this.OrganizerMainView.Show();
	}

	#endregion

	#region EmailListView

	private EmailListView fEmailListView;
	
	private EmailListView EmailListView {
		get { return fEmailListView; }
		set { fEmailListView = value; }
	}

	internal void OpenEmailListView( OrganizerMainViewCategory entry ) {
		this.EmailListView.Category = entry;
		this.EmailListView.Refresh();
		this.EmailListView.Show();
	}

	/// <summary>
	/// An empty id keeps the current folder object and clears its entry id. Any other id replaces
	/// the folder with the store's folder for that id. A list that is already visible asks for
	/// items if it is empty; otherwise it is shown.
	/// </summary>
	internal void OpenEmailListView( string sCurrentEntryID ) {
		if( Brinora.Telvonex.Resources.AbstractStringResources.IsEmptyString( sCurrentEntryID ) ) {
			this.EmailListView.CurrentFolder.FolderEntryID = "";
		}else
			this.EmailListView.CurrentFolder = fDataManager.GetFolder( sCurrentEntryID );
		this.EmailListView.Refresh();
		this.EmailListView.Sort();

		if( this.EmailListView.Visible )
			this.EmailListView.RequestItemsIfEmpty();
		else
			this.EmailListView.Show();
	}

	#endregion

	#region EmailContentView

	private EmailContentView fEmailContentView;
	
	private EmailContentView EmailContentView {
		get { return fEmailContentView; }
		set { fEmailContentView = value; }
	}

	/// <summary>
	/// The mail is set as input before the view is refreshed or shown, so either path displays it.
	/// </summary>
	internal void OpenEmailContentView( Email mail ) {
		fEmailContentView.Input = mail;
		if( fEmailContentView.Visible )
			fEmailContentView.Refresh();
		else
			fEmailContentView.Show();
	}

	#endregion

	#region Email search

	private SearchView fSearchView;
	
	private SearchView SearchView {
		get { return fSearchView; }
		set { fSearchView = value; }
	}

	private SearchInfo fSearchInfo;

	public SearchInfo SearchInfo {
		get { return fSearchInfo; }
		set { fSearchInfo = value; }
	}

	internal void OpenSearchView() {
		this.SearchView.Show();
	}

	private EmailListView fEmailSearchResultView;

	private EmailListView EmailSearchResultView {
		get { return fEmailSearchResultView; }
		set { fEmailSearchResultView = value; }
	}

	internal void OpenEmailSearchResultView( OrganizerMainViewCategory entry ) {
		EmailSearchResultView.Category = entry;
		EmailSearchResultView.Refresh();
		EmailSearchResultView.Show();
	}

	#endregion
	
	#region OrganizerSettingEditorView

	private OrganizerSettingEditorView fSettingEditorView;
	
	internal void OpenSettingEditorView() {
		fSettingEditorView.Show();
	}

	#endregion

	/// <summary>
	/// Both stores share fSetting. The search store holds only the temporary results of the last
	/// search.
	/// </summary>
	private OrganizerDataManager fDataManager;
	private OrganizerDataManager fSearchDataManager;
	//list of category
	private OrganizerMainViewCategory[] fCategories;
	
	/// <summary>
	/// Backed by fOrganizerDataManager, which is a separate field from fDataManager and is set in
	/// this code only through this setter.
	/// </summary>
	public OrganizerDataManager OrganizerDataManager {
		get {return fOrganizerDataManager;}
		set {fOrganizerDataManager = value;}
	}

	/// <summary>
	/// Status stays INACCESSIBLE until Load runs, so CanOpen is false before then. The email list
	/// view is bound to fDataManager.Items and the search result view to fSearchDataManager.Emails.
	/// </summary>
	public Component() {
		fStatus = ComponentStatus.INACCESSIBLE;
		
		fSetting = new OrganizerSetting();

		fDataManager = new OrganizerDataManager( this, fSetting );
		fEmailListView = new EmailListView( this, false, false, false );
		fEmailListView.Input = fDataManager.Items;		
		fEmailListView.ContentProvider = new EmailListViewContentProvider( fEmailListView );
		fEmailContentView = new EmailContentView( this );

		fSearchDataManager = new OrganizerDataManager( this, fSetting );
		fSearchInfo = new SearchInfo();
		fSearchView = new SearchView( this );
		
		fEmailSearchResultView = new EmailListView( this, true, false, true );
		fEmailSearchResultView.Input = fSearchDataManager.Emails;

		fSettingEditorView = new OrganizerSettingEditorView( this );
		
	}

	#region implementation of IProcessor

	public override RouteInfo[] GetPacketsRouteInfo() {
		return Constants.PACKETS_ROUTE_INFO;
	}

	protected override ILog ChildLogger {
		get { return Logger; }
	}
	
	/// <summary>
	/// Replies to delete and mark requests are parsed but get no handler, and other actions fall
	/// through silently. Any exception from parsing or from a handler is logged and swallowed, so
	/// it never reaches the caller that delivered the packet.
	/// </summary>
	protected override void DoProcessPacket(IPacket p2pPacket, string msgID ) {

		try {

			OrganizerPacket organizerPacket = OrganizerPacket.FromByte( p2pPacket.Payload );

			switch( organizerPacket.Action ) {
				case Action.EMAIL_BROWSE:
					OnEmailBrowseReceived( msgID, organizerPacket );
					break;
				case Action.EMAIL_DELETE:
					break;
				case Action.EMAIL_MARK:
					break;
				case Action.EMAIL_RETRIEVE:
					OnEmailGetContentReceived( msgID, organizerPacket );
					break;
				case Action.EMAIL_SEARCH:
					OnEmailSearchReceived( msgID, organizerPacket );
					break;
				case Action.EMAIL_GET_ATTACHMENT:
					OnGetAttachmentReceived( msgID, organizerPacket);
					break;
				case Action.ERROR:
					OnErrorReceived( msgID, organizerPacket);
					break;
			}

		}catch( System.Exception e ) {
			if( Logger.IsErrorEnabled )
				Logger.Error( "Error while processing Organizer packet", e );
		}
		
	}

	#endregion

	#region implementation of IComponent

	public event ComponentChangedHandler PreviewChanged;
	
	private void OnPreviewChanged() {
		if( PreviewChanged != null ) {
			PreviewChanged( this );
		}
	}

	public string Identifier {
		get { return "ORGANIZER"; }
	}
	
	public string DisplayName {
		get { return StringResources.INST.Get( "ORGANIZER" ); }
	}
	
	public Image Icon {
		get { return ImageResources.INSTANCE.Get( "_ICON" ); }
	}
	
	private ComponentStatus fStatus;
	
	public ComponentStatus Status {
		get { return fStatus; }
	}
	
	/// <summary>
	/// PreviewChanged fires only when the status really changes. Repeated calls with the same
	/// status raise nothing.
	/// </summary>
	private void ChangeStatus( ComponentStatus status ) {
		if( fStatus != status ) {
			fStatus = status;
			OnPreviewChanged();
		}
	}
	
	public bool CanOpen {
		get {
			return fStatus != ComponentStatus.INACCESSIBLE &&
			  fStatus != ComponentStatus.LOADING;
		}
	}
	
	/// <summary>
	/// Only the LOADING state adds a preview entry, the shared loading entry. Other states leave
	/// the list unchanged.
	/// </summary>
	public void PopulatePreview( ComponentPreviewEntryList entries ) {
		if( fStatus == ComponentStatus.INACCESSIBLE ) {
		}else if( fStatus == ComponentStatus.LOADING ) {
			entries.Add( SimpleInfoPreviewEntry.LOADING_ENTRY );
		}else {
		}
	}
	
	/// <summary>
	/// The data is loaded while the status is LOADING. The Contact and Files peers are looked up
	/// before this component is registered for packets. A peer that is missing, or that does not
	/// implement the interface, leaves its field null, and the attachment handler checks
	/// FilesComponent for null.
	/// </summary>
	public void Load() {
		ChangeStatus( ComponentStatus.LOADING );

		fDataManager.Load();

		if( Brinora.Telvonex.Core.MoApp.INST.ComponentManager.HasComponent( "CONTACT" ) )
			fContactComponent = Brinora.Telvonex.Core.MoApp.INST.ComponentManager.GetComponent( "CONTACT" ) as Brinora.Telvonex.Component._Interfaces.IContactComponent;
		if( Brinora.Telvonex.Core.MoApp.INST.ComponentManager.HasComponent( "FILES" ) )
			fFilesComponent = Brinora.Telvonex.Core.MoApp.INST.ComponentManager.GetComponent( "FILES" ) as Brinora.Telvonex.Component._Interfaces.IFilesComponent;
		
		Brinora.Telvonex.Core.MoApp.INST.Communicator.RegisterProcessor( this );
		Brinora.Telvonex.Core.MoApp.INST.Communicator.RegisterStatusListener( this );
		Core.MoApp.INST.ComponentManager.ActiveComponentChanged += new CurComponentChangedEventHandler( OnCurComponentChanged );
		
		ChangeStatus( ComponentStatus.NORMAL );
	}
	
	/// <summary>
	/// This sets the status back to NORMAL whenever this component becomes the active one.
	/// </summary>
	private void OnCurComponentChanged( IComponent cur ) {
		if( cur == this )
			ChangeStatus( ComponentStatus.NORMAL );
	}
	
	public void Finalize()
	{
	}
	
	public void OpenMainView() {
		OpenOrganizerMainView();
	}

	/// <summary>
	/// Only the shared "more" entry opens anything; every other entry is ignored.
	/// </summary>
	public void OpenViewForEntry( IComponentPreviewEntry entry ) {
		if( entry == SimpleInfoPreviewEntry.MORE_ENTRY ) {
			OpenMainView();
		}
	}
	
	#endregion
	
	#region Functions

	/// <summary>
	/// Returns at once when the flag already matches. Only the main store persists the header. The
	/// search store's copy is merged, and both lists are redrawn with their scroll position kept.
	/// </summary>
	private void ChangeMailReadStatus( Email mail, bool bUnread ) {
		if( mail.IsUnread == bUnread ) return;

		mail.IsUnread = bUnread;

		Email dataManagerEmail = fDataManager.GetEmail( mail.Key );
		if( dataManagerEmail != null ) {
			// mail may be the stored object itself, so nothing is left to merge: store it anyway
			dataManagerEmail.MergeChanges( mail );
			fDataManager.UpdateEmailHeader( dataManagerEmail );
		}

		this.EmailListView.InvalidateWithViewPortPreserved();

		dataManagerEmail = fSearchDataManager.GetEmail( mail.Key );
		if( dataManagerEmail != null ) {
			dataManagerEmail.MergeChanges( mail );
		}
		EmailSearchResultView.InvalidateWithViewPortPreserved();
	}
	
	#endregion

	#region ICommunicatorStatusListener Members
	
	public void CommunicatorStatusChanged( ICommunicator communicator, Net.CommunicatorStatus status ) {
		
	}
	
	#endregion

	#region ISmartIndicatorProvider Members

	public event SmartIndicatorChangedHandler IndicatorChanged;

	private void OnIndicatorChanged() {
		if( IndicatorChanged != null )
			IndicatorChanged( this );
	}
	
	public bool ShowIndicator {
		get { return false; }
	}
	
	public Image IndicatorImage {
		get {
			return ImageResources.INSTANCE.Get( "_IND" );
		}
	}
	
	public void OnIndicatorNoticed() {
		
	}
	
	#endregion

	/// <summary>
	/// Asks for up to the configured maximum number of emails, sent as a string, with zero for the
	/// other numeric fields.
	/// </summary>
	public void RequestBrowseAllEmails( FolderIndex folderIndex, string parentFolderID, SmartMsgBox msgBox) {

		SendRequest( new OrganizerPacket( folderIndex
		                                 , Action.EMAIL_BROWSE
		                                 , fSetting.MaxNumOfEmails.ToString()
		                                 , "0"
		                                 , "0"
		                                 , "0"
		                                 , 0
		                                 , 0
		                                 , parentFolderID )
		            , msgBox );		                                
	}
		
	public void RequestGetEmailContent( Email email, int iBodyOffset, int iBodyLength, SmartMsgBox msgBox) {

		SendRequest( new OrganizerPacket( email.FolderIndex
		                                 , Action.EMAIL_RETRIEVE
		                                 , email.MailID
		                                 , iBodyOffset
		                                 , iBodyLength ), msgBox );
	}
	/// <summary>
	/// Local removal does not wait for the desktop to reply, and DoProcessPacket ignores
	/// EMAIL_DELETE replies. The email is removed from the search store and then from the main
	/// store, and each view is redrawn after its store changes.
	/// </summary>
	public void RequestDeleteEmail( Email email ) {
		
		SendRequest( new OrganizerPacket( email.FolderIndex, Action.EMAIL_DELETE, email.MailID ) );

		//delete from temp search database
		fSearchDataManager.RemoveEmailTemp( email );
		EmailSearchResultView.InvalidateWithViewPortPreserved();
		//delete from local database
		fDataManager.RemoveEmail( email );
		this.EmailListView.InvalidateWithViewPortPreserved();
	}
	/// <summary>
	/// Does the same local removal as RequestDeleteEmail but sends no request.
	/// </summary>
	public void DeleteEmailsAndUpdateScreen( Email email )
	{
		//delete from temp search database
		fSearchDataManager.RemoveEmailTemp( email );
		EmailSearchResultView.InvalidateWithViewPortPreserved();
		//delete from local database
		fDataManager.RemoveEmail( email );
		this.EmailListView.InvalidateWithViewPortPreserved();
	}
	/// <summary>
	/// Marks the mail locally right after sending, without waiting for a reply.
	/// </summary>
	public void RequestMarkEmail( Email email, bool unreadStatus ) {
		
		SendRequest( new OrganizerPacket( email.FolderIndex, Action.EMAIL_MARK, email.MailID, unreadStatus ) );
		
		ChangeMailReadStatus( email, unreadStatus );
	}
	public void RequestGetEmailAttachment( Email email, SmartMsgBox msgBox) {
		
		SendRequest( new OrganizerPacket( email.FolderIndex, Action.EMAIL_GET_ATTACHMENT, email.MailID ), msgBox );
	}
	public void RequestSearchEmails( SearchInfo sInfo, SmartMsgBox msgBox ) {
		SendRequest( new OrganizerPacket( sInfo.FolderIndex, Action.EMAIL_SEARCH, sInfo ), msgBox );
	}

	/// <summary>
	/// The content list holds the entry id, total, unread count, email count n, n emails, the
	/// subfolder count at n+4, and then the folders. With 2 emails and 3 folders, index 6 holds 3.
	/// After the first four items are removed, the emails sit at 0 and 1, the count at 2, and the
	/// folders at 3 to 5.
	/// </summary>
	private void OnEmailBrowseReceived( string msgID, OrganizerPacket packet ) {

		// convert the data into proper class
		System.Collections.ArrayList content = new System.Collections.ArrayList();
		content.AddRange( packet.Content );
		string entryID = (string)content[ 0 ];
		int iTotal = (int)content[ 1 ];
		int iUnread = (int)content[ 2 ];
		int email_len = (int)content[ 3 ];
		bool bDiff = false;
		int iSubFolderIndex = (int)content[ email_len + 4 ];
		int nSubFolderStartIndex = email_len + 1;
		content.RemoveRange( 0, 4 );

		// A pending request box means the user asked for this browse, so the reply is compared
		// against the store and shows progress. Otherwise the new items are just added quietly.
		if( HasRequestMsgBox( msgID ) ) {
			if( email_len != fDataManager.GetNumberOfEmailsInFolder(packet.FolderIndex, entryID) ) bDiff = true;			
			if(iSubFolderIndex != fDataManager.GetNumberOfSubfolder(packet.FolderIndex, entryID) ) bDiff = true;

			// remove duplications
			int nNewEmails = email_len;
			int i;
			for( i = 0; i < email_len; i++ ) {
				if( fDataManager.HasEmail( ((Email)content[i]).Key ) ) {
					nNewEmails--;
					Email oldMail = fDataManager.GetEmail(((Email)content[i]).Key);
					if( oldMail!=null  && oldMail.MergeChanges((Email)content[i]))
					{
						fDataManager.UpdateEmailHeader(oldMail);
						bDiff = true;
					}
				}
			}
			//remove duplicate sub folder
			int nNewFolder = iSubFolderIndex;
			for( i = nSubFolderStartIndex; i < nSubFolderStartIndex + iSubFolderIndex; i++ )
			{
				if(fDataManager.HasFolder(((Folder)content[i]).FolderEntryID))
				{
					nNewFolder--;
					Folder oldFolder = fDataManager.GetFolder(((Folder)content[i]).FolderEntryID);
					if(oldFolder != null && oldFolder.MergeChanges((Folder)content[i]))
					{
						fDataManager.UpdateFolder(oldFolder);
						bDiff = true;
					}
				}
			}
			//compare exist emails with receive emails
			System.Collections.ArrayList existEmail = fDataManager.GetEmailsInFolder(packet.FolderIndex, entryID);
			int iIndex = 0;
			for( i=0; i< existEmail.Count; i++)	{
				for( iIndex = 0; iIndex < email_len; iIndex++)	{
					Email localMail = (Email)content[iIndex];
					if(localMail.Key.Equals(((Email)existEmail[i]).Key)){
						break;
					}
				}
				if(iIndex >= email_len ){
					fDataManager.RemoveEmail((Email)existEmail[i]);
					bDiff = true;
				}
			}
			//compare subfolders
			System.Collections.ArrayList existfolder = fDataManager.GetSubfolderInFolder(packet.FolderIndex, entryID);
			for( i=0; i < existfolder.Count; i++)	{
				for( iIndex = nSubFolderStartIndex; iIndex < nSubFolderStartIndex+iSubFolderIndex; iIndex++)	{
					Folder localFolder = (Folder)content[iIndex];
					if(localFolder.FolderEntryID.Equals(((Folder)existfolder[i]).FolderEntryID)){
						break;
					}
				}
				if(iIndex >= nSubFolderStartIndex+iSubFolderIndex ){
					fDataManager.RemoveFolder((Folder)existfolder[i]);
					bDiff = true;
				}
			}
			
			// Nothing new to add: the request box closes, and the view is redrawn if anything was
			// merged or removed, otherwise the "no new email" notice is shown. This return also
			// skips the Update and Sort at the end.
			if( nNewEmails == 0  && nNewFolder == 0) {
				GetRequestMsgBox( msgID ).Close();

				if( bDiff )
					fEmailListView.InvalidateWithViewPortPreserved();
				else
					SmartMsgBox.Info( StringResources.INST.Get("NO_NEW_EMAIL") ).Show();
				return;
			}

			// The progress total counts only new emails plus new folders, matching the steps taken
			// below. For example, 5 received emails with 2 already stored and no new folders gives
			// 3 steps.
			SimpleProgressProvider progress
				= new SimpleProgressProvider( nNewEmails + nNewFolder );
			SmartProgressMsgBox box = SmartProgressMsgBox.Progress(
				new System.Text.StringBuilder(StringResources.INST.Get("LOADING")).ToString(),
				progress, true );

			GetRequestMsgBox( msgID ).Close();

			box.Show();

			// Cancelling stops both loops, so only the items added so far stay in the store.
			for( i = 0; i < email_len; i++ ) {
				if( box.Result == SmartMsgBoxStyle.CANCEL )
					break;
				
				if( ! fDataManager.HasEmail( ((Email)content[i]).Key ) ) {
					fDataManager.AddEmail( (Email)content[i] );
					progress.IncreCurStep();
				}
			}

			for( i = nSubFolderStartIndex; i < nSubFolderStartIndex + iSubFolderIndex; i++ ) {
				if( box.Result == SmartMsgBoxStyle.CANCEL )
					break;

				if( ! fDataManager.HasFolder( ((Folder)content[i]).FolderEntryID ) ) {
					fDataManager.AddFolder((Folder)content[i]);
					progress.IncreCurStep();
				}
			}

			

			box.Close();
		}else {
			for( int i = 0; i < email_len; i++ ) {
				if( ! fDataManager.HasEmail( ((Email)content[i]).Key ) )
					fDataManager.AddEmail( (Email)content[i] );
			}
			//add subfolder
			for( int i = nSubFolderStartIndex; i < nSubFolderStartIndex+iSubFolderIndex; i++ ) {
				if( ! fDataManager.HasFolder( ((Folder)content[i]).FolderEntryID ) )
					fDataManager.AddFolder((Folder)content[i]);
			}
		}
		
		// Both the prompted and the silent path end here, and the list is refreshed and re-sorted
		// after the adds.
		fEmailListView.Update();
		fEmailListView.Sort();
	}

	/// <summary>
	/// Content holds a body-type byte and then the email. The body goes into both stores by MailID,
	/// so the main list and the search results show the same text.
	/// </summary>
	private void OnEmailGetContentReceived( string msgID, OrganizerPacket packet ) {

		byte bodyType = (byte)packet.Content[ 0 ];
		Email email = (Email)packet.Content[ 1 ];

		if( HasRequestMsgBox( msgID ) ) {
			GetRequestMsgBox( msgID ).Close();
		}

		fDataManager.AddEmailBody( email.MailID, email.Body );
		fSearchDataManager.AddEmailBodyTemp( email.MailID, email.Body );

		fEmailContentView.Refresh();
		fEmailSearchResultView.Refresh();
	}

	/// <summary>
	/// Content starts with offset, total and hit count, followed by the emails. SetOffsetAndCounts
	/// takes total before offset, which is a different order from the one they are read in.
	/// </summary>
	private void OnEmailSearchReceived( string msgID, OrganizerPacket packet ) {

		try
		{
			// convert the data into proper class
			System.Collections.ArrayList content = new System.Collections.ArrayList();
			content.AddRange( packet.Content );
			int iOffset = (int) content[ 0 ];
			int iTotal = (int) content[ 1 ];
			int iHits = (int) content[ 2 ];
			content.RemoveRange( 0, 3 );

			EmailSearchResultView.SetOffsetAndCounts( iTotal, iOffset, iHits );
			EmailSearchResultView.UpdateNextPreviousMenus();
			
			// A prompted search replaces the previous results. An empty reply shows the no-results
			// notice and returns before the view opens.
			if( HasRequestMsgBox( msgID ) ) {
				if( content.Count == 0 ) {
					SmartMsgBox.Info( StringResources.INST.Get("THERE_ARE_NO_RESULTS_FOUND") ).Show();
					GetRequestMsgBox( msgID ).Close();
					return;
				}
				fSearchDataManager.ClearEmailsTemp();
				
				SimpleProgressProvider progress
					= new SimpleProgressProvider( content.Count );
				SmartProgressMsgBox box = SmartProgressMsgBox.Progress(
					new System.Text.StringBuilder(StringResources.INST.Get("LOADING")).ToString(),
					progress, true );

				GetRequestMsgBox( msgID ).Close();
				box.Show();

				for( int i = 0; i < content.Count; i++ ) {
					if( box.Result == SmartMsgBoxStyle.CANCEL )
						break;
					
					fSearchDataManager.AddEmailTemp( (Email)content[i] );
					progress.IncreCurStep();
				}

				box.Close();
			}else {
				// An unprompted reply adds its emails to the existing results and skips keys
				// already present.
				for( int i = 0; i < content.Count; i++ ) {
					if( ! fSearchDataManager.HasEmail( ((Email)content[i]).Key ) )
						fSearchDataManager.AddEmailTemp( (Email)content[i] );
				}
			}
			// The category comes from the first result's FolderIndex minus one; for example, index
			// byte 1 selects the INBOX slot at 0. Any exception here is logged by the catch below.
			if(fCategories[(byte)((Email)content[0]).FolderIndex - 1] != null)
			{
				OpenEmailSearchResultView( fCategories[(byte)((Email)content[0]).FolderIndex - 1] );
			}
		}catch( System.Exception e ) {
			if( Logger.IsErrorEnabled )
				Logger.Error( "Error while OnEmailSearchReceived", e );
		}
	}
	
	/// <summary>
	/// Content holds the attachment count and then the attachments. The request box is closed even
	/// when the Files component is missing. The id, name and size lists are filled in the same
	/// order, so their positions line up.
	/// </summary>
	private void OnGetAttachmentReceived( string msgID,  OrganizerPacket packet )
	{
		System.Collections.ArrayList content = new System.Collections.ArrayList();
		content.AddRange( packet.Content );
		int iNumberOfAttachments = (int) content[ 0 ];
		content.RemoveAt( 0 );

		if( HasRequestMsgBox( msgID ) ) {
			GetRequestMsgBox( msgID ).Close();
		}
		
		if( FilesComponent != null )
		{
			System.Collections.ArrayList fileIDs = new System.Collections.ArrayList();
			System.Collections.ArrayList fileNames = new System.Collections.ArrayList();
			System.Collections.ArrayList fileSizes = new System.Collections.ArrayList();
			foreach(EmailAttachment file in content)
			{
				fileIDs.Add(file.FileID);
				fileNames.Add(file.FileName);
				fileSizes.Add(file.FileSize);
			}
			FilesComponent.OpenVirtualFolder(StringResources.INST.Get("ATTACHMENTS"), Brinora.Telvonex.Component.Files.FolderSelectedType.DESKTOP,fileIDs,fileNames,fileSizes);
		}
	}

	/// <summary>
	/// The request box is closed first, and then a single notice says synchronisation failed.
	/// </summary>
	private void OnErrorReceived( string msgID, OrganizerPacket packet )
	{
		if( HasRequestMsgBox( msgID ) ) {
			GetRequestMsgBox( msgID ).Close();
		}

		SmartMsgBox.Info( StringResources.INST.Get("CAN_NOT_SYNCHRONIZE_WITH_TELVONEX_DESKTOP") ).Show();
	}

	#region member variables

	/// <summary>
	/// The same setting object is passed to both data managers in the constructor and is changed
	/// through MaxNumOfEmails.
	/// </summary>
	private OrganizerSetting fSetting;

	private OrganizerDataManager fOrganizerDataManager;
	
	#endregion
}
}
