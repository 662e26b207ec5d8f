// Stand-in for xsp4, Mono's ASP.NET web server: Debian's mono-xsp4 stops at start on this Mono
// (its Mono.Security lacks the TLS types xsp4 was built against). This plain host serves one
// ASP.NET application folder over HTTP on an address of this machine, through System.Web's own
// hosting (ApplicationHost, HttpRuntime), one request at a time.
//   mono WebHost.exe <application folder> <http://127.0.0.1:port/>
using System;
using System.IO;
using System.Net;
using System.Web;
using System.Web.Hosting;

public class WebHost : MarshalByRefObject
{
    static void Main(string[] args)
    {
        var host = (WebHost)ApplicationHost.CreateApplicationHost(typeof(WebHost), "/", Path.GetFullPath(args[0]));
        var listener = new HttpListener();
        listener.Prefixes.Add(args[1]);
        listener.Start();
        Console.WriteLine("Serving {0} at {1}", args[0], args[1]);
        while (true)
        {
            HttpListenerContext c = listener.GetContext();
            byte[] body = new byte[c.Request.ContentLength64 > 0 ? c.Request.ContentLength64 : 0];
            for (int n = 0; n < body.Length; )
                n += c.Request.InputStream.Read(body, n, body.Length - n);
            var response = new MemoryStream();
            int status = host.Process(c.Request.HttpMethod, c.Request.Url.AbsolutePath.TrimStart('/'), c.Request.Url.Query.TrimStart('?'), c.Request.ContentType, body, response);
            c.Response.StatusCode = status;
            c.Response.OutputStream.Write(response.ToArray(), 0, (int)response.Length);
            c.Response.Close();
        }
    }

    /// <summary>
    /// Runs one request in the application; gives its status and writes its body to output.
    /// </summary>
    public int Process(string verb, string page, string query, string contentType, byte[] body, Stream output)
    {
        var writer = new StreamWriter(output);
        var request = new Request(page, query, writer, verb, contentType, body);
        HttpRuntime.ProcessRequest(request);
        request.Done.WaitOne();
        writer.Flush();
        return request.Status;
    }

    class Request : SimpleWorkerRequest
    {
        readonly string verb, contentType;
        readonly byte[] body;
        internal readonly System.Threading.ManualResetEvent Done = new System.Threading.ManualResetEvent(false);
        internal int Status = 200;

        internal Request(string page, string query, TextWriter output, string verb, string contentType, byte[] body) : base(page, query, output)
        {
            this.verb = verb;
            this.contentType = contentType;
            this.body = body;
        }

        public override string GetHttpVerbName() { return verb; }
        public override string GetKnownRequestHeader(int index)
        {
            if (index == HeaderContentType)
                return contentType;
            if (index == HeaderContentLength)
                return body.Length.ToString();
            return base.GetKnownRequestHeader(index);
        }
        public override byte[] GetPreloadedEntityBody() { return body; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; base.SendStatus(statusCode, statusDescription); }
        public override void EndOfRequest() { base.EndOfRequest(); Done.Set(); }
    }
}
