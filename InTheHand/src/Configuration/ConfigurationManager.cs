/*
 * Reads the appSettings entries from the entry assembly's CodeBase plus ".config" once, on first
 * use of AppSettings. It shares them with every caller as a collection locked read-only; a missing
 * file or section gives an empty locked collection.
 */
using System.IO;
using System.Xml;
using System.Security;
using System.Configuration;
using System.Collections.Specialized;
using InTheHand.Reflection;

namespace InTheHand.Configuration
{
	/// <summary>
	/// Types added for compatibility with the full .NET Framework
	/// </summary>
	/// <exclude/>
	public class ConfigurationManager
	{
		private ConfigurationManager() { }
		private static volatile ReadOnlyNameValueCollection appSettings;

		/// <summary>
		/// Types added for compatibility with the full .NET Framework
		/// </summary>
		/// <exclude/>
		public static NameValueCollection AppSettings
		{
			get
			{
				if (appSettings == null)
				{
					lock (typeof(ConfigurationManager))
					{
						if (appSettings != null)
							return appSettings;
						ReadOnlyNameValueCollection settings = new ReadOnlyNameValueCollection();
						string codeBase = InTheHand.Reflection.Assembly2.GetEntryAssembly().GetName().CodeBase;
						// The device gives the code base as a path, the desktop as a file URI.
						if (codeBase.StartsWith("file:"))
							codeBase = new System.Uri(codeBase).LocalPath;
						string configFile = codeBase + ".config";
						if (File.Exists(configFile))
						{ 
							XmlDocument doc = new XmlDocument();
							doc.XmlResolver = null;
							doc.Load(configFile);
							XmlNode settingsNode = doc["configuration"] == null ? null : doc["configuration"]["appSettings"];
							if (settingsNode != null)
							{
								foreach (XmlNode node in settingsNode.ChildNodes)
								{
									try
									{
										// Children lacking a key or value attribute, such as XML
										// comments, throw here and the empty catch skips them.
										string key = node.Attributes["key"].Value;
										string value = node.Attributes["value"].Value;

										// Add appends to an existing key, so entries a=1 and a=2
										// read back as "1,2".
										settings.Add(key, value);
									}
									catch { }
								}
							}

						}
						settings.IsReadOnly = true;
						appSettings = settings;
					}
				}
				return appSettings;
			}
		}
	}

	internal class ReadOnlyNameValueCollection : NameValueCollection
	{
		/// <summary>
		/// Exposes the base class's protected IsReadOnly setter inside this assembly so the loader
		/// can lock the collection once it is filled.
		/// </summary>
		internal new bool IsReadOnly
		{
			set
			{
				base.IsReadOnly = value;
			}
		}
	}
}
