/*
 * Keeps the user's mail accounts and mails, in memory (the live collections the views show) and in
 * the data store: accounts, mail headers and mail bodies in three tables. At most MaxNumOfEmails
 * mails are kept (0: no limit); the oldest go first.
 */
using System.Collections;

using Brinora.Telvonex.Core;
using Brinora.Telvonex.Data;

namespace Brinora.Telvonex.Component.Email
{
    internal class EmailDataManager
    {
        private Component fComponent;
        private EmailSetting fSetting;
        private ArrayList fAccounts = new ArrayList();
        private ArrayList fEmails = new ArrayList();

        internal EmailDataManager(Component component, EmailSetting setting)
        {
            fComponent = component;
            fSetting = setting;
        }

        public ICollection Accounts
        {
            get { return fAccounts; }
        }

        public ICollection Emails
        {
            get { return fEmails; }
        }

        private static DataStore Store
        {
            get { return MoApp.INST.DataStore; }
        }

        public void Load()
        {
            OpenTable(Constants.ACCNT_TABLE_NAME, typeof(EmailAccount), Constants.ACC_DATA_COLUMNS, Constants.ACC_DATA_TYPES, Constants.ACC_KEYS);
            OpenTable(Constants.EMAIL_HEADER_TABLE_NAME, typeof(Email), Constants.EMAIL_HEADER_DATA_COLUMNS, Constants.EMAIL_HEADER_DATA_TYPES, Constants.EMAIL_HEADER_KEYS);
            OpenTable(Constants.EMAIL_BODY_TABLE_NAME, typeof(EmailBody), Constants.EMAIL_BODY_COLUMNS, Constants.EMAIL_BODY_DATA_TYPES, Constants.EMAIL_BODY_KEYS);
            Hashtable bodies = new Hashtable();
            for (IEnumerator e = Store.SelectAll(Constants.EMAIL_BODY_TABLE_NAME); e.MoveNext(); )
                bodies[((EmailBody)e.Current).Key] = e.Current;
            lock (fEmails)
            {
                fAccounts.Clear();
                for (IEnumerator e = Store.SelectAll(Constants.ACCNT_TABLE_NAME); e.MoveNext(); )
                    fAccounts.Add(e.Current);
                fEmails.Clear();
                for (IEnumerator e = Store.SelectAll(Constants.EMAIL_HEADER_TABLE_NAME); e.MoveNext(); )
                {
                    Email mail = (Email)e.Current;
                    EmailBody body = (EmailBody)bodies[mail.Key];
                    if (body != null)
                        CopyBody(body, mail.Body);
                    fEmails.Add(mail);
                }
            }
        }

        // the stored body fills the empty one of a mail read back from its table
        private static void CopyBody(EmailBody from, EmailBody to)
        {
            System.IO.MemoryStream m = new System.IO.MemoryStream();
            from.ToNetWorkStream(m);
            m.Position = 0;
            to.FromNetWorkStream(m);
        }

        private static void OpenTable(string name, System.Type type, string[] columns, System.Type[] types, int[] keys)
        {
            if (!Store.HasTable(name))
                Store.CreateTable(name, type, columns, types, keys);
            else
                Store.LoadTable(name, type);
        }

        #region accounts

        public EmailAccount GetAccnt(int index)
        {
            lock (fEmails) return (EmailAccount)fAccounts[index];
        }

        public EmailAccount GetAccnt(string addr)
        {
            lock (fEmails)
            {
                int idx = fAccounts.IndexOf(new EmailAccount(addr, ""));
                return idx < 0 ? null : (EmailAccount)fAccounts[idx];
            }
        }

        public bool HasAccnt(string addr)
        {
            return GetAccnt(addr) != null;
        }

        public void AddAccnt(EmailAccount account)
        {
            lock (fEmails)
            {
                if (!fAccounts.Contains(account))
                    fAccounts.Add(account);
                Store.Insert(account);
            }
        }

        public void UpdateAccnt(EmailAccount account)
        {
            lock (fEmails)
            {
                int idx = fAccounts.IndexOf(account);
                if (idx < 0)
                    fAccounts.Add(account);
                else
                    fAccounts[idx] = account;
                Store.Update(account);
            }
        }

        public void RemoveAccnt(string addr)
        {
            lock (fEmails)
            {
                EmailAccount account = GetAccnt(addr);
                if (account == null)
                    return;
                fAccounts.Remove(account);
                Store.Delete(account);
            }
        }

        #endregion

        #region mails

        public int GetNumOfUnreadEmails()
        {
            return GetUnreadEmails().Count;
        }

        /// <summary>
        /// The unread mails, the newest last.
        /// </summary>
        public IList GetUnreadEmails()
        {
            ArrayList ret = new ArrayList();
            lock (fEmails)
            {
                foreach (Email mail in fEmails)
                    if (mail.IsUnread)
                        ret.Add(mail);
            }
            ret.Sort();
            return ret;
        }

        public bool HasEmail(string key)
        {
            return GetMailWithMailID(key) != null;
        }

        public Email GetMailWithMailID(string mailID)
        {
            lock (fEmails)
            {
                foreach (Email mail in fEmails)
                    if (mail.MailID == mailID)
                        return mail;
            }
            return null;
        }

        public Email GetEmail(string mailBox, string mailID)
        {
            Email mail = GetMailWithMailID(mailID);
            return (mail != null && mail.MailBox == mailBox) ? mail : null;
        }

        /// <summary>
        /// Adds a mail, or replaces the one with the same key; then purges the oldest above the limit.
        /// </summary>
        public void AddEmail(Email mail)
        {
            lock (fEmails)
            {
                Email old = GetMailWithMailID(mail.Key);
                if (old != null)
                    fEmails.Remove(old);
                fEmails.Add(mail);
                UpdateEmail(mail);
                PurgeRedundantMails();
            }
        }

        public void UpdateEmail(Email mail)
        {
            UpdateEmailHeader(mail);
            UpdateEmailBody(mail);
        }

        public void UpdateEmailHeader(Email mail)
        {
            if (HasEmail(mail.Key))
                Store.Update(mail);
        }

        public void UpdateEmailBody(Email mail)
        {
            if (HasEmail(mail.Key))
                Store.Update(mail.Body);
        }

        public void RemoveEmail(Email mail)
        {
            lock (fEmails)
            {
                fEmails.Remove(mail);
                Store.Delete(mail);
                Store.Delete(mail.Body);
            }
        }

        public void RemoveEmail(string mailBox, string mailID)
        {
            Email mail = GetEmail(mailBox, mailID);
            if (mail != null)
                RemoveEmail(mail);
        }

        /// <summary>
        /// Keeps the newest MaxNumOfEmails mails.
        /// </summary>
        public void PurgeRedundantMails()
        {
            int max = fSetting.MaxNumOfEmails;
            lock (fEmails)
            {
                if (max <= 0 || fEmails.Count <= max)
                    return;
                ArrayList sorted = new ArrayList(fEmails);
                sorted.Sort();
                for (int i = 0; i < sorted.Count - max; i++)
                    RemoveEmail((Email)sorted[i]);
            }
        }

        #endregion
    }
}
