/*
 * Exception for container persistence failures. It can carry a ContainerErrorCodes value alongside
 * the usual message and inner exception.
 */
namespace Intuit.Dalvevik.Wte.TaxContainer
{
    using System;

    [Serializable()]
    public class PersistenceException : Exception
    {
        #region Fields

        /// <summary>
        /// Set only by the constructors that take an error code; the others leave it at the enum's
        /// default zero value.
        /// </summary>
        private ContainerErrorCodes containerExceptionErrorCode;

        #endregion Fields

        #region Properties

        public ContainerErrorCodes ContainerExceptionErrorCode
        {
            get
            {
                return this.containerExceptionErrorCode;
            }
        }
        #endregion Properties
        #region Constructors

        public PersistenceException()
            : base()
        {
        }

        public PersistenceException(string message)
            : base(message)
        {
        }

        public PersistenceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Restores only the base Exception data. The error code is not written to or read from
        /// SerializationInfo, so a deserialized instance reports the default code.
        /// </summary>
        protected PersistenceException(System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The message falls back to the base Exception's default text.
        /// </summary>
        public PersistenceException(ContainerErrorCodes exceptionErrorCode)
            : base()
        {
            this.containerExceptionErrorCode = exceptionErrorCode;
        }

        public PersistenceException(ContainerErrorCodes exceptionErrorCode, string errorMessage)
            : base(errorMessage)
        {
            this.containerExceptionErrorCode = exceptionErrorCode;
        }

        public PersistenceException(ContainerErrorCodes exceptionErrorCode, string message, Exception innerException)
            : base(message, innerException)
        {
            this.containerExceptionErrorCode = exceptionErrorCode;
        }

        #endregion Constructors
    }
}
