using System;
using System.Runtime.InteropServices;

namespace InTheHand.WindowsCE
{
    /// <summary>
    /// Defines the platform-independent format of a GUID for DCOM interfaces.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal sealed class CEGuid
    {
        private uint Data1;
        private uint Data2;
        private uint Data3;
        private uint Data4;

        internal CEGuid()
        {
            Data1 = 0;
            Data2 = 0;
            Data3 = 0;
            Data4 = 0;
        }

        /// <summary>
        /// Gets a value that indicates the System CEGuid.
        /// </summary>
        public static CEGuid System
        {
            get
            {
                CEGuid p = new CEGuid();
                p.Data1 = 0;
                p.Data2 = 0;
                p.Data3 = 0;
                p.Data4 = 0;
                return p;
            }
        }

        /// <summary>
        /// Gets a value that indicates the Invalid CEGuid.
        /// </summary>
        public static CEGuid Invalid
        {
            get
            {
                CEGuid p = new CEGuid();
                p.Data1 = UInt32.MaxValue;
                p.Data2 = UInt32.MaxValue;
                p.Data3 = UInt32.MaxValue;
                p.Data4 = UInt32.MaxValue;
                return p;
            }
        }

        /// <summary>
        /// Returns a value that indicates whether the CeGuid is the System CeGuid.
        /// </summary>
        public bool IsSystem
        {
            get
            {
                if ((Data1 == 0) && (Data2 == 0) && (Data3 == 0) && (Data4 == 0))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns a value that indicates whether the CeGuid is the Invalid CeGuid.
        /// </summary>
        public bool IsInvalid
        {
            get
            {
                if ((Data1 == UInt32.MaxValue) && (Data2 == UInt32.MaxValue) && (Data3 == UInt32.MaxValue) && (Data4 == UInt32.MaxValue))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns a string representation of the CeGuid.
        /// </summary>
        /// <returns>A string representation of the CeGuid.</returns>
        public override string ToString()
        {
            return Data1.ToString() + "-" + Data2.ToString() + "-" + Data3.ToString() + "-" + Data4.ToString();
        }
    }
}
