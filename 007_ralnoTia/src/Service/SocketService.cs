/*
 * Accepts socket connections from terminals and relays their messages to the WebSocket channel.
 * The constructor queues one thread-pool loop that accepts connections, registers each one in
 * SocketCache by remote endpoint and starts a background Recv thread for it. Recv parses each
 * message as a SocketMessage, passes the raw text on for codes 1, 3 and 9 and answers "ok". A
 * failed receive or send removes the connection from the registry and ends its thread.
 */
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Threading;
using ralnoTia.GlobalCache;
using ralnoTia.Models;

namespace ralnoTia.Service
{
    public class SocketService
    {
        public SocketService()
        {
            // Shared across iterations of the accept loop and reset each time, so the catch
            // disposes only a connection accepted in that iteration.
            SocketLibrary.ConnectedSocket connection = null;
            string serverIp = ConfigurationManager.AppSettings["server_address"];
            int port = int.Parse(ConfigurationManager.AppSettings["socket_port"]);
            ThreadPool.QueueUserWorkItem(new WaitCallback((object servers) =>
                {

                    SocketLibrary.SocketListener listener = new SocketLibrary.SocketListener(port, serverIp, 10);
                    while (true)
                    {
                        try
                        {
                            connection = null;
                            connection = listener.Accept();
                            // The lock serialises the accept loop and each Recv thread's removal.
                            // The key is the remote endpoint text, and an Add that throws sends
                            // this connection to the catch below.
                            lock (SocketCache.socketClientConnectionList)
                                SocketCache.socketClientConnectionList.Add(connection.UnderlyingSocket.RemoteEndPoint.ToString(), connection);
                            ParameterizedThreadStart pts = new ParameterizedThreadStart(Recv);
                            Thread subThread = new Thread(pts);
                            subThread.IsBackground = true;
                            subThread.Start(connection);                            
                        }
                        catch (Exception e)
                        {
                            // A failed accept or registration drops that connection and the loop
                            // goes on accepting terminals.
                            if (connection != null) connection.Dispose();
                        }
                    }
                }));
        }


        private static void Recv(object socketclientpara)
        {
            SocketLibrary.ConnectedSocket sck = socketclientpara as SocketLibrary.ConnectedSocket;
            while (true)
            {
                try
                {
                    // The inner try catches only parse failures; an exception from Receive or from
                    // Send goes to the outer catch, which closes the connection.
                    string data = sck.Receive(1024);
                    try
                    {
                        // An empty read skips the "ok" reply as well and goes straight to the next
                        // Receive.
                        if (string.IsNullOrEmpty(data)) continue;
                        SocketMessage myssm = JsonConvert.DeserializeObject<SocketMessage>(data);
                        // Codes 1, 3 and 9 are forwarded unchanged; any other code is only
                        // acknowledged.
                        switch (myssm.Code)
                        {
                            case 1:
                                ServerNotifyClient(data);
                                break;
                            case 3:
                                ServerNotifyClient(data);
                                break;
                            case 9:
                                ServerNotifyClient(data);
                                break;
                        }
                    }
                    catch { }
                    // Sent even when the message failed to parse or had an unhandled code.
                    sck.Send("ok");
                }
                catch
                {
                    lock (SocketCache.socketClientConnectionList)
                        SocketCache.socketClientConnectionList.Remove(sck.UnderlyingSocket.RemoteEndPoint.ToString());
                    sck.Dispose();
                    break;
                }
            }
        }

        protected static void ServerNotifyClient(string socketMessage)
        {
            // The text goes out exactly as received, on the same channel CallerIDService uses for
            // calls.
            WSCache.WS.SendMessage(socketMessage);
        }
    }
}
