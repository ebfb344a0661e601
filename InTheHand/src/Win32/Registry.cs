/*
 * The device registry, reached through Microsoft.Win32 (file-backed under Mono). Keys are opened
 * writable, as the device's RegOpenKeyEx ignores the requested access: a key from OpenSubKey may
 * be written and have subkeys deleted. GetValue gives null for a missing value, and DWORD values
 * come back as boxed int.
 */
namespace InTheHand.Win32
{
	/// <summary>
	/// Provides the root keys of the registry.
	/// </summary>
	public sealed class Registry
	{
		private Registry() { }

		/// <summary>
		/// HKEY_LOCAL_MACHINE.
		/// </summary>
		public static readonly RegistryKey LocalMachine = new RegistryKey(Microsoft.Win32.Registry.LocalMachine);
	}

	/// <summary>
	/// Represents a key in the registry.
	/// </summary>
	public sealed class RegistryKey
	{
		private Microsoft.Win32.RegistryKey key;

		internal RegistryKey(Microsoft.Win32.RegistryKey key)
		{
			this.key = key;
		}

		private static RegistryKey Wrap(Microsoft.Win32.RegistryKey key)
		{
			return key == null ? null : new RegistryKey(key);
		}

		/// <summary>
		/// Opens the subkey name, or returns null if it does not exist.
		/// </summary>
		public RegistryKey OpenSubKey(string name)
		{
			return Wrap(key.OpenSubKey(name, true));
		}

		/// <summary>
		/// Opens the subkey name, creating it if it does not exist.
		/// </summary>
		public RegistryKey CreateSubKey(string name)
		{
			return Wrap(key.CreateSubKey(name));
		}

		/// <summary>
		/// Deletes the subkey name with its own subkeys, as the device's RegDeleteKey does; a
		/// missing subkey throws ArgumentException only when throwOnMissingSubKey is true.
		/// </summary>
		public void DeleteSubKey(string subkey, bool throwOnMissingSubKey)
		{
			key.DeleteSubKeyTree(subkey, throwOnMissingSubKey);
		}

		public object GetValue(string name)
		{
			return key.GetValue(name);
		}

		/// <summary>
		/// Stores a string as REG_SZ and an int as REG_DWORD.
		/// </summary>
		public void SetValue(string name, object value)
		{
			key.SetValue(name, value);
		}

		public void Close()
		{
			key.Close();
		}
	}
}
