using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using InTheHand.Win32;

namespace InTheHand.WindowsMobile.PocketOutlook.MessageInterception
{
	/// <summary>
	/// Intercepts incoming messages that match a condition and either raises an
	/// event or launches an application.
	/// </summary>
	/// <remarks>See the Platform Builder Help file "Extended Message Handling" 
	/// topic for additional information.</remarks>
	public sealed class MessageInterceptor : IDisposable, IApplicationLauncher
	{
		#region Event declaration and handler

		private const string RuleKey = "SOFTWARE\\Microsoft\\Inbox\\Rules\\";

		private MessagingMessageWindow messageWindow;

		/// <summary>
		/// The method used by the Form as a message pump.
		/// </summary>
		private bool	useCustomMessagePump;

		private AccountCondition accountCondition;
		private string applicationLaunchId;
		private string applicationToLaunch;
		private InterceptionAction interceptionAction;
		private MessageCondition messageCondition;
		private ConditionChangedEventHandler messageConditionChangedHandler;
		private bool persistent;

		/// <summary>
		/// Occurs when the <see cref="MessageInterceptor"/> intercepts a matching
		/// message event.
		/// </summary>
		/// <remarks>
		/// <see cref="EnableApplicationLauncher"/> does not raise a 
		/// <b>MessageReceived</b> event if you specified an application to launch.
		/// You must use the constructor overload without the applicationLaunchId 
		/// parameter to detect message events.  To detect message events, you must 
		/// construct the MessageInterceptor using a constructor that does not 
		/// accept an applicationLaunchId parameter.  
		/// </remarks>
		private event MessageInterceptorEventHandler privateMessageReceived;

		/// <summary>
		/// Occurs when the <see cref="MessageInterceptor"/> intercepts a matching
		/// message event.
		/// </summary>
		/// <remarks>
		/// <see cref="EnableApplicationLauncher"/> does not raise a 
		/// <b>MessageReceived</b> event if you specified an application to launch.
		/// You must use the constructor overload without the applicationLaunchId 
		/// parameter to detect message events.  To detect message events, you must 
		/// construct the MessageInterceptor using a constructor that does not 
		/// accept an applicationLaunchId parameter.  
		/// </remarks>
		public event MessageInterceptorEventHandler MessageReceived
		{
			add
			{
				privateMessageReceived += value;
				if(messageWindow == null)
				{
					messageWindow = MessagingMessageWindow.Create(this.useCustomMessagePump);
					messageWindow.MessageReceived += 
						new MessageInterceptorEventHandler(this.MessageWindow_MessageReceived);
					
					// If this is a transient MessageInterceptor, register for using UUID
					if (!persistent)
					{
						RegisterTransient();
					}

					messageWindow.Text = "MAPIMessageIntercept_" + applicationLaunchId;
				}
			}
			remove
			{
				privateMessageReceived -= value;
				if (privateMessageReceived == null)
				{
					messageWindow.Dispose();
					messageWindow = null;
					
					// Unregister only if this is a transient MessageInterceptor
					if (!persistent)
					{
						// If the ApplicationLaunchId is set then unregister if transient; the
						// id goes with the rule, so Dispose does not remove it a second time
						if (this.applicationLaunchId != null)
						{
							Unregister(this.applicationLaunchId);
							this.applicationLaunchId = null;
						}
					}
				}
			}
		}

		private string	applicationArguments = String.Empty;
		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="MessageInterceptor"/> class.
		/// </summary>
		public MessageInterceptor()
		{
			persistent = false;
			MessageCondition = new MessageCondition();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MessageInterceptor"/> class with the specified action.
		/// </summary>
		public MessageInterceptor(InterceptionAction interceptionAction)
		{
			Construct(interceptionAction, true);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MessageInterceptor"/> with the specified application to launch after interception.
		/// </summary>
		public MessageInterceptor(string applicationLaunchId)
		{
			Construct(applicationLaunchId, true);
		}

		/// <summary>
		/// Initializes a new instance of the MessageInterceptor class with the specified action.
		/// </summary>
		public MessageInterceptor(InterceptionAction interceptionAction, bool useFormThread)
		{
			Construct(interceptionAction, useFormThread);
		}

		/// <summary>
		/// Initializes a new instance of the MessageInterceptor class with the specified application to launch after interception.
		/// </summary>
		public MessageInterceptor(string applicationLaunchId, bool useFormThread)
		{
			persistent = false;
			Construct(applicationLaunchId, useFormThread);
		}

		private void Construct(string applicationLaunchId)
		{
			Construct(applicationLaunchId, true);
		}

		private void Construct(InterceptionAction interceptionAction, bool useFormThread)
		{
			this.useCustomMessagePump = !useFormThread;
			this.interceptionAction = interceptionAction;

			// Set the account condition to "SMS"
			AccountCondition = new AccountCondition(AccountField.TransportName, "SMS");
		}

		private void Construct(string applicationLaunchId, bool useFormThread)
		{
			MessageCondition = new MessageCondition();
			this.useCustomMessagePump = !useFormThread;

			if(!IsApplicationLauncherEnabled(applicationLaunchId))
			{
				throw new ApplicationLauncherEnableException();
			}

			this.Load(applicationLaunchId);
			persistent = true;
		}

		#region IApplicationLauncher Members

		/// <summary>
		/// Enables the message launch functionality of the <see cref="MessageInterceptor"/>.
		/// </summary>
		/// <param name="applicationLaunchId">The globally unique identifer (GUID) to assign to this rule.</param>
		/// <remarks>This method registers the rule and allows it to persist reboots.</remarks>
		public void EnableApplicationLauncher(string applicationLaunchId)
		{
			this.EnableApplicationLauncher(applicationLaunchId, InTheHand.Reflection.Assembly2.GetEntryAssembly().GetName().CodeBase, String.Empty);
		}

		/// <summary>
		/// Enables the message launch functionality of the <see cref="MessageInterceptor"/>.
		/// </summary>
		/// <param name="applicationLaunchId">The globally unique identifer (GUID) to assign to this rule.</param>
		/// <param name="applicationFileName">The executable file to launch.</param>
		/// <remarks>This method registers the rule and allows it to persist reboots.</remarks>
		public void EnableApplicationLauncher(string applicationLaunchId, string applicationFileName)
		{
			this.EnableApplicationLauncher(applicationLaunchId, applicationFileName, String.Empty);
		}

		/// <summary>
		/// Enables the message launch functionality of the <see cref="MessageInterceptor"/>.
		/// </summary>
		/// <param name="applicationLaunchId">The globally unique identifer (GUID) to assign to this rule.</param>
		/// <param name="applicationFileName">The executable file to launch.</param>
		/// <param name="arguments">Any command-line switches or parameters to 
		/// pass to the <b>applicationFileName</b>.</param>
		/// <remarks>This method registers the rule and allows it to persist reboots.</remarks>
		public void EnableApplicationLauncher(string applicationLaunchId, string applicationFileName, string arguments)
		{
			if (applicationLaunchId == null)
				throw new ArgumentNullException("applicationLaunchId", "applicationLaunchId cannot be null.");

			if (!persistent && ApplicationLaunchId != null)
			{
				// This is a transient handler not a persistent one
				if (IsApplicationLauncherEnabled(ApplicationLaunchId))
				{
					Unregister(ApplicationLaunchId);
				}
			}
			if (IsApplicationLauncherEnabled(applicationLaunchId))
			{
				Unregister(applicationLaunchId);
			}
			RegisterPersistent(applicationLaunchId, applicationFileName, arguments);
			if (this.messageWindow != null)
			{
				messageWindow.Text = "MAPIMessageIntercept_" + applicationLaunchId;
			}
		}

		/// <summary>
		/// Determines if a <see cref="MessageInterceptor"/> is already registered under the
		/// specified <b>applicationLaunchId</b>.
		/// </summary>
		/// <param name="applicationLaunchId">The globally unique identifer (GUID) assigned to the rule.</param>
		/// <returns><b>true</b> if a <see cref="MessageInterceptor"/> is registered using
		/// the specified <see cref="applicationLaunchId"/>; <b>false</b> otherwise.</returns>
		public static bool IsApplicationLauncherEnabled(string applicationLaunchId)
		{
			RegistryKey UUIDKey = Registry.LocalMachine.OpenSubKey(RuleKey + applicationLaunchId);

			if (UUIDKey != null)
			{
				UUIDKey.Close();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Disables the message launch functionality of the 
		/// <see cref="MessageInterceptor"/>.
		/// </summary>
		public void DisableApplicationLauncher()
		{
			if (applicationLaunchId != null)
			{
				Unregister(applicationLaunchId);
				RegisterTransient(); // For the message event handler
			}
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="PocketOutlook.MessageInterception.MessageInterceptor"/> 
		/// class and optionally releases the managed resources.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		/// <summary>
		/// Disposes of the resources (other than memory) used by the 
		/// <see cref="PocketOutlook.MessageInterception.MessageInterceptor"/>.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to releases only unmanaged resources.</param>
		private void Dispose(bool disposing)
		{
			// Unregister only if this is a transient MessageInterceptor
			if (!persistent)
			{
				// If the ApplicationLaunchId is set then unregister if transient
				if (this.applicationLaunchId != null)
					Unregister(this.applicationLaunchId);
			}
	
			// If the form was created unRegister it.
			if (this.messageWindow != null)
			{
				this.messageWindow.Dispose();
			}
		}

		/// <summary>
		/// Unregisters the message rule and frees the registry resources.
		/// </summary>
		/// <remarks>See the <b>Dispose</b> method to explicitly free registry resources.</remarks>
		~MessageInterceptor()
		{
			Dispose(false);
		}
		#endregion

		#region Load, Register, and Unregister
		private void Load(string applicationLaunchId)
		{
			RegistryKey UUIDKey = Registry.LocalMachine.OpenSubKey(RuleKey + applicationLaunchId);
			if(UUIDKey != null)
			{
				// Get the application to launch
				Object temp = UUIDKey.GetValue("Command");
				if (temp != null)
				{
					applicationToLaunch = (String)temp;
				}

				// Get the launch parameters
				temp = UUIDKey.GetValue("Params");
				if (temp != null)
				{
					applicationArguments = (String)temp;
				}

				// Get the post processing state
				temp = UUIDKey.GetValue("PostProcess");
				if (temp != null)
				{
					interceptionAction = (InterceptionAction)temp;
				}

				// Try and create the MessageFilter class
				RegistryKey messFilter = UUIDKey.OpenSubKey("MessageFilter");
				if (messFilter != null)
				{
					try
					{
						MessageCondition = new MessageCondition();
						// Get certain properties of the class from the registry
						messageCondition.Read(messFilter);
						messFilter.Close();
					}
					catch (NotSupportedException)
					{
						messageCondition = null;
					}
				}

				// Try and create the AccountFilter class
				RegistryKey acctFilter = UUIDKey.OpenSubKey("AccountFilter");
				if (acctFilter != null)
				{
					try
					{
						AccountCondition = new AccountCondition();
						// Get certain properties of the class from the registry
						accountCondition.Read(acctFilter);
						acctFilter.Close();
					}
					catch (NotSupportedException)
					{
						AccountCondition = null;
					}
				}
			
				UUIDKey.Close();
				this.applicationLaunchId = applicationLaunchId;
			}
		}

		private void MessageWindow_MessageReceived(
			object sender,
			MessageInterceptorEventArgs e)
		{
			if (privateMessageReceived != null)
			{
				// Launch the event thru the wrapper
				privateMessageReceived(this, e);
			}
		}

		private void Register(RegistryKey root, string applicationFileName, string arguments)
		{
			if(root != null)
			{
				if (applicationFileName != null && applicationFileName.Length != 0)
				{
					applicationToLaunch = applicationFileName;
					root.SetValue("Command", applicationFileName);
				}

				root.SetValue("PostProcess", (int)interceptionAction);

				if (arguments != null && arguments.Length != 0)
				{
					applicationArguments = arguments;
					root.SetValue("Params", arguments);
				}

				if (messageCondition != null && messageCondition.ComparisonValue != null)
				{
					RegistryKey key = root.CreateSubKey("MessageFilter");
					this.MessageCondition.Register(key);
					key.Close();
				}

				if (accountCondition != null && accountCondition.ComparisonValue != null)
				{
					RegistryKey key = root.CreateSubKey("AccountFilter");
					this.AccountCondition.Register(key);
					key.Close();
				}
				root.Close();
			}
		}

		private void RegisterPersistent(string applicationLaunchId, string applicationFileName, string arguments)
		{
			RegistryKey key = Registry.LocalMachine.CreateSubKey(RuleKey);
			this.applicationLaunchId = applicationLaunchId;
			RegistryKey app = key.CreateSubKey(applicationLaunchId);
			this.persistent = true;
			this.Register(app, applicationFileName, arguments);
			key.Close();

			RefreshRules();
		}

		private void RegisterTransient()
		{
			RegistryKey key = Registry.LocalMachine.CreateSubKey(RuleKey);
			Guid applicationLaunch = Guid2.NewGuid();
			this.applicationLaunchId = applicationLaunch.ToString();
			RegistryKey app = key.CreateSubKey(this.applicationLaunchId);
			this.persistent = false;

			this.Register(app, null, null);
			key.Close();
			RefreshRules();
		}

		private static void Unregister(string applicationLaunchId)
		{
			try
			{
				RegistryKey key = Registry.LocalMachine.OpenSubKey(RuleKey);
				key.DeleteSubKey(applicationLaunchId, true);
				key.Close();
			}
			catch(Exception)
			{
				throw new ApplicationLauncherEnableException();
			}
		}
		#endregion

		// Throw an exception if Windows has a rule registered because Enable and
		// Disable are IApplicationLauncher specific functions. Once a rule exists
		// all rule updates must use IApplicationLauncher
		internal void VerifyRuleNotRegistered()
		{
			if (applicationLaunchId != null || privateMessageReceived != null)
			{
				// Once a rule has been registered in Windows with Enable or
				// via privateMessageReceived the rule cannot change
				throw new PocketOutlookException("The condition cannot be set after EnableApplicationLauncher has been called or after an event is added to MessageReceived.");
			}
		}
		[DllImport("cemapi.dll", EntryPoint="MAPI_RefreshRuleClients", SetLastError=true)]
		public static extern int RefreshRuleClients();
				
		[DllImport("coredll.dll", EntryPoint="FindWindow", SetLastError=true)]
		internal static extern IntPtr FindWindow(string className, string windowName);
				
		/// <summary>
		/// Updates the registery to make the Message Interceptor aware of
		/// rule changes
		/// </summary>
		protected static void RefreshRules()
		{
			// Only Magneto needs a refresh
			if (Utilities.IsMagneto)
			{
				RefreshRuleClients();
			}
		}


		internal AccountCondition AccountCondition
		{
			get{return accountCondition;}
			set{accountCondition = value;}
		}

		/// <summary>
		/// Gets the command-line arguments that will be passed to the 
		/// <b>applicationLaunchId</b>.
		/// </summary>
		public string ApplicationArguments
		{
			get{return applicationArguments;}
		}

		/// <summary>
		/// Gets the globally unique identifier (GUID) assigned to this 
		/// <see cref="MessageInterceptor"/>.
		/// </summary>
		public string ApplicationLaunchId
		{
			get{return applicationLaunchId;}
		}

		/// <summary>
		/// Gets the value of the application to launch when an intercepted 
		/// message occurs.
		/// </summary>
		public string ApplicationToLaunch
		{
			get{return applicationToLaunch;}
		}

		/// <summary>
		/// Gets or sets the what the Operating System should do after it intercepts
		/// the message.
		/// </summary>
		public InterceptionAction InterceptionAction
		{
			get{return interceptionAction;}
			set{interceptionAction = value;}
		}

		/// <summary>
		/// Gets or sets the message filter.
		/// </summary>
		/// <value>The condition that filters when 
		/// <see cref="MessageReceived"/> events are raised.</value>
		public MessageCondition MessageCondition
		{
			get
			{
				return messageCondition;
			}
			set
			{
				VerifyRuleNotRegistered();

				if (this.messageCondition != null)
					this.messageCondition.OnChangeHandler -= this.messageConditionChangedHandler;

				this.messageCondition = value;
				if (this.messageCondition != null)
				{
					if (this.messageConditionChangedHandler == null)
						this.messageConditionChangedHandler = new ConditionChangedEventHandler(this.VerifyRuleNotRegistered);
					
					this.messageCondition.OnChangeHandler += this.messageConditionChangedHandler;
				}
			}
		}
	}
	
	/// <summary>
	/// Provides data for the MessageReceived event.
	/// </summary>
	public class MessageInterceptorEventArgs : EventArgs
	{
		private Message message;

		internal MessageInterceptorEventArgs(Message message)
		{
			this.message = message;
		}

		/// <summary>
		/// The message that tiggered the event.
		/// </summary>
		public Message Message
		{
			get { return this.message; }
		}
	}
}
