namespace Intuit.Dalvevik.Quicken.Interface.Net
{
    /// <summary>
    /// A web request to make: its address and how to send it.
    /// </summary>
    public class Endpoint
    {
        public string Address { get; set; }

        public BasicHttpBindingType BasicHttpBinding { get; set; }
    }

    public class BasicHttpBindingType
    {
        public string Method { get; set; }

        /// <summary>Milliseconds.</summary>
        public int Timeout { get; set; }

        public BasicHttpBindingTypeHeaders Headers { get; set; }

        /// <summary>Extra headers, each "name:value"; an item may hold several such lines.</summary>
        public string[] CustomHeaders { get; set; }
    }

    public class BasicHttpBindingTypeHeaders
    {
        public string ContentType { get; set; }

        public string Accept { get; set; }
    }

    /// <summary>
    /// The outcome of a web request. A reply with a success status gives that HTTP status cast to
    /// WebExceptionStatus; an HTTP error gives ProtocolError with the error body in Response; a
    /// request that got no reply gives the WebException's status.
    /// </summary>
    public class WebResult
    {
        public string Response { get; set; }

        public System.Net.WebExceptionStatus StatusCode { get; set; }

        public bool AuthHeaderMissing { get; set; }
    }
}
