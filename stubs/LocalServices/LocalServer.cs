// Stand-in for the remote services the program calls: one small HTTP server on this machine.
// Each service is a class implementing ILocalService in this folder; the server creates one of
// each at start and hands every request to the first route that matches its method, host and path.
// Requests sent through the server as a proxy keep their original host, so a service can answer
// the fixed host names the code holds.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace LocalServices
{
    public interface ILocalService
    {
        void Map(LocalServer server);
    }

    public class LocalRequest
    {
        public string Method { get; set; }
        public string Host { get; set; }
        public string Path { get; set; }
        public NameValueCollection Query { get; set; }
        public NameValueCollection Headers { get; set; }
        public byte[] BodyBytes { get; set; }
        public Match Match { get; set; }

        public string Body
        {
            get { return Encoding.UTF8.GetString(BodyBytes); }
        }
    }

    public class LocalResponse
    {
        public LocalResponse(int status, string body, string contentType = "application/json")
        {
            Status = status;
            Body = Encoding.UTF8.GetBytes(body ?? "");
            ContentType = contentType;
            Headers = new NameValueCollection();
        }

        public int Status { get; set; }
        public byte[] Body { get; set; }
        public string ContentType { get; set; }
        public NameValueCollection Headers { get; private set; }
    }

    public class LocalServer : IDisposable
    {
        private class Route
        {
            public string Method;
            public string Host;
            public Regex Path;
            public Func<LocalRequest, LocalResponse> Handler;
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly List<Route> routes = new List<Route>();
        private readonly Dictionary<Type, ILocalService> services = new Dictionary<Type, ILocalService>();

        /// <summary>Starts on a free port, as the tests do.</summary>
        public LocalServer()
            : this(FreePort())
        {
        }

        public LocalServer(int port)
        {
            Port = port;
            foreach (var type in typeof(LocalServer).Assembly.GetTypes().Where(t => typeof(ILocalService).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract))
            {
                var service = (ILocalService)Activator.CreateInstance(type);
                services[type] = service;
                service.Map(this);
            }
            listener.Prefixes.Add("http://*:" + Port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "LocalServer" }.Start();
        }

        public int Port { get; private set; }

        public string BaseUrl
        {
            get { return "http://127.0.0.1:" + Port; }
        }

        /// <summary>Points a client at this server for the fixed remote host names.</summary>
        public IWebProxy Proxy
        {
            get { return new WebProxy(BaseUrl); }
        }

        public T Service<T>() where T : ILocalService
        {
            return (T)services[typeof(T)];
        }

        /// <summary>Adds a route; a null host answers any host, the path is a regular expression matched whole.</summary>
        public void Map(string method, string host, string pathPattern, Func<LocalRequest, LocalResponse> handler)
        {
            routes.Add(new Route { Method = method, Host = host, Path = new Regex("^" + pathPattern + "$", RegexOptions.IgnoreCase), Handler = handler });
        }

        public void Dispose()
        {
            listener.Close();
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            LocalResponse answer = null;
            try
            {
                var body = new MemoryStream();
                request.InputStream.CopyTo(body);
                var local = new LocalRequest
                {
                    Method = request.HttpMethod,
                    Host = request.Url.Host,
                    Path = request.Url.AbsolutePath,
                    Query = System.Web.HttpUtility.ParseQueryString(request.Url.Query),
                    Headers = request.Headers,
                    BodyBytes = body.ToArray()
                };
                foreach (var route in routes)
                {
                    var match = route.Path.Match(local.Path);
                    if (match.Success && string.Equals(route.Method, local.Method, StringComparison.OrdinalIgnoreCase)
                        && (route.Host == null || string.Equals(route.Host, local.Host, StringComparison.OrdinalIgnoreCase)))
                    {
                        local.Match = match;
                        answer = route.Handler(local);
                        break;
                    }
                }
                answer = answer ?? new LocalResponse(404, "not found", "text/plain");
            }
            catch (Exception e)
            {
                answer = new LocalResponse(500, e.Message, "text/plain");
            }
            var response = context.Response;
            response.StatusCode = answer.Status;
            response.ContentType = answer.ContentType;
            foreach (string name in answer.Headers)
            {
                response.Headers[name] = answer.Headers[name];
            }
            response.ContentLength64 = answer.Body.Length;
            response.OutputStream.Write(answer.Body, 0, answer.Body.Length);
            response.Close();
        }
    }
}
