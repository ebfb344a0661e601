/*
 * Manages a files feature that lists the device's own disk beside remote disks from mobile and
 * desktop peers, and moves file data to and from them by exchanging FilesPacket commands over the
 * communicator. Load must run first: it creates the three file list views over shared disk lists,
 * registers the component for packets and status changes, and asks for the root listings. "ls
 * -root" replies add disks, and "ls" replies fill the directory open in a visible view. Downloads
 * block the caller while it polls a RemoteFileCache that reply handlers fill. Uploads pass through
 * one reused LocalFileCache: a touch reply returns the remote file ID, each OK "append" reply
 * starts a thread that sends the next chunk, and the finish event triggers a listing refresh.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Runtime.CompilerServices;
using System.IO;
using System.Threading;

using WinFormsImage = System.Drawing.Image;

using Brinora.Telvonex.Net;
using Brinora.Telvonex.Component._Interfaces;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Logging;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Files
{
    public class Component : AbstractPacketProcessor, IComponent, ICommunicatorStatusListener, IFilesComponent
    {
        /// <summary>
        /// Shared by every instance, and also handed to the base processor through ChildLogger.
        /// </summary>
        private static readonly ILog Logger;

        /// <summary>
        /// Runs once before the type is first used, so Logger is set before any instance logs.
        /// </summary>
        static Component()
        {
            Logger = LogManager.GetLogger(typeof(Component));
        }

        /// <summary>
        /// Backing delegate for PreviewChanged, invoked only through OnPreviewChanged.
        /// </summary>
        private ComponentChangedHandler fPreviewChanged;

        public event ComponentChangedHandler PreviewChanged
        {
            // Synchronized makes add and remove lock on the instance, so handlers added from
            // different threads are not lost.
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            add { fPreviewChanged += value; }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            remove { fPreviewChanged -= value; }
        }

        /// <summary>
        /// Backing delegate for UploadFinishedEvent. Load subscribes OnUploadFinished, so it is
        /// non-null once Load has run, and OnAppendRecved invokes it without a null check.
        /// </summary>
        private UploadFinishedHandler fUploadFinished;

        public event UploadFinishedHandler UploadFinishedEvent
        {
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            add { fUploadFinished += value; }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            remove { fUploadFinished -= value; }
        }

        public string Identifier { get { return "FILES"; } }

        /// <summary>
        /// The display name is looked up from string resources by the same key as Identifier.
        /// </summary>
        public string DisplayName { get { return StringResources.INSTANCE.Get("FILES"); } }

        public WinFormsImage Icon { get { return ImageResources.INSTANCE.Get("_ICON"); } }

        /// <summary>
        /// Main view over fAllDisks, so it shows the device disk and every remote disk. It is null
        /// until Load, which CurPath guards against.
        /// </summary>
        private FileListView fFileListView;

        public FileListView FileListView { get { return this.fFileListView; } }

        /// <summary>
        /// View over fRemoteDisks only.
        /// </summary>
        private FileListView fRemoteFileListView;

        public FileListView RemoteFileListView { get { return this.fRemoteFileListView; } }

        /// <summary>
        /// View rooted directly at the device disk's root directory, not at a disk list.
        /// </summary>
        private FileListView fLocalFileListView;

        public FileListView LocalFileListView { get { return this.fLocalFileListView; } }

        private VirtualFolderListView fVirtualListView;

        public VirtualFolderListView VirtualFolderView { get { return this.fVirtualListView; } }

        /// <summary>
        /// Starts as INACCESSIBLE and changes only through ChangeStatus, so each change raises
        /// PreviewChanged.
        /// </summary>
        private ComponentStatus fStatus;

        /// <summary>
        /// Guards against overlapping downloads: DownloadFile returns null while it is set, and
        /// reply handlers ignore data when it is clear.
        /// </summary>
        private bool fIsDownloading = false;

        /// <summary>
        /// Holds the device disk plus every remote disk. Its SyncRoot is the lock for edits to both
        /// this list and fRemoteDisks.
        /// </summary>
        private DiskList fAllDisks;

        /// <summary>
        /// Holds the remote disks that AddRemoteDisk also put in fAllDisks.
        /// </summary>
        private DiskList fRemoteDisks;

        /// <summary>
        /// After Load, holds only the device disk.
        /// </summary>
        private DiskList fLocalDisks;

        /// <summary>
        /// The download in progress. DownloadFile sets it and sets it back to null before
        /// returning, and the get reply handlers append received bytes to it.
        /// </summary>
        private RemoteFileCache fRemoteFileCache;

        /// <summary>
        /// Progress box for the current download. Closing it, by the user or by an error reply,
        /// ends the polling loop in DownloadFile.
        /// </summary>
        private SmartMsgBox fMsgBoxDownloading;

        /// <summary>
        /// Set in Load from the component manager. It stays null when no "EMAIL" component
        /// implements IEmailComponent.
        /// </summary>
        private IEmailComponent fEmailComponent;
        
        public IEmailComponent EmailComponent { get { return this.fEmailComponent; } }

        private IContactComponent fContactComponent;
        
        public IContactComponent ContactComponent { get { return this.fContactComponent; } }

        /// <summary>
        /// Only creates empty lists and marks the component INACCESSIBLE. Views and registration
        /// wait for Load.
        /// </summary>
        public Component()
		{
			this.fAllDisks = new DiskList();
            this.fRemoteDisks = new DiskList();
            this.fLocalDisks = new DiskList();
            this.fStatus = ComponentStatus.INACCESSIBLE;
		}

        /// <summary>
        /// True only after Load has reached NORMAL, because the constructor sets INACCESSIBLE and
        /// Load sets LOADING first.
        /// </summary>
        public bool CanOpen { get { return (this.fStatus != ComponentStatus.INACCESSIBLE && this.fStatus != ComponentStatus.LOADING); } }

        public ComponentStatus Status { get { return this.fStatus; } }

        /// <summary>
        /// Adds at most one entry: nothing while inaccessible, a "DISKS" text entry when no folder
        /// is open (CurPath is empty), otherwise an entry for the current folder.
        /// </summary>
        public void PopulatePreview(ComponentPreviewEntryList entries)
        {
            if (this.Status == ComponentStatus.INACCESSIBLE)
            {
                // do nothing				
            }
            else
            {
                if (StringResources.IsEmptyString(this.CurPath))
                {
                    entries.Add(new SimpleTextPreviewEntry(StringResources.INSTANCE.Get("DISKS")));
                }
                else
                {
                    entries.Add(new CurFolderPreviewEntry(this.CurPath));
                }
            }
        }

        /// <summary>
        /// Order matters: views are built before the root request and before RegisterProcessor, so
        /// reply handlers find views to fill. NORMAL is set last, so CanOpen stays false until
        /// setup is done.
        /// </summary>
        public void Load()
        {
            ChangeStatus(ComponentStatus.LOADING);

            // The device disk becomes entry 0 of fAllDisks, and HasRemoteDisk relies on it being
            // counted there.
            this.fAllDisks.Add(LocalDisk.DeviceDisk);
            this.fLocalDisks.Add(LocalDisk.DeviceDisk);
            this.fFileListView = new FileListView(this);
            this.fFileListView.ContentProvider = new FileListViewContentProvider(this.fAllDisks);
            this.fRemoteFileListView = new FileListView(this);
            this.fRemoteFileListView.ContentProvider = new FileListViewContentProvider(this.fRemoteDisks);
            this.fLocalFileListView = new FileListView(this);
            this.fLocalFileListView.ContentProvider = new FileListViewContentProvider(LocalDisk.DeviceDisk.Root);

            // Input and Root are the same list objects kept in fields. Later handlers compare
            // Input with these lists by reference to decide whether a view needs a refresh.
            this.fFileListView.Input = this.FileListView.Root = this.fAllDisks;
            this.fLocalFileListView.Input = this.LocalFileListView.Root = LocalDisk.DeviceDisk.Root;
            this.fRemoteFileListView.Input = this.RemoteFileListView.Root = this.fRemoteDisks;

            this.fVirtualListView = new VirtualFolderListView(this);
            this.fVirtualListView.ContentProvider = new VirtualFolderViewContentProvider();

            // One cache object is made here and reused for every upload through Reset in
            // DoUploadFile.
            this.fLocalFileCache = new LocalFileCache(this);

            // When offline, the root listing is requested later by CommunicatorStatusChanged on
            // ONLINE.
            if (MoApp.INST.Communicator.IsOnline)
            {
                RequestListRoot(false);
            }

            // Add event handler to IContactComponent.DesktopClientStatusChanged
            this.fEmailComponent = MoApp.INST.ComponentManager.GetComponent("EMAIL") as IEmailComponent;
            // The cast yields null when the component is missing or has another type. Desktop
            // online and offline changes are then not followed.
            this.fContactComponent = MoApp.INST.ComponentManager.GetComponent("CONTACT") as IContactComponent; 
            if (this.fContactComponent != null)
            {
                this.fContactComponent.DesktopClientStatusChanged += new DesktopClientStatusChangedHandler(OnDesktopClientStatusChanged);
            }

            // Add event handler to process to refresh UI after a file is uploaded
            this.UploadFinishedEvent += new UploadFinishedHandler(OnUploadFinished);

            // init the variables
            this.bNeedRefreshRemoteFileView = false;

            // Packets and status changes start arriving only after this point, once all fields
            // used by the handlers are set.
            MoApp.INST.Communicator.RegisterProcessor(this);
            MoApp.INST.Communicator.RegisterStatusListener(this);
            ChangeStatus(ComponentStatus.NORMAL);
        }

        public void Finalize()
        {
        }

        public void OpenMainView()
        {
            this.FileListView.Show();
        }

        public void OpenViewForEntry(IComponentPreviewEntry entry)
        {
            this.OpenMainView();
        }

        /// <summary>
        /// Passes this component to each subscriber. It does nothing when none are attached.
        /// </summary>
        internal void OnPreviewChanged()
        {
            if (this.fPreviewChanged != null) this.fPreviewChanged(this);
        }

        /// <summary>
        /// An unchanged status returns early, so subscribers see no repeat preview events.
        /// </summary>
        private void ChangeStatus(ComponentStatus status)
        {
            if (this.fStatus == status)
                return;

            this.fStatus = status;
            this.OnPreviewChanged();
        }

        public void OpenFileListView()
        {
            this.FileListView.Show();
        }

        public void OpenRemoteFileListView()
        {
            this.RemoteFileListView.Show();
        }

        public void OpenLocalFileListView()
        {
            LocalFileListView.Show();
        }

        internal DiskList AllDisks
        {
            get { return this.fAllDisks; }
        }

        internal DiskList LocalDisks { get { return this.fLocalDisks; } }

        internal DiskList RemoteDisks { get { return this.fRemoteDisks; } }

        /// <summary>
        /// Returns an empty string until Load has created the main view, so PopulatePreview shows
        /// the disks entry then.
        /// </summary>
        private string CurPath
        {
            get 
            {
                if (this.fFileListView == null)
                    return "";
                return this.fFileListView.CurPath;
            }
        }

        /// <summary>
        /// Null disks, and disks fAllDisks already contains, are skipped. New ones go into both
        /// lists under one lock, so the two lists stay in step.
        /// </summary>
        private void AddRemoteDisk(RemoteDisk disk)
        {
            if (disk == null)
                return;
            lock (this.fAllDisks.SyncRoot)
            {
                if (!this.fAllDisks.Contains(disk))
                {
                    this.fAllDisks.Add(disk);
                    this.fRemoteDisks.Add(disk);
                }
            }
        }

        /// <summary>
        /// After each RemoveAt, i is decremented so the entry that shifted into slot i is checked
        /// next. For [device, r1, r2], removing r1 at i=1 moves r2 to slot 1, and i-- followed by
        /// i++ checks slot 1 again. fRemoteDisks is then emptied whole.
        /// </summary>
        internal void RemoveRemoteDisks()
        {
            lock (this.fAllDisks.SyncRoot)
            {
                for (int i=0; i<this.fAllDisks.Count; i++)
                {
                    if (this.fAllDisks[i].IsRemote == true)
                    {
                        this.fAllDisks.RemoveAt(i);
                        i--;
                    }
                }
                this.fRemoteDisks.Clear();
            }
        }

        /// <summary>
        /// Removes only disks marked IsMospace from fAllDisks, but empties fRemoteDisks whatever
        /// kind of disks it held.
        /// </summary>
        internal void RemoveMoDisks()
        {
            lock (this.fAllDisks.SyncRoot)
            {
                for (int i = 0; i < this.fAllDisks.Count; i++)
                {
                    if (this.fAllDisks[i].IsMospace == true)
                    {
                        this.fAllDisks.RemoveAt(i);
                        i--;
                    }
                }
                this.fRemoteDisks.Clear();
            }
        }

        /// <summary>
        /// Unlike the other removal methods, this one filters both lists separately, so non-desktop
        /// remote disks stay in fRemoteDisks.
        /// </summary>
        internal void RemoveDestktopDisks()
        {
            lock (this.fAllDisks.SyncRoot)
            {
                for (int i = 0; i < this.fAllDisks.Count; i++)
                {
                    if (this.fAllDisks[i].IsDesktop == true)
                    {
                        this.fAllDisks.RemoveAt(i);
                        i--;
                    }
                }
                for (int i = 0; i < this.fRemoteDisks.Count; i++)
                {
                    if (this.fRemoteDisks[i].IsDesktop == true)
                    {
                        this.fRemoteDisks.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Treats any entry beyond one as remote, because Load puts the device disk into fAllDisks
        /// first.
        /// </summary>
        private bool HasRemoteDisk { get { return (this.fAllDisks.Count > 1); } }

        #region ICommunicatorStatusListener Members

        /// <summary>
        /// Only ONLINE acts. Root listings are requested only when no remote disk is known yet, so
        /// a reconnect with disks already listed sends nothing. Other statuses leave the listed
        /// disks in place.
        /// </summary>
        public void CommunicatorStatusChanged(ICommunicator communicator, CommunicatorStatus status)
        {
            switch (status)
            {
                case CommunicatorStatus.TO_AUTHENTICATE:
                    break;
                case CommunicatorStatus.CONNECTING:
                    break;
                case CommunicatorStatus.NETWORK_NOT_AVAILABLE:
                    break;
                case CommunicatorStatus.OFFLINE:
                    break;
                case CommunicatorStatus.ONLINE:
                    {
                        if (!this.HasRemoteDisk)
                            RequestListRoot(false);
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// The same "ls -root" goes to the mobile peer and the desktop peer. With a progress box,
        /// the box is passed as the reply parameter of both requests, and the first root reply to
        /// arrive closes it in OnMoListRootRecved.
        /// </summary>
        internal void RequestListRoot(bool showProgressBox)
        {
            if (showProgressBox)
            {
                SmartMsgBox dlg = SmartProgressMsgBox.Progress(StringResources.INSTANCE.Get("LOADING_REMOTE_SPACES"));
                SendRequest(new FilesPacket("ls -root"), dlg, dlg);
                SendDesktopRequest(new FilesPacket("ls -root"), dlg, dlg);                
            }
            else
            {
                SendRequest(new FilesPacket("ls -root"));
                SendDesktopRequest(new FilesPacket("ls -root")); 
            }
            
        }

        /// <summary>
        /// Entries that are not directories are ignored. In silent mode no box is created and null
        /// is passed. DesktopFile directories go to the desktop peer, all others to the mobile
        /// peer.
        /// </summary>
        internal void RequestListDir(RemoteFile dir, bool bSilentMode)
        {
            if (dir.IsDir == false) return;
            SmartMsgBox dlg = null;
            if (bSilentMode == false)
            {
                dlg = SmartProgressMsgBox.Progress(StringResources.INSTANCE.Get("OPENING") + " " + dir.Name);
            }
            if (dir is DesktopFile)
                SendDesktopRequest(new FilesPacket("ls", dir), dlg, dlg); 
            else
                SendRequest(new FilesPacket("ls", dir), dlg, dlg);
        }


        private void RequestListDesktopRoot()
        {
            SendDesktopRequest(new FilesPacket("ls -root"));
        }

        /// <summary>
        /// Asks the mobile peer to delete the file by its ID. Used to discard a remote file after
        /// an upload fails or is cancelled.
        /// </summary>
        internal void RequestDelMoFile(MoFile file)
        {
            SendRequest(new FilesPacket("rm -rf", file));
        }

        /// <summary>
        /// Decodes the payload using the sender's device type and dispatches on the command text.
        /// Unknown commands are ignored. Any exception is logged and swallowed, so one bad packet
        /// does not escape this method.
        /// </summary>
        protected override void DoProcessPacket(IPacket p2pPacket, string msgID)
        {
            try
            {
                FilesPacket packet = FilesPacket.FromByte(p2pPacket.Payload, p2pPacket.DeviceType);

                switch (packet.Command)
                {
                    case "append":
                        OnAppendRecved(packet, msgID);
                        break;
                    case "touch -createParentAtRoot":
                        OnTouchWithParentRecved(packet, msgID);
                        break;
                    case "get -c":
                        OnGetCRecved(packet, msgID);
                        break;
                    case "getPartial":
                        OnGetPartialRecved(packet, msgID);
                        break;
                    case "ls":
                        {
                            // Listing replies are routed by sender type, although the desktop
                            // handlers below delegate to the mobile ones.
                            if (p2pPacket.DeviceType == Net.DeviceType.MOBILE)
                                OnMoListRecved(packet, msgID);
                            else
                                OnDesktopListRecved(packet, msgID);
                            break;
                        }
                    case "ls -root":
                        {
                            if (p2pPacket.DeviceType == Net.DeviceType.MOBILE)
                                OnMoListRootRecved(packet, msgID);
                            else
                                OnDesktopListRootRecved(packet, msgID);
                            break;
                        }
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                if (Logger.IsErrorEnabled)
                    Logger.Error("Error while processing filePacket ", e); 
            }
        }

        /// <summary>
        /// Returns null for a directory, while another download runs, on cancel, or on exception.
        /// Otherwise it blocks the calling thread until reply handlers on other threads complete
        /// the cache, then returns the cache's local file.
        /// </summary>
        internal FileInfo DownloadFile(RemoteFile file, DownloadType type)
        {
            try
            {
                if (file.IsDir)
                {
                    if (Logger.IsDebugEnabled)
                        Logger.Debug("The given file is a dir");
                    return null;
                }

                if (fIsDownloading) 
                {
                    if (Logger.IsDebugEnabled) 
                        Logger.Debug("Downloading");
                    return null;
                }
                fIsDownloading = true;
                // The download type decides which reply the cache accepts: PREVIEW_FULL takes "get
                // -c" data and ORIGINAL_PARTIAL takes "getPartial" chunks.
                fRemoteFileCache = new RemoteFileCache(this, file, type);

                fMsgBoxDownloading = SmartProgressMsgBox.Progress(StringResources.INSTANCE.Get("DOWNLOADING") + " " + file.Name, fRemoteFileCache);

                if (file is MoFile)
                     SendRequest(fRemoteFileCache.GetDownloadRequest(), fMsgBoxDownloading);
                else if (file is DesktopFile)
                    SendDesktopRequest(fRemoteFileCache.GetDownloadRequest(), fMsgBoxDownloading);
                // Checks twice a second. A reply that completes the cache 1.2 s after the request
                // is noticed at the 1.5 s check. The loop also ends as soon as the progress box is
                // no longer shown.
                while (!fRemoteFileCache.IsFinished && fMsgBoxDownloading.IsShown)
                {
                    System.Threading.Thread.Sleep(500);
                }
                // The flag is cleared before the result is inspected, so the next download may
                // start even when this one was cut short.
                fIsDownloading = false;
                fMsgBoxDownloading.Close();
                fMsgBoxDownloading = null;

                // When the loop ended because the box closed, IsFinished is false and the caller
                // gets null.
                if (fRemoteFileCache.IsFinished)
                {
                    FileInfo f = fRemoteFileCache.LocalCache;
                    fRemoteFileCache = null;
                    return f;
                }
                else 
                {
                    fRemoteFileCache = null;
                    return null;

                }
            }
            catch (Exception e)
            {
                if (Logger.IsErrorEnabled)
                    Logger.Error("Download file error", e);
                fIsDownloading = false;
                return null;
            }
        }


        /// <summary>
        /// Acts only while a PREVIEW_FULL download is running. Content[0] holds the status and
        /// Content[1] the file bytes. A non-OK status closes the progress box, which makes
        /// DownloadFile return null.
        /// </summary>
        private void OnGetCRecved(FilesPacket packet, string msgID)
        {
            if (!fIsDownloading || fRemoteFileCache == null || fRemoteFileCache.DownType != DownloadType.PREVIEW_FULL) return;
            FileCommandStatus status = (FileCommandStatus)packet.Content[0];
            if (status == FileCommandStatus.OK)
            {
                try
                {
                    fRemoteFileCache.AppendFull((byte[])packet.Content[1]);
                }
                catch (System.IO.IOException)
                {
                    (Brinora.Telvonex.Smartui.SmartMsgBox.Error(StringResources.INSTANCE.Get("DOWNLOAD_ERROR"))).Show();
                }
            }
            else
            {
                if (fMsgBoxDownloading != null)
                    fMsgBoxDownloading.Close();
                Brinora.Telvonex.Smartui.SmartMsgBox.Error(StringResources.INSTANCE.Get("ERR_FILE_IS_NOT_SUPPORT_TO_DOWNLOAD")).Show();
            }
        }

        /// <summary>
        /// Acts only for ORIGINAL_PARTIAL downloads. Each OK chunk is appended and, if the cache is
        /// not finished, the next request is sent to the same peer type. The download thus moves
        /// one request per reply until IsFinished ends the polling loop.
        /// </summary>
        private void OnGetPartialRecved(FilesPacket packet, string msgID)
        {
            if (!fIsDownloading || fRemoteFileCache == null || fRemoteFileCache.DownType != DownloadType.ORIGINAL_PARTIAL) return;
            FileCommandStatus status = (FileCommandStatus)packet.Content[0];
            if (status == FileCommandStatus.OK)
            {
                try
                {
                    fRemoteFileCache.AppendPartial((byte[])packet.Content[1]);
                    if (!fRemoteFileCache.IsFinished)
                    {
                        if (fRemoteFileCache.RemoteFile is MoFile)
                            SendRequest(fRemoteFileCache.GetDownloadRequest());
                        else if (fRemoteFileCache.RemoteFile is DesktopFile)
                            SendDesktopRequest(fRemoteFileCache.GetDownloadRequest());
                    }
                }
                catch (System.IO.IOException)
                {
                    (Brinora.Telvonex.Smartui.SmartMsgBox.Error(StringResources.INSTANCE.Get("DOWNLOAD_ERROR"))).Show();
                }
            }
            else
            {
                if (fMsgBoxDownloading != null)
                    fMsgBoxDownloading.Close();

                Brinora.Telvonex.Smartui.SmartMsgBox.Error(StringResources.INSTANCE.Get("ERR_FILE_IS_NOT_SUPPORT_TO_DOWNLOAD")).Show();
            }
        }

        /// <summary>
        /// Desktop root replies use the same handling as mobile ones.
        /// </summary>
        private void OnDesktopListRootRecved(FilesPacket packet, string msgID)
        {
            this.OnMoListRootRecved(packet, msgID);
        }

        /// <summary>
        /// Desktop directory replies use the same handling as mobile ones.
        /// </summary>
        private void OnDesktopListRecved(FilesPacket packet, string msgID)
        {
            this.OnMoListRecved(packet, msgID);
        }

        /// <summary>
        /// The reply goes into the current directory of whichever view is visible, the main view
        /// first. Children are added without clearing. Views whose Input is that directory are
        /// refreshed, and a progress box passed as the reply parameter is closed.
        /// </summary>
        private void OnMoListRecved(FilesPacket packet, string msgID)
        {
            bool bRemoteFileView = false;
            if (this.fFileListView == null && this.fRemoteFileListView == null) return;
            RemoteFile root = null;
            if (this.fFileListView.Visible)
                root = this.fFileListView.CurDir as RemoteFile;
            else if (this.fRemoteFileListView.Visible)
            {
                root = this.fRemoteFileListView.CurDir as RemoteFile;
                bRemoteFileView = true;
            }
            
            if (root != null && root.IsDir)
            {
                foreach (RemoteFile file in packet.Content)
                {
                    root.AddChildFile(file);
                }
            }
            if (this.FileListView.Input == root)
                this.FileListView.Refresh();
            if (this.RemoteFileListView.Input == root)
                this.RemoteFileListView.Refresh();
            Object param = GetReplyParam(msgID);
            SmartMsgBox msgBox = param as SmartMsgBox;
            if (msgBox != null)
                msgBox.Close();
            // After an upload, when the remote view was not the one filled above, its current
            // directory is cleared and refilled from this reply. The flag is then reset, so only
            // one reply is applied this way.
            if (this.bNeedRefreshRemoteFileView == true && this.fRemoteFileListView != null && bRemoteFileView == false)
            {
                root = this.fRemoteFileListView.CurDir as RemoteFile;
                if (root != null && root.IsDir)
                {
                    root.ClearFiles();
                    foreach (RemoteFile file in packet.Content)
                    {
                        root.AddChildFile(file);
                    }
                }
                this.RemoteFileListView.Refresh();
                this.bNeedRefreshRemoteFileView = false;
            }
        }

        /// <summary>
        /// Each listed disk is added, with duplicates skipped by AddRemoteDisk. A waiting progress
        /// box is closed, and only views still showing the disk lists are refreshed.
        /// </summary>
        private void OnMoListRootRecved(FilesPacket packet, string msgID)
        {
            foreach (RemoteDisk disk in packet.Content)
            {
                this.AddRemoteDisk(disk);
            }

            Object param = GetReplyParam(msgID);
            if (param != null)
            {
                if(param is SmartMsgBox)
                {
                    ((SmartMsgBox)param).Close();
                }
            }

            if (this.FileListView.Input == this.AllDisks)
                this.FileListView.Refresh();
            if (this.RemoteFileListView.Input == this.RemoteDisks)
                this.RemoteFileListView.Refresh();
        }

        /// <summary>
        /// Upload state shared by DoUploadFile, the reply handlers and UploadFileTask threads.
        /// RemoteFileID is filled from the touch reply.
        /// </summary>
        private LocalFileCache fLocalFileCache;

        private SmartMsgBox fMsgBoxUploading;

        /// <summary>
        /// Set by cancel, by completion or by a read failure. The handlers check it before starting
        /// another chunk.
        /// </summary>
        private bool bStopUploading;

        /// <summary>
        /// Set by OnUploadFinished and cleared by OnMoListRecved once the refreshed listing has
        /// been applied.
        /// </summary>
        private bool bNeedRefreshRemoteFileView;

        /// <summary>
        /// Content[1] is the ID of the newly created remote file. Unless the user has already
        /// cancelled, the first chunk is sent on a new thread. A failed touch closes the progress
        /// box and shows an error.
        /// </summary>
        private void OnTouchWithParentRecved(FilesPacket packet, string msgID)
        {
            FileCommandStatus status = (FileCommandStatus)packet.Content[0];
            if (status == FileCommandStatus.OK)
            {
                try
                {
                    fLocalFileCache.RemoteFileID = (string)packet.Content[1];
                    if(!bStopUploading)
                        new UploadFileTask(this, fLocalFileCache).Start();
                }
                catch (System.Exception e)
                {
                    if (Logger.IsErrorEnabled)
                        Logger.Error("Error OnTouchWithParentRecved", e);
                }
            }
            else 
            {
                if (fMsgBoxUploading != null)
                {
                    fMsgBoxUploading.Close();
                    this.fMsgBoxUploading = null;
                }
                (Brinora.Telvonex.Smartui.SmartMsgBox.Error(StringResources.INSTANCE.Get("UPLOAD_ERROR"))).Show();
            }
        }

        /// <summary>
        /// Each OK reply either starts the next chunk on a new thread or, once the cache is
        /// finished, closes the box and raises the finish event. A failed reply closes the box,
        /// deletes the partly uploaded remote file and shows an error.
        /// </summary>
        private void OnAppendRecved(FilesPacket packet, string msgID)
        {
            FileCommandStatus status = (FileCommandStatus)packet.Content[0];
            if (status == FileCommandStatus.OK)
            {
                try
                {
                    // When the cache is not ready, the reply is dropped and no further chunk is
                    // sent.
                    if (!fLocalFileCache.IsReady())
                        return;
                    if (!fLocalFileCache.IsFinished && !bStopUploading)
                    {
                        new UploadFileTask(this, fLocalFileCache).Start();
                    }
                    else if (this.fMsgBoxUploading != null)
                    {
                        this.fMsgBoxUploading.Close();
                        this.fMsgBoxUploading = null;
                        // The event fires only when the user has not cancelled. Setting the stop
                        // flag afterwards, together with the box now being null, makes later
                        // replies do nothing. The file length is cast to int for the handler.
                        if (!bStopUploading)
                            this.fUploadFinished(fLocalFileCache.RemoteFileID, fLocalFileCache.LocalFile.Name, (int)fLocalFileCache.LocalFile.Length, fLocalFileCache.RemoteParentFileID);
                        bStopUploading = true;
                    }
                }
                catch (System.Exception e)
                {
                    if (Logger.IsErrorEnabled)
                        Logger.Error("Error OnAppendRecved", e);
                }
            }
            else
            {
                if (this.fMsgBoxUploading != null)
                {
                    this.fMsgBoxUploading.Close();
                    
                    this.fMsgBoxUploading = null;
                }
                this.RequestDelMoFile(new MoFile(null, false, false, false, 0, 0, this.fLocalFileCache.RemoteFileID, "", null));
                (Brinora.Telvonex.Smartui.SmartMsgBox.Error(StringResources.INSTANCE.Get("UPLOAD_ERROR"))).Show();
            }
        }

        /// <summary>
        /// Gives the base processor this class's logger.
        /// </summary>
        protected override ILog ChildLogger { get { return Logger; } }
        #endregion

        public override RouteInfo[] GetPacketsRouteInfo()
        {
            return Constants.PACKETS_ROUTE_INFO;
        }

        public void SelectFile(FileSelectedHandler onSelectedCallback)
        {
            this.FileListView.ShowWithSelectCallback(onSelectedCallback);
        }

        public void SelectRemoteFile(FileSelectedHandler onSelectedCallback)
        {
            this.RemoteFileListView.ShowWithSelectCallback(onSelectedCallback);
        }

        /// <summary>
        /// Folder selection reuses the remote view's ShowWithSelectCallback with a folder handler.
        /// </summary>
        public void SelectRemoteFolder(FolderSelectedHandler onSelectedCallback)
        {
            this.RemoteFileListView.ShowWithSelectCallback(onSelectedCallback);
        }

        public void SelectLocalFile(FileSelectedHandler onSelectedCallback)
        {
            LocalFileListView.ShowWithSelectCallback(onSelectedCallback);
        }

        public void SelectLocalFolder(FolderSelectedHandler onSelectedCallback)
        {
            LocalFileListView.ShowWithSelectCallback(onSelectedCallback);
        }

        /// <summary>
        /// Builds placeholder file objects from three parallel lists and stops at the shortest: 3
        /// IDs, 2 names and 3 sizes give 2 files. Sizes must be boxed ints, or the cast throws.
        /// Types other than MOSPACE and DESKTOP add nothing, and the view then shows an empty list.
        /// </summary>
        public void OpenVirtualFolder(string folderName, FolderSelectedType type, ArrayList fileIDs, ArrayList fileNames, ArrayList fileSizes)
        {
            FileList fileList = new FileList(fileIDs.Count);
            for (int i = 0; i < fileIDs.Count && i < fileNames.Count && i < fileSizes.Count; i++)
            {
                string fileID = (string)fileIDs[i];
                string fileName = (string)fileNames[i];
                int fileSize = (int) fileSizes[i];
                if (type == FolderSelectedType.MOSPACE)
                    fileList.Add(new MoFile(fileName, false, false, false, fileSize, 0, fileID, null, null));
                else if (type == FolderSelectedType.DESKTOP)
                    fileList.Add(new DesktopFile(fileID, fileName, false, false, fileSize, 0, (DesktopFile)null, (DesktopDisk)null));
            }

            this.VirtualFolderView.Input = fileList;
            this.VirtualFolderView.Title = folderName;
            this.VirtualFolderView.Show();
        }

        /// <summary>
        /// fileID is used as the local path for the FileInfo. Only MOSPACE targets are uploaded: a
        /// touch request carrying the current user ID, the parent name and the file name asks the
        /// mobile peer to create the file, and the reply continues in OnTouchWithParentRecved. When
        /// offline, only the online-only dialog is shown.
        /// </summary>
        public void DoUploadFile(string fileID, string fileName, int fileSize, string remoteParentName, string remoteParentID, FolderSelectedType remoteParentFolderType)
        {
            // Initialized client application cache
            this.fLocalFileCache.Reset();
            this.fLocalFileCache.SetLocalFileInfo(new System.IO.FileInfo(fileID));
            this.fLocalFileCache.RemoteParentFileID = remoteParentID;

            if (this.fLocalFileCache != null)
            {
                if (MoApp.INST.Communicator.IsOnline)
                {

                    if (remoteParentFolderType == FolderSelectedType.MOSPACE)
                    {
                        this.fMsgBoxUploading = SmartProgressMsgBox.Progress(StringResources.INSTANCE.Get("UPLOADING") + " " + fileName, fLocalFileCache);
                        // Pressing cancel on the progress box reaches OnUploadingMsgBoxGotResult,
                        // which stops further chunks.
                        this.fMsgBoxUploading.GotResult += new SmartMsgBoxEventHandler(OnUploadingMsgBoxGotResult);

                        // Cleared before the request, so a stop flag left over from the previous
                        // upload does not block this one.
                        this.bStopUploading = false;
                        SendRequest(new FilesPacket("touch -createParentAtRoot", 
                            Core.MoApp.INST.CurUserID, 
                            remoteParentName, 
                            this.fLocalFileCache.LocalFile.Name), 
                            fMsgBoxUploading);
                    }
                    else
                    {
                        SmartMsgBox.Info(StringResources.INSTANCE.Get("UPLOADING_FILE_FROM_MOBILE_DEVICE_TO_DESKTOP_HAS_NOT_BEEN_SUPPORTED_YET")).Show();
                    }
                }
                else
                {
                    Core.MoApp.INST.PopOnlineOnlyFeatureDlg();
                }
            }
        }

        /// <summary>
        /// Builds a directory placeholder with the parent's ID and asks for its listing silently.
        /// The flag makes OnMoListRecved apply that reply to the remote view.
        /// </summary>
        private void OnUploadFinished(string fileID, string fileName, int fileSize, string parentFileID)
        {
            // Set Flags
            this.bNeedRefreshRemoteFileView = true;

            // Refresh the UI
            this.RequestListDir(new MoFile("", true, false, false, 0, 0, parentFileID, "", null), true);
        }

        /// <summary>
        /// Only CANCEL acts: it stops further chunks and asks the peer to delete the remote file by
        /// the ID received so far.
        /// </summary>
        private void OnUploadingMsgBoxGotResult(SmartMsgBox msgBox)
        {
            if (msgBox.Result == SmartMsgBoxStyle.CANCEL)
            {
                this.bStopUploading = true;
                this.RequestDelMoFile(new MoFile(null, false, false, false, 0, 0, this.fLocalFileCache.RemoteFileID, "", null));
            }
        }

        /// <summary>
        /// Runs on an UploadFileTask thread and sends one chunk. If building the request throws, as
        /// when the local file cannot be read, the upload is stopped, its box closed, an error
        /// shown and the remote file deleted.
        /// </summary>
        internal void UploadFile(LocalFileCache fFileToUpload)
        {
            try 
            {
                if (!fFileToUpload.IsReady()) return;
                SendRequest(fFileToUpload.GetUploadRequest(), fMsgBoxUploading);
            }
            catch (System.Exception) 
            {
                if (Logger.IsDebugEnabled)
                    Logger.Debug("UploadFile");
                this.bStopUploading = true;
                if (fMsgBoxUploading != null)
                {
                    this.fMsgBoxUploading.Close();
                    this.fMsgBoxUploading = null;
                }

                Brinora.Telvonex.Smartui.SmartMsgBox.Error(StringResources.INSTANCE.Get("THIS_FILE_IS_A_SYSTEM_FILE_SO_IT_CAN_NOT_BE_READ")).Show();
                this.bStopUploading = true;
                this.RequestDelMoFile(new MoFile(null, false, false, false, 0, 0, this.fLocalFileCache.RemoteFileID, "", null));
            }
        }

        #region The Thread to upload the files

        /// <summary>
        /// Starts a new thread for each chunk, so sending never blocks the packet handler that
        /// triggered it.
        /// </summary>
        class UploadFileTask
        {
            private LocalFileCache fFileToUpload;
            private Component fComponent;

            public UploadFileTask(Component component, LocalFileCache fileToPreview)
            {
                fComponent = component;
                fFileToUpload = fileToPreview;
            }

            public void Start()
            {
                (new Thread(new ThreadStart(this.ThreadFunc))).Start();
            }

            private void ThreadFunc()
            {
                fComponent.UploadFile(fFileToUpload);
            }
        }

        #endregion

        #region Desktop onlie/offline for desktop disk


        /// <summary>
        /// When the desktop client comes online, its roots are requested. When it goes offline, its
        /// disks are removed from both lists and views still showing those lists are refreshed.
        /// </summary>
        private void OnDesktopClientStatusChanged(bool isOnline)
        {
            if (isOnline == true)
                this.RequestListDesktopRoot();
            else
            {
                this.RemoveDestktopDisks();

                if (this.FileListView.Input == this.fAllDisks)
                    this.FileListView.Refresh();
                if (this.RemoteFileListView.Input == this.fRemoteDisks)
                    this.RemoteFileListView.Refresh();
            }
        }

        #endregion
    }
}
