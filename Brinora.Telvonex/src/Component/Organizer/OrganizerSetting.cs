/*
 * Holds organizer options and keeps the maximum email count in a registry subkey named Organizer
 * under the application's root key, stored as MaxNumOfOutlookEmail. The constructor starts from
 * Constants.MAX_NUMBER_OF_EMAIL and then loads. If the value is missing or not an int, the current
 * count is written back so that the value gets created. CharPerMail starts at 5000 and is neither
 * read nor written by the registry methods.
 */
using System;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Native;

namespace Brinora.Telvonex.Component.Organizer
{
    public class OrganizerSetting
    {
        private const string MAX_NUM_OF_EMAIL = "MaxNumOfOutlookEmail";
        private const string CHAR_PER_MAIL = "CharPerOutlookMail";
        private int fCharPerMail=5000;
        private int fMaxNumOfEmails;

        public int MaxNumOfEmails
        {
            get { return fMaxNumOfEmails; }
            set { fMaxNumOfEmails = value; }
        }

        public int CharPerMail
        {
            get { return fCharPerMail; }
            set { fCharPerMail = value; }
        }

        public OrganizerSetting()
        {
            fMaxNumOfEmails = Constants.MAX_NUMBER_OF_EMAIL;
            LoadFromRegistry();
        }

        public void LoadFromRegistry()
        {
            RegistryKey key = OpenSettingRoot();

            try
            {
                object maxNumOfEmailValue = key.GetValue(MAX_NUM_OF_EMAIL);
                fMaxNumOfEmails = (int)maxNumOfEmailValue;
                key.Close();
            }
            catch (Exception )
            {
                key.Close();
                StoreToRegistry();
            }
        }

        public void StoreToRegistry()
        {
            RegistryKey key = OpenSettingRoot();
            key.SetValue(MAX_NUM_OF_EMAIL, fMaxNumOfEmails);
            key.Close();
        }
 
        /// <summary>
        /// Returns the writable Organizer subkey and creates it if it is absent; the caller owns
        /// the returned key and must close it.
        /// </summary>
        private RegistryKey OpenSettingRoot()
        {
            RegistryKey rootKey = MoApp.INST.OpenRootKey();
            RegistryKey settingRoot = rootKey.OpenSubKey("Organizer", true);
            if (settingRoot == null) settingRoot = rootKey.CreateSubKey("Organizer", false);
            rootKey.Close();
            return settingRoot;
        }
    }
}
