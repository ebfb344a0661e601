/*
 * Carries an optional message and an optional numeric error code for failures when reading adapter
 * information. The code is stored as an unsigned value and read back as a signed HRESULT.
 */
using System;

namespace Brinora.Telvonex.Native.Net
{
    
    /// <summary>
    /// Adapter exception is thrown when getting adapter information failed.
    /// Please check <see ctype="Brinora.Telvonex.Native.Net.Adapter"/> for the details.
    /// </summary>
    public class AdapterException : Exception
    {
        public AdapterException()
        {
        }

        public AdapterException(String message)
            : base(message)
        {
        }

        /// <summary>
        /// Marked as not CLS-compliant because uint is not a CLS type; the int overloads take the
        /// same codes for other languages.
        /// </summary>
        [CLSCompliant(false)]
        public AdapterException(uint errcode)
        {
            this.error = errcode;
        }

        /// <summary>
        /// The int is cast to uint in an unchecked context, so a negative code keeps its bit
        /// pattern.
        /// </summary>
        public AdapterException(int errcode)
        {
            this.error = (uint)errcode;
        }
        [CLSCompliant(false)]
        public AdapterException(uint errcode, string message)
            : base(message)
        {
            this.error = errcode;
        }

        public AdapterException(int errcode, string message)
            : base(message)
        {
            this.error = (uint)errcode;
        }

        public int HRESULT
        {
            get { return unchecked((int)error); }
        }
        private uint error;
    }
}
