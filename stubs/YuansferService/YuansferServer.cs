// Stands in for the Yuansfer QR-payment service (not reachable here): answers the Yuansfer SDK
// stand-in (stubs/Yuansfer_SDK) over HTTP on 127.0.0.1. It keeps every reference it issued, serves
// each one's QR code as a PNG at the returned qrcodeUrl, and answers query and cancel from that
// state: retCode "000100" on success, "000404" for an unknown or already-cancelled reference, and
// for a query of a reference nobody has paid. Paying is the customer's step, so only a call of its
// own marks a reference paid: POST {prefix}pay {"recordNo":"<reference>"}.
// Run: mono YuansferService.exe [prefix], default http://127.0.0.1:18090/
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using QRCoder;

namespace YuansferService
{
    public class YuansferServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, JObject> issued = new Dictionary<string, JObject>();
        private readonly string prefix;

        public YuansferServer(string prefix)
        {
            this.prefix = prefix.TrimEnd('/') + "/";
            listener.Prefixes.Add(this.prefix);
        }

        public static void Main(string[] args)
        {
            using (var server = new YuansferServer(args.Length > 0 ? args[0] : "http://127.0.0.1:18090/"))
            {
                server.Start();
                Console.WriteLine("Yuansfer stand-in on " + server.prefix);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        var ctx = listener.GetContext();
                        ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
                    }
                    catch { }
                }
            }) { IsBackground = true }.Start();
        }

        private void Handle(HttpListenerContext ctx)
        {
            var path = ctx.Request.Url.AbsolutePath.Substring(new Uri(prefix).AbsolutePath.Length);
            byte[] reply;
            if (path.StartsWith("qrcode/"))
            {
                var reference = Path.GetFileNameWithoutExtension(path);
                lock (issued)
                {
                    if (!issued.ContainsKey(reference)) reference = null;
                }
                if (reference == null) ctx.Response.StatusCode = 404;
                ctx.Response.ContentType = "image/png";
                reply = reference == null ? new byte[0] : PngByteQRCodeHelper.GetQRCode(reference, QRCodeGenerator.ECCLevel.M, 10);
            }
            else
            {
                JObject answer;
                try { answer = Answer(path, JObject.Parse(new StreamReader(ctx.Request.InputStream).ReadToEnd())); }
                catch (Exception e) { answer = Fail(e.Message); }
                ctx.Response.ContentType = "application/json";
                reply = Encoding.UTF8.GetBytes(answer.ToString());
            }
            ctx.Response.OutputStream.Write(reply, 0, reply.Length);
            ctx.Response.Close();
        }

        /// <summary>
        /// No verifySign is checked before answering, whereas the Yuansfer service refuses a
        /// request whose signature does not match the store's token.
        /// </summary>
        private JObject Answer(string path, JObject request)
        {
            lock (issued)
            {
                if (path == "mixed-qrcode/generate")
                {
                    var reference = (string)request["reference"] ?? Guid.NewGuid().ToString("N");
                    if (issued.ContainsKey(reference)) return Fail("reference already used");
                    var result = new JObject
                    {
                        ["reference"] = reference,
                        ["saleAmount"] = request["saleAmount"],
                        ["tip"] = request["tip"],
                        ["currency"] = request["currency"],
                        ["qrcodeUrl"] = prefix + "qrcode/" + reference + ".png",
                        ["status"] = "pending"
                    };
                    issued[reference] = result;
                    return new JObject { ["retCode"] = "000100", ["result"] = result };
                }
                issued.TryGetValue((string)request["recordNo"] ?? "", out var record);
                if (record == null || (string)record["status"] == "cancelled") return Fail("unknown or cancelled reference");
                if (path == "mixed-qrcode/cancel") record["status"] = "cancelled";
                else if (path == "pay") record["status"] = "paid";
                else if (path != "mixed-qrcode/query") return Fail("unknown call " + path);
                else if ((string)record["status"] != "paid") return Fail("not paid");
                return new JObject { ["retCode"] = "000100", ["result"] = record };
            }
        }

        private static JObject Fail(string message)
        {
            return new JObject { ["retCode"] = "000404", ["retMsg"] = message };
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
