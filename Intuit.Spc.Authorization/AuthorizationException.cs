/*
 * Exception for authorization failures that carries, besides the message and inner exception, the
 * HTTP status and the server's error fields. Their setters are internal, and the shown factory is
 * what fills them; the public constructors leave them at their defaults.
 */
using System;
using System.Net;
using System.Runtime.Serialization;

namespace Intuit.Spc.Authorization
{
    [Serializable]
    public class AuthorizationException : Exception
    {
        #region internal methods

        /// <summary>
        /// Builds the exception for an error answer of the authorization server. The message is the
        /// server's description, or its error code when it sent none.
        /// </summary>
        internal static AuthorizationException CreateServerErrorException(HttpStatusCode httpStatusCode, String error, AuthorizationServerError serverError, String errorDescription, String errorReason, String errorReasonDetail, Exception innerException)
        {
            // Example: with errorDescription null and error "invalid_grant", the message is
            // "invalid_grant"; with a description present, the description wins and the code stays
            // only in ServerError.
            return new AuthorizationException(String.IsNullOrEmpty(errorDescription) ? error : errorDescription, innerException)
            {
                HttpStatusCode = httpStatusCode,
                ServerError = serverError,
                ServerErrorDescription = errorDescription,
                ServerErrorReason = errorReason,
                ServerErrorReasonDetail = errorReasonDetail
            };
        }

        #endregion

        #region Constructors

        public AuthorizationException()
        {
        }

        public AuthorizationException(String message)
            : base(message)
        {
        }

        public AuthorizationException(String message, Exception innerException)
            : base(message, innerException)
        {
        }

        #endregion

        /// <summary>
        /// Stays 0 when built with a public constructor, because HttpStatusCode has no member for
        /// that value.
        /// </summary>
        public HttpStatusCode HttpStatusCode { get; internal set; }

        /// <summary>
        /// Defaults to Unknown, the first member, so callers that filter on a specific server error
        /// skip exceptions built without the factory.
        /// </summary>
        public AuthorizationServerError ServerError { get; internal set; }

        public String ServerErrorDescription { get; internal set; }

        /// <summary>
        /// The factory does not set this one, so it stays null on exceptions it creates.
        /// </summary>
        public String ServerErrorUri { get; internal set; }

        public String ServerErrorReason { get; internal set; }

        public String ServerErrorReasonDetail { get; internal set; }
    }
}
