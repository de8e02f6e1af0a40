using System.Collections.Generic;
using SocketLibrary;

namespace ralnoTia.GlobalCache
{
    /// <summary>
    /// Holds the live socket client connections.
    /// </summary>
    public class SocketCache
    {
        public SocketCache()
        {
        }

        /// <summary>
        /// A plain Dictionary; SocketService adds and removes connections under a lock on it.
        /// String keys use the default case-sensitive comparer.
        /// </summary>
        public static Dictionary<string, ConnectedSocket> socketClientConnectionList = new Dictionary<string, ConnectedSocket>();
    }
}
