// Stand-in for the maker's platform: the start program. It serves the site folder through
// System.Web on an HttpListener bound to 127.0.0.1: Host.exe <port> [data file].
using System;
using System.IO;
using System.Net;
using System.Web;
using System.Web.Hosting;

namespace Welririx.Host
{
    public class Host : MarshalByRefObject
    {
        public static void Main(string[] args)
        {
            string site = Path.GetDirectoryName(Path.GetDirectoryName(typeof(Host).Assembly.Location));
            string seed = Path.Combine(site, "App_Data", "Billing.xml");
            string data = args.Length > 1 ? Path.GetFullPath(args[1]) : seed;
            if (!File.Exists(data))
                File.Copy(seed, data);
            Host host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", site);
            host.Run(int.Parse(args[0]), data);
        }

        public override object InitializeLifetimeService() { return null; }

        /// <summary>Runs inside the ASP.NET application domain, where a worker request must live.</summary>
        public void Run(int port, string dataFile)
        {
            AppDomain.CurrentDomain.SetData("DataFile", dataFile);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:" + port + "/");
            while (true)
                HttpRuntime.ProcessRequest(new ListenerWorkerRequest(listener.GetContext()));
        }
    }

    /// <summary>Passes verb, headers and body in, and status, headers and body out.</summary>
    public class ListenerWorkerRequest : SimpleWorkerRequest
    {
        private readonly HttpListenerContext context;
        private readonly byte[] body;
        private readonly MemoryStream output = new MemoryStream();

        public ListenerWorkerRequest(HttpListenerContext context)
            : base(PathOf(context).TrimStart('/'), context.Request.Url.Query.TrimStart('?'), TextWriter.Null)
        {
            this.context = context;
            MemoryStream input = new MemoryStream();
            context.Request.InputStream.CopyTo(input);
            body = input.ToArray();
        }

        public override string GetHttpVerbName() { return context.Request.HttpMethod; }
        public override string GetUriPath() { return PathOf(context); }
        public override string GetFilePath() { return PathOf(context); }
        public override string GetPathInfo() { return ""; }
        public override string GetRawUrl() { return context.Request.Url.PathAndQuery; }
        /// <summary>The site's root opens the start applet.</summary>
        private static string PathOf(HttpListenerContext context) { return context.Request.Url.AbsolutePath == "/" ? "/Open.axd" : context.Request.Url.AbsolutePath; }
        public override string GetKnownRequestHeader(int index) { return context.Request.Headers[GetKnownRequestHeaderName(index)]; }
        public override string GetUnknownRequestHeader(string name) { return context.Request.Headers[name]; }
        public override byte[] GetPreloadedEntityBody() { return body; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        public override int GetTotalEntityBodyLength() { return body.Length; }
        public override void SendStatus(int statusCode, string statusDescription) { context.Response.StatusCode = statusCode; }
        public override void SendKnownResponseHeader(int index, string value) { SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value); }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                context.Response.ContentType = value;
            else if (!name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                context.Response.AppendHeader(name, value);
        }

        public override void SendResponseFromMemory(byte[] data, int length) { output.Write(data, 0, length); }
        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (FileStream file = File.OpenRead(filename))
            {
                file.Seek(offset, SeekOrigin.Begin);
                byte[] buffer = new byte[length < 0 ? file.Length - offset : length];
                file.Read(buffer, 0, buffer.Length);
                output.Write(buffer, 0, buffer.Length);
            }
        }

        public override void EndOfRequest()
        {
            context.Response.ContentLength64 = output.Length;
            output.WriteTo(context.Response.OutputStream);
            context.Response.Close();
        }
    }
}
