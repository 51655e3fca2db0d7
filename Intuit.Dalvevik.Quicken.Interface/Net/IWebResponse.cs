using System.Text;

namespace Intuit.Dalvevik.Quicken.Interface.Net
{
    /// <summary>
    /// Makes web requests, served under the key typeof(IWebResponse).ToString().
    /// </summary>
    public interface IWebResponse
    {
        /// <summary>A request without a body (GET, DELETE).</summary>
        WebResult GetResponse(Endpoint endpoint);

        /// <summary>A request with a body (POST, PUT).</summary>
        WebResult GetPostResponse(Endpoint endpoint, string data, Encoding encoding);
    }
}
