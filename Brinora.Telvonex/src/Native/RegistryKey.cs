/*
 * A key of the registry, opened from one of the root keys (see Registry). The runtime's registry
 * holds the values; a root key stays open for the life of the process.
 */
using System;

namespace Brinora.Telvonex.Native
{
	public class RegistryKey : IDisposable
	{
		public enum HKEY : uint
		{
			ClassesRoot = RootKeys.ClassesRoot,
			CurrentUser = RootKeys.CurrentUser,
			LocalMachine = RootKeys.LocalMachine,
			Users = RootKeys.Users
		}

		private Microsoft.Win32.RegistryKey fKey;
		private bool fIsRoot;

		public RegistryKey(uint hKey, string name, bool writable, bool isRoot)
			: this(OpenRoot((HKEY)hKey), name, writable, isRoot)
		{
		}

		private RegistryKey(Microsoft.Win32.RegistryKey key, string name, bool writable, bool isRoot)
		{
			fKey = key;
			fIsRoot = isRoot;
		}

		private static Microsoft.Win32.RegistryKey OpenRoot(HKEY hKey)
		{
			switch (hKey)
			{
				case HKEY.ClassesRoot:
					return Microsoft.Win32.Registry.ClassesRoot;
				case HKEY.CurrentUser:
					return Microsoft.Win32.Registry.CurrentUser;
				case HKEY.LocalMachine:
					return Microsoft.Win32.Registry.LocalMachine;
				default:
					return Microsoft.Win32.Registry.Users;
			}
		}

		/// <summary>
		/// Null when the key does not exist.
		/// </summary>
		public RegistryKey OpenSubKey(string name, bool writable)
		{
			Microsoft.Win32.RegistryKey key = fKey.OpenSubKey(name, writable);
			return key == null ? null : new RegistryKey(key, name, writable, false);
		}

		/// <summary>
		/// Opens the key for writing, creating it when absent; a volatile key is not kept on disk.
		/// </summary>
		public RegistryKey CreateSubKey(string name, bool createVolatile)
		{
			Microsoft.Win32.RegistryKey key = fKey.CreateSubKey(name, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree,
				createVolatile ? Microsoft.Win32.RegistryOptions.Volatile : Microsoft.Win32.RegistryOptions.None);
			return new RegistryKey(key, name, true, false);
		}

		/// <summary>
		/// A string, an int or a byte array; null when the value is absent.
		/// </summary>
		public object GetValue(string name)
		{
			return fKey.GetValue(name);
		}

		public void SetValue(string name, object value)
		{
			fKey.SetValue(name, value);
		}

		/// <summary>
		/// May be called more than once; root keys are not closed.
		/// </summary>
		public void Close()
		{
			if (!fIsRoot && fKey != null)
			{
				fKey.Close();
				fKey = null;
			}
		}

		public void Dispose()
		{
			Close();
		}
	}
}
