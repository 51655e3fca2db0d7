/*
 * Exception for a rejected user ID or password. The internal factory builds it from a server
 * authorization error, wraps that error as the inner exception and copies the HTTP status and
 * server error fields; the public constructors create it without those fields.
 */
using System;
using System.Runtime.Serialization;
using System.Linq.Expressions;

namespace Intuit.Spc.Authorization
{
    [Serializable]
    public class InvalidSignInException : AuthorizationException
    {
        #region internal methods

        internal static InvalidSignInException CreateInvalidSignInException(AuthorizationException innerException)
        {
            // Copies only the status, error, description and URI; ServerErrorReason and
            // ServerErrorReasonDetail are not carried over. The fixed message replaces the
            // server's own description.
            return new InvalidSignInException("Your User ID or password was entered incorrectly. Please try again.", innerException)
            {
                HttpStatusCode = innerException.HttpStatusCode,
                ServerError = innerException.ServerError,
                ServerErrorDescription = innerException.ServerErrorDescription,
                ServerErrorUri = innerException.ServerErrorUri
            };
        }

        #endregion

        #region Constructors

        public InvalidSignInException()
        {
        }

        public InvalidSignInException(String message)
            : base(message)
        {
        }

        public InvalidSignInException(String message, Exception innerException) 
            : base(message, innerException)
        {
        }

        #endregion

        /// <summary>
        /// Adds nothing to what the base writes, as this type declares no fields of its own.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
