using System;
using System.IO;
using System.Net;
using System.Text;

namespace Intuit.Dalvevik.Quicken.Interface.Net
{
    public class WebResponse : IWebResponse
    {
        public WebResult GetResponse(Endpoint endpoint)
        {
            return Send(endpoint, null, null);
        }

        public WebResult GetPostResponse(Endpoint endpoint, string data, Encoding encoding)
        {
            return Send(endpoint, data ?? string.Empty, encoding);
        }

        private static WebResult Send(Endpoint endpoint, string data, Encoding encoding)
        {
            var result = new WebResult();
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(endpoint.Address);
                BasicHttpBindingType binding = endpoint.BasicHttpBinding;
                request.Method = binding.Method;
                request.Timeout = binding.Timeout;
                if (binding.Headers != null)
                {
                    request.ContentType = binding.Headers.ContentType;
                    request.Accept = binding.Headers.Accept;
                }

                foreach (string item in binding.CustomHeaders ?? new string[0])
                {
                    foreach (string line in (item ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        int colon = line.IndexOf(':');
                        if (colon > 0)
                        {
                            request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                        }
                    }
                }

                if (data != null)
                {
                    byte[] body = encoding.GetBytes(data);
                    request.ContentLength = body.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    result.StatusCode = (WebExceptionStatus)(int)response.StatusCode;
                    result.Response = ReadBody(response);
                }
            }
            catch (WebException e)
            {
                result.StatusCode = e.Status;
                if (e.Response != null)
                {
                    result.Response = ReadBody(e.Response);
                    e.Response.Close();
                }
            }

            return result;
        }

        private static string ReadBody(System.Net.WebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
