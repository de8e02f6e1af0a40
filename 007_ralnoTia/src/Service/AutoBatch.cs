/*
 * Runs a daily automatic batch close when the auto_batch setting is true. The constructor starts
 * one long-running loop that wakes every minute and reads the single SettingTickets row. Once that
 * row's BatchTime has passed, the loop moves the time forward to a future day and closes the batch
 * for each configured terminal through BTerminal. Each terminal's result is saved as a
 * BatchNotifications row. When a batch id comes back and a receipt printer was found, a batch
 * report is printed on it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Printer;
using ralnoTia.Common;
using System;
using System.Configuration;
using ralnoTia.BLL;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using Payment.Models;
using System.Threading;
using System.Threading.Tasks;

namespace ralnoTia.Service
{
    public class AutoBatch
    {
        public AutoBatch()
        {
            try
            {
                // bool.Parse throws if the setting is missing or is not a true/false value. The
                // outer catch logs that error, so no loop is started.
                bool auto_batch = bool.Parse(ConfigurationManager.AppSettings["auto_batch"]);
                if (!auto_batch) return;
                CancellationTokenSource cts = new CancellationTokenSource();
                // StartNew with an async lambda yields a Task<Task>. Unwrap makes tDownload follow
                // the whole loop rather than only the part before its first await.
                Task tDownload = Task.Factory.StartNew(async () =>
                {
                    string hostIP = ConfigurationManager.AppSettings["client_address"];
                    int listenPort = int.Parse(ConfigurationManager.AppSettings["client_port"]);
                    string localSocketIP = $"{hostIP}:{listenPort}";
                    var myStation = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.IsMaster == 1).ToOne();

                    // The printer is looked up once, when the loop starts. It must have Type 1 and
                    // match the master station's ReceiptPrinter id. With no master station the id
                    // compared is null, nothing matches, and reports are never printed.
                    var myPrinter = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation?.ReceiptPrinter && p.Type == 1);

                    while (true)
                    {
                        try
                        {
                            LogRecorder.WriteLog("Read Batch Time");
                            var ticket = MySqlORM.DB.Select<SettingTickets>().ToOne();
                            // The batch runs only once the current time is strictly later than
                            // BatchTime.
                            if (DateTime.Compare(DateTime.Now, ticket.BatchTime) > 0)
                            {
                                LogRecorder.WriteLog("Reached Batch Time");
                                // BatchTime is moved past now before any terminal is closed, so a
                                // failed close is not retried until the next day. Example:
                                // BatchTime is yesterday 23:00 and now is today 23:30. Then d3 is
                                // 1 day 30 minutes, Days is 1, and the new time is yesterday plus
                                // 2 days, which is tomorrow 23:00.
                                var d3 = DateTime.Now.Subtract(ticket.BatchTime);
                                MySqlORM.DB.Update<SettingTickets>(ticket.Id).Set(t => t.BatchTime == ticket.BatchTime.AddDays(d3.Days + 1)).ExecuteAffrows();
                                var terminals = MySqlORM.DB.Select<SettingTerminalLists>().ToList();
                                foreach(SettingTerminalLists terminal in terminals)
                                {
                                    BatchNotifications batchNotification = new BatchNotifications();
                                    batchNotification.TerminalName = terminal.Name;
                                    try
                                    {
                                        LogRecorder.WriteLog("Start Batch");
                                        var BO = new BTerminal();
                                        var response = BO.CloseBatch("0", (uint)terminal.Id);
                                        batchNotification.BatchId = response.BatchId;
                                        batchNotification.IsRead = 0;
                                        batchNotification.Code = "0";
                                        // A BatchId of 0 means the close returned no batch, so no
                                        // report is printed for it.
                                        if (response.BatchId != 0)
                                        {
                                            if (myPrinter != null)
                                            {
                                                LogRecorder.WriteLog("Print Batch");
                                                BPrintBatch.PrintBatchReport(response.BatchId.ToString(), myPrinter);
                                            }
                                        }
                                        BO = null;
                                        response = null;
                                    }
                                    catch (Exception ex)
                                    {
                                        // Code 10001 with the exception message marks a failed
                                        // close; a close that does not throw keeps Code "0".
                                        batchNotification.Code = "10001";
                                        batchNotification.Message = ex.Message;
                                        LogRecorder.WriteLog("Batch Error:" + ex.Message);
                                    }
                                    finally
                                    {
                                        // The row is saved in finally, so every terminal gets a
                                        // notification whether or not its close threw.
                                        MySqlORM.DB.GetRepository<BatchNotifications>().InsertOrUpdate(batchNotification);
                                    }
                                    batchNotification = null;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // An error anywhere in one pass, such as a missing SettingTickets row,
                            // is logged, and the loop carries on after the one-minute delay.
                            LogRecorder.WriteLog("Batch Error:" + ex.Message);
                        }
                        finally
                        {
                            await Task.Delay(TimeSpan.FromMinutes(1), cts.Token);
                        }
                    }
                }, cts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default).Unwrap();
            }
            catch (Exception ex)
            {
                LogRecorder.WriteLog("Batch Error:" + ex.Message);
            }
        }
    }
}
