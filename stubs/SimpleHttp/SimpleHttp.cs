// Stands in for SimpleHTTP (routing over HttpListener): the route table with its Before hook,
// the response/request extensions the routes call, and the listen loop the start runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace SimpleHttp
{
    public static class Route
    {
        private static readonly List<Tuple<string, Regex, Action<HttpListenerRequest, HttpListenerResponse, Dictionary<string, string>>>> routes
            = new List<Tuple<string, Regex, Action<HttpListenerRequest, HttpListenerResponse, Dictionary<string, string>>>>();

        /// <summary>Runs before every request; true means the request is answered.</summary>
        public static Func<HttpListenerRequest, HttpListenerResponse, bool> Before { get; set; }

        /// <summary>{name} matches one path segment; after a literal '?' it matches the query string.</summary>
        public static void Add(string pattern, Action<HttpListenerRequest, HttpListenerResponse, Dictionary<string, string>> action, string method = "GET")
        {
            string escaped = Regex.Escape(pattern);
            int q = escaped.IndexOf(@"\?");
            string regex = Regex.Replace(escaped, @"\\\{(\w+)}", m => "(?<" + m.Groups[1].Value + ">" + (q >= 0 && m.Index > q ? ".*" : "[^/]+") + ")");
            lock (routes)
            {
                // patterns with a query part go first, so a URL with a query prefers them
                var entry = Tuple.Create(method.ToUpper(), new Regex("^" + regex + "$", RegexOptions.IgnoreCase), action);
                if (q >= 0) routes.Insert(0, entry); else routes.Add(entry);
            }
        }

        public static void OnHttpRequest(HttpListenerRequest request, HttpListenerResponse response)
        {
            try
            {
                if (Before != null && Before(request, response)) return;
            }
            catch { return; }
            string path = request.RawUrl.Split('?')[0];
            foreach (var r in routes.ToArray())
            {
                if (r.Item1 != request.HttpMethod.ToUpper()) continue;
                Match m = r.Item2.Match(r.Item2.ToString().Contains(@"\?") ? request.RawUrl : path);
                if (!m.Success) continue;
                var data = r.Item2.GetGroupNames().Where(g => !char.IsDigit(g[0])).ToDictionary(g => g, g => Uri.UnescapeDataString(m.Groups[g].Value));
                try { r.Item3(request, response, data); } catch { }
                return;
            }
            try { response.WithCORS().WithCode(HttpStatusCode.NotFound).AsText("Not Found"); } catch { }
        }
    }

    public static class HttpServer
    {
        /// <summary>Serves the routes on the prefix (e.g. http://127.0.0.1:8080/) until the token is cancelled.</summary>
        public static async Task ListenAsync(string prefix, CancellationToken token)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            using (token.Register(listener.Stop))
            {
                while (!token.IsCancellationRequested)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); }
                    catch when (token.IsCancellationRequested) { break; }
                    Task.Run(() => Route.OnHttpRequest(context.Request, context.Response));
                }
            }
        }
    }

    public static class ResponseExtensions
    {
        public static HttpListenerResponse WithCORS(this HttpListenerResponse response)
        {
            response.Headers["Access-Control-Allow-Origin"] = "*";
            response.Headers["Access-Control-Allow-Methods"] = "GET, POST, PUT, DELETE, OPTIONS";
            response.Headers["Access-Control-Allow-Headers"] = "*, Authorization, Content-Type, StationID, OperatorID, OrderDisplayer";
            return response;
        }

        public static HttpListenerResponse WithCode(this HttpListenerResponse response, HttpStatusCode code)
        {
            response.StatusCode = (int)code;
            return response;
        }

        public static HttpListenerResponse WithContentType(this HttpListenerResponse response, string contentType)
        {
            response.ContentType = contentType;
            return response;
        }

        public static HttpListenerResponse WithHeader(this HttpListenerResponse response, string name, string value)
        {
            response.Headers[name] = value;
            return response;
        }

        public static void AsText(this HttpListenerResponse response, string text, string mime = null)
        {
            response.ContentType = mime ?? response.ContentType ?? "text/html";
            response.ContentEncoding = Encoding.UTF8;
            Write(response, Encoding.UTF8.GetBytes(text ?? ""));
        }

        /// <summary>
        /// The request argument is ignored and the whole body is always sent, whereas SimpleHTTP's
        /// AsBytes uses the request to answer a Range header with partial content.
        /// </summary>
        public static void AsBytes(this HttpListenerResponse response, HttpListenerRequest request, byte[] data, string mime)
        {
            response.ContentType = mime;
            Write(response, data);
        }

        /// <summary>Sends the file; a missing file leaves the response untouched.</summary>
        public static void AsFile(this HttpListenerResponse response, HttpListenerRequest request, string path)
        {
            response.ContentType = System.Web.MimeMapping.GetMimeMapping(path);
            Write(response, File.ReadAllBytes(path));
        }

        private static void Write(HttpListenerResponse response, byte[] data)
        {
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
            response.Close();
        }
    }

    public class HttpFile
    {
        public string FileName { get; set; }
        public byte[] Value { get; set; }

        public void Save(string path, bool overwrite)
        {
            if (File.Exists(path) && !overwrite) throw new IOException("File exists: " + path);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, Value);
        }
    }

    public static class RequestExtensions
    {
        /// <summary>Reads a multipart/form-data body: files are returned by field name, other fields go into args.</summary>
        public static Dictionary<string, HttpFile> ParseBody(this HttpListenerRequest request, Dictionary<string, string> args)
        {
            var files = new Dictionary<string, HttpFile>();
            Match boundary = Regex.Match(request.ContentType ?? "", "boundary=\"?([^\";]+)");
            if (!boundary.Success) return files;
            Encoding latin = Encoding.GetEncoding(28591);
            string body;
            using (var ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                body = latin.GetString(ms.ToArray());
            }
            foreach (string part in body.Split(new[] { "--" + boundary.Groups[1].Value }, StringSplitOptions.None))
            {
                int end = part.IndexOf("\r\n\r\n");
                if (end < 0) continue;
                string head = Encoding.UTF8.GetString(latin.GetBytes(part.Substring(0, end)));
                string content = part.Substring(end + 4);
                if (content.EndsWith("\r\n")) content = content.Substring(0, content.Length - 2);
                string name = Regex.Match(head, "\\bname=\"([^\"]*)\"").Groups[1].Value;
                Match fileName = Regex.Match(head, "filename=\"([^\"]*)\"");
                if (fileName.Success)
                    files[name] = new HttpFile { FileName = fileName.Groups[1].Value, Value = latin.GetBytes(content) };
                else
                    args[name] = Encoding.UTF8.GetString(latin.GetBytes(content));
            }
            return files;
        }
    }
}
