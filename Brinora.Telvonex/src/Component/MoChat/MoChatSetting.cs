using System;

using Brinora.Telvonex.Native;

namespace Brinora.Telvonex.Component.MoChat
{
	public class MoChatSetting
	{
		private const string CONTACT_VER = "cv";
		private const string MY_PICT_FILE_NAME = "MyPictFileName";

		private int fMoChatContactVer;
		
		private string fMyPictFilename;

		public int CurContactVer
		{
			get { return fMoChatContactVer; }
			set 
			{
				fMoChatContactVer = value;
				StoreToRegistry();
			}
		}

		public string MyPictFilename
		{
			get { return fMyPictFilename; }
			set 
			{
				fMyPictFilename = value;
				StoreToRegistry();
			}
		}

		public MoChatSetting()
		{
			fMoChatContactVer = 0;
			fMyPictFilename = "";
			LoadFromRegistry();
		}

		public void LoadFromRegistry()			 
		{
			RegistryKey root = OpenSettingRoot();
			try
			{
				object objMoChatContactVer = root.GetValue(CONTACT_VER);
				object objMyPictFilename = root.GetValue(MY_PICT_FILE_NAME);
				fMoChatContactVer = (int) objMoChatContactVer;
				fMyPictFilename = (string) objMyPictFilename;
				root.Close();
			}
			catch (Exception)
			{
				root.Close();
				StoreToRegistry();
			}
		}

		public void StoreToRegistry()
		{
			RegistryKey root = OpenSettingRoot();
			root.SetValue(CONTACT_VER, fMoChatContactVer);
			root.SetValue(MY_PICT_FILE_NAME, fMyPictFilename);
			root.Close();
		}

		private RegistryKey OpenSettingRoot()
		{
			RegistryKey appRoot = Core.MoApp.INST.OpenRootKey();
			RegistryKey root = appRoot.OpenSubKey("MoChat", true);
			if (root == null)
				root = appRoot.CreateSubKey("MoChat", false);
			appRoot.Close();
			return root;
		}
	}
}
