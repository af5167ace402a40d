using System;

namespace Pritelio.Application.Security
{
    /// <summary>
    /// CreateLicense turns this into an AuthorizationError that carries its message.
    /// </summary>
    [Serializable]
    public class HaspProgrammingException : Exception
    {
        public HaspProgrammingException()
        {
        }

        public HaspProgrammingException(string message)
            : base(message)
        {
        }

        public HaspProgrammingException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// A [Serializable] exception needs this constructor to be rebuilt when deserialized, for
        /// example across AppDomain boundaries.
        /// </summary>
        protected HaspProgrammingException(System.Runtime.Serialization.SerializationInfo info,
                                           System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// CreateLicense does not catch this type, so it is not turned into a licence error.
    /// </summary>
    [Serializable]
    public class HaspUpgradeFileException : Exception
    {
        public HaspUpgradeFileException()
        {
        }

        public HaspUpgradeFileException(string message)
            : base(message)
        {
        }

        public HaspUpgradeFileException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected HaspUpgradeFileException(System.Runtime.Serialization.SerializationInfo info,
                                           System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
