/*
 * Holds login, server, notification and connection settings as a lazily created singleton stored
 * under the current user's registry hive. Creating the instance fills in defaults, applies the
 * built-in server, and then lets LoadFromRegistry overwrite them with stored values; when required
 * values are missing or unreadable, it writes the defaults back. Most setters only change memory,
 * and SaveToRegistry must be called to persist them. The exception is AutoStart, which creates or
 * deletes the startup shortcut at once. Setting UserID or Password regenerates the pass key
 * through MoApp.INST.Communicator, so that object must already exist.
 */
using System;
using System.Security.Cryptography;

using Brinora.Telvonex.Util;
using Brinora.Telvonex.Logging;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Native;

namespace Brinora.Telvonex.Core.Config
{
    public class Setting
    {
        public static Setting INST
        {
            get
            {
                // The first access runs the private constructor, so the registry is read then and
                // not again unless LoadFromRegistry is called.
                if (gInst == null)
                {
                    gInst = new Setting();
                }
                return gInst;
            }
        }
        /// <summary>
        /// Raised at the end of a successful LoadFromRegistry and at the end of every
        /// SaveToRegistry.
        /// </summary>
        public event EventHandler SettingChanged;

        public string MoConnectionType
        {
            get {
				return fConnectionType;
			}
            set {
				fConnectionType = value;
			}
        }
        /// <summary>
        /// True until LoadFromRegistry finds both a server address and a port under the user's
        /// subkey. While it stays true, SaveToRegistry skips writing the server.
        /// </summary>
        public bool IsStoredServerAddressEmpty
        {
            get {return fStoredServerAddressEmpty;}
            set {fStoredServerAddressEmpty = value;}
        }
        public bool KillGPRSWhenLogout
        {
            get{return fKillGPRSWhenLogout;}
            set{fKillGPRSWhenLogout = value;}
        }
        public bool VipLogin
        {
            get{return fVipLogin;}
            set{fVipLogin = value;}
        }
        public int IdleInterval
        {
            get{return fIdleInterval;}
            set{	fIdleInterval = value;
                // Any negative value becomes -1, so -5 is stored as -1; zero and positive values
                // are kept.
                if(fIdleInterval < 0)
                    fIdleInterval = -1;}
        }
        public string DisplayName
        {
            get
            {
				// The domain is stripped only when the ID ends with the current postfix: "user1"
				// plus the postfix gives "user1". IDs with any other domain are returned whole.
				if (fUserID.EndsWith(UserNamePosfix))
					return fUserID.Substring(0, fUserID.IndexOf("@"));
				else
					return fUserID;
			}
        }
        public string UserID
        {
            get {
                return fUserID;
            }
            set {

                if(value == null)
                    value = "";

                // The ID is lower-cased, and UserNamePosfix is appended when it has no "@", so
                // "User1" is stored as "user1" plus the postfix. The pass key is then rebuilt from
                // the new ID and the current password.
                fUserID = value.ToLower();
                if( fUserID.IndexOf("@") == -1)
                    fUserID += this.UserNamePosfix;

                GenKey();
            }
        }
        public string ShortUserID
        {
            get
            {
                // Returns the part before the first "@"; an empty ID is returned unchanged.
                if(fUserID != null && fUserID.Length >0)
                    return fUserID.Split('@')[0];
                else
                    return fUserID;
            }
        }
        public string Password
        {
            get {return fPassword;}
            set
            {
				if(value == null)
					value = "";

				// Setting both UserID and Password rebuilds the key twice. Only the key from the
				// last assignment is kept, and it is built from both current values.
				fPassword = value;
    	    	GenKey();
            }
        }
        public byte[] PassKey
        {
            get{return fPassKey;}
        }
        public string ServerAddr
        {
            get{
				// VipLogin decides which of the two addresses is read and written, so changing it
				// after assigning an address switches to the other address. Both share ServerPort.
				if(fVipLogin)
					return fVipServerAddr;
				else
					return fServerAddr;
            }
            set{
				if(fVipLogin)
					fVipServerAddr = value;
				else
					fServerAddr = value;
            }
        }
        public int ServerPort
        {
            get {
				return fServerPort;
			}
        }
        public bool AutoLogin
        {
            get{return fAutoLogin;}
            set{fAutoLogin = value;}
        }
        public string Language
        {
            get{return fLang;}
            set{fLang = value;}
        }

        public bool NeedRegLogin
        {
            // A login screen is needed unless auto-login is on and the user has already been
            // verified.
            get{return !fAutoLogin || !fUserVerified;}
        }
        public bool UserVerified
        {
            get{return fUserVerified;}
            set
            {
				fUserVerified = value;
            }
        }

        public bool AutoStart
        {
            get{return fAutoStart;}
            set
            {
                // Assigning the current value does nothing; otherwise the shortcut is created or
                // deleted right away, and the result is not checked. SaveToRegistry does not write
                // this value; the constructor reads it back from whether the shortcut exists.
                if(fAutoStart == value)
                    return;

                fAutoStart = value;
                if(fAutoStart)
                    Shortcuts.AddTelvonexToStartup();
                else
                    Shortcuts.RemoveTelvonexFromStartup();
            }
        }
        public bool UseSoundNotify
        {
            get{return fNotifySound;}
            set{fNotifySound = value;}
        }
        public bool UseVibrateNotify
        {
            get{return fNotifyVibrate;}
            set{fNotifyVibrate = value;}
        }

        internal string UserNamePosfix
        {
            get
			{
				// An empty stored postfix falls back to the built-in domain suffix.
				if(AbstractStringResources.IsEmptyString(fPostfix))
					return "@users.example";
				else
					return fPostfix;
			}
        }

        public bool IsHashedPwd
        {
            get {return fIsHashedPwd;}
        }
        public bool IsShowPartner
        {
            get {return fIsShowPartner;}
        }
        //private fields
        private static Setting gInst;

        /// <summary>
        /// SetBuildinServer overwrites this initializer in the constructor, and stored per-user
        /// values overwrite that in turn.
        /// </summary>
        private int fServerPort = 4008;

        private Setting()
        {
            fPassKey = new byte[128];
            fAutoLogin = false;
            fAutoStart = Shortcuts.IsTelvonexStartedOnStartup();

            fUserID = "";
            fPassword = "";

            fUserVerified = false;
            fNotifySound = true;
            fNotifyVibrate = true;

            fVipLogin = false;
            fIdleInterval = 6;
            fKillGPRSWhenLogout = true;

            fConnectionType = "Internet";
            fPostfix = "";
            fIsHashedPwd = true;
            fIsShowPartner = true;
            fLang = "EN";

            // The built-in server is set before loading, so registry values, when present, take
            // its place.
            SetBuildinServer();
            LoadFromRegistry();
        }

        private void SetBuildinServer()
        {
            fVipServerAddr = fServerAddr = "im.server.example";
            fServerPort = 4018;
        }

        public void StoreConnectionTypeToReg(string value)
        {
            RegistryKey settingRoot = OpenSettingRoot();
            settingRoot.SetValue(CONNECTION_TYPE, value);
            settingRoot.Close();
        }
        public string GetConnectionTypeFromReg()
        {
            string result = "Internet";
            RegistryKey settingRoot = OpenSettingRoot();
            try
            {
                Object value = settingRoot.GetValue(CONNECTION_TYPE);
                // A missing value is written back as "Internet" and returned. A value of another
                // type fails the cast, and "Internet" is returned.
                if (value == null)
                {
                    settingRoot.Close();
                    StoreConnectionTypeToReg(result);
                    return result;
                }
                result = (string) value;
            }
            catch (Exception)
            {
            }
            finally
            {
                settingRoot.Close();
            }
            return result;
        }
        public void LoadFromRegistry()
        {
            fConnectionType = GetConnectionTypeFromReg();

            RegistryKey settingRoot = OpenSettingRoot();
            fStoredServerAddressEmpty = true;

            // reset(override) values, if registry is corrupt or not exitst, use defaults
            try
            {
                Object uinValue = settingRoot.GetValue(USER_NAME);
                Object keyValue = settingRoot.GetValue(PASSKEY);
                Object autoValue = settingRoot.GetValue(AUTO_LOGIN);
                Object userVerifiedValue = settingRoot.GetValue(USER_VERIFIED);
                Object notfySoundValue = settingRoot.GetValue(NOTIFY_SOUND);
                Object notfyVibrateValue = settingRoot.GetValue(NOTIFY_VIBRATE);
                Object idleIntervalValue = settingRoot.GetValue(IDLE_INTERVAL);
                Object vipValue = settingRoot.GetValue(VIP);
                Object langValue = settingRoot.GetValue(LANG);
                Object killGprsValue = settingRoot.GetValue(KILL_GPRS);
				Object postfixValue = settingRoot.GetValue(POSTFIX);
                Object isHashedPasswordValue = settingRoot.GetValue(IS_HASHED_PASSWORD);
                Object isShowPartnerValue = settingRoot.GetValue(IS_SHOW_PARTNER);
                // The postfix and the two flags read with it are applied only when all three are
                // present; otherwise they keep their defaults. SaveToRegistry never writes them.
                if(postfixValue != null && isHashedPasswordValue != null && isShowPartnerValue != null)
				{
					fPostfix = (string)postfixValue;
					fIsHashedPwd = (int) isHashedPasswordValue == 1;
					fIsShowPartner = (int) isShowPartnerValue == 1;
				}
                // If any of these ten values is missing, the current in-memory values are written
                // back instead of loaded; apart from a loaded postfix, these are the defaults. On
                // this path SettingChanged is raised twice: once from SaveToRegistry and once
                // below.
                if (uinValue == null || keyValue == null || autoValue == null || userVerifiedValue == null
                    || notfySoundValue == null ||  notfyVibrateValue == null || idleIntervalValue == null
                    || vipValue == null|| langValue == null || killGprsValue == null)
                {
                    settingRoot.Close();
                    SaveToRegistry();
                }
                else
                {
                    fUserID = (string) uinValue;
                    byte[] newvalue = (byte[]) keyValue;
                    // The stored key is copied into the current buffer, at most the buffer's
                    // length of bytes; a shorter stored key leaves the remaining bytes as they
                    // were.
                    Array.Copy(newvalue, 0, fPassKey, 0, newvalue.Length > fPassKey.Length?fPassKey.Length:newvalue.Length);
                    // Flags are stored as 1/0 integers, and any value other than 1 reads as false.
                    fAutoLogin = ((int)autoValue == 1)?true:false;

                    fUserVerified = ((int)userVerifiedValue == 1)?true:false;

                    fNotifySound = ((int)notfySoundValue == 1)?true:false;
                    fNotifyVibrate = ((int)notfyVibrateValue == 1)?true:false;
                    fIdleInterval = (int) idleIntervalValue;

                    fVipLogin = ((int)vipValue == 1)?true:false;
                    fLang = (string) langValue;

                    fKillGPRSWhenLogout = ((int) killGprsValue == 1)?true:false;

                    //read in server stored in registry
                    RegistryKey userKey = settingRoot.OpenSubKey(fUserID, true);
                    // Server address and port live in a subkey named after the user ID. A missing
                    // subkey is created empty, and the built-in server stays in use.
                    try
                    {
                        if (userKey == null)
                            userKey = settingRoot.CreateSubKey(fUserID, false);
                        else
                        {
                            Object serverValue = userKey.GetValue(SERVER_IP_ADDRESS);
                            Object portValue = userKey.GetValue(SERVER_PORT);
                            if (serverValue != null && portValue != null)
                            {
                                fStoredServerAddressEmpty = false;
                                fVipServerAddr = fServerAddr =
                                    (String) serverValue;
                                fServerPort = (int) portValue;
                            }
                        }
                        userKey.Close();
                    }
                    catch (Exception)
                    {
                        userKey.Close();
                    }
                    settingRoot.Close();
                }

                // Without auto-login, the pass key is zeroed in memory, so a key loaded from the
                // registry is kept only when auto-login is on.
                if (!fAutoLogin)
                    Array.Clear(fPassKey, 0, fPassKey.Length);

                if (SettingChanged != null)
                    SettingChanged(this, EventArgs.Empty);
            }
            catch(Exception )
            {
                // Any failure, such as a value of the wrong type, writes back the current
                // in-memory values. Fields are assigned one by one, so these may mix loaded and
                // default values.
                settingRoot.Close();
                SaveToRegistry();
            }
        }
        public void SaveToRegistry()
        {
            RegistryKey settingRoot = OpenSettingRoot();

            // Connection type, postfix and the two flags read with it are not written here;
            // connection type is stored through StoreConnectionTypeToReg.
            settingRoot.SetValue(USER_NAME, fUserID);

            settingRoot.SetValue(PASSKEY, fPassKey);

            settingRoot.SetValue(IDLE_INTERVAL, fIdleInterval);

            settingRoot.SetValue(LANG, fLang);

            if(fAutoLogin)
                settingRoot.SetValue(AUTO_LOGIN, 1);
            else
                settingRoot.SetValue(AUTO_LOGIN, 0);

            if(fUserVerified)
                settingRoot.SetValue(USER_VERIFIED, 1);
            else
                settingRoot.SetValue(USER_VERIFIED, 0);

            if(fNotifySound)
                settingRoot.SetValue(NOTIFY_SOUND, 1);
            else
                settingRoot.SetValue(NOTIFY_SOUND, 0);

            if(fNotifyVibrate)
                settingRoot.SetValue(NOTIFY_VIBRATE, 1);
            else
                settingRoot.SetValue(NOTIFY_VIBRATE, 0);

            if(fVipLogin)
                settingRoot.SetValue(VIP, 1);
            else
                settingRoot.SetValue(VIP, 0);

            if(fKillGPRSWhenLogout)
                settingRoot.SetValue(KILL_GPRS, 1);
            else
                settingRoot.SetValue(KILL_GPRS, 0);

            //store server address
            if(!fStoredServerAddressEmpty)
            {
                // This runs only after a server was loaded or the flag was cleared through
                // IsStoredServerAddressEmpty. It writes fServerAddr, not the VIP address.
                RegistryKey userKey = settingRoot.OpenSubKey(fUserID, true);
                if (userKey == null)
                    userKey = settingRoot.CreateSubKey(fUserID, false);

                userKey.SetValue(SERVER_IP_ADDRESS, fServerAddr);
                userKey.SetValue(SERVER_PORT, fServerPort);
                userKey.Close();
            }
            settingRoot.Close();

            if (SettingChanged != null)
                SettingChanged(this, EventArgs.Empty);
        }

        private void GenKey()
        {
            // The old key bytes are zeroed before the reference is replaced by the newly generated
            // array.
            Array.Clear(fPassKey, 0, fPassKey.Length);
            fPassKey = MoApp.INST.Communicator.GenPasskey(fUserID, fPassword);
        }
        private RegistryKey OpenSettingRoot()
        {
            // Opens the app's key under HKEY_CURRENT_USER\Software for writing and creates it when
            // absent; callers close the returned key.
            RegistryKey softwareRoot = Registry.CurrentUser.OpenSubKey("Software\\Telvonex", true);
            if (softwareRoot == null)
                softwareRoot = Registry.CurrentUser.CreateSubKey("Software\\Telvonex", false);

            return softwareRoot;
        }
        //setting names
        private const string USER_NAME = "UserName";
        private const string PASSKEY = "PassKey";
        private const string AUTO_LOGIN = "AutoLogin";
        private const string USER_VERIFIED = "v";
        private const string NOTIFY_VIBRATE = "nv";
        private const string NOTIFY_SOUND = "ns";
        private const string IDLE_INTERVAL = "ii";
        private const string VIP = "vip";
        private const string LANG = "lang";
        private const string KILL_GPRS = "KillGprs";

        private const string SERVER_IP_ADDRESS = "ServerAddress";
        private const string SERVER_PORT = "ServerPORT";

        private const string CONNECTION_TYPE = "ConnectionType";

		private const string POSTFIX = "Postfix";
		private const string IS_HASHED_PASSWORD = "IsHashedPassword";
		private const string IS_SHOW_PARTNER = "IsShowPartner";

        private string fUserID;
        private string fPassword;
        private byte[] fPassKey;

        private string fServerAddr;
        private string fVipServerAddr;
        private bool fAutoLogin;
        private bool fUserVerified;

        private bool fNotifySound;
        private bool fNotifyVibrate;
        private bool fAutoStart;

        private bool fVipLogin;
        private int fIdleInterval;

        private string fLang;

        private bool fKillGPRSWhenLogout;

        private bool fStoredServerAddressEmpty;

        private string fConnectionType;

        private string fPostfix;
        private bool fIsHashedPwd;
        private bool fIsShowPartner;
    }
}
