using System;

using Brinora.Telvonex.Native;

namespace Brinora.Telvonex.Native
{
	/*Summary: This class contains the machine's regidtry root key. The root key holds 
         * major sets of information such as the data about classed (associations between 
         * file name extensions and programmatic classes) and about the current state of the 
         * machine, including hardware and software configuration.
         */
    public sealed class Registry
    {
        public static readonly RegistryKey LocalMachine  = new RegistryKey((UInt32)RegistryKey.HKEY.LocalMachine,    "HKEY_LOCAL_MACHINE",     true, true);
        public static readonly RegistryKey CurrentUser   = new RegistryKey((UInt32)RegistryKey.HKEY.CurrentUser,     "HKEY_CURRENT_USER",      true, true);
        public static readonly RegistryKey ClassesRoot   = new RegistryKey((UInt32)RegistryKey.HKEY.ClassesRoot,     "HKEY_CLASSES_ROOT",	    true, true);
        public static readonly RegistryKey Users          = new RegistryKey((UInt32)RegistryKey.HKEY.Users,           "HKEY_USERS",		        true, true);
    }
}
