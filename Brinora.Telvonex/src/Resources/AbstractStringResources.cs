/*
 * Provides key-to-text lookup over tables read from embedded text resources, with the language
 * chosen for the whole process. Setting Language reloads the shared default table, and
 * LoadLocation loads the region table; each comes from the Chinese file when the language is "cn"
 * and from the English file otherwise. Instances build their own table from whichever shared table
 * exists when they are constructed, so Language must be set before they are created. Get turns any
 * missing key into an empty string.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Resources
{
	/// <summary>
	/// An abstract class for all string resources
	/// </summary>
	public abstract class AbstractStringResources
	{
		public const short MAX_PICT_WIDTH = 240;
		public const short MAX_PICT_HEIGHT = 240;
		public const int NORMAL_LINE_HEIGHT = 14;

		public const string EMPTY_STR = "";
		public const char CR = '\n';
		public const char TAB = '\t';
		public const char SPACE = ' ';
		public const char LF = '\r';
		public const char COMMA = ',';
		public const char COLON = ':';
		public const char SEMICOLON = ';';
		public const char STOP = '.';
		public const string DEFAULT_POSTFIX = "@messenger.example";
		/// <summary>
		/// The shared tables stay null until Language is set or LoadLocation runs.
		/// </summary>
		private static Properties2 gDefaultStrings = null;
		private static Properties2 gLocationStrings = null;
		private static string gLang = null;
		private Properties2 fStrings;
		public static string Language
		{
			get { return gLang; }
			set	
			{
				// The check compares before lowercasing, so going from "CN" to "cn" still reloads;
				// null is stored as the empty string, which selects English.
				if(gLang == value)
					return;
				gLang = (value == null)?EMPTY_STR:value.ToLower();
				LoadRes(".strings.cn.txt", ".strings.en.txt", ref gDefaultStrings);
			}
		}
		public static readonly string[] SUPPORTED_LANG = new string[] {"EN","CN"};
		
		public static void LoadLocation()
		{
			// Both names are the same, so the region table does not depend on the language, but
			// Language must be set first because LoadRes reads gLang.
			LoadRes(".strings.regions.txt", ".strings.regions.txt", ref gLocationStrings);
		}
		
		private static void LoadRes(string sChinaRes, string sEnglishRes, ref Properties2 defaultString)
		{
			// The previous table is emptied and then replaced; if the resource stream is missing,
			// the new table stays empty.
			if(defaultString != null)
			{
				defaultString.Clear();
			}
			defaultString = new Properties2();
			Stream s;
			if(gLang.Equals("cn"))
			{
				s = Assembly.GetExecutingAssembly().
					GetManifestResourceStream(typeof(GlobalResources).FullName + sChinaRes);
			}
			else
			{
				s = Assembly.GetExecutingAssembly().
					GetManifestResourceStream(typeof(GlobalResources).FullName + sEnglishRes);
			}
			if(s != null)
			{
				defaultString.Load(s);
			}
		}

		//--------------------------------------------------------------------
		protected abstract void Initialize();
		
		//--------------------------------------------------------------------
		/// <summary>
		/// Create a collection of strings resources with all pre-defined strings in the index
		/// </summary>
		protected AbstractStringResources ()
		{
			fStrings = new Properties2(gDefaultStrings);
			Initialize();
		}
		
		//--------------------------------------------------------------------
		/// <summary>
		/// Create a collection of string resources of the given type; 
		/// "location" selects the region strings
		/// </summary>
		protected AbstractStringResources (string sType)
		{
			// The match ignores case, sType must not be null, and any value other than "location"
			// gets the default strings.
			if(sType.ToLower() == "location")
				fStrings = new Properties2(gLocationStrings);
			else
				fStrings = new Properties2(gDefaultStrings);
			Initialize();
		}

		//--------------------------------------------------------------------
		~AbstractStringResources()
		{
			Dispose();
		}
		
		//--------------------------------------------------------------------
		public static bool IsEmptyString(string str)
		{
			// True for null or for a string of zero length.
			return str==null||str==EMPTY_STR||str.Length==0;
		}
		
		//--------------------------------------------------------------------
		public string Get(string key)
		{
			string sValue = fStrings.GetProperty(key);
			// Never returns null: a missing key yields EMPTY_STR.
			return (sValue == null)? EMPTY_STR : sValue;
		}

		//--------------------------------------------------------------------
		public ICollection GetAllKeys()
		{
			return fStrings.GetAllKeys();
		}

		//--------------------------------------------------------------------
		public ICollection GetAllValues()
		{
			return fStrings.GetAllValues();
		}

		//--------------------------------------------------------------------
		public Array GetAllSortedValues()
		{
			return fStrings.GetAllSortedValues();
		}

		//--------------------------------------------------------------------
		public Array GetAllSortedKeys()
		{
			return fStrings.GetAllSortedKeys();
		}

		//--------------------------------------------------------------------
		public void Dispose()
		{
			fStrings.Clear();
		}
	}
}
