using System;
using System.Collections;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Brinora.Telvonex.Logging;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Smartui;


namespace Brinora.Telvonex.Component.Organizer
{
    #region OrganizerMainView
    public class OrganizerMainView : BaseSmartListView
	{
		private Component fComponent;

		private SmartCommand fCmdSetting;

		public OrganizerMainView(Component component)
		{
			fComponent = component;

            Title = StringResources.INST.Get("ORGANIZER");

			fCmdSetting = new SmartCommand(StringResources.INST.Get("ORGANIZER_SETTING"));
			fCmdSetting.Listener = this;
		}

		// BaseSmartListView
		protected override void OnItemClicked()
		{
			base.OnItemClicked();

			switch (  ((OrganizerMainViewCategory)SelectedEntry).FolderIndex)
			{
				case FolderIndex.INBOX:
				case FolderIndex.SENT_MAIL:
					fComponent.OpenEmailListView((OrganizerMainViewCategory)SelectedEntry);
					break;

				case FolderIndex.CONTACT:
					break;

				case FolderIndex.CALENDAR:
					break;

				case FolderIndex.TASK:
					break;

				case FolderIndex.SEARCH:
					fComponent.OpenSearchView();
					break;

				default:
					break;
			}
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

		protected override void ContributeMenuCmd(ArrayList cmds)
		{
			base.ContributeMenuCmd(cmds);

			cmds.Add(fCmdSetting);
		}

		public override void CommandFired(SmartCommand command, SmartCommandEventArgs e)
		{
			base.CommandFired(command, e);

			if (e.Handled)
				return;

			if (command == fCmdSetting)
			{
				fComponent.OpenSettingEditorView();
				e.Handled = true;
			}
		}
	}
    #endregion

    public class OrganizerDataManager
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(OrganizerDataManager));

		private Hashtable fEmails;
		private Hashtable fFolders;

		private Hashtable fItems;	// emails and folders
		private OrganizerSetting fSetting;
		
		private Component fComponent;

		public ICollection Emails
		{
			get { return fEmails.Values; }
		}

		public ICollection Folders
		{
			get { return fFolders.Values; }
		}

		public ICollection Items
		{
			get { return fItems.Values; }
		}

		internal OrganizerDataManager(Component component, OrganizerSetting setting)
		{
			fComponent = component;

			fSetting = setting;

			fEmails = Hashtable.Synchronized(new Hashtable(Constants.MAX_NUMBER_OF_EMAIL));
			fFolders = Hashtable.Synchronized(new Hashtable(10));
			fItems = Hashtable.Synchronized(new Hashtable(Constants.MAX_NUMBER_OF_EMAIL + 10));

			fFolders.Add(Folder.PARENT_DIR_IND.FolderEntryID, Folder.PARENT_DIR_IND);
			fItems.Add(Folder.PARENT_DIR_IND.FolderEntryID, Folder.PARENT_DIR_IND);
		}

		internal void Load()
		{
			if (!MoApp.INST.DataStore.HasTable("ORGANIZER_EMAIL"))
				MoApp.INST.DataStore.CreateTable(
					"ORGANIZER_EMAIL",
					typeof(Email),
					Constants.EMAIL_HEADER_DATA_COLUMNS,
					Constants.EMAIL_HEADER_DATA_TYPES,
					Constants.EMAIL_HEADER_KEYS);
			else
				MoApp.INST.DataStore.LoadTable(
					"ORGANIZER_EMAIL",
					typeof(Email));

			if (!MoApp.INST.DataStore.HasTable("ORGANIZER_EMAIL_BODY"))
				MoApp.INST.DataStore.CreateTable(
					"ORGANIZER_EMAIL_BODY",
					typeof(EmailBody),
					Constants.EMAIL_BODY_COLUMNS,
					Constants.EMAIL_BODY_DATA_TYPES,
					Constants.EMAIL_BODY_KEYS);
			else
				MoApp.INST.DataStore.LoadTable(
					"ORGANIZER_EMAIL_BODY",
					typeof(EmailBody));

			if (!MoApp.INST.DataStore.HasTable("ORGANIZER_FOLDER_BODY"))
				MoApp.INST.DataStore.CreateTable(
					"ORGANIZER_FOLDER_BODY",
					typeof(Folder),
					Constants.FOLDER_COLUMNS,
					Constants.FOLDER_DATA_TYPES,
					Constants.FOLDER_KEYS);
			else
				MoApp.INST.DataStore.LoadTable(
					"ORGANIZER_FOLDER_BODY",
					typeof(Folder));

			try
			{
				LoadEmailsFromDB();
				LoadFoldersFromDB();
			}
			catch (Exception e)
			{
				if (Logger.IsErrorEnabled) Logger.Error("error while loading", e);
			}
		}

		public ArrayList GetSubfolderInFolder(FolderIndex folderIndex, string sSubfolderID)
		{
			ArrayList folders = new ArrayList();

			foreach (Folder folder in Folders)
			{
				if (folder.ParentFolderID.Equals(sSubfolderID) && folder.FolderIndex == folderIndex)
					folders.Add(folder);
			}

			folders.Sort();

			return folders;
		}

		public int GetNumberOfSubfolder(FolderIndex folderIndex, string sSubfolderID)
		{
			int numOfSubfolders = 0;
			foreach (Folder folder in Folders)
			{
				if (folder.ParentFolderID.Equals(sSubfolderID)  && folder.FolderIndex == folderIndex)
					numOfSubfolders++;
			}

			return numOfSubfolders;
		}

		public bool HasFolder(string subfolderID)
		{
			return fFolders.ContainsKey(subfolderID);
		}

		public void AddFolder(Folder folder)
		{
			if (!HasFolder(folder.FolderEntryID))
			{
				MoApp.INST.DataStore.Insert(folder);
				fFolders.Add(folder.FolderEntryID, folder);
				fItems.Add(folder.FolderEntryID, folder);
			}
		}

		public void UpdateFolder(Folder folder)
		{
			if (!HasFolder(folder.FolderEntryID))
				AddFolder(folder);

			else
				MoApp.INST.DataStore.Update(folder);
		}

		public void RemoveFolder(Folder folder)
		{
			if (HasFolder(folder.FolderEntryID))
			{
				try
				{
					string[] keys = new string[fEmails.Count];
					fEmails.Keys.CopyTo(keys, 0);

					Email email = null;
					for (int i = 0; i < keys.Length; i++)
					{
						email = GetEmail(keys[i]);

						if (email != null && email.ParentFolderID.Equals(folder.FolderEntryID) && email.FolderIndex == folder.FolderIndex)
							RemoveEmail(email);
					}

					keys = new string[fFolders.Count];
					fFolders.Keys.CopyTo(keys, 0);

					Folder removefolder = null;
					for (int i = 0; i < keys.Length; i++)
					{
						removefolder = GetFolder(keys[i]);

						if (removefolder != null && removefolder.ParentFolderID.Equals(folder.FolderEntryID) && removefolder.FolderIndex == folder.FolderIndex)
						{
							RemoveFolder(removefolder);
						}
					}

					MoApp.INST.DataStore.Delete(folder);
					fFolders.Remove(folder.FolderEntryID);
					fItems.Remove(folder.FolderEntryID);
				}
				catch (Exception e)
				{
					if (Logger.IsErrorEnabled) Logger.Error("Error in RemoveFolder", e);
				}
			}
		}

		public Folder GetFolder(string key)
		{
			if (fFolders.ContainsKey(key))
				return (Folder)fFolders[key];
			else
				return null;
		}

		public string GetFolderID(string folderName)
		{
			foreach (Folder folder in Folders)
			{
				if (folder.Name.ToLower().Equals(folderName.ToLower()))
					return folder.FolderEntryID;
			}

			return "";
		}

		public IList GetUnreadEmails()
		{
			ArrayList uemails = new ArrayList();

			foreach (Email email in Emails)
			{
				if (email.IsUnread)
					uemails.Add(email);
			}

			uemails.Sort();

			return uemails;
		}

		public ArrayList GetEmailsInFolder(FolderIndex folderIndex)
		{
			ArrayList emails = new ArrayList();

			foreach (Email email in Emails)
			{
				if (email.FolderIndex == folderIndex)
					emails.Add(email);
			}

			emails.Sort();

			return emails;
		}

		public ArrayList GetEmailsInFolder(FolderIndex folderIndex, string sSubfolderID)
		{
			ArrayList emails = new ArrayList();

			foreach (Email email in Emails)
			{
				if (email.FolderIndex == folderIndex && email.ParentFolderID.Equals(sSubfolderID))
				{
					emails.Add(email);
				}
			}

			emails.Sort();

			return emails;
		}

		public int GetNumberOfEmailsInFolder(FolderIndex folderIndex)
		{
			int numOfEmails = 0;
			foreach (Email email in Emails)
			{
				if (email.FolderIndex == folderIndex)
					numOfEmails++;
			}

			return numOfEmails;
		}

		public int GetNumberOfEmailsInFolder(FolderIndex folderIndex, string sSubfolderID)
		{
			int numOfEmails = 0;
			foreach (Email email in Emails)
			{
				if (email.FolderIndex == folderIndex && email.ParentFolderID.Equals(sSubfolderID))
					numOfEmails++;
			}

			return numOfEmails;
		}

		public int GetNumOfUnreadEmailsInFolder(FolderIndex folderIndex, string sSubfolderID)
		{
			int numOfUnreadEmails = 0;
			foreach (Email email in Emails)
			{
				if (email.ParentFolderID.Equals(sSubfolderID) && email.FolderIndex == folderIndex && email.IsUnread)
					numOfUnreadEmails++;
			}

			return numOfUnreadEmails;
		}

		public void UpdateEmail(Email email)
		{
			if (!HasEmail(email.Key))
				AddEmail(email);

			else
			{
				MoApp.INST.DataStore.Update(email.Body);
				MoApp.INST.DataStore.Update(email);
			}
		}

		public void UpdateEmailHeader(Email email)
		{
			if (!HasEmail(email.Key))
				AddEmail(email);

			else
			{
				MoApp.INST.DataStore.Update(email);
			}
		}

		public void UpdateEmailHeaderTemp(Email email)
		{
			if (!HasEmail(email.Key))
				AddEmail(email);
		}

		public void UpdateEmailBody(Email email)
		{
			if (!HasEmail(email.Key))
				AddEmail(email);

			else
			{
				MoApp.INST.DataStore.Update(email.Body);
			}
		}

		public Email GetEmail(string key)
		{
			if (fEmails.ContainsKey(key))
				return (Email)fEmails[key];
			else
				return null;
		}

		public bool HasEmail(string key)
		{
			return fEmails.ContainsKey(key);
		}

		public void AddEmail(Email email)
		{
			if (!HasEmail(email.Key))
			{
				MoApp.INST.DataStore.Insert(email);

				if (!email.IsEmptyBody)
					MoApp.INST.DataStore.Insert(email.Body);

				fEmails.Add(email.Key, email);
				fItems.Add(email.Key, email);
			}
		}

		public void AddEmailTemp(Email email)
		{
			if (!HasEmail(email.Key))
			{
				fEmails.Add(email.Key, email);

				if (!fItems.ContainsKey(email.Key))
					fItems.Add(email.Key, email);
			}
		}

		public void AddEmailBody(string key, EmailBody body)
		{
			if (HasEmail(key))
			{
				Email email = GetEmail(key);
				email.Body = body;
				MoApp.INST.DataStore.Insert(email.Body);
			}
		}

		public void AddEmailBodyTemp(string key, EmailBody body)
		{
			if (HasEmail(key))
			{
				Email email = GetEmail(key);
				email.Body = body;
			}
		}

		public void RemoveEmail(string key)
		{
			Email email = GetEmail(key);
			if (email != null)
				RemoveEmail(email);
		}

		public void RemoveEmailTemp(string key)
		{
			Email email = GetEmail(key);
			if (email != null)
				RemoveEmailTemp(email);
		}

		public void RemoveEmail(Email email)
		{
			if (HasEmail(email.Key))
			{
				MoApp.INST.DataStore.Delete(email);

				if (!email.IsEmptyBody)
					MoApp.INST.DataStore.Delete(email.Body);

				fEmails.Remove(email.Key);
				fItems.Remove(email.Key);
			}
		}

		public void RemoveEmailTemp(Email email)
		{
			if (HasEmail(email.Key))
			{
				fEmails.Remove(email.Key);
				fItems.Remove(email.Key);
			}
		}

		public void ClearEmailsTemp()
		{
			fEmails.Clear();
			foreach (object key in new ArrayList(fItems.Keys))
			{
				AbstractEmailItem item = (AbstractEmailItem)fItems[key];
				if (item.Type == EmailItemType.EMAIL)
					fItems.Remove(key);
			}
		}

		private void LoadEmailsFromDB()
		{
			fEmails.Clear();

			IEnumerator loader = MoApp.INST.DataStore.SelectAll("ORGANIZER_EMAIL");

			Email email;

			while (loader.MoveNext())
			{
				email = loader.Current as Email;
				if (email != null)
				{
					fEmails.Add(email.Key, email);
					fItems.Add(email.Key, email);
				}
			}

			loader = MoApp.INST.DataStore.SelectAll("ORGANIZER_EMAIL_BODY");

			while (loader.MoveNext())
			{
				EmailBody body = loader.Current as EmailBody;
				if (body != null && GetEmail(body.Key) != null)
				{
					GetEmail(body.Key).Body = body;
				}
			}
		}

		private void LoadFoldersFromDB()
		{
			IEnumerator loader = MoApp.INST.DataStore.SelectAll("ORGANIZER_FOLDER_BODY");

			while (loader.MoveNext())
			{
				Folder folder = loader.Current as Folder;
				if (folder != null)
				{
					fFolders.Add(folder.FolderEntryID, folder);
					fItems.Add(folder.FolderEntryID, folder);
				}
			}
		}

		internal Email GetMailWithMailID(String mailID)
		{
			if (mailID == null)
				return null;

			foreach (Email item in Emails)
			{
				if (item.MailID.Equals(mailID))
					return item;
			}
			return null;
		}

		internal void PurgeRedundantMails()
		{
			while (fSetting.MaxNumOfEmails > 0
				&& GetNumberOfEmailsInFolder(FolderIndex.INBOX, "") > fSetting.MaxNumOfEmails)
				RemoveOldestMail(FolderIndex.INBOX, "");

			while (fSetting.MaxNumOfEmails > 0
				&& GetNumberOfEmailsInFolder(FolderIndex.SENT_MAIL, "") > fSetting.MaxNumOfEmails)
				RemoveOldestMail(FolderIndex.SENT_MAIL, "");

			foreach (Folder folder in Folders)
			{
				while (fSetting.MaxNumOfEmails > 0
					&& GetNumberOfEmailsInFolder(folder.FolderIndex, folder.FolderEntryID) > fSetting.MaxNumOfEmails)
					RemoveOldestMail(folder.FolderIndex, folder.FolderEntryID);
			}
		}

		private void RemoveOldestMail(FolderIndex folderIndex, string sParentFolderID)
		{
			if (Emails.Count == 0)
				return;

			IEnumerator enu = Emails.GetEnumerator();
			Email oldest = null;

			while (enu.MoveNext())
			{
				Email email = (Email)enu.Current;

				if (email.FolderIndex == folderIndex
					&& email.ParentFolderID.Equals(sParentFolderID))
				{
					oldest = email;
					break;
				}
			}

			if (oldest == null)
				return;

			enu = Emails.GetEnumerator();

			while (enu.MoveNext())
			{
				Email email = (Email)enu.Current;

				if (email.FolderIndex == folderIndex
					&& email.ParentFolderID.Equals(sParentFolderID)
					&& email.SentTime < oldest.SentTime)
					oldest = email;
			}

			if (oldest != null)
				fComponent.DeleteEmailsAndUpdateScreen(oldest);
		}


	}
}
