/*
 * Holds the email component's options in memory and keeps three of them in a registry subkey named
 * Email under the application's root key. The constructor sets defaults (50 emails, auto-send on,
 * inline attachments on) and then calls LoadFromRegistry, which overwrites them from the key. If
 * any read fails, the current field values are written back through StoreToRegistry, so a missing
 * or mistyped value gets created. Each load or store opens its own key through OpenSettingRoot and
 * closes it before returning.
 */
using System;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Native;

namespace Brinora.Telvonex.Component.Email
{
    internal class EmailSetting
    {
        private const string MAX_NUM_OF_EMAIL = "MaxNumOfEmail";
        private const string AUTO_SEND_MAIL = "AutoSendUndeliveredMail";
        private const string MAIN_TO_PUSH = "MailToPush";
        private const string CHAR_PER_MAIL = "CharPerMail";
        private const string ALLOW_INLINE_ATTACHMENT= "AllowInlineAttachment";

        private int fMaxNumOfEmails;
        private bool fAutoSendUndeliveredMails;
        private bool fAllowInlineAttachment;
        /// <summary>
        /// These two keep their initial values of 100 and 5000 until a caller sets them; the
        /// registry methods below neither read nor write them.
        /// </summary>
        private int fMailToPush=100;
        private int fCharPerMail=5000;
        
        public bool AllowInlineAttachment
        {
            get { return fAllowInlineAttachment; }
            set { fAllowInlineAttachment = value; }
        }

        public int MaxNumOfEmails
        {
            get { return fMaxNumOfEmails; }
            set { fMaxNumOfEmails = value; }
        }

        public bool AutoSendUndeliveredMails
        {
            get { return fAutoSendUndeliveredMails; }
            set { fAutoSendUndeliveredMails = value; }
        }

        public int NumOfMailToPush
        {
            get { return fMailToPush; }
            set { fMailToPush = value;}
        }

        public int CharPerMail
        {
            get { return fCharPerMail; }
            set { fCharPerMail = value; }
        }

        public EmailSetting()
        {
            fMaxNumOfEmails = 50;
            fAutoSendUndeliveredMails = true;
            fAllowInlineAttachment = true;
            LoadFromRegistry();
        }

        public void LoadFromRegistry()
        {
            RegistryKey key = OpenSettingRoot();

            try
            {
                // If a value is absent or not an int, a cast below throws and the catch rewrites
                // all three from the fields. Fields assigned before the failing cast keep what was
                // loaded: for example, a present MaxNumOfEmail with a missing
                // AutoSendUndeliveredMail stores the loaded count and leaves auto-send at its
                // earlier value.
                object maxNumOfEmailValue = key.GetValue(MAX_NUM_OF_EMAIL);
                object autoSendMailValue = key.GetValue(AUTO_SEND_MAIL);
                object valAllowInlineAttachment = key.GetValue(ALLOW_INLINE_ATTACHMENT);
                fMaxNumOfEmails = (int)maxNumOfEmailValue;
                // Only exactly 1 reads as true; 0 or any other integer reads as false.
                fAutoSendUndeliveredMails = ((int)autoSendMailValue ==1 );
                fAllowInlineAttachment = ((int)valAllowInlineAttachment ==1 );
                key.Close();                
            }
            catch (Exception)
            {
                // The key is closed first because StoreToRegistry opens a key of its own.
                key.Close();
                StoreToRegistry();
            }
        }

        public void StoreToRegistry()
        {
            RegistryKey key = OpenSettingRoot();
            key.SetValue(MAX_NUM_OF_EMAIL, fMaxNumOfEmails);
            // Booleans are stored as the integers 1 or 0, matching the ==1 test in
            // LoadFromRegistry.
            if (fAutoSendUndeliveredMails) 
                key.SetValue(AUTO_SEND_MAIL, 1);
            else
                key.SetValue(AUTO_SEND_MAIL, 0);
            if (fAllowInlineAttachment)
                key.SetValue(ALLOW_INLINE_ATTACHMENT, 1);
            else
                key.SetValue(ALLOW_INLINE_ATTACHMENT, 0);
            key.Close();
        }

        /// <summary>
        /// Returns the writable Email subkey and creates it if it is absent. The root key is closed
        /// here; the caller owns the returned key and must close it.
        /// </summary>
        private RegistryKey OpenSettingRoot()
        {
            RegistryKey rootKey = MoApp.INST.OpenRootKey();
            RegistryKey settingRoot = rootKey.OpenSubKey("Email", true);
            if (settingRoot == null) settingRoot = rootKey.CreateSubKey("Email", false);
            rootKey.Close();
            return settingRoot;            
        }
    }
}
