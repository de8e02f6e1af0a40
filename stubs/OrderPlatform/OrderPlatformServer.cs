// Stands in for the online-ordering platform that SyncOrderService polls (not reachable here): an
// HTTP server on 127.0.0.1 holding the orders given to it. A POST with the headers storeId and token
// it knows gets {"success":true,"data":{"values":[...]}} (the shape Models/JsonObject/Orders.cs reads)
// with every order not handed out yet, so each order goes out once; other storeId/token get 401.
// Give it orders: PUT any path with one order (a "values" element) as the JSON body, or Add(json).
// Run: mono OrderPlatform.exe [prefix] [storeId] [token], default http://127.0.0.1:18093/ 1 local-token
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace OrderPlatform
{
    public class OrderPlatformServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<JObject> waiting = new List<JObject>();
        private readonly string storeId, token;

        public OrderPlatformServer(string prefix, string storeId, string token)
        {
            listener.Prefixes.Add(prefix.TrimEnd('/') + "/");
            this.storeId = storeId;
            this.token = token;
        }

        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:18093/";
            using (var server = new OrderPlatformServer(prefix, args.Length > 1 ? args[1] : "1", args.Length > 2 ? args[2] : "local-token"))
            {
                server.Start();
                Console.WriteLine("Online-ordering platform stand-in on " + prefix);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Add(string order)
        {
            lock (waiting) waiting.Add(JObject.Parse(order));
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try { Answer(listener.GetContext()); } catch { }
                }
            }) { IsBackground = true }.Start();
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            JObject answer;
            if (request.HttpMethod == "PUT")
            {
                using (var reader = new StreamReader(request.InputStream)) Add(reader.ReadToEnd());
                answer = new JObject { ["success"] = true };
            }
            else if (request.HttpMethod != "POST" || request.Headers["storeId"] != storeId || request.Headers["token"] != token)
            {
                context.Response.StatusCode = 401;
                answer = new JObject { ["success"] = false, ["message"] = "Unauthorized" };
            }
            else
            {
                lock (waiting)
                {
                    answer = new JObject { ["success"] = true, ["code"] = 200, ["data"] = new JObject { ["values"] = new JArray(waiting.ToArray()) } };
                    waiting.Clear();
                }
            }
            byte[] body = Encoding.UTF8.GetBytes(answer.ToString());
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
