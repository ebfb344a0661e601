/*
 * Registers a context-menu item as a registry subkey and turns window messages from that menu into
 * Click events. Each item is a child key of registryBase named by its launch id, holding the text,
 * the menu kind and optionally a command and arguments. The first Click handler creates a
 * MenuMessageWindow whose caption is the window prefix plus the launch id and, unless the item is
 * persistent, writes a transient subkey under a fresh GUID. Removing the last handler disposes the
 * window and deletes a transient subkey, while persistent subkeys outlive the object.
 */
using System;
using System.IO;
using InTheHand.Win32;
using InTheHand.Reflection;

namespace InTheHand.WindowsMobile.PocketOutlook.ContextMenus
{  
	/// <summary>
	/// A class to extend the items in the Pocket Outlook Context Menus. 
	/// </summary>
	public class MenuExtension : IApplicationLauncher, IDisposable
	{	
		/// <summary>
		/// Parent of every item's subkey under the local machine hive; each child key is named by a
		/// launch id.
		/// </summary>
		const string registryBase =
			@"SOFTWARE\InTheHand\MenuExtensions\";
	
		ExtensibleMenu menu;
		/// <summary>
		/// Created by the first Click subscription and disposed when the last handler leaves, so
		/// null means nothing is listening.
		/// </summary>
		MenuMessageWindow messageWindow;		
		event MenuExtensionEventHandler privateClick;
		
		/// <summary>
		/// Name of the current subkey: a new GUID string for transient items or the caller's id for
		/// persistent ones.
		/// </summary>
		string applicationLaunchId;
		string applicationToLaunch;	
		bool useCustomMessagePump = false;
		/// <summary>
		/// Set by RegisterPersistent and Construct and cleared by RegisterTransient; removing
		/// handlers and disposal delete the subkey only while this is false.
		/// </summary>
		bool persistent = false;
		string applicationArguments = "";
	
		string text;


		/// <summary>Initializes a new instance of the MenuExtension class.</summary>
		public MenuExtension()
		{
			text = string.Empty;
		}


		/// <summary>Initializes a new instance of the MenuExtension class.</summary>
		/// <param name="text">Text of the menu extension item.</param>
		/// <param name="menu">Type of menu extension.</param>
		public MenuExtension(string text, ExtensibleMenu menu)
		{
			this.text = text;
			this.menu = menu;
		}
	

		/// <summary>Initializes a new instance of the MenuExtension class.</summary>
		/// <param name="applicationLaunchId">CAB file and GUID associated with the Application Launch Extension.</param>
		/// <remarks>Only constructs instances of previously registered application launchers.</remarks>
		public MenuExtension(string applicationLaunchId)
		{
			applicationArguments = "";
			Construct(applicationLaunchId, true);
		}


		/// <summary>Raises the Click event.</summary>
		/// <param name="e">MenuExtensionEventArgs containing PimItems.</param>
		protected void OnClick(MenuExtensionEventArgs e)
		{
			if (privateClick != null)
				privateClick(this, e);
		}


		/// <summary>Occurs when a menu extension is tapped.</summary> 
		public event MenuExtensionEventHandler Click
		{
			add
			{
				privateClick += new MenuExtensionEventHandler(value);			
				// Only the first subscriber builds the window, and later ones just join the
				// delegate.
				if (messageWindow == null)
				{
					messageWindow = MenuMessageWindow.Create(useCustomMessagePump);					
					messageWindow.MenuClicked += new MenuExtensionEventHandler(MessageWindow_MenuClicked);

					// A transient registration is written before the caption is set, because it is
					// what assigns applicationLaunchId.
					if (!persistent)
						RegisterTransient();
		
					messageWindow.Text = MenuMessageWindow.WindowPrefix + applicationLaunchId;
				}
			}
		
			remove
			{
				privateClick -= new MenuExtensionEventHandler(value);				
				// When the last handler leaves, the window is released and a transient subkey is
				// deleted along with it.
				if (privateClick == null)
				{
					messageWindow.Dispose();
					messageWindow = null;

					// the id goes with the registration, so Dispose does not remove it again
					if (!persistent && ApplicationLaunchId != null)
					{
						Unregister(applicationLaunchId);
						applicationLaunchId = null;
					}
				}
			}
		}


		/// <summary>Disables the current Application Launch Extension.</summary>
		public void DisableApplicationLauncher()
		{
			// Deletes the current subkey, whether persistent or not, and registers a transient one
			// under a new GUID, so disposal will remove it.
			if (applicationLaunchId != null)
			{
				Unregister(applicationLaunchId);
				RegisterTransient();
			}
		}


		/// <summary>Enables an Application Launch Extension based in a specified CAB file.
		/// </summary>
		/// <param name="applicationLaunchId">CAB file and GUID corresponding to the Application 
		/// Launch Extension.</param>
		public void EnableApplicationLauncher(string applicationLaunchId)
		{
			// The running program's own code base becomes the registered command.
			EnableApplicationLauncher(applicationLaunchId, 
				Assembly2.GetEntryAssembly().GetName().CodeBase, "");
		}


		/// <summary>Enables an Application Launch Extension based in a specified CAB file.
		/// </summary>
		/// <param name="applicationLaunchId">CAB file and GUID corresponding to the Application 
		/// Launch Extension.</param>
		/// <param name="applicationFileName">File name.</param>
		public void EnableApplicationLauncher(string applicationLaunchId, 
			string applicationFileName)
		{
			EnableApplicationLauncher(applicationLaunchId, applicationFileName, "");
		}
	

		/// <summary>Enables an Application Launch Extension based in a specified CAB file.
		/// </summary>
		/// <param name="applicationLaunchId">CAB file and GUID corresponding to the Application 
		/// Launch Extension.</param>
		/// <param name="applicationFileName">File name.</param>
		/// <param name="arguments">Argument(s) for the Application.</param>
		/// <exception cref="ArgumentNullException">
		/// applicationLaunchId == null</exception>
		public void EnableApplicationLauncher(string applicationLaunchId, 
			string applicationFileName, string arguments)
		{
			if (applicationLaunchId == null)
				throw new ArgumentNullException("applicationLaunchId", 
					"applicationLaunchId cannot be null.");

			if (!persistent && ApplicationLaunchId != null &&
				IsApplicationLauncherEnabled(ApplicationLaunchId))
				Unregister(ApplicationLaunchId);

			if (IsApplicationLauncherEnabled(ApplicationLaunchId))
				Unregister(ApplicationLaunchId);

			// An existing subkey for the target id is deleted first, because Register skips empty
			// values and would otherwise keep old Command or Params entries.
			if (IsApplicationLauncherEnabled(applicationLaunchId))
				Unregister(applicationLaunchId);
				
			RegisterPersistent(applicationLaunchId, applicationFileName, arguments);

			// A window that is already listening is renamed to the new id; otherwise the caption
			// is set when the first handler attaches.
			if (messageWindow != null)
				messageWindow.Text = MenuMessageWindow.WindowPrefix +  applicationLaunchId;
		}


		/// <summary>Determines whether an application launch extension is enabled</summary>
		/// <param name="applicationLaunchId">GUID corresponding to the Application Launch Extension.</param>
		/// <returns>Returns <b>true</b> if the application launch extension is enabled, otherwise 
		/// <b>false</b>.</returns>
		public static bool IsApplicationLauncherEnabled(string applicationLaunchId)
		{		
			// A null id returns false rather than throwing, and only the key's existence is
			// checked, not its values.
			if (applicationLaunchId != null)
			{
				RegistryKey key = Registry.LocalMachine.OpenSubKey(registryBase + 
					@"\" + applicationLaunchId);
			
				if (key != null)
				{
					key.Close();
					return(true);
				}
			}

			return(false);
		}		
		
		/// <summary>Retrieves the Command line argument(s) registered for this object.</summary>
		public string ApplicationArguments
		{
			get
			{
				return(applicationArguments);
			}
		}


		/// <summary>Retrieves the GUID String registered for this object.</summary>
		public string ApplicationLaunchId
		{
			get
			{
				return(applicationLaunchId);
			}
		}


		/// <summary>Retrieves the file name registered for this object.</summary>
		public string ApplicationToLaunch
		{
			get
			{
				return(applicationToLaunch);
			}
		}


		/// <summary>Gets or sets the text of a menu extension.</summary>
		public string Text
		{
			get
			{
				return(text);
			}
			set
			{
				text = value;
			}
		}
						
		/// <summary>
		/// Writes into an already opened subkey and then closes it, so callers must not use root
		/// afterwards. The default value holds the text and Menu holds the menu kind. Command and
		/// Params, and their cached fields, change only when the new value is non-empty.
		/// </summary>
		void Register(RegistryKey root, string applicationFileName, string arguments)
		{
			if (root != null)
			{
				if (applicationFileName != null && applicationFileName.Length != 0)
				{
					applicationToLaunch = applicationFileName;
					root.SetValue("Command", applicationFileName);
				}

				root.SetValue("Menu", (int)menu);
				root.SetValue("", text);

				if (arguments != null && arguments.Length != 0)
				{
					applicationArguments = arguments;
					root.SetValue("Params", arguments);
				}

				root.Close();
			}
		}

		void RegisterPersistent(string applicationLaunchId, 
			string applicationFileName, string arguments)
		{		
			RegistryKey extended = Registry.LocalMachine.CreateSubKey(registryBase);
		
			this.applicationLaunchId = applicationLaunchId;
			RegistryKey app = extended.CreateSubKey(applicationLaunchId);
					
			persistent = true;
		
			Register(app, applicationFileName, arguments);
			extended.Close();
		}


		/// <summary>
		/// Stores only the text and menu kind under a new GUID, with no command or arguments.
		/// </summary>
		void RegisterTransient()
		{		
			RegistryKey extended = Registry.LocalMachine.CreateSubKey(registryBase);
			this.applicationLaunchId = Guid2.NewGuid().ToString();
			RegistryKey app = extended.CreateSubKey(applicationLaunchId);			
			
			persistent = false;
		
			Register(app, null, null);
			extended.Close();			
		}


		void Construct(string applicationLaunchId)
		{
			Construct(applicationLaunchId, true);
		}


		/// <summary>
		/// A false useFormThread makes a later Create use the separate pump thread. The
		/// registration must already exist; its values are loaded and it is marked persistent, so
		/// disposal leaves it in place.
		/// </summary>
		void Construct(string applicationLaunchId, bool useFormThread)
		{	
			useCustomMessagePump = !useFormThread;

			if (!IsApplicationLauncherEnabled(applicationLaunchId))
				throw new ApplicationLauncherEnableException();
			
			Load(applicationLaunchId);		
			persistent = true;
		}
		

		/// <summary>
		/// Missing values leave the fields unchanged; if the subkey is absent nothing changes,
		/// including applicationLaunchId.
		/// </summary>
		void Load(string applicationLaunchId)
		{
			RegistryKey c = Registry.LocalMachine.OpenSubKey(registryBase + 
				applicationLaunchId);

			if (c != null)
			{				
				object storedValue = c.GetValue("Command");

				if (storedValue != null)
					applicationToLaunch = (string)storedValue;
				
				storedValue = c.GetValue("Params");
				
				if (storedValue != null)
					applicationArguments = (string)storedValue;
				
				storedValue = c.GetValue("");
				
				if (storedValue != null)
					text = storedValue.ToString();

				storedValue = c.GetValue("Menu");

				if (storedValue != null)
					menu = (ExtensibleMenu)(int)storedValue;

				c.Close();
				this.applicationLaunchId = applicationLaunchId;
			}
		}


		/// <summary>
		/// Any failure, such as a missing base key, is rethrown as
		/// ApplicationLauncherEnableException.
		/// </summary>
		static void Unregister(string applicationLaunchId)
		{
			try
			{
				RegistryKey extended = Registry.LocalMachine.OpenSubKey(registryBase);
				extended.DeleteSubKey(applicationLaunchId, true);
				extended.Close();
			}

			catch (Exception)
			{
				throw new ApplicationLauncherEnableException();
			}
		}		


		/// <summary>
		/// Relays the event with this object as sender, so handlers receive the MenuExtension
		/// rather than the window.
		/// </summary>
		void MessageWindow_MenuClicked(object sender, MenuExtensionEventArgs e)
		{
			if (privateClick != null)
				privateClick(this, e);
		}

		~MenuExtension()
		{
			Dispose(false);
		}


		/// <summary>Disposes the object.</summary>
		/// <param name="disposing">Release managed resources.</param>
		protected void Dispose(bool disposing)
		{
			// Runs on both the Dispose and finalizer paths; only a transient registration is
			// deleted.
			if (!persistent && ApplicationLaunchId != null)
				Unregister(applicationLaunchId);

			if (messageWindow != null)
				messageWindow.Dispose();
		}


		#region IDisposable Members

		/// <summary>Releases the resources associated with the object.</summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
