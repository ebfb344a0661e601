using System;
using InTheHand.Runtime.InteropServices;
using System.Runtime.InteropServices;

namespace InTheHand.Runtime.InteropServices
{
	/// <summary>
	/// Summary description for GCHandleHelper.
	/// </summary>
	public sealed class GCHandleHelper
	{
		private GCHandleHelper()
		{
		}

        /// <summary>
        /// Allocates a GCHandle that references an object with Pinned handle type
        /// </summary>
        /// <param name="obj">Object you wish to reference</param>
        /// <returns></returns>
        public static System.Runtime.InteropServices.GCHandle Alloc(Object obj) 
        {
            return System.Runtime.InteropServices.GCHandle.Alloc(obj, GCHandleType.Pinned);
        }

        /// <summary>
        /// Get the pinned address
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public static System.IntPtr AddrOfPinnedObject(System.Runtime.InteropServices.GCHandle handle) 
        {
            if (_isCELBUG1 && handle.Target.GetType().IsClass) 
            {
                return new IntPtr(handle.AddrOfPinnedObject().ToInt32() + 4);
            }
            return handle.AddrOfPinnedObject();
        }

        internal static int GetPointer(GCHandle handle)
        {
            if (_isCELBUG1 && handle.Target.GetType().IsClass)
            {
                return handle.AddrOfPinnedObject().ToInt32() + 4;
            }
            return handle.AddrOfPinnedObject().ToInt32();
        }

        #region Constants

        private static readonly bool _isCELBUG1 = System.Environment.Version.Major == 1 && System.Environment.OSVersion.Platform == System.PlatformID.WinCE;

        #endregion
	}
}
