using System;
using System.Runtime.Serialization;

namespace Pritelio.Application.Security
{
    /// <summary>
    /// Security file error exception
    /// </summary>
    [Serializable]
    public class SecurityFileException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SecurityFileException" /> class.
        /// </summary>
        public SecurityFileException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SecurityFileException" /> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public SecurityFileException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SecurityFileException" /> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="inner">The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic) if no inner exception is specified.</param>
        public SecurityFileException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SecurityFileException"/> class.
        /// </summary>
        /// <param name="info">The <see cref="System.Runtime.Serialization.SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="System.Runtime.Serialization.StreamingContext" /> that contains contextual information about the source or destination.</param>
        protected SecurityFileException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
