/*
 * Declares a single exception type whose constructors pass a message, an inner exception, or both
 * straight to System.Exception.
 */
using System;
using System.Windows.Forms;


namespace Brinora.Telvonex.Native
{
    #region Exception
    public class NativeException : Exception
    {
        public NativeException() : base() { }
        public NativeException(String msg, int win32Err)
            : base(msg) { }
        public NativeException(String msg, Exception innerEx)
            : base(msg, innerEx) { }
        public NativeException(String msg) : base(msg) { }
        /// <summary>
        /// When only a cause is given, Message becomes the fixed text "Exception", so callers
        /// should read InnerException for the details.
        /// </summary>
        public NativeException(Exception innerEx) : base("Exception", innerEx) { }
    }

    #endregion
}
