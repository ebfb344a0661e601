/*
 * Keeps the RSS settings in an Rss subkey under the application's root registry key: the maximum number
 * of items kept per channel (0 = unlimited) and whether pushed feed updates are fetched. The constructor
 * loads them; StoreToRegistry writes them back. Pushable is stored as 0/1.
 */
using System;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Native;

namespace Brinora.Telvonex.Component.Rss2
{
	public class RssSetting
	{
		private const string MAX_ITEMS = "MaxNumOfItemPerFeed";
		private const string PUSHABLE = "Pushable";

		private int fMaxNumOfItemPerFeed = 20;
		private bool fPushable = true;

		public int MaxNumOfItemPerFeed
		{
			get { return fMaxNumOfItemPerFeed; }
			set { fMaxNumOfItemPerFeed = value; }
		}

		public bool Pushable
		{
			get { return fPushable; }
			set { fPushable = value; }
		}

		public RssSetting()
		{
			RegistryKey key = OpenSettingRoot();
			try
			{
				fMaxNumOfItemPerFeed = (int)key.GetValue(MAX_ITEMS);
				fPushable = (int)key.GetValue(PUSHABLE) != 0;
				key.Close();
			}
			catch (Exception)
			{
				// first run: write the defaults
				key.Close();
				StoreToRegistry();
			}
		}

		public void StoreToRegistry()
		{
			RegistryKey key = OpenSettingRoot();
			key.SetValue(MAX_ITEMS, fMaxNumOfItemPerFeed);
			key.SetValue(PUSHABLE, fPushable ? 1 : 0);
			key.Close();
		}

		private RegistryKey OpenSettingRoot()
		{
			RegistryKey rootKey = MoApp.INST.OpenRootKey();
			RegistryKey rssKey = rootKey.OpenSubKey("Rss", true);
			if (rssKey == null)
				rssKey = rootKey.CreateSubKey("Rss", false);
			rootKey.Close();
			return rssKey;
		}
	}
}
