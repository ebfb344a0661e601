using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;

namespace Brinora.Telvonex.Util
{
	/// <summary>
	/// A key/value table read from "KEY=value" lines (UTF-8; '#' and '!' start comments; '\n',
	/// '\t', '\\' and '\uXXXX' escapes in values). A lookup that misses falls back to the defaults
	/// given at construction. The sorted arrays are ordered by value, and the keys are returned in
	/// the same order as their values, so index i of one matches index i of the other.
	/// </summary>
	public class Properties2
	{
		private readonly Hashtable fTable = new Hashtable();
		private readonly Properties2 fDefaults;

		public Properties2() : this(null)
		{
		}

		public Properties2(Properties2 defaults)
		{
			fDefaults = defaults;
		}

		public void Clear()
		{
			fTable.Clear();
		}

		public void Load(Stream stream)
		{
			StreamReader reader = new StreamReader(stream, Encoding.UTF8);
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0 || line[0] == '#' || line[0] == '!') continue;
				int sep = line.IndexOfAny(new char[] {'=', ':'});
				if (sep <= 0) continue;
				fTable[line.Substring(0, sep).Trim()] = Unescape(line.Substring(sep + 1).Trim());
			}
		}

		public string GetProperty(string key)
		{
			string value = (string)fTable[key];
			if (value == null && fDefaults != null) value = fDefaults.GetProperty(key);
			return value;
		}

		public ICollection GetAllKeys()
		{
			return AllEntries().Keys;
		}

		public ICollection GetAllValues()
		{
			return AllEntries().Values;
		}

		public Array GetAllSortedKeys()
		{
			Hashtable all = AllEntries();
			string[] keys = new string[all.Count];
			string[] values = new string[all.Count];
			all.Keys.CopyTo(keys, 0);
			for (int i = 0; i < keys.Length; i++) values[i] = (string)all[keys[i]];
			Array.Sort(values, keys, StringComparer.CurrentCulture);
			return keys;
		}

		public Array GetAllSortedValues()
		{
			ICollection all = AllEntries().Values;
			string[] values = new string[all.Count];
			all.CopyTo(values, 0);
			Array.Sort(values, StringComparer.CurrentCulture);
			return values;
		}

		private Hashtable AllEntries()
		{
			if (fDefaults == null) return fTable;
			Hashtable all = (Hashtable)fDefaults.AllEntries().Clone();
			foreach (DictionaryEntry e in fTable) all[e.Key] = e.Value;
			return all;
		}

		private static string Unescape(string s)
		{
			if (s.IndexOf('\\') < 0) return s;
			StringBuilder sb = new StringBuilder(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c != '\\' || i == s.Length - 1) { sb.Append(c); continue; }
				c = s[++i];
				switch (c)
				{
					case 'n': sb.Append('\n'); break;
					case 't': sb.Append('\t'); break;
					case 'r': sb.Append('\r'); break;
					case 'u':
						if (i + 4 < s.Length)
						{
							sb.Append((char)int.Parse(s.Substring(i + 1, 4), NumberStyles.HexNumber));
							i += 4;
						}
						break;
					default: sb.Append(c); break;
				}
			}
			return sb.ToString();
		}
	}
}
