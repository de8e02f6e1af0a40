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
        /// A plain Dictionary, not a concurrent one, and it is not guarded by any lock shown here.
        /// String keys use the default case-sensitive comparer.
        /// </summary>
        public static Dictionary<string, ConnectedSocket> socketClientConnectionList = new Dictionary<string, ConnectedSocket>();
    }
}
