using System;
using System.Collections;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Files {
    
    public class FileListView : BaseFileListView {
        public override Object Input {
            get => base.Input;
            set {
                if (base.Input == value) return;
                
                base.Input = value;
                if (value is RemoteFile) {
                    Title = ((RemoteFile)value).Name;
                } else {
                    if (value is DiskList) Title = StringResources.INSTANCE.Get("DISKS");
                    else if (value is LocalFile) Title = ((LocalFile)value).Name;
                    else Title = "";
                }
                fComponent.OnPreviewChanged();
            }
        }

        SmartCommand fCmdSendByMail;

        public FileListView(Component component)
            : base(component) {
            fCmdSendByMail = new SmartCommand(StringResources.INSTANCE.Get("SEND_BY_EMAIL"));
            fCmdSendByMail.Listener = this;
        }

        protected override void ContributeMenuCmd(ArrayList cmds) {
            if (SelectedEntry is RemoteFile && fComponent.EmailComponent != null && !InSelectMode && !((RemoteFile)SelectedEntry).IsDir)
                cmds.Add(fCmdSendByMail);

            base.ContributeMenuCmd(cmds);
        }

        public override void CommandFired(SmartCommand command, SmartCommandEventArgs e) {
            base.CommandFired(command, e);

            if (e.Handled) return;

            if (command == fCmdSendByMail) {
                OnSendByEmailFired();
                e.Handled = true;
            }
        }

        

        void OnSendByEmailFired() {
            var file = SelectedEntry as RemoteFile;
            if (fComponent.EmailComponent != null && file != null) fComponent.EmailComponent.ComposeForAttachment(file.UID, file.Name, file.Size);
        }




        protected override bool CanDeleteEntry => !(Input is DiskList) && !(Input is DesktopFile);


        protected override void OnDeleteFired() {
            if (!(Input is AbstractFile)) return;

            ArrayList files;
            int i;
            if (Input is LocalFile) {
                files = CheckedEntries;
                for (i = 0; i < files.Count; i++) {
                    var file = files[i] as LocalFile;
                    if (file != null) {
                        file.Delete();
                    }
                }
                Refresh();

            } else if (Input is MoFile) {

                if (MoApp.INST.Communicator.IsOnline) {
                    var curFile = Input as MoFile;
                    files = CheckedEntries;
                    for (i = 0; i < files.Count; i++) {
                        var file = files[i] as MoFile;
                        if (file != null) {
                            fComponent.RequestDelMoFile(file);
                            curFile.RemoveChildFile(file);
                        }
                    }
                    Refresh();
                } else {
                    MoApp.INST.PopOnlineOnlyFeatureDlg();
                }
            }
        }

        protected override bool CanRefreshEntries => true;


        protected override void OnRefreshFired() {
            if (Input == fComponent.AllDisks) {
                if (MoApp.INST.Communicator.IsOnline) {
                    fComponent.RemoveRemoteDisks();
                    Refresh();

                    if (MoApp.INST.Communicator.IsOnline) {
                        fComponent.RequestListRoot(true);
                    } else Refresh();

                } else {
                    MoApp.INST.PopOnlineOnlyFeatureDlg();
                }

            } else if (Input is RemoteFile) {

                if (MoApp.INST.Communicator.IsOnline) {
                    var file = Input as RemoteFile;
                    if (file.IsDir) {
                        file.ClearFiles();
                        Refresh();
                        fComponent.RequestListDir(file, false);
                    }
                } else {
                    MoApp.INST.PopOnlineOnlyFeatureDlg();
                }

            } else if (Input is LocalFile) {
                Refresh();
            }


        }

    }

}
