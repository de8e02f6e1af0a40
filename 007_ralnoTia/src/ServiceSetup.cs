using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using CallerID;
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
        private static List<CallerIDService> callerIDServices;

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
                //online orders: pulled from the ordering platform named in the online_order_* settings
                if (CommonCache.syncOrderService == null && !string.IsNullOrEmpty(ConfigurationManager.AppSettings["online_order_api"]))
                {
                    OnlineOrderSettingCache.API = ConfigurationManager.AppSettings["online_order_api"];
                    OnlineOrderSettingCache.StoreId = ConfigurationManager.AppSettings["online_order_store_id"];
                    OnlineOrderSettingCache.Token = ConfigurationManager.AppSettings["online_order_token"];
                    OnlineOrderSettingCache.StationId = ConfigurationManager.AppSettings["online_order_station_id"];
                    OnlineOrderSettingCache.OperatorId = ConfigurationManager.AppSettings["online_order_operator_id"];
                    CommonCache.syncOrderService = new SyncOrderService();
                }
                //caller ID: one service per modem port (003 finds them through WMI) when a station has caller_id on
                if (callerIDServices == null && SettingListCache.SettingStationLists.Any(s => s.CallerId == 1))
                {
                    callerIDServices = new List<CallerIDService>();
                    List<string> ports = new List<string>();
                    try { ports = new CallerIDList().getCallList(); }
                    catch (Exception ex) { LogRecorder.WriteLog("Caller ID ports: " + ex.Message); }
                    foreach (string port in ports)
                    {
                        try { callerIDServices.Add(new CallerIDService(port)); }
                        catch (Exception ex) { LogRecorder.WriteLog("Caller ID " + port + ": " + ex.Message); }
                    }
                }
            }
        }
    }
}
