/*
 * Exception for failed exchanges with a server. It is built from a plain message, from a message
 * and its cause, from an HTTP response, or from raw content that could not be used.
 */
using System;
using System.Net.Http;

namespace Intuit.Spc.Authorization
{
    [Serializable]
    public class NetworkCommunicationException : Exception
    {
        public NetworkCommunicationException(String message)
            : base(message)
        {
        }

        public NetworkCommunicationException(String message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Example: a 503 response with reason Service Unavailable gives "Unexpected HTTP status
        /// 503 Service Unavailable from " followed by the request address, which is empty when
        /// RequestMessage is null.
        /// </summary>
        public NetworkCommunicationException(HttpResponseMessage httpResponseMessage)
            : base("Unexpected HTTP status " + (int)httpResponseMessage.StatusCode + " " + httpResponseMessage.ReasonPhrase + " from " + httpResponseMessage.RequestMessage?.RequestUri)
        {
        }

        internal static NetworkCommunicationException CreateUnexpectedContentException(String content, Exception innerException)
        {
            // The raw content goes into the message between quotes, and the cause becomes the
            // inner exception.
            return new NetworkCommunicationException("Unexpected response content: '" + content + "'", innerException);
        }
    }
}
