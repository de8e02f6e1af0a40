using System.Configuration;
using ralnoTia.GlobalCache;
using ralnoTia.Service;
using WebSocketService;

namespace ralnoTia
{
    /// <summary>
    /// Starts the servers and background services. Run again (GET /v1/common/activethread), it
    /// starts only what is not running yet, so ports already bound are not bound twice.
    /// </summary>
    public class ServiceSetup
    {
        private static object lockme = new object();
        private static SocketService socketService;
        private static ItemScheduleService itemScheduleService;

        public static void InitServer()
        {
            lock (lockme)
            {
                //websocket: live updates to the tills
                if (WSCache.WS == null)
                {
                    WSCache.WS = new WSServer(ConfigurationManager.AppSettings["websocket_address"]);
                }
                //socket relay: NotifyClient -> websocket
                if (socketService == null)
                {
                    socketService = new SocketService();
                }
                //held items: sent to the kitchen at their time (schedule_send)
                if (itemScheduleService == null)
                {
                    itemScheduleService = new ItemScheduleService();
                }
                //caller ID (CallerIDService), AutoBatch, SyncOrderService and
                //the third-party payment poll (ThirdPartyPay.ThirdPartyPayTranQuery) start here
                //once their files are in the build.
            }
        }
    }
}
