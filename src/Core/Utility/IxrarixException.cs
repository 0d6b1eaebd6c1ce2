namespace IXRARIX.Core.Utility
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// An IXRARIXException represents an error has occurred in an IXRARIX library that 
    /// is meant to be dispayed to the user.
    /// </summary>
    public class IXRARIXException : System.Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IXRARIXException"/> class.
        /// </summary>
        /// <param name="message">The message describing the error.</param>
        public IXRARIXException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IXRARIXException"/> class.
        /// </summary>
        /// <param name="info">See <see cref="Exception.Exception(SerializationInfo, StreamingContext)"/>.</param>
        /// <param name="context">See <see cref="Exception.Exception(SerializationInfo, StreamingContext)"/>.</param>
        protected IXRARIXException(SerializationInfo info, StreamingContext context)
            : base(info, context) 
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IXRARIXException"/> class.
        /// </summary>
        /// <param name="message">The message describing the error.</param>
        /// <param name="innerException">The inner exception.</param>
        public IXRARIXException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public IXRARIXException(string format, params object[] args)
            : this(string.Format(format, args))
        {
        }

        /// <summary>
        /// Gets the exception messages.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <returns></returns>
        public static List<string> GetExceptionMessages(Exception exception)
        {
            // Messages are gathered outermost first, walking the InnerException chain, so the user
            // sees the top-level message before its causes.
            List<string> messages = new List<string>();
            Action<Exception> processInnerExcpetions = null;
            // The lambda calls itself through the local variable, which is why it is declared null
            // first and assigned afterwards.
            processInnerExcpetions = (e) =>
            {
                if (null != e)
                {
                    // Exceptions with empty or whitespace-only messages are skipped but their
                    // inner exceptions are still visited, so a null argument yields an empty list.
                    if (false == string.IsNullOrWhiteSpace(e.Message))
                    {
                        messages.Add(e.Message);
                    }
                    processInnerExcpetions(e.InnerException);
                }
            };
            processInnerExcpetions(exception);

            return messages;
        }
    }
}
