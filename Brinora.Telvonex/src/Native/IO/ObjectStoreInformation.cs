/*
 * Reads the device's object store totals by calling the Windows CE GetStoreInformation function
 * from coredll. Callers use the static method and read StoreSize and FreeSize from the returned
 * value.
 */
using System;
using System.Runtime.InteropServices;

namespace Brinora.Telvonex.Native.IO
{
    /// <summary>
    /// Contains structure and API for querying object store information
    /// </summary>
    public struct ObjectStoreInformation
    {
        #region Members
        /// <summary>
        /// The total size of the store.
        /// </summary>
        public int StoreSize;
        /// <summary>
        /// The amount of free space left in the store.
        /// </summary>
        public int FreeSize;
        #endregion

        /// <summary>
        /// The native call fills the fields in declaration order, so StoreSize and FreeSize must
        /// keep their order and int type.
        /// </summary>
        [DllImport("coredll", EntryPoint = "GetStoreInformation", SetLastError = true)]
        static extern int GetStoreInformationCE(out ObjectStoreInformation lpsi);

        public static ObjectStoreInformation GetStoreInformation()
        {
            try
            {
                ObjectStoreInformation objectStoreInfo = new ObjectStoreInformation();
                GetStoreInformationCE(out objectStoreInfo);
                return objectStoreInfo;
            }
            catch (Exception)
            {
                // Any managed exception raised by the call is replaced by a NativeException with a
                // fixed message.
                throw new NativeException("Error retrieving ObjectStoreInformation.");
            }
        }
    }
}
