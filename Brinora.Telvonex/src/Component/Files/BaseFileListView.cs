using System;
using System.Collections;

using Brinora.Telvonex.Component._Interfaces;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Logging;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Files {
    public class BaseFileListView : BaseSmartListView {

        static readonly ILog Logger = LogManager.GetLogger(typeof (BaseFileListView));

        protected Component fComponent;

        #region manage input

        override public Object Input {
            get => base.Input;
            set {
                if (base.Input == value) return;
                
                base.Input = value;
                if (value is AbstractFile) {
                    fCurDir = (AbstractFile)value;
                } else {
                    fCurDir = null;
                }
                UpdateMenu();
            }
        }

        AbstractFile fCurDir;

        public override string Title {
            get {
                
                if (fFileSelectedHandler != null) return StringResources.INSTANCE.Get("SELECT_A_FILE") + ": " + base.Title;
                else if (fFolderSelectedHandler != null) return StringResources.INSTANCE.Get("SELECT_A_FOLDER") + ": " + base.Title; 
                else return base.Title;
            }

            set => base.Title = value;
        }

        public Object Root {
            set => fRoot = value;
        }
        Object fRoot;

        protected internal string CurPath {
            get {
                if (fCurDir == null || fCurDir.OwnerDisk == null) return "";
                else return fCurDir.Path;
            }
        }
        #endregion
        #region achieve

        protected internal AbstractFile CurDir => fCurDir;

        protected internal AbstractDisk CurDisk => fCurDir.OwnerDisk;
        #endregion

        #region menu

        private FileSelectedHandler	fFileSelectedHandler;
        private FolderSelectedHandler	fFolderSelectedHandler;

        SmartCommand	fCmdSelectFile;
        SmartCommand	fCmdSelectFolder;
        SmartCommand	fCmdGotoRoot;
        SmartCommand	fCmdProperties;
        SmartCommand	fCmdUpload;
        SmartCommand	fCmdDownload;
        SmartCommand	fCmdPreview;

        public BaseFileListView(Component component) {
            fComponent = component;
            fCmdSelectFile = new SmartCommand(StringResources.INSTANCE.Get("SELECT"));
            fCmdSelectFile.Listener = this;

            fCmdSelectFolder = new SmartCommand(StringResources.INSTANCE.Get("SAVE_HERE"));
            fCmdSelectFolder.Listener = this;

            fCmdGotoRoot = new SmartCommand(StringResources.INSTANCE.Get("GOTO_ROOT"));
            fCmdGotoRoot.Listener = this;

            fCmdProperties = new SmartCommand(StringResources.INSTANCE.Get("PROPERTIES"));
            fCmdProperties.Listener = this;

            fCmdDownload = new SmartCommand(StringResources.INSTANCE.Get("DOWNLOAD"));
            fCmdDownload.Listener = this;

            fCmdUpload = new SmartCommand(StringResources.INSTANCE.Get("UPLOAD"));
            fCmdUpload.Listener = this;

            fCmdPreview = new SmartCommand(StringResources.INSTANCE.Get("PREVIEW"));
            fCmdPreview.Listener = this;

            Order = SmartListSortOrder.ASC;

        }

        protected internal override void OnShown() {
            base.OnShown();

            MoApp.INST.ComponentManager.AcitveComponent = fComponent;
        }

        public void ShowWithSelectCallback(FileSelectedHandler selectedHandler) {
            fFileSelectedHandler = selectedHandler;
            UpdateTitle();
            Show();
        }

        public void ShowWithSelectCallback(FolderSelectedHandler selectedHandler) {
            fFolderSelectedHandler = selectedHandler;
            UpdateTitle();
            Show();
        }

        protected override void ContributeMenuCmd(ArrayList cmds) {
            
            if (IsSelectingFile) cmds.Add(fCmdSelectFile);
            if (IsSelectingFolder) cmds.Add(fCmdSelectFolder);
            
            base.ContributeMenuCmd(cmds);
            
            if (SelectedEntry != AbstractFile.PARENT_DIR_IND) cmds.Add(fCmdProperties);

            if (SelectedEntry is RemoteFile) {
                var selectedFile = (RemoteFile)SelectedEntry;
                if (!selectedFile.IsDir) cmds.Add(fCmdDownload);
                if (selectedFile.Previewable) {
                    cmds.Add(fCmdPreview);
                } 
            }

            if (SelectedEntry is LocalFile) {
                var selectedFile = (LocalFile)SelectedEntry;
                if (!selectedFile.IsDir) cmds.Add(fCmdUpload);
            }

            if (fRoot != null && Input != fRoot) cmds.Add(fCmdGotoRoot);
            
        }

        public override void CommandFired(SmartCommand command, SmartCommandEventArgs e) {
            base.CommandFired(command, e);

            if (e.Handled) return;

            if (command == fCmdGotoRoot) {
                
                InDeleteMode = false;
                e.Handled = true;
                GotoRoot();
                
            } else if (command == fCmdSelectFile) {
                e.Handled = true;
                OnSelectFileFired();
            } else if (command == fCmdSelectFolder) {
                e.Handled = true;
                OnSelectFolderFired();
            } else if (command == fCmdDownload) {
                e.Handled = true;
                OnDownloadFired();
            } else if (command == fCmdPreview) {
                e.Handled = true;
                OnPreviewFired();
            } else if (command == fCmdProperties) {
                e.Handled = true;
                PopPropertiesDlg();
            } else if (command == fCmdUpload) {
                e.Handled = true;
                OnUploadFired();
            }

        }

        protected internal override void OnHidden() {
            base.OnHidden();

            if (fFileSelectedHandler != null || fFolderSelectedHandler != null) {
                fFileSelectedHandler = null;
                fFolderSelectedHandler = null;
                Update();
            }
        }

        protected override void OnItemClicked() {
            if (IsSelectingFile)
                OnSelectFileFired();
            else
                OnOpenFired();
        }

       

        protected override void OnSelectedEntryChanged(ISmartListEntry prevEntry) {
            base.OnSelectedEntryChanged(prevEntry);
            UpdateMenu();
        }
        

        protected override bool CanOpenEntry => true;
        

        void OnPreviewFired() {
            var file = SelectedEntry as RemoteFile;

            if (file != null && file.Previewable) {
                if (MoApp.INST.Communicator.IsOnline) {
                    new PreviewRemoteFileTask(fComponent, file).Start();
                } else {
                    MoApp.INST.PopOnlineOnlyFeatureDlg();
                }
            }
        }

        class PreviewRemoteFileTask {
            RemoteFile fFileToPreview;
            readonly Component fComponent;

            public PreviewRemoteFileTask(Component component, RemoteFile fileToPreview) {
                this.fComponent = component;
                fFileToPreview = fileToPreview;
            }

            public void Start() {
                new System.Threading.Thread(ThreadFunc).Start();
            }

            void ThreadFunc() {
                var downloadedFile = fComponent.DownloadFile(fFileToPreview, DownloadType.PREVIEW_FULL);
                if (downloadedFile != null) {
                    if (!Utils.OpenFile(downloadedFile.FullName))
                        SmartMsgBox.Error(StringResources.INSTANCE.Get("CANNOT_OPEN_FILE")).Show();
                }
            }
        }


        class OpenRemoteFileTask {
            RemoteFile fFileToOpen;
            readonly Component fComponent;

            public OpenRemoteFileTask(Component component, RemoteFile fileToOpen) {
                this.fComponent = component;
                fFileToOpen = fileToOpen;
            }

            public void Start() {
                new System.Threading.Thread(ThreadFunc).Start();
            }

            void ThreadFunc() {
                var downloadedFile = fComponent.DownloadFile(fFileToOpen, DownloadType.ORIGINAL_PARTIAL);
                if (downloadedFile != null) {
                    if (!Utils.OpenFile(downloadedFile.FullName))
                        SmartMsgBox.Error(StringResources.INSTANCE.Get("CANNOT_OPEN_FILE")).Show();
                }
            }
        }


        protected override void OnOpenFired() {
            try {
                var entry = SelectedEntry;
                if (entry is AbstractFile) {
                    var file = entry as AbstractFile;
                    
                    if (file == AbstractFile.PARENT_DIR_IND) {
                        
                        if (Input is DiskList) {
                            GotoRoot();
                            return;
                        }

                        var curFile = (AbstractFile)Input;
                        
                        if (curFile.ParentDir != null) {
                            Input = curFile.ParentDir;
                        } else {
                            GotoRoot();
                        }
                        
                    } else if (file is LocalFile) {
                        
                        if (file.IsDir) {
                            Input = file;
                        } else {
                            
                            if (!Utils.OpenFile(((LocalFile)file).FileSysInfo.FullName)) 
                                SmartMsgBox.Error(StringResources.INSTANCE.Get("CANNOT_OPEN_FILE")).Show();
                        }
                        
                    } else if (file is RemoteFile) {
                        
                        var selectedFile = file as RemoteFile;
                        
                        if (MoApp.INST.Communicator.IsOnline) {
                            if (file.IsDir) {
                                
                                Input = file;
                                if (selectedFile != null && selectedFile.Files.Count == 0)
                                    fComponent.RequestListDir(selectedFile, false);
                                
                            } else {
                                new OpenRemoteFileTask(fComponent, selectedFile).Start();
                            }
                        } else {
                            MoApp.INST.PopOnlineOnlyFeatureDlg();
                        }
                    }
                    
                } else if (entry is AbstractDisk) {
                    
                    if (entry is RemoteDisk) {
                        if (MoApp.INST.Communicator.IsOnline) {
                            Input = ((AbstractDisk)entry).Root;
                            RemoteFile file = Input as RemoteFile;
                            if (file != null && file.Files.Count == 0) fComponent.RequestListDir(file, false);
                        } else {
                            MoApp.INST.PopOnlineOnlyFeatureDlg();
                        }
                    } else {
                        Input = ((AbstractDisk)entry).Root;
                    }
                }
            } catch (Exception e) {
                if (Logger.IsErrorEnabled) Logger.Error("in OpenFired of File", e);
            }
        }

        protected bool InSelectMode => fFileSelectedHandler != null || fFolderSelectedHandler != null;


        bool IsSelectingFile =>
            fFileSelectedHandler != null && SelectedEntry is AbstractFile && !((AbstractFile)SelectedEntry).IsDir;


        bool IsSelectingFolder => fFolderSelectedHandler != null && Input is AbstractFile && ((AbstractFile)Input).IsDir;


        void OnDownloadFired() {
            fComponent.SelectLocalFolder(OnDownloadDestSelected);
        }

        bool OnDownloadDestSelected(string path, string name, FolderSelectedType folderType) {

            var selectedFile = SelectedEntry as RemoteFile;
            var destDir = new System.IO.DirectoryInfo(path);
            
            if (destDir.Exists) {
                if (selectedFile != null) new DownloadRemoteFileTask(fComponent, selectedFile, Utils.CreateNonDuplicateName(path, selectedFile.Name), destDir).Start();
                return true;
            }
            
            SmartMsgBox.Error(StringResources.INSTANCE.Get("FOLDER_NOT_EXSITS")).Show();
            return false;
        }

        class DownloadRemoteFileTask {
            RemoteFile fFileToDown;
            readonly Component fComponent;
            System.IO.DirectoryInfo fLocalDir;
            readonly string fDownloadedFileName;

            public DownloadRemoteFileTask(Component component, RemoteFile fileToDownload, string downloadedFileName, System.IO.DirectoryInfo localDir) {
                fDownloadedFileName = downloadedFileName;
                this.fComponent = component;
                fFileToDown = fileToDownload;
                this.fLocalDir = localDir;
            }

            public void Start() {
                new System.Threading.Thread(ThreadFunc).Start();
            }

            void ThreadFunc() {
                var downloadedFile = fComponent.DownloadFile(fFileToDown, DownloadType.ORIGINAL_PARTIAL);
                if (downloadedFile != null) {
                    try {
                        if (!fLocalDir.Exists) fLocalDir.Create();
                        downloadedFile.MoveTo(System.IO.Path.Combine(fLocalDir.FullName, fDownloadedFileName));
                        SmartMsgBox.Info(new System.Text.StringBuilder(fFileToDown.Name).Append(" ").Append(StringResources.INSTANCE.Get("SAVED_AS")).Append(" ").Append(System.IO.Path.Combine(fLocalDir.FullName, fDownloadedFileName)).ToString()).Show();
                    } catch (Exception e) {
                        SmartMsgBox.Error(StringResources.INSTANCE.Get("DOWNLOAD_ERROR") + e.Message).Show();
                    }
                }
            }
        }


        void OnUploadFired() {
            fComponent.SelectRemoteFolder(OnUploadDestSelected);
        }

        bool OnUploadDestSelected(string path, string name, FolderSelectedType folderType) {
            
            var file = SelectedEntry as AbstractFile;
            
            if (file != null && !file.IsDir) {
                if (file is LocalFile) {
                    var localPath = ((LocalFile)file).FileSysInfo.FullName;
                    fComponent.DoUploadFile(localPath, file.Name, file.Size, name, path, folderType);
                }
            }
            
            return true;
        }


        void OnSelectFileFired() {
            var selectedFile = SelectedEntry as AbstractFile;
            if (selectedFile != null && !selectedFile.IsDir && fFileSelectedHandler != null) {
                string uid;
                FileSelectedType type;
                if (selectedFile is RemoteFile) {
                    uid = ((RemoteFile)selectedFile).UID;
                    type = FileSelectedType.REMOTE;
                } else {
                    uid = ((LocalFile)selectedFile).FileSysInfo.FullName;
                    type = FileSelectedType.LOCAL;
                }
                if (fFileSelectedHandler(uid, selectedFile.Name, selectedFile.Size, type)) {
                    SwitchBack();
                    Update();
                }
            }
        }


        void OnSelectFolderFired() {
            var file = Input as AbstractFile;
            if (file != null && file.IsDir && fFolderSelectedHandler != null) {
                string uid;
                FolderSelectedType type;
                if (file is RemoteFile) {
                    uid = ((RemoteFile)file).UID;
                    if (file is MoFile)
                        type = FolderSelectedType.MOSPACE;
                    else
                        type = FolderSelectedType.DESKTOP;
                } else {
                    uid = ((LocalFile)file).FileSysInfo.FullName;
                    type = FolderSelectedType.LOCAL;
                }
                if (fFolderSelectedHandler(uid, file.Name, type)) {
                    SwitchBack();
                    Update();
                }
            }
        }

        protected internal void GotoRoot() {
            if (fRoot != null) Input = fRoot;
        }

        void PopPropertiesDlg() {
            var e = SelectedEntry;
            var b = new System.Text.StringBuilder();
            AbstractFile f;
            AbstractDisk d;

            if (e is AbstractFile) {
                f = SelectedEntry as AbstractFile;
                b.Append(StringResources.INSTANCE.Get("FILE_NAME")).Append(": ").Append(f.Name).Append("\r\n");
                if (!f.IsDir) b.Append(StringResources.INSTANCE.Get("FILE_SIZE")).Append(": ").Append(
                                   Util.SizeConverter.ByteCntToString(f.Size)).Append("\r\n");
                b.Append(StringResources.INSTANCE.Get("LAST_MODIFIED")).Append(": ").Append(
                    f.LastModified.ToLongDateString()).Append(" ").Append(
                    f.LastModified.ToShortTimeString()).Append("\r\n");
            } else if (e is AbstractDisk) {

                d = SelectedEntry as AbstractDisk;
                b.Append(StringResources.INSTANCE.Get("NAME")).Append(": ").Append(d.Name).Append("\r\n");
                b.Append(StringResources.INSTANCE.Get("OWNER")).Append(": ");
                
                if (d.IsLocal) {
                    b.Append(StringResources.INSTANCE.Get("YOURSELF"));   
                } else if (d.IsMospace) {
                    if (((MoDisk) d).OwnerID.Equals(MoApp.INST.CurUserID))
                        b.Append(StringResources.INSTANCE.Get("YOURSELF"));
                    else
                        b.Append(((MoDisk) d).OwnerName);
                }
                else {
                    b.Append(StringResources.INSTANCE.Get("YOURSELF"));
                }

                b.Append("\r\n");
            }
            new SmartMsgBox(StringResources.INSTANCE.Get("PROPERTIES"), b.ToString(),
                            SmartMsgBoxStyle.OK).Show();
        }

        #endregion
    }
}
