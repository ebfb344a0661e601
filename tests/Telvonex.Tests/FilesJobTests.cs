// The Files jobs from the start, through the Files component that Program.Main creates, against the stand-in
// server's file store (MoSpace) and the stand-in phone's folder.
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Brinora.Telvonex.Component._Interfaces;
using Brinora.Telvonex.Component.Files;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Smartui;
using Xunit;
using static Brinora.Telvonex.Tests.AppFixture;
using FilesComponent = Brinora.Telvonex.Component.Files.Component;

namespace Brinora.Telvonex.Tests
{
	public class FilesJobTests
	{
		// The jobs run in AppJobTests' application domain, where the one app of the run lives.
		internal static void Job(Type scenarios, string name)
		{
			FieldInfo field = typeof(AppJobTests).GetField("gDomain", BindingFlags.NonPublic | BindingFlags.Static);
			AppDomain domain;
			lock (typeof(AppJobTests))
			{
				domain = (AppDomain)field.GetValue(null);
				if (domain == null)
					field.SetValue(null, domain = AppDomain.CreateDomain("AppJobTests", null, AppDomain.CurrentDomain.SetupInformation));
			}
			Runner runner = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
			string failure = runner.Run(scenarios.FullName, name);
			Assert.True(failure == null, failure);
		}

		public class Runner : MarshalByRefObject
		{
			public string Run(string type, string name)
			{
				try
				{
					Type t = typeof(Runner).Assembly.GetType(type);
					t.GetMethod(name).Invoke(Activator.CreateInstance(t, AppFixture.Instance), null);
					return null;
				}
				catch (Exception e)
				{
					return (e is TargetInvocationException ? e.InnerException : e).ToString();
				}
			}
		}

		private static void Job(string name) { Job(typeof(FilesJobScenarios), name); }

		[Fact] public void BrowseDisks() { Job(nameof(FilesJobScenarios.BrowseDisks)); }
		[Fact] public void BrowseFoldersAndOpenLocalFile() { Job(nameof(FilesJobScenarios.BrowseFoldersAndOpenLocalFile)); }
		[Fact] public void PreviewRemoteImageAndText() { Job(nameof(FilesJobScenarios.PreviewRemoteImageAndText)); }
		[Fact] public void OpenRemoteFileAndDownloadToLocalFolder() { Job(nameof(FilesJobScenarios.OpenRemoteFileAndDownloadToLocalFolder)); }
		[Fact] public void UploadLocalFileAndCancelOne() { Job(nameof(FilesJobScenarios.UploadLocalFileAndCancelOne)); }
		[Fact] public void DeleteRemoteAndLocal() { Job(nameof(FilesJobScenarios.DeleteRemoteAndLocal)); }
		[Fact] public void SharedDiskPropertiesShowOwner() { Job(nameof(FilesJobScenarios.SharedDiskPropertiesShowOwner)); }
		[Fact] public void UploadForAnotherComponent() { Job(nameof(FilesJobScenarios.UploadForAnotherComponent)); }
		[Fact] public void VirtualFolderAndFilePicker() { Job(nameof(FilesJobScenarios.VirtualFolderAndFilePicker)); }
	}

	public class FilesJobScenarios
	{
		protected readonly AppFixture fApp;
		protected readonly FilesComponent fFiles;

		public FilesJobScenarios(AppFixture app)
		{
			fApp = app;
			CloseOverlays();
			typeof(AppJobScenarios).GetMethod("Online", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new AppJobScenarios(app), new object[] { "bob" });
			fFiles = (FilesComponent)MoApp.INST.ComponentManager.GetComponent("FILES");
			Sure(() => fFiles.CanOpen && Disks.OfType<MoDisk>().Any(), "Files loaded");
		}

		// bob's MoSpace folder in the server's data folder
		protected string Store { get { return Path.Combine(fApp.Dir, "server", "mospace", "bob" + Postfix); } }
		protected static string DeviceRoot { get { return LocalDisk.DeviceDisk.Root is LocalFile ? ((LocalFile)LocalDisk.DeviceDisk.Root).FileSysInfo.FullName : null; } }
		protected AbstractDisk[] Disks { get { return ((DiskList)Get(fFiles, "AllDisks")).ToArray(); } }

		protected static T Top<T>() where T : SmartCanvas
		{
			T c = null;
			Sure(() => (c = Ui(() => Canvas) as T) != null && (bool)Get(c, "fShown"), "shown " + typeof(T).Name);
			return c;
		}

		protected static void Sure(Func<bool> cond, string what)
		{
			object o = null;
			Assert.True(Wait(cond), what + ": " + ((o = Ui(() => Overlay)) is SmartMsgBox ? ((SmartMsgBox)o).Text : "" + o));
		}

		protected static ISmartListEntry[] Entries(SmartListView view)
		{
			SmartListControl list = (SmartListControl)Get(view, "fListCtrl");
			return Ui(() => Enumerable.Range(0, list.NumOfItems).Select(i => { list.SelectedItemIdx = i; return list.SelectedEntry; }).ToArray());
		}

		// Selects the entry whose first line is the text, and fires the view's command (a method name).
		protected static void On(SmartListView view, string text, string method)
		{
			SmartListControl list = (SmartListControl)Get(view, "fListCtrl");
			Sure(() => Entries(view).Any(e => e.LineTextAt(0) == text), "entry " + text);
			int idx = Array.FindIndex(Entries(view), e => e.LineTextAt(0) == text);
			Ui(() => list.SelectedItemIdx = idx);
			Call(view, method);
		}

		// Calls a method the object's type or a base type declares, private ones included.
		protected static new void Call(object o, string method)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (m != null) { Ui(() => m.Invoke(o, null)); return; }
			}
			throw new MissingMethodException(o.GetType().Name, method);
		}

		protected static void Command(SmartCanvas view, string key)
		{
			SmartCommand cmd = null;
			foreach (FieldInfo f in view.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Concat(view.GetType().BaseType.GetFields(BindingFlags.Instance | BindingFlags.NonPublic)))
				if (f.FieldType == typeof(SmartCommand) && ((SmartCommand)f.GetValue(view)).Text == S(key)) cmd = (SmartCommand)f.GetValue(view);
			Assert.NotNull(cmd);
			Ui(() => ((ISmartCommandListener)view).CommandFired(cmd, new SmartCommandEventArgs()));
		}

		protected FileListView OpenMoSpace(params string[] path)
		{
			Ui(() => fFiles.OpenMainView());
			FileListView view = Top<FileListView>();
			Ui(() => view.Input = Get(fFiles, "AllDisks"));
			Call(view, "GotoRoot");
			Open(view, "MoSpace");
			foreach (string dir in path)
				Open(view, dir);
			return view;
		}

		// Opens a remote folder and lists it afresh (the listings are cached), as the user does after a change.
		protected static void Open(FileListView view, string dir)
		{
			On(view, dir, "OnOpenFired");
			Settle();
			Call(view, "OnRefreshFired");
			Settle();
		}

		// The stand-in phone's shell logs the file it opens.
		protected static void Opened(string path)
		{
			Sure(() => InTheHandJobTests.LogLines().Contains("ShellExecuteEx\tOpen " + path + "\n"), "opened " + path);
		}

		// The file's bytes as they stand, or null while it is missing or can't be read; read sharing every access, so
		// the app or the server writing, moving or deleting the file meanwhile is never refused because of the test.
		protected static byte[] Written(string path)
		{
			try
			{
				using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
				{
					MemoryStream m = new MemoryStream();
					fs.CopyTo(m);
					return m.ToArray();
				}
			}
			catch (IOException) { return null; }
		}

		// Waits for the progress boxes of the requests to close.
		protected static void Settle()
		{
			Sure(() => Ui(() => Overlay) == null, "requests answered");
		}

		protected string Put(string relPath, byte[] data)
		{
			string path = Path.Combine(Store, relPath);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, data);
			return path;
		}

		public void BrowseDisks()
		{
			Ui(() => fFiles.OpenMainView());
			FileListView view = Top<FileListView>();
			Call(view, "GotoRoot");
			Sure(() => Entries(view).Length == Disks.Length, "disks listed");
			MoDisk mine = Disks.OfType<MoDisk>().Single(d => d.OwnerID == "bob" + Postfix);
			Assert.Equal("MoSpace", mine.Name);
			Assert.Contains(LocalDisk.DeviceDisk, Disks);
			Assert.Equal(Path.GetFullPath(Environment.GetEnvironmentVariable("DEVICE_DIR") ?? Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".device")), DeviceRoot.TrimEnd('/'));
		}

		public void BrowseFoldersAndOpenLocalFile()
		{
			Put("docs/note.txt", new byte[] { 65, 66, 67 });
			FileListView view = OpenMoSpace("docs");
			Sure(() => Entries(view).OfType<MoFile>().Any(f => f.Name == "note.txt" && f.Size == 3), "remote note.txt");
			Assert.Equal("MoSpace\\docs\\", Ui(() => Get(view, "CurPath")));
			Assert.True(Entries(view).Contains(AbstractFile.PARENT_DIR_IND));   // the ".." entry equals itself
			File.WriteAllText(Path.Combine(DeviceRoot, "My Documents", "local.txt"), "hello");
			Ui(() => view.Input = Get(fFiles, "AllDisks"));
			On(view, S("MY_DEVICE"), "OnOpenFired");
			On(view, "My Documents", "OnOpenFired");
			Sure(() => Entries(view).OfType<LocalFile>().Any(f => f.Name == "local.txt" && f.Size == 5), "local.txt");
			On(view, "local.txt", "OnOpenFired");
			Opened(Path.Combine(DeviceRoot, "My Documents", "local.txt"));
		}

		public void PreviewRemoteImageAndText()
		{
			using (Bitmap b = new Bitmap(480, 960))
			{
				MemoryStream png = new MemoryStream();
				b.Save(png, System.Drawing.Imaging.ImageFormat.Png);
				Put("pics/big.png", png.ToArray());
			}
			Put("pics/read.txt", System.Text.Encoding.UTF8.GetBytes("preview text"));
			FileListView view = OpenMoSpace("pics");
			string temp = MoApp.INST.TempFolder.FullName;
			On(view, "big.png", "OnPreviewFired");
			Sure(() => File.Exists(Path.Combine(temp, "big.png.jpg")) && !(bool)Get(fFiles, "fIsDownloading"), "image preview");
			using (Image img = Image.FromFile(Path.Combine(temp, "big.png.jpg")))
				Assert.Equal(new Size(160, 320), img.Size);
			Opened(Path.Combine(temp, "big.png.jpg"));
			On(view, "read.txt", "OnPreviewFired");
			Sure(() => File.Exists(Path.Combine(temp, "read.txt.txt")) && !(bool)Get(fFiles, "fIsDownloading"), "text preview");
			Assert.Equal("preview text", File.ReadAllText(Path.Combine(temp, "read.txt.txt")));
			Opened(Path.Combine(temp, "read.txt.txt"));
		}

		public void OpenRemoteFileAndDownloadToLocalFolder()
		{
			byte[] data = Enumerable.Range(0, 50000).Select(i => (byte)i).ToArray();
			Put("dl/data.bin", data);
			FileListView view = OpenMoSpace("dl");
			On(view, "data.bin", "OnOpenFired");
			string temp = Path.Combine(MoApp.INST.TempFolder.FullName, "data.bin");
			Sure(() => File.Exists(temp) && new FileInfo(temp).Length == data.Length && !(bool)Get(fFiles, "fIsDownloading"), "opened remote file");
			Opened(temp);
			// Download: the local folder picker, then "Save here" in My Documents
			On(view, "data.bin", "OnDownloadFired");
			FileListView picker = Top<FileListView>();
			Assert.Same(fFiles.LocalFileListView, picker);
			Call(picker, "GotoRoot");
			On(picker, "My Documents", "OnOpenFired");
			Command(picker, "SAVE_HERE");
			string saved = Path.Combine(DeviceRoot, "My Documents", "data.bin");
			Sure(() => (Written(saved) ?? new byte[0]).SequenceEqual(data), "downloaded");
		}

		public void UploadLocalFileAndCancelOne()
		{
			Directory.CreateDirectory(Path.Combine(Store, "up"));
			byte[] data = Enumerable.Range(0, 300000).Select(i => (byte)(i * 7)).ToArray();
			File.WriteAllBytes(Path.Combine(DeviceRoot, "My Documents", "up.bin"), data);
			Ui(() => fFiles.OpenLocalFileListView());
			FileListView local = Top<FileListView>();
			Call(local, "GotoRoot");
			On(local, "My Documents", "OnOpenFired");
			On(local, "up.bin", "OnUploadFired");
			FileListView remote = Top<FileListView>();
			Assert.Same(fFiles.RemoteFileListView, remote);
			Call(remote, "GotoRoot");
			Open(remote, "MoSpace");
			Open(remote, "up");
			Command(remote, "SAVE_HERE");
			string uploaded = Path.Combine(Store, "up", "up.bin");
			Sure(() => (Written(uploaded) ?? new byte[0]).SequenceEqual(data), "uploaded in two chunks");
			Sure(() => ((RemoteFile)Ui(() => remote.Input)).Files.ToArray().Any(f => f.Name == "up.bin"), "remote view refreshed");
			// a second upload of the same file, cancelled at once: the server removes what it received
			CloseOverlays();
			Ui(() => fFiles.DoUploadFile(Path.Combine(DeviceRoot, "My Documents", "up.bin"), "up.bin", data.Length, "up", "", FolderSelectedType.MOSPACE));
			SmartMsgBox box = (SmartMsgBox)Get(fFiles, "fMsgBoxUploading");
			Sure(() => ((LocalFileCache)Get(fFiles, "fLocalFileCache")).RemoteFileID != "", "second upload started");
			Press(box, "CANCEL");
			Sure(() => !File.Exists(Path.Combine(Store, "up", "up (1).bin")), "cancelled upload removed");
			// a chunk still on its way finds no file any more: the upload error that follows is closed too
			Wait(() => Ui(() => Overlay) is SmartMsgBox && ((SmartMsgBox)Ui(() => Overlay)).Text == S("UPLOAD_ERROR"), 2000);
			CloseOverlays();
		}

		public void DeleteRemoteAndLocal()
		{
			Put("del/gone/inner.txt", new byte[1]);
			Put("del/keep.txt", new byte[1]);
			FileListView view = OpenMoSpace("del");
			Assert.Equal(3, Entries(view).Length);
			Check(view, "gone");
			Call(view, "OnDeleteFired");
			Sure(() => !Directory.Exists(Path.Combine(Store, "del", "gone")), "remote folder removed");
			Assert.True(File.Exists(Path.Combine(Store, "del", "keep.txt")));
			string localDir = Path.Combine(DeviceRoot, "My Documents", "old");
			Directory.CreateDirectory(localDir);
			Ui(() => fFiles.OpenLocalFileListView());
			FileListView local = Top<FileListView>();
			Call(local, "GotoRoot");
			On(local, "My Documents", "OnOpenFired");
			Check(local, "old");
			Call(local, "OnDeleteFired");
			Assert.False(Directory.Exists(localDir));
		}

		private static void Check(SmartListView view, string text)
		{
			SmartListControl list = (SmartListControl)Get(view, "fListCtrl");
			Sure(() => Entries(view).Any(e => e.LineTextAt(0) == text), "entry " + text);
			ISmartListEntry entry = Entries(view).First(e => e.LineTextAt(0) == text);
			Ui(() =>
			{
				typeof(BaseSmartListView).GetProperty("InDeleteMode", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(view, true);
				foreach (object item in (IList)Get(list, "fListItems"))
					if (Get(item, "BindedEntry") == entry) item.GetType().GetProperty("Checked", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(item, true);
			});
		}

		public void SharedDiskPropertiesShowOwner()
		{
			Directory.CreateDirectory(Path.Combine(fApp.Dir, "server", "mospace", "dave" + Postfix, "public"));
			File.WriteAllText(Path.Combine(fApp.Dir, "server", "mospace", "shared.txt"), "dave" + Postfix + "\tpublic\n");
			Ui(() => fFiles.OpenMainView());
			FileListView view = Top<FileListView>();
			Ui(() => view.Input = Get(fFiles, "AllDisks"));
			Call(view, "OnRefreshFired");
			Sure(() => Entries(view).Any(e => e.LineTextAt(0) == "public"), "dave's shared disk");
			CloseOverlays();
			On(view, "public", "PopPropertiesDlg");
			Sure(() => (OverlayText ?? "").Contains(S("OWNER") + ": dave"), "owner dave");
		}

		// As Chat sends a file: uploaded into the ".chat" folder, the ID handed on by UploadFinishedEvent.
		public void UploadForAnotherComponent()
		{
			string local = Path.Combine(DeviceRoot, "My Documents", "forchat.txt");
			File.WriteAllText(local, "for a chat");
			string done = null;
			UploadFinishedHandler handler = (fileID, name, size, parent) => done = fileID + "|" + name + "|" + size;
			fFiles.UploadFinishedEvent += handler;
			try
			{
				Ui(() => fFiles.DoUploadFile(local, "forchat.txt", 10, ".chat", "", FolderSelectedType.MOSPACE));
				Sure(() => done != null, "upload finished");
			}
			finally
			{
				fFiles.UploadFinishedEvent -= handler;
			}
			string id = done.Split('|')[0];
			Assert.Equal(id + "|forchat.txt|10", done);
			Assert.Equal("for a chat", File.ReadAllText(Path.Combine(fApp.Dir, "server", "mospace", id)));
			Assert.StartsWith("bob" + Postfix + "/.chat/", id);
		}

		public void VirtualFolderAndFilePicker()
		{
			string path = Put("v/att.txt", System.Text.Encoding.ASCII.GetBytes("attached"));
			Ui(() => fFiles.OpenVirtualFolder("ATT", FolderSelectedType.MOSPACE, new ArrayList { "bob" + Postfix + "/v/att.txt" }, new ArrayList { "att.txt" }, new ArrayList { 8 }));
			VirtualFolderListView folder = Top<VirtualFolderListView>();
			On(folder, "att.txt", "OnOpenFired");
			string temp = Path.Combine(MoApp.INST.TempFolder.FullName, "att.txt");
			Opened(temp);
			Sure(() => (Written(temp) ?? new byte[0]).SequenceEqual(System.Text.Encoding.ASCII.GetBytes("attached")) && !(bool)Get(fFiles, "fIsDownloading"), "opened from the virtual folder");
			string picked = null;
			Ui(() => fFiles.SelectFile((id, name, size, type) => { picked = id + "|" + name + "|" + size + "|" + type; return true; }));
			FileListView picker = Top<FileListView>();
			Ui(() => picker.Input = Get(fFiles, "AllDisks"));
			Open(picker, "MoSpace");
			Open(picker, "v");
			On(picker, "att.txt", "OnItemClicked");
			Assert.Equal("bob" + Postfix + "/v/att.txt|att.txt|8|REMOTE", picked);
		}
	}
}
