// Stands in for SocketLibrary (raw TCP client/listener helpers): UTF-8 strings over System.Net.Sockets.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SocketLibrary
{
    public class ConnectedSocket : IDisposable
    {
        public Socket UnderlyingSocket { get; }

        public ConnectedSocket(string host, int port) : this(new TcpClient(host, port).Client) { }

        internal ConnectedSocket(Socket socket) { UnderlyingSocket = socket; }

        public void Send(string message)
        {
            UnderlyingSocket.Send(Encoding.UTF8.GetBytes(message));
        }

        // One call returns what one read brings; a closed connection throws.
        public string Receive(int size)
        {
            byte[] buffer = new byte[size];
            int n = UnderlyingSocket.Receive(buffer);
            if (n == 0) throw new SocketException((int)SocketError.ConnectionReset);
            return Encoding.UTF8.GetString(buffer, 0, n);
        }

        // Closes gracefully: sends FIN and reads what the peer still sends until it closes, so the
        // peer sees an orderly close rather than a reset.
        public void Dispose()
        {
            try
            {
                UnderlyingSocket.Shutdown(SocketShutdown.Send);
                UnderlyingSocket.ReceiveTimeout = 1000;
                byte[] buffer = new byte[1024];
                while (UnderlyingSocket.Receive(buffer) > 0) { }
            }
            catch { }
            UnderlyingSocket.Close();
        }
    }

    public class SocketListener
    {
        private readonly TcpListener listener;

        public SocketListener(int port, string ip, int backlog)
        {
            listener = new TcpListener(IPAddress.Parse(ip), port);
            listener.Start(backlog);
        }

        public ConnectedSocket Accept()
        {
            return new ConnectedSocket(listener.AcceptSocket());
        }
    }
}
