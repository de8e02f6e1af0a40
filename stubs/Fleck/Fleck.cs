// Stands in for the Fleck websocket server library (not served): only the members
// 002_WebSocketService/src/WSServer.cs calls, as a small websocket server on TcpListener
// (handshake, text frames both ways, ping/pong, close).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Fleck
{
    public enum LogLevel { Debug, Info, Warn, Error }

    public static class FleckLog
    {
        public static LogLevel Level = LogLevel.Info;

        internal static void Error(string message, Exception e)
        {
            if (Level <= LogLevel.Error) Console.Error.WriteLine("[Fleck] " + message + ": " + e.Message);
        }
    }

    public interface IWebSocketConnection
    {
        Action OnOpen { get; set; }
        Action OnClose { get; set; }
        Action<string> OnMessage { get; set; }
        Action<Exception> OnError { get; set; }
        bool IsAvailable { get; }
        Task Send(string message);
        void Close();
    }

    public class WebSocketServer : IDisposable
    {
        private readonly TcpListener listener;
        public bool RestartAfterListenError { get; set; }

        public WebSocketServer(string location, bool supportDualStack = true)
        {
            var uri = new Uri(location);
            var ip = IPAddress.Parse(uri.Host);
            var dual = supportDualStack && ip.Equals(IPAddress.Any) && Socket.OSSupportsIPv6;
            listener = new TcpListener(dual ? IPAddress.IPv6Any : ip, uri.Port);
            if (dual) listener.Server.DualMode = true;
        }

        public void Start(Action<IWebSocketConnection> config)
        {
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        var client = listener.AcceptTcpClient();
                        var conn = new WebSocketConnection(client);
                        config(conn);
                        new Thread(conn.Run) { IsBackground = true }.Start();
                    }
                    catch (Exception e) when (!(e is ThreadAbortException))
                    {
                        if (!listener.Server.IsBound || !RestartAfterListenError) return;
                        FleckLog.Error("listen error, restarting", e);
                        try { listener.Stop(); listener.Start(); }
                        catch (Exception ex) { FleckLog.Error("restart failed", ex); return; }
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }

    internal class WebSocketConnection : IWebSocketConnection
    {
        private readonly TcpClient client;
        private readonly Stream stream;
        private int closed;
        public Action OnOpen { get; set; } = () => { };
        public Action OnClose { get; set; } = () => { };
        public Action<string> OnMessage { get; set; } = x => { };
        public Action<Exception> OnError { get; set; } = x => { };
        public bool IsAvailable => closed == 0 && client.Connected;

        public WebSocketConnection(TcpClient client)
        {
            this.client = client;
            stream = client.GetStream();
        }

        internal void Run()
        {
            try
            {
                var head = new StringBuilder();
                while (!head.ToString().EndsWith("\r\n\r\n"))
                {
                    int b = stream.ReadByte();
                    if (b < 0) throw new EndOfStreamException();
                    head.Append((char)b);
                }
                var key = Regex.Match(head.ToString(), @"Sec-WebSocket-Key:\s*(\S+)", RegexOptions.IgnoreCase).Groups[1].Value;
                if (key == "") throw new InvalidDataException("not a websocket request");
                var accept = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                var reply = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
                lock (stream) stream.Write(reply, 0, reply.Length);
                OnOpen();
                var message = new MemoryStream();
                while (IsAvailable)
                {
                    var h = Read(2);
                    int opcode = h[0] & 0x0F;
                    long len = h[1] & 0x7F;
                    if (len == 126) { var l = Read(2); len = l[0] << 8 | l[1]; }
                    else if (len == 127) { var l = Read(8); len = 0; foreach (var x in l) len = len << 8 | x; }
                    var mask = (h[1] & 0x80) != 0 ? Read(4) : null;
                    var data = Read((int)len);
                    for (int i = 0; mask != null && i < data.Length; i++) data[i] ^= mask[i % 4];
                    if (opcode == 8) { Close(); break; }
                    if (opcode == 9) { Frame(10, data); continue; }
                    // In this stub, binary frames (opcode 2) are assembled and handed to OnMessage
                    // as UTF-8 text, unlike Fleck, which raises a separate OnBinary callback for
                    // them.
                    if (opcode != 0 && opcode != 1 && opcode != 2) continue;
                    message.Write(data, 0, data.Length);
                    if ((h[0] & 0x80) == 0) continue;
                    var text = Encoding.UTF8.GetString(message.ToArray());
                    message.SetLength(0);
                    OnMessage(text);
                }
            }
            catch (Exception e)
            {
                if (closed == 0) OnError(e);
                Close();
            }
        }

        private byte[] Read(int n)
        {
            var buf = new byte[n];
            for (int got = 0, r; got < n; got += r)
                if ((r = stream.Read(buf, got, n - got)) <= 0) throw new EndOfStreamException();
            return buf;
        }

        private void Frame(int opcode, byte[] data)
        {
            var f = new MemoryStream();
            f.WriteByte((byte)(0x80 | opcode));
            if (data.Length < 126) f.WriteByte((byte)data.Length);
            else if (data.Length <= 0xFFFF) { f.WriteByte(126); f.WriteByte((byte)(data.Length >> 8)); f.WriteByte((byte)data.Length); }
            else { f.WriteByte(127); for (int i = 7; i >= 0; i--) f.WriteByte((byte)((long)data.Length >> (8 * i))); }
            f.Write(data, 0, data.Length);
            lock (stream) stream.Write(f.ToArray(), 0, (int)f.Length);
        }

        /// <summary>
        /// In this stub, Send always returns a completed task, swallows write errors and never
        /// checks IsAvailable, unlike Fleck, which returns a faulted task when the connection is no
        /// longer available.
        /// </summary>
        public Task Send(string message)
        {
            // A failed write closes the socket; the reading thread then reports the error and the close.
            try { Frame(1, Encoding.UTF8.GetBytes(message)); }
            catch { client.Close(); }
            return Task.FromResult(0);
        }

        public void Close()
        {
            if (Interlocked.Exchange(ref closed, 1) != 0) return;
            // The close frame here has an empty payload, unlike Fleck's Close, which sends the
            // normal-closure status code 1000.
            try { Frame(8, new byte[0]); } catch { }
            client.Close();
            OnClose();
        }
    }
}
