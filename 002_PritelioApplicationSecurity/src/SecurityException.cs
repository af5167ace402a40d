using System;
using System.Globalization;
using Pritelio.Application.Security.Properties;

namespace Pritelio.Application.Security
{
    /// <summary>
    /// The key operation that failed.
    /// </summary>
    public enum SecurityExceptionType
    {
        Read,
        Write,
        ApiNotSupported,
        ApiWriteError
    }

    /// <summary>
    /// A failed key operation. VendorAladdin turns it into an AuthorizationError with its message.
    /// </summary>
    [Serializable]
    public class SecurityException : Exception
    {
        public SecurityException(SecurityExceptionType type)
            : this(type, null)
        {
        }

        public SecurityException(SecurityExceptionType type, Exception inner)
            : base(string.Format(CultureInfo.CurrentCulture, Resources.Security, type), inner)
        {
            Type = type;
        }

        public SecurityExceptionType Type { get; private set; }
    }
}
