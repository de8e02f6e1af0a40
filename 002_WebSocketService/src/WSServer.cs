/*
 * Runs a Fleck WebSocket server that keeps a shared list of open connections, replies "pong" to
 * "ping" messages, and broadcasts strings to every available connection. Opening a connection
 * first prunes dead entries and then adds it, while a close or an error removes it. Every read or
 * write of the list locks on the list itself, so connection callbacks and SendMessage never touch
 * it at the same time.
 */
using Fleck;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WebSocketService
{
    public class WSServer
    {
        public List<IWebSocketConnection> allSockets = new List<IWebSocketConnection>();
        public WSServer(string serverAddress)
        {

            FleckLog.Level = LogLevel.Error;
            var server = new WebSocketServer(serverAddress,true);
            // Has the server resume listening after a listener error rather than staying stopped.
            server.RestartAfterListenError = true;
            

            server.Start(socket =>
            {
                socket.OnOpen = () =>
                {
                    lock (allSockets)
                    {
                        // CleanSockets does no locking of its own, so it is called here while this
                        // lock is held.
                        CleanSockets(socket);
                        allSockets.Add(socket);
                    }
                    socket.Send("Connected");
                };
                socket.OnClose = () =>
                {
                    lock (allSockets) allSockets.Remove(socket);
                };
                socket.OnMessage = message =>
                {
                    if (message == "ping")
                    {
                        socket.Send("pong");
                    }
                };
                socket.OnError = e =>
                {
                    lock (allSockets) allSockets.Remove(socket);
                };
            });
            
           
            
        }

        public void SendMessage(string input)
        {
            List<IWebSocketConnection> sockets;
            // Copies the list under the lock so that the sends run outside it and other callbacks
            // can change the list meanwhile.
            lock (allSockets) sockets = allSockets.ToList();
            if (sockets.Any())
            {
                foreach (var socket in sockets)
                {
                    // Skips connections that are no longer available but have not yet been removed
                    // by OnClose or OnError.
                    if (socket == null || !socket.IsAvailable) continue;
                    socket.Send(input);
                }
            }
        }

        /// <summary>
        /// Callers must hold the lock on allSockets.
        /// </summary>
        private void CleanSockets(IWebSocketConnection MySocket)
        {
            if (allSockets.Any())
            {
                try
                {
                    // Loops over a copy, because removing items from a List during foreach over
                    // that same list throws.
                    foreach (var socket in allSockets.ToList())
                    {
                        if (socket == null || !socket.IsAvailable)
                        {
                            allSockets.Remove(socket);
                            if (socket != null) socket.Close();
                        }
                    }
                }

                catch (Exception)
                {
                }

            }
            
        }


    }

}
