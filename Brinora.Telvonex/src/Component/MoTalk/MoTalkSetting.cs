/*
 * Keeps the caller number in a MoTalk subkey under the application's root registry key. The
 * constructor loads the number, and every assignment to CallerNumber writes it back at once.
 * MaxNumberOfCallRecord lives only in memory and starts at 20 for each new instance. Each registry
 * access opens the subkey, creating it when absent, and closes it before returning.
 */
using System;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Native;

namespace Brinora.Telvonex.Component.MoTalk
{
    public class MoTalkSetting
    {
        private string fCallerNumber;

        private int fMaxNumberOfCallRecord;

        private const string CALLER_NUMBER = "CallerNumber";

        public string CallerNumber
        {
            get
            {
                return fCallerNumber;
            }
            set
            {
                fCallerNumber = value;
                StoreToRegistry();
            }
        }

        public int MaxNumberOfCallRecord
        {
            get
            {
                return this.fMaxNumberOfCallRecord;
            }
            set
            {
                fMaxNumberOfCallRecord = value;
            }
        }

        public MoTalkSetting()
        {
            fMaxNumberOfCallRecord = 20;
            fCallerNumber = "";
            LoadFromRegistry();
        }

        public void LoadFromRegistry()
        {
            RegistryKey rootKey = OpenSettingRoot();
            try
            {
                Object value = rootKey.GetValue(CALLER_NUMBER);
                // a value not there yet reads as null: the empty default stays
                if (value != null)
                    fCallerNumber = (string) value;
                rootKey.Close();
            }
            catch (Exception)
            {
                // A failed read or cast closes the key and writes the current value back, so the
                // entry exists afterwards. On first run that value is the empty default.
                rootKey.Close();
                StoreToRegistry();
            }
        }
        public void StoreToRegistry()
        {
            RegistryKey rootKey = OpenSettingRoot();
            rootKey.SetValue(CALLER_NUMBER, fCallerNumber);
            rootKey.Close();
        }
        private RegistryKey OpenSettingRoot()
        {
            // The root key is closed here; the caller owns the returned subkey and must close it.
            RegistryKey rootKey = MoApp.INST.OpenRootKey();
            RegistryKey moTalkKey = rootKey.OpenSubKey("MoTalk", true);
            if (moTalkKey == null)
                moTalkKey = rootKey.CreateSubKey("MoTalk", false);
            rootKey.Close();
            return moTalkKey;
        }
    }
}
