using System.Configuration;
using ralnoTia.Common;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.GlobalCache;
using ralnoTia.Service;
using ralnoTia.ThirdPartyPayments;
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
        private static AutoBatch autoBatch;
        private static ThirdPartyPay thirdPartyPay;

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
                //card batches closed each day at batch_time (auto_batch)
                if (autoBatch == null)
                {
                    autoBatch = new AutoBatch();
                }
                //QR payments: the poll runs once a third-party payment provider is active
                if (thirdPartyPay == null && MySqlORM.DB.Select<SystemThirdPartyPayments>().Where(p => p.Status == 1).Any())
                {
                    thirdPartyPay = new ThirdPartyPay();
                    thirdPartyPay.ThirdPartyPayTranQuery();
                }
                //caller ID (CallerIDService) and SyncOrderService start here once their files are
                //in the build.
            }
        }
    }
}
