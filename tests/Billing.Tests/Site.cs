using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace Billing.Tests
{
    /// <summary>
    /// The site started as the README says, on a free loopback port with its own copy of the seed
    /// data, driven as a browser would: get a view, post a rule with control values, follow the
    /// redirect, read the HTML.
    /// </summary>
    public abstract class Site : IDisposable
    {
        private readonly Process host;
        private readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
        private readonly string address;
        public string Url { get; private set; }
        public string Html { get; private set; }

        protected Site()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Billing.sln")))
                root = Path.GetDirectoryName(root);
            string bin = Path.Combine(root, "src", "Welririx", "bin");
            DataSet data = new DataSet();
            data.ReadXml(Path.Combine(root, "src", "Welririx", "App_Data", "Billing.xml"), XmlReadMode.ReadSchema);
            Seed(data);
            string file = Path.GetTempFileName();
            data.WriteXml(file, XmlWriteMode.WriteSchema);
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            address = "http://127.0.0.1:" + port;
            host = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "Host.exe") + "\" " + port + " \"" + file + "\"")
                { UseShellExecute = false, RedirectStandardOutput = true });
            host.StandardOutput.ReadLine();
        }

        /// <summary>Rows the test class adds to its copy of the seed data.</summary>
        protected virtual void Seed(DataSet data) { }

        public string Open(string path = "/")
        {
            return Read(client.GetAsync(address + path).Result);
        }

        /// <summary>Posts a rule from the shown view, as its links and boxes do.</summary>
        public string Post(string rule, string source = "", string parameter = "", params string[] fields)
        {
            var form = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("__RULE", rule),
                new KeyValuePair<string, string>("__SOURCE", source),
                new KeyValuePair<string, string>("__PARAM", parameter)
            };
            form.AddRange(fields.Select(f => new KeyValuePair<string, string>(f.Substring(0, f.IndexOf('=')), f.Substring(f.IndexOf('=') + 1))));
            return Read(client.PostAsync(Url, new FormUrlEncodedContent(form)).Result);
        }

        private string Read(HttpResponseMessage response)
        {
            Url = response.RequestMessage.RequestUri.ToString();
            Html = response.Content.ReadAsStringAsync().Result;
            return Html;
        }

        /// <summary>The texts of the tree's nodes, in the order shown.</summary>
        public string[] Nodes()
        {
            return Regex.Matches(Html, "class=\"node[^\"]*\"[^>]*>([^<]*)<").Cast<Match>().Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)).ToArray();
        }

        /// <summary>The input or list of that name as rendered, or null.</summary>
        public string Control(string name)
        {
            Match match = Regex.Match(Html, "<(input|select) type=\"text\" name=\"" + Regex.Escape(name) + "\"[^>]*>|<select name=\"" + Regex.Escape(name) + "\".*?</select>");
            return match.Success ? WebUtility.HtmlDecode(match.Value) : null;
        }

        /// <summary>The text of a box as rendered.</summary>
        public string Value(string name)
        {
            return Regex.Match(Control(name) ?? "", "value=\"([^\"]*)\"").Groups[1].Value;
        }

        /// <summary>The validation message shown beside the box, or "".</summary>
        public string Validation(string name)
        {
            return WebUtility.HtmlDecode(Regex.Match(Html, "name=\"" + Regex.Escape(name) + "\"[^>]*>(?: <a [^>]*>\\.\\.\\.</a>)? <span class=\"validation\">([^<]*)</span>").Groups[1].Value);
        }

        /// <summary>The key of the grid row that shows the text.</summary>
        public string RowKey(string grid, string text)
        {
            return Regex.Match(Html, "name=\"" + grid + "\" value=\"(\\w+)\"[^>]*/></td><td>" + Regex.Escape(text) + "</td>").Groups[1].Value;
        }

        public void Dispose()
        {
            host.Kill();
            client.Dispose();
        }
    }
}
