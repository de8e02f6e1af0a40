/*
 * Holds one shared WSServer reference for the process, assigned under a lock and read without one.
 */
using WebSocketService;

namespace ralnoTia.GlobalCache
{
    public class WSCache
    {
        private static object lockme = new object();
        /// <summary>
        /// WS连接
        /// </summary>
        private static WSServer _WS;

        /// <summary>
        /// WS连接
        /// </summary>
        public static WSServer WS
        {
            // Null until some caller assigns a server.
            get { return _WS; }
            set
            {
                lock (lockme)
                {
                    _WS = value;
                }
            }

        }
    }
}
