/*
 * Acts as the application's single root object: a static constructor builds one MoApp on whichever
 * thread first touches the class, wiring the communicator, settings, data store, components,
 * billing, offline packet buffer and home-screen plugin. Initialize then hooks renderer and
 * component events and either shows the registration/login dialog or starts a login on a worker
 * thread. A successful login marks the user verified, loads per-user data on another thread,
 * subscribes to communicator status so a drop to OFFLINE or NETWORK_NOT_AVAILABLE starts a silent
 * reconnect with growing waits, and flushes packets buffered while offline. Exit tears things down
 * on a worker thread, then finishes renderer and process shutdown on the UI thread.
 */
namespace Brinora.Telvonex.Core
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;

    using Brinora.Telvonex.Component;
    using Brinora.Telvonex.Component.Billing;
    using Brinora.Telvonex.Core.Config;
    using Brinora.Telvonex.Core.ServerCmd;
    using Brinora.Telvonex.Core.UI;
    using Brinora.Telvonex.Data;
    using Brinora.Telvonex.Logging;
    using Brinora.Telvonex.Native;
    using Brinora.Telvonex.Net;
    using Brinora.Telvonex.ScreenPlugin;
    using Brinora.Telvonex.Smartui;
    using Brinora.Telvonex.Util;
    using Billing = Brinora.Telvonex.Component.Billing;

    /// <summary>
    /// Single application object that also listens to communicator status changes, but only between
    /// a successful login and the next OFFLINE, NETWORK_NOT_AVAILABLE or Logout, since it registers
    /// and removes itself at those points.
    /// </summary>
    public class MoApp : ICommunicatorStatusListener
    {
        /// <summary>
        /// Construction is split in two: the private constructor only records the current thread,
        /// and Construct builds the parts afterwards, so gInstance is already assigned while
        /// Construct runs.
        /// </summary>
        static MoApp()
        {
            gInstance = new MoApp();
            gInstance.Construct();
        }

        public static MoApp INST
        {
            get { return gInstance; }
        }

        /// <summary>
        /// Empty on purpose in effect: because the class has a static constructor, calling any
        /// static member such as this one forces that constructor to run now, on the calling
        /// thread, which then becomes the thread stored in fUIThread.
        /// </summary>
        public static void InitSingleton()
        {
        }

        public bool Exited 
        {
            get { return fExited; }
        }

        public string Version 
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString() + " Beta"; }
        }

        /// <summary>
        /// Gives the stored user ID only after a server has accepted the credentials at least once;
        /// an unverified user yields an empty string rather than null.
        /// </summary>
        public string CurUserID
        {
            get
            {
                if(Setting.UserVerified)
                    return Setting.UserID;

                return "";
            }
        }

        public ICommunicator Communicator
        {
            get { return fCommunicator; }
        }

        public SmartRenderer Renderer
        {
            get { return SmartRenderer.INST; }
        }

        public DataStore DataStore
        {
            get { return fDataStore; }
        }

        public ComponentManager ComponentManager 
        {
            get { return fComponentManager; }
        }

        public Billing.Component BillingComponent 
        {
            get { return fBillingComponent; }
        }

        public NotifyIcon NotifyIcon 
        {
            get { return fNotifyIcon; }
        }

        public Setting Setting 
        {
            get { return fSetting; }
        }

        public MoScreenPlugin ScreenPlugin 
        {
            get { return fScreenPlugin; }
        }

        public PacketBuffer OfflinePacketBuffer 
        {
            get { return fOfflinePacketBuffer; }
        }

        /// <summary>
        /// Created on first use and then reused, so the same editor instance is shown each time.
        /// </summary>
        private SettingEditor GeneralSettingEditor 
        {
            get { 
                if(fGeneralSettingEditor == null)
                    fGeneralSettingEditor = new SettingEditor();
                return fGeneralSettingEditor; 
            }
        }

        /// <summary>
        /// Lazily created and cached like the general editor; it receives this MoApp so it can call
        /// back into Topup and related methods.
        /// </summary>
        private TopupSettingEditor TopupSettingEditor
        {
            get {
                if(fTopupSettingEditor == null)
                    fTopupSettingEditor = new TopupSettingEditor(this);
                return fTopupSettingEditor;
            }
        }

        /// <summary>
        /// Unlike the general and top-up editors, a new login editor is built on every access, so
        /// each ShowLoginSettingEditor call shows a fresh instance.
        /// </summary>
        private LoginSettingEditor LoginSettingEditor
        {
            get { return new LoginSettingEditor(this); }
        }

        /// <summary>
        /// Also built fresh on every access, with its title taken from the HELP_MENU string
        /// resource.
        /// </summary>
        private HelpDialog HelpDialog
        {
            get { return new HelpDialog(StringResources.INST.Get("HELP_MENU")); }
        }

        /// <summary>
        /// Another per-access instance; nothing caches the registration editor.
        /// </summary>
        private RegSettingEditorView RegSettingEditor
        {
            get { return new RegSettingEditorView(this); }
        }

        #region private methods

        private MoApp()
        {
            // Runs inside the static constructor, so this records the thread that first touched
            // MoApp; IsUIThread compares against it later.
            fUIThread = System.Threading.Thread.CurrentThread;
        }

        private void Construct()
        {                          
            // Flags start cleared; Initialize, DoExit and LoadDataForCurUser each test one of them
            // to run only once.
            fInitialized = false;
            fExited = false; 
            fDataLoadedForCurUser = false;

            // The renderer singleton is prepared before anything else here because later steps,
            // including the SwitchedToHomeView subscription at the end, go through the Renderer
            // property.
            SmartRenderer.InitSingleton();

            fNotifyIcon = new NotifyIcon();
            fNotifyIcon.Add("#32512");			

            fCommunicator = CommunicatorFactory.CreateCommunicator();			

            fSetting = Setting.INST;

            fComponentManager = new ComponentManager();
            fBillingComponent = new Billing.Component();
            fOfflinePacketBuffer = PacketBufferFactory.CreatePacektBuffer();
            fDataStore = new DataStore(".store");
            fSysMenuCmdHandler = new SystemMenuCmdHandler(this);

            // Server commands are routed through the processor from the factory; this is
            // registered before any login can start, since Initialize runs only after
            // construction.
            fCommunicator.RegisterProcessor(ServerCmdProcessorFactory.Create());

            // A failure to create the home-screen plugin is logged and swallowed, leaving
            // fScreenPlugin null; DoExit checks for null before using it, so the rest of the app
            // keeps running without it.
            try
            {
                fScreenPlugin = new MoScreenPlugin();
                // The plugin starts by showing the OFFLINE text and then follows communicator
                // status as a registered listener.
                fScreenPlugin.SendStatusMessage(StringResources.INST.Get("OFFLINE"));
                fCommunicator.RegisterStatusListener(fScreenPlugin);
            }
            catch(Exception err)
            {
                if (Logger.IsErrorEnabled) Logger.Error("Creating HomePlugin", err);
            }

            // Whenever the renderer returns to its home view, an unverified user is sent back to
            // the registration/login dialog.
            Renderer.SwitchedToHomeView += new SmartEventHandler(OnRendererSwitchedToHome);
        }
        
        /// <summary>
        /// Runs only once per process because of fInitialized; later calls return at once. The
        /// background flag chooses BackgrdLogin over Login, and both start LoginProc with two
        /// retries on a new thread.
        /// </summary>
        public void Initialize(bool background)
        {
            if(fInitialized)
                return;
            fInitialized = true;

            Renderer.SystemMenuProvider = fSysMenuCmdHandler;

            // The system menu handler follows communicator status from here on, independent of
            // MoApp's own listener registration.
            fCommunicator.RegisterStatusListener(fSysMenuCmdHandler);
            ComponentManager.ActiveComponentChanged += new CurComponentChangedEventHandler(OnCurComponentChanged);
            // The setting is multiplied by 60000, so a stored value of 5 becomes 300000 for the
            // renderer.
            Renderer.IdleInterval = Setting.IdleInterval * 60000;
            Renderer.Shown += new SmartEventHandler(OnRendererShown);

            // When settings require registration or login, no automatic login is attempted; the
            // dialog takes over instead.
            if(Setting.NeedRegLogin)
            {
                PopRegLoginDlg();
            }
            else
            {
                if(background)
                    BackgrdLogin();
                else
                    Login();
            }
        }

        /// <summary>
        /// Offline mode only means loading the user's local data if it is not loaded yet; the load
        /// runs on its own thread so the caller, often a message box callback, is not blocked.
        /// </summary>
        public void EnterOfflineMode()
        {
            if(!fDataLoadedForCurUser)
            {
                Thread loader = new Thread(new ThreadStart(LoadDataForCurUser));
                loader.Start();
            }
        }


        #region Private methods
        /// <summary>
        /// Setting the active component to null and then back makes the reassignment differ from
        /// the current value, so change listeners such as OnCurComponentChanged can run again and
        /// the menu title is refreshed after the renderer is shown.
        /// </summary>
        private void OnRendererShown(object sender, SmartEventArgs args)
        {
            IComponent cur = ComponentManager.AcitveComponent;
            ComponentManager.AcitveComponent = null;
            ComponentManager.AcitveComponent = cur;
        }

        /// <summary>
        /// A null component is ignored, leaving the previous menu title in place.
        /// </summary>
        private void OnCurComponentChanged(IComponent cur)
        {
            if(cur != null)
                Renderer.MenuTitle = cur.DisplayName; 
        }

        /// <summary>
        /// Can be started both from PostLoginSucceeded and EnterOfflineMode; the flag is set before
        /// any work so a later start returns immediately, and it stays set even if the load then
        /// fails.
        /// </summary>
        private void LoadDataForCurUser()
        {
            if(fDataLoadedForCurUser)
                return;
            fDataLoadedForCurUser = true;
            
            try
            {
                // Opens the store for the current user ID; a failure here skips all loading and
                // falls to the outer handler, which shows the CANT_OPEN_STORE message.
                DataStore.OpenUserStore(MoApp.INST.Setting.UserID);
                
                IComponent[] components = MoApp.INST.ComponentManager.GetComponents();
                // Each component loads in its own try block, so one failing component is logged at
                // debug level and the others still load.
                for(int i = 0; i < components.Length; i++)
                {
                    IComponent component = components[i];
                    try
                    {
                        component.Load();
                    }
                    catch(Exception err)
                    {
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug("Error while loading " + component.DisplayName, err);
                        }
                    }
                }

                // Billing loads outside the per-component guard, so an exception here is reported
                // as CANT_OPEN_STORE by the outer catch.
                BillingComponent.Load();

                // for packet
                try
                {
                    // Locks the same buffer object as SendAllOfflinePacket, so loading saved
                    // packets and flushing them cannot interleave with a flush from
                    // PostLoginSucceeded on another thread.
                    lock(fOfflinePacketBuffer)
                    {
                        OfflinePacketBuffer.Load();
                        // A login that succeeded before the store was open could not flush,
                        // because SendAllOfflinePacket requires DataStore.Opened; this catches up
                        // once the buffer is loaded.
                        if(Communicator.IsOnline)
                        {
                            SendAllOfflinePacket();
                        }
                    }
                }
                catch(Exception err)
                {
                    if (Logger.IsErrorEnabled) Logger.Error("Can not log offline packet", err);
                }
            }
            catch(Exception)
            {
                SmartMsgBox.Error(StringResources.INST.Get("CANT_OPEN_STORE")).Show();
            }
        }

        #region Login
        /// <summary>
        /// Only sets a flag; LoginProc and SilentLoginProc check it after connecting or
        /// authenticating and then disconnect and stop.
        /// </summary>
        public void CancelLogin()
        {
            fLoginCancelled = true;
        }

        /// <summary>
        /// Every login entry point runs its loop on a new thread, so callers on the UI thread are
        /// not blocked by connect and authenticate.
        /// </summary>
        public void SilentLogin()
        {
            new Thread(new ThreadStart(SilentLoginProc)).Start();
        }
        
        public void Login()
        {
            new Thread(new ThreadStart(LoginProc)).Start();
        }

        public void BackgrdLogin()
        {
            new Thread(new ThreadStart(BackgrdLoginProc)).Start();
        }
       
        private void LoginProc()
        {
            LoginProc(2);
        }

        private void BackgrdLoginProc()
        {
            LoginProc(2);
        }

        /// <summary>
        /// Tries up to retryCnt + 1 times: cnt runs from 0 while cnt &lt;= retryCnt, so the value 2
        /// used by both callers allows three attempts. Failures on earlier attempts are silent and
        /// retried; only the last attempt shows a result-specific prompt. An authentication result
        /// not listed below on the last attempt ends the loop without any prompt.
        /// </summary>
        private void LoginProc(int retryCnt)
        {
            SmartDialog loginInProgress = null;
            try
            {
                // Returns at once when a login is already in progress or the communicator is
                // online, so overlapping calls do not start a second connection.
                if(fCommunicator.IsLoginingToServer || fCommunicator.IsOnline)
                    return;

                // Clears any earlier cancel so a fresh attempt is not stopped by a stale request.
                fLoginCancelled = false;

                // The progress box is closed in finally, so it goes away on success, failure,
                // cancel or exception alike.
                loginInProgress = SmartProgressMsgBox.Progress(StringResources.INST.Get("LOGIN_IN_PROGRESS"), false);
                loginInProgress.Show();

                int cnt = 0;
                while(!fCommunicator.IsLoginingToServer && !fCommunicator.IsOnline && cnt <= retryCnt)
                {
                    // The worker thread is started on every pass before connecting.
                    INST.Communicator.StartWorkerThread();

                    // Cancel is checked right after a connect succeeds and again after
                    // authentication, because both calls can block; a cancel in either window
                    // disconnects and leaves the loop without a prompt.
                    if(fCommunicator.Connect(fSetting.ServerAddr, fSetting.ServerPort, false))
                    {
                        if (fLoginCancelled)
                        {
                            fCommunicator.Disconnect();
                            break;
                        }

                        if(Logger.IsInfoEnabled)
                        {
                            Logger.Info("Connection established" + cnt);
                        }

                        // Sends the stored pass key when the password is kept hashed, otherwise
                        // the plain password converted to ASCII.
                        AuthenticateResult result = fCommunicator.Authenticate(fSetting.IsHashedPwd ? fSetting.PassKey : TextConverter.ToASCII(fSetting.Password));

                        if (fLoginCancelled)
                        {
                            fCommunicator.Disconnect();
                            break;
                        }
                        if(result == AuthenticateResult.SUCCEEDED)
                        {                            
                            PostLoginSucceeded();
                            break;
                        }
                        else if(cnt >= retryCnt)
                        {
                            if(result == AuthenticateResult.WRONG_USERNAME_PWD)
                            {
                                PostAuthenFailed();
                                break;
                            }
                            else if(result == AuthenticateResult.TIMEOUT)
                            {
                                PostAuthenTimout();
                                break;
                            }
                            else if(result == AuthenticateResult.BANNED)
                            {
                                PostLoginBanned();
                                break;
                            }
                            else if(result == AuthenticateResult.SERVER_BUSY)
                            {
                                PostServerBusy();
                                break;
                            }
                            else if(result == AuthenticateResult.SERVER_MAINTENANCE)
                            {
                                PostServerMaintain();
                                break;
                            }
                        }
                    }
                    else 
                    {
                        // Connect failures are likewise retried silently until the final attempt,
                        // where PostConnFailed decides between offline mode and the login dialog.
                        if(cnt >= retryCnt)
                        {
                            PostConnFailed();
                            break;
                        }
                    }
                    
                    cnt ++;
                }
               
            }
            catch(Exception err)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("Error while login", err);
                }
            }
            finally
            {
                if (loginInProgress != null)
                    loginInProgress.Close();
            }
        }
        
        /// <summary>
        /// Background reconnect loop started by CommunicatorStatusChanged. It stops on exit,
        /// cancel, success, an online or logging-in communicator, or after MAX_LOGIN_RETRY failed
        /// attempts. Each failure waits LOGIN_RETRY_WAIT times the count, capped at
        /// LOGIN_RETRY_WAIT_MAX: the third failure waits 3 * 3500 = 10500 ms, and with at most ten
        /// failures the longest wait is 35000 ms.
        /// </summary>
        private void SilentLoginProc()
        {
            try
            {
                // A second call while a loop runs does not start another; it only resets the
                // shared retry count, giving the running loop a fresh budget of attempts.
                if(fIsReconnecting)
                {
                    fLoginRetryCnt = 0;
                    return;
                }

                fLoginCancelled = false;
                // fLoginRetryCnt is not reset here; it carries over between runs and is reset only
                // by PostLoginSucceeded or an overlapping call, so once it reaches MAX_LOGIN_RETRY
                // a new call makes no attempt until one of those resets it.
                fIsReconnecting = true;

                while (
                    !fExited &&
                    fLoginRetryCnt < MAX_LOGIN_RETRY &&
                    !fCommunicator.IsOnline && 
                    !fCommunicator.IsLoginingToServer)
                {
                    try
                    {
                        if(fLoginCancelled)
                        {
                            fCommunicator.Disconnect();
                            break;
                        }

                        INST.Communicator.StartWorkerThread();

                        bool reConnected = false;

                        if(fCommunicator.Connect(fSetting.ServerAddr, fSetting.ServerPort, false))
                        {
                            AuthenticateResult result = fCommunicator.Authenticate(
                                fSetting.IsHashedPwd ? fSetting.PassKey : TextConverter.ToASCII(fSetting.Password));

                            if (fLoginCancelled)
                            {
                                fCommunicator.Disconnect();
                                break;
                            }
                            // Wrong credentials and timeouts get no prompt here; they fall through
                            // to the retry wait like a failed connect.
                            if (result == AuthenticateResult.WRONG_USERNAME_PWD)
                            {
                            }
                            else if (result == AuthenticateResult.TIMEOUT) 
                            {

                            }
                            else if (result == AuthenticateResult.SUCCEEDED)
                            {
                                PostLoginSucceeded();
                                reConnected = true;
                                break;
                            }
                        }

                        if(!reConnected)
                        {
                            fLoginRetryCnt ++;

                            if (Logger.IsInfoEnabled)
                            {
                                Logger.Info("Logging in retry " + fLoginRetryCnt);
                            }

                            int waitTime = LOGIN_RETRY_WAIT * fLoginRetryCnt;
                            if (waitTime > LOGIN_RETRY_WAIT_MAX)
                            {
                                waitTime = LOGIN_RETRY_WAIT_MAX;
                            } 
                            
                            Thread.Sleep(waitTime);
                        }
                    }
                    catch(Exception)
                    {
                        fLoginRetryCnt ++;
                        Thread.Sleep(LOGIN_RETRY_WAIT);
                    }
                }
            }
            catch(Exception err)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("Error while silent", err);
                }
            }

            // Cleared outside the try so that a later status change can start a new reconnect loop
            // even after an exception.
            fIsReconnecting = false;
        }

        /// <summary>
        /// Shared by foreground and silent login. Marks the user verified and persists it only the
        /// first time, starts the per-user data load if needed, then subscribes MoApp to status
        /// changes so a later drop triggers SilentLogin.
        /// </summary>
        private void PostLoginSucceeded()
        {
            if (Logger.IsInfoEnabled)
            {
                Logger.Info("Login succeeded");
            }
            fLoginRetryCnt = 0;

            if(!Setting.UserVerified)
            {
                Setting.UserVerified = true;
                Setting.SaveToRegistry();
            }

            if(!fDataLoadedForCurUser)
            {
                Thread loader = new Thread(new ThreadStart(LoadDataForCurUser));
                loader.Start();
            }

            fCommunicator.RegisterStatusListener(this);
            // If the store is not open yet this flush does nothing; LoadDataForCurUser sends the
            // buffered packets once it has loaded them.
            SendAllOfflinePacket();
            Renderer.UpdateMenu();
        }

        /// <summary>
        /// The banned, server-busy and maintenance prompts all go through PopLoginRegBoxWhenClose
        /// once the user dismisses them.
        /// </summary>
        private void PostLoginBanned()
        {
            SmartMsgBox prompt = SmartMsgBox.Info(StringResources.INST.Get("LOGIN_BANNED"));
            prompt.GotResult += new SmartMsgBoxEventHandler(PopLoginRegBoxWhenClose);
            prompt.Show();
        }

        private void PostServerBusy()
        {
            SmartMsgBox prompt = SmartMsgBox.Info(StringResources.INST.Get("SERVER_BUSY"));
            prompt.GotResult += new SmartMsgBoxEventHandler(PopLoginRegBoxWhenClose);
            prompt.Show();
        }

        private void PostServerMaintain()
        {
            SmartMsgBox prompt = SmartMsgBox.Info(StringResources.INST.Get("SERVER_MAINTAIN"));
            prompt.GotResult += new SmartMsgBoxEventHandler(PopLoginRegBoxWhenClose);
            prompt.Show();
        }
        
        private void PostConnFailed()
        {
            if(Logger.IsInfoEnabled)
            {
                Logger.Info("Connection failed");
            }

            // A user who has been verified before can work from local data, so a connection
            // failure moves them into offline mode; an unverified user has no local data and is
            // sent to the registration/login dialog.
            if(Setting.UserVerified)
            {
                SmartMsgBox prompt = SmartMsgBox.Info(StringResources.INST.Get("PROMPT_CONN_FAILED_OFFLINE"));
                prompt.Show();
                EnterOfflineMode();
                if(Logger.IsInfoEnabled)
                {
                    Logger.Info("Connection failed, entered offline mode");
                }
            }
            else
            {
                SmartMsgBox prompt = SmartMsgBox.Info(StringResources.INST.Get("UNABLE_TO_CONNECT_TO_SERVER"));
                prompt.GotResult += new SmartMsgBoxEventHandler(OnConnFailedDlgGotResult);
                prompt.Show();
                if(Logger.IsInfoEnabled)
                {
                    Logger.Info("Connection failed, unable to connect to server");
                }
            }
        }
        
        private void PostAuthenTimout()
        {
            if(Logger.IsInfoEnabled)
            {
                Logger.Info("authentication timeout");
            }

            // Uses a Confirm box, so PopLoginRegBoxWhenClose can receive YES and start Login
            // again.
            SmartMsgBox prompt = SmartMsgBox.Confirm(StringResources.INST.Get("AUTHENTICATION_TIMEOUT"));
            prompt.GotResult += new SmartMsgBoxEventHandler(PopLoginRegBoxWhenClose);
            prompt.Show();
        }

        private void GetServerAddress()
        {
            new GetServerAddressThread(this).Start();
        }

        /// <summary>
        /// Wrong credentials clear the verified flag and save that to the registry, so later starts
        /// treat the user as unverified.
        /// </summary>
        private void PostAuthenFailed()
        {
            if(Logger.IsInfoEnabled)
            {
                Logger.Info("authentication failed");
            }

            Setting.UserVerified = false;
            Setting.SaveToRegistry();
            
            // When no server address is stored, a server address lookup is started on its own
            // thread instead of showing the login failure prompt.
            if (Setting.IsStoredServerAddressEmpty) 
            {
                GetServerAddress();
            }
            else 
            {
            SmartMsgBox prompt = SmartMsgBox.Info(StringResources.INST.Get("UNABLE_TO_LOGIN"));
            prompt.GotResult += new SmartMsgBoxEventHandler(OnAuthenFailedDlgGotResult);
            prompt.Show();
            }
        }
        
        /// <summary>
        /// YES starts a new foreground login; any other answer sends a verified user to offline
        /// mode and an unverified user to the registration/login dialog.
        /// </summary>
        private void PopLoginRegBoxWhenClose(SmartMsgBox msgBox)
        {
            if(msgBox.Result == SmartMsgBoxStyle.YES)
            { 
                Login();
            }
            else 
            {
                if (Setting.UserVerified)
                {
                    SmartMsgBox.Info(StringResources.INST.Get("PROMPT_OFFLINE_MODE")).Show();
                    EnterOfflineMode();
                }
                else
                {
                    PopRegLoginDlg();
                }
            }
        }

        private void OnAuthenFailedDlgGotResult(SmartMsgBox msgBox)
        {
            PopRegLoginDlg();
        }

        /// <summary>
        /// Verified users were already put into offline mode by PostConnFailed, so only unverified
        /// users get the dialog here.
        /// </summary>
        private void OnConnFailedDlgGotResult(SmartMsgBox msgBox)
        {
            if(!Setting.UserVerified)
                PopRegLoginDlg();
        }
        #endregion
        #endregion

        /// <summary>
        /// Top-up runs on its own thread with the given user name and PIN.
        /// </summary>
        public void Topup(string userName, string pin)
        {
            new TopUpThread(this, userName, pin).Start();
        }
        
        /// <summary>
        /// Removes MoApp as a status listener before disconnecting, so a status change raised by
        /// the disconnect does not start a silent reconnect.
        /// </summary>
        public void Logout()
        {
            fCommunicator.RemoveStatusListener(this);
            fCommunicator.Disconnect();
            if(fSetting.KillGPRSWhenLogout)
            {
                fCommunicator.DisconnectFromNetwork();
            }
            Renderer.UpdateMenu();
        }

        /// <summary>
        /// The progress box is shown on the caller's thread, and the teardown runs on ExitThread so
        /// the UI can keep painting while DoExit works.
        /// </summary>
        public void Exit()
        {
            SmartDialog exiting = SmartProgressMsgBox.Progress(StringResources.INST.Get("EXITING"));
            exiting.Show();

            ExitThread exit = new ExitThread(this);
            exit.Start();            
        }

        /// <summary>
        /// Last shutdown stage, invoked on the UI thread through UIInvoke. Each step has its own
        /// try so a failure disposing the renderer or timer still lets the process end with exit
        /// code 0.
        /// </summary>
        private void FinalClearUp(object sender, EventArgs arg)
        {
            try
            {
                if(Renderer.InputPanel != null)
                {
                    Renderer.InputPanel.RestoreWorkArea();
                }
                Renderer.Dispose();

                if (Logger.IsInfoEnabled)
                    Logger.Info("Disposing Renderer 1");
            }
            catch (Exception err)
            {
                if (Logger.IsErrorEnabled) Logger.Error("Disposing Renderer ", err);
            }
            try
            {
                SmartTimer.INSTANCE.Dispose();

                if (Logger.IsInfoEnabled) Logger.Info("Exiting Timer 1");
            }
            catch (Exception err)
            {
                if (Logger.IsErrorEnabled) Logger.Error("Exiting Timer ", err);
            }
            try
            {
                ApplicationEx.Exit();
                MSCore.TerminateProcess(0);
            }
            catch (Exception err)
            {
                if (Logger.IsErrorEnabled) Logger.Error("Exiting process ", err);
            }
        }

        #region Private methods
        /// <summary>
        /// Runs at most once because of fExited. Each step sits in its own try so a failing step is
        /// logged and the rest still run. Setting fExited also stops SilentLoginProc's loop, and
        /// CancelLogin stops any running login, after Logout has detached the status listener.
        /// </summary>
        private void DoExit()
        {
            if(fExited)
                return;
            fExited = true;

            try
            {
                fNotifyIcon.Remove();

                if (Logger.IsInfoEnabled)
                    Logger.Info("Deleteing NotifyIcon 1");
            }
            catch(Exception err)
            {
                if (Logger.IsErrorEnabled) Logger.Error("Deleteing NotifyIcon ", err);
            }

            try
            {
                if(fScreenPlugin != null)
                {
                    // The plugin is told OFFLINE before it is disposed, so the home screen does
                    // not keep showing an online state.
                    fScreenPlugin.SendStatusMessage(StringResources.INST.Get("OFFLINE"));
                    fScreenPlugin.Dispose();
                }

                if (Logger.IsInfoEnabled)
                    Logger.Info("Exiting HomePlugin 1");
            }
            catch(Exception err)
            {
                if (Logger.IsErrorEnabled) Logger.Error("Exiting HomePlugin ", err);
            }
            
            try
            {
                Logout();

                if (Logger.IsInfoEnabled)
                    Logger.Info("Logout 1");
            }
            catch(Exception err)
            {
                if (Logger.IsErrorEnabled) Logger.Error("Logging out ", err);
            }
            
            try
            {
                CancelLogin();

                if (Logger.IsInfoEnabled)
                    Logger.Info("CancelLogin 1");
            }
            catch(Exception err)
            {
                if (Logger.IsErrorEnabled) Logger.Error("CancelLogin", err);
            }

            // Components are finalized one by one; a failure in one is logged and the loop goes on
            // to the next.
            IComponent component;
            {
                IComponent[] components = INST.ComponentManager.GetComponents();
                for( int i = 0; i < components.Length; i ++ )
                {
                    component = components[i];

                    try
                    {
                        component.Finalize();

                        if (Logger.IsInfoEnabled)
                            Logger.Info("Exiting component 1 " + component.DisplayName);
                    }
                    catch(Exception err)
                    {
                        if (Logger.IsErrorEnabled) Logger.Error("Exiting component " + component.DisplayName, err);
                    }
                }
            }
            
            try
            {
                // The user store is closed after the components have finalized.
                DataStore.CloseUserStore();

                if (Logger.IsInfoEnabled)
                    Logger.Info("CloseUserStore 1 ");
            }
            catch(Exception err)
            {
                if (Logger.IsErrorEnabled) Logger.Error("Exiting UserStore ", err);
            }

            try
            {
                // The TempFolder getter creates the folder if it is missing, so this deletes the
                // folder and all its contents whether or not it existed before.
                DirectoryInfo tempDir = TempFolder;
                if(tempDir.Exists)
                    tempDir.Delete(true);

                if (Logger.IsInfoEnabled)
                    Logger.Info("Deleting temp 1 ");
            }
            catch(Exception err)
            {
                if (Logger.IsErrorEnabled) Logger.Error("Deleting temp", err);
            }
            
            try
            {
                // The communicator is disposed last, after Logout has already disconnected it.
                fCommunicator.Dispose();

                if (Logger.IsInfoEnabled)
                    Logger.Info("fCommunicator.Dispose 1 ");
            }
            catch(Exception err)
            {
                if (Logger.IsErrorEnabled) Logger.Error(
                    "Disposing Communicator ", err);
            }
        }
        #endregion

        /// <summary>
        /// Hides the input panel first, if any, then the renderer's top-level window; the app keeps
        /// running.
        /// </summary>
        public void Hide()
        {
            if(Renderer.InputPanel != null)
                Renderer.InputPanel.Hide();

            Renderer.TopLevelControl.Hide();
        }

        /// <summary>
        /// Throttled to one notification per NOTIFY_INTERVAL: a call at tick 50000 records that
        /// time, a call at 55000 is dropped since 5000 &lt; 10000, and one at 61000 passes.
        /// Vibration and sound each run on their own thread, so the caller is not held for their
        /// 1.5 s and 3 s durations.
        /// </summary>
        public void Notify(SoundPlayer notifySound)
        {
            if(Environment.TickCount - fLastNotifyTime < NOTIFY_INTERVAL)
                return;
            fLastNotifyTime = Environment.TickCount;

            if(fSetting.UseVibrateNotify)
                new Thread(new ThreadStart(VibrateFunc)).Start();
            if(fSetting.UseSoundNotify && notifySound != null)
                new SoundPlayerThread(notifySound).Start();
        }

        /// <summary>
        /// On devices where EnvironmentEx.IsPPC is true it switches LED 1 on for 1500 ms; otherwise
        /// it uses the Vibration class for the same time. Errors are only logged.
        /// </summary>
        private void VibrateFunc()
        {
            try
            {
                if(EnvironmentEx.IsPPC)
                {
                    LED vibration = new LED();
                    vibration.SetLedStatus(1, LED.LedState.On);
                    Thread.Sleep(1500);
                    vibration.SetLedStatus(1, LED.LedState.Off);
                }
                else 
                {
                    Vibration.Play();
                    Thread.Sleep(1500);
                    Vibration.Stop();
                }
            }
            catch(Exception err)
            {
                if (Logger.IsErrorEnabled) Logger.Error("Vibration", err);
            }
        }

        /// <summary>
        /// Waits 100 ms, runs DoExit on a worker thread, then marshals FinalClearUp to the UI
        /// thread, because disposing the renderer and exiting the application are done there.
        /// </summary>
        private class ExitThread
        {
            private MoApp fMoApp;

            public ExitThread(MoApp moApp)
            {
                fMoApp = moApp;
            }

            public void Start()
            {
                new Thread(new ThreadStart(ThreadProc)).Start();
            }

            private void ThreadProc()
            {
                Thread.Sleep(100);
                fMoApp.DoExit();
                fMoApp.UIInvoke(new EventHandler(fMoApp.FinalClearUp));
            }
        }
        
        /// <summary>
        /// Plays the given sound for 3000 ms and then stops it; any exception is swallowed so a
        /// sound failure never reaches the caller.
        /// </summary>
        private class SoundPlayerThread
        {
            private SoundPlayer fSoundPlayer;

            public SoundPlayerThread(SoundPlayer player)
            {
                fSoundPlayer = player;
            }

            public void Start()
            {
                new Thread(new ThreadStart(ThreadProc)).Start();
            }

            private void ThreadProc()
            {
                try
                {
                    if(fSoundPlayer != null)
                        fSoundPlayer.Play();
                    Thread.Sleep(3000);
                    if(fSoundPlayer != null)
                        fSoundPlayer.Stop();
                }
                catch(Exception)
                {
                }
            }
        }

        /// <summary>
        /// Unverified users are shown the login editor instead of the general settings.
        /// </summary>
        public void ShowSettingEditor()
        {
            if(!fSetting.UserVerified)
                LoginSettingEditor.Show();
            else
                GeneralSettingEditor.Show();
        }

        public void ShowHelpWindow()
        {
            HelpDialog.Show();
        }

        public void ShowLoginSettingEditor()
        {
            LoginSettingEditor.Show();
        }

        public void ShowRegSettingEditor()
        {
            RegSettingEditor.Show();
        }

        public void ShowLangSettingEditor()
        {
            new LangSettingEditorView(this).Show();
        }

        /// <summary>
        /// The flag is passed on to the cached top-up editor to choose whether the main view is
        /// shown after it closes.
        /// </summary>
        public void ShowTopupSettingEditor(bool bShowMainViewAfterClose)
        {
            TopupSettingEditor.ShowWithOption(bShowMainViewAfterClose);
        }

        public void ShowUpgradeAccountPriceView()
        {
            BillingComponent.ShowAccountUpgradePriceView();
        }

        public void ShowTopupSettingEditor()
        {
            TopupSettingEditor.Show();
        }

        public void ShowServerMsg(string msg)
        {
        }
        #endregion

        public void PopOnlineOnlyFeatureDlg()
        {
            SmartMsgBox.Info(StringResources.INST.Get("PROMPT_ONLINE_ONLY_FEATURE")).Show();
        }

        public void PopEnterOfflineModeDlg()
        {
            SmartMsgBox.Info(StringResources.INST.Get("PROMPT_OFFLINE_MODE")).Show();
        }

        /// <summary>
        /// Created on first use and reused afterwards, so repeated prompts show the same dialog
        /// instance.
        /// </summary>
        private RegLoginDialog fRegLoginDlg;
        public void PopRegLoginDlg()
        {
            if(fRegLoginDlg == null)
            {
                fRegLoginDlg = new RegLoginDialog(this);
            }
            fRegLoginDlg.Show();
        }

        public void PopDisconnectDlg()
        {
            SmartMsgBox.Info(StringResources.INST.Get("SERVER_DISCONNECT")).Show();
        }

        public void PopKickedDlg()
        {
            SmartMsgBox.Info(StringResources.INST.Get("KICKOUT")).Show();
        }

        /// <summary>
        /// Subscribed in Construct; keeps unverified users at the registration/login dialog each
        /// time the renderer returns home.
        /// </summary>
        void OnRendererSwitchedToHome(object sender, SmartEventArgs args)
        {
            if(!fSetting.UserVerified)
            {
                PopRegLoginDlg();
            }
        }

        /// <summary>
        /// Folder named by TEMP_DIR inside the executable's directory, created on demand, so
        /// callers always get a folder that exists.
        /// </summary>
        public DirectoryInfo TempFolder 
        {
            get 
            {
                DirectoryInfo tempDir = new DirectoryInfo(Path.Combine(EnvironmentEx.ExecutingDir, TEMP_DIR));
                if(!tempDir.Exists)
                {
                    tempDir.Create();
                    tempDir.Refresh(); // desktop .NET caches Exists
                }
                return tempDir;
            }
        }

        private const string TEMP_DIR = ".tmp";

        /// <summary>
        /// Runs the handler through the renderer's Invoke, so it executes on the renderer's thread
        /// whichever thread calls this.
        /// </summary>
        public void UIInvoke(EventHandler handler)
        {
            Renderer.Invoke(handler);
        }

        /// <summary>
        /// True only on the thread that first triggered MoApp's static constructor.
        /// </summary>
        public bool IsUIThread()
        {
            return (Thread.CurrentThread == fUIThread);
        }

        /// <summary>
        /// Opens the application's key under HKEY_CURRENT_USER for writing and creates it when it
        /// does not exist yet.
        /// </summary>
        public RegistryKey OpenRootKey()
        {
            RegistryKey brinoraKey = Registry.CurrentUser.OpenSubKey("Software\\Telvonex", true);
            if(brinoraKey == null)
                brinoraKey = Registry.CurrentUser.CreateSubKey("Software\\Telvonex", false);
            return brinoraKey;
        }

        public void Register(string username, string password, string emailAddr)
        {
            // trim and convert to lowercase
            username = username.Trim().ToLower();
            
            if (!username.EndsWith(fSetting.UserNamePosfix))
            {   
                username += fSetting.UserNamePosfix;
            }
            
            RegThread Reg = new RegThread(this, username, password, emailAddr);
            Reg.Start();
        }

        /// <summary>
        /// Sends buffered packets only when both the user store is open and the communicator is
        /// online, then empties the buffer, all under the lock LoadDataForCurUser also takes. If
        /// either condition fails, the packets stay buffered for a later call.
        /// </summary>
        private void SendAllOfflinePacket()
        {
            if(DataStore.Opened)
            {
                if(Communicator.IsOnline)
                {
                    lock(fOfflinePacketBuffer)
                    {
                        foreach(IPacket pkt in OfflinePacketBuffer.Packets)
                        {
                            Communicator.Send(pkt);
                        }
                        OfflinePacketBuffer.Clear();
                    }
                }
            }
        }

        #region ICommunicatorStatusListener members
        /// <summary>
        /// Reads the communicator's current Status rather than the status argument. On OFFLINE or
        /// NETWORK_NOT_AVAILABLE, MoApp removes itself before starting SilentLogin so further
        /// status changes during reconnect do not start more loops; PostLoginSucceeded subscribes
        /// it again.
        /// </summary>
        public void CommunicatorStatusChanged(ICommunicator communicator, CommunicatorStatus status)
        {
            switch(communicator.Status)
            {
                case CommunicatorStatus.OFFLINE:
                fCommunicator.RemoveStatusListener(this);
                SilentLogin();
                break;

                case CommunicatorStatus.ONLINE:
                break;
                
                case CommunicatorStatus.TO_AUTHENTICATE:
                break;

                case CommunicatorStatus.CONNECTING:
                break;
                case CommunicatorStatus.NETWORK_NOT_AVAILABLE:
                fCommunicator.RemoveStatusListener(this);
                SilentLogin();
                break;
            }
        }
        #endregion

        #region Private fields
        /// <summary>
        /// Environment.TickCount of the last accepted notification; Notify compares against it.
        /// </summary>
        private int fLastNotifyTime = 0;
        private bool fInitialized;
        private bool fExited;
        
        /// <summary>
        /// Thread that ran the static constructor, used by IsUIThread.
        /// </summary>
        private Thread fUIThread;

        private ICommunicator fCommunicator;
        private Setting fSetting;
        
        private DataStore fDataStore;
        private ComponentManager fComponentManager;
        private Billing.Component fBillingComponent;
        /// <summary>
        /// Set by LoadDataForCurUser before loading; it stays true afterwards, so per-user data is
        /// loaded at most once per process.
        /// </summary>
        private Boolean fDataLoadedForCurUser;
        private MoScreenPlugin fScreenPlugin;
        private PacketBuffer fOfflinePacketBuffer;

        private SettingEditor fGeneralSettingEditor;
        private TopupSettingEditor fTopupSettingEditor;
        
        private NotifyIcon fNotifyIcon;
        private SystemMenuCmdHandler fSysMenuCmdHandler;

        /// <summary>
        /// Failed silent-login attempts so far; it drives the retry limit and the growing wait, and
        /// is shared across SilentLoginProc runs.
        /// </summary>
        private int fLoginRetryCnt = 0;
        /// <summary>
        /// True while a SilentLoginProc loop runs; a second call then only resets the retry count.
        /// </summary>
        private bool fIsReconnecting = false;
        private static MoApp gInstance;

        private static readonly ILog Logger = LogManager.GetLogger(typeof (MoApp));


        /// <summary>
        /// Written by CancelLogin, which runs on other threads, and read by the login loops between
        /// their blocking calls.
        /// </summary>
        private bool fLoginCancelled;
        /// <summary>
        /// Attempt limit, base wait and wait cap for SilentLoginProc, in the same units as
        /// Thread.Sleep; NOTIFY_INTERVAL is compared against Environment.TickCount differences.
        /// </summary>
        private const int MAX_LOGIN_RETRY = 10;
        private const int LOGIN_RETRY_WAIT = 3500;
        private const int LOGIN_RETRY_WAIT_MAX = 300000;
        private const int NOTIFY_INTERVAL = 10000;

        #endregion
    }
}
