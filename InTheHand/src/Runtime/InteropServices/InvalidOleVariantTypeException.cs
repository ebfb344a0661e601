using System;

namespace InTheHand.Runtime.InteropServices
{
    /// <summary>
    /// The exception that is thrown when an OLE variant type is not able to 
    /// be converted to a common language runtime VARIANT type.
    /// </summary>
    public class InvalidOleVariantTypeException : SystemException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidOleVariantTypeException"/> class.
        /// </summary>
        public InvalidOleVariantTypeException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidOleVariantTypeException"/>
        /// class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the exception.</param>
        public InvalidOleVariantTypeException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidOleVariantTypeException"/>
        /// class with a specified error message and the HRESULT of the error.
        /// </summary>
        /// <param name="message">The message that describes the exception.</param>
        /// <param name="inner">The exception that is the cause of the current exception. If the
        /// innerException parameter is not a null reference, the current exception is raised in
        /// a catch block that handles the inner exception.</param>
        public InvalidOleVariantTypeException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
