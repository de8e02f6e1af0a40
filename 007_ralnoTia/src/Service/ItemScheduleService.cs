/*
 * Sends scheduled order items to the printers once they fall due. The constructor starts a
 * background thread only when schedule_send is true, and that thread scans OrderScheduled rows
 * with Status 0 once a minute. For an order with due items, PrintToKitchen loads the order and
 * those items again, prints kitchen, label, package and checklist tickets on printers found by
 * name, and then marks the items sent. It then sets the order's Packer, Checklist and SendStatus
 * fields. An OrderScheduled row is deleted once none of its scheduled items still has Status 0.
 */
using FreeSql;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Printing;
using System.Threading;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using ralnoTia.PrintTemplate;
namespace ralnoTia.Service
{
    public class ItemScheduleService
    {
        /// <summary>
        /// Set only when scheduling is on; otherwise it stays empty.
        /// </summary>
        public string url = string.Empty;
        public ItemScheduleService()
        {
            try
            {
                // A missing or unparseable setting throws into the catch below, which only writes
                // to debug output, so no scheduling thread is started.
                if (!bool.Parse(ConfigurationManager.AppSettings["schedule_send"])) return;
                string server_address = ConfigurationManager.AppSettings["client_address"];
                string client_port = ConfigurationManager.AppSettings["client_port"];
                this.url = $"http://{server_address}:{client_port}/";
                Thread thread = new Thread(ItemSchedule);
                thread.Name = "ItemScheduleService";
                thread.IsBackground = true;
                thread.Start();
            }
            catch (Exception ex) { Debug.WriteLine(ex.Message); }
        }
        /// <summary>
        /// Runs on the background thread for the life of the process. An exception anywhere in a
        /// pass ends that pass, and the finally still waits a minute before the next one.
        /// </summary>
        public void ItemSchedule()
        {
            while (true)
            {
                try
                {
                    DateTime currentTime = DateTime.Now;
                    List<OrderScheduled> myOrder = MySqlORM.DB.Select<OrderScheduled>().Where(o => o.Status == 0).ToList();
                    foreach (OrderScheduled order in myOrder)
                    {
                        // Due means ScheduledSend 1, ScheduledTime at or before this pass's start,
                        // and Status 0.
                        List<OrderItems> items = MySqlORM.DB.Select<OrderItems>().Where(i => i.OrderId == order.OrderId)
                            .Where(i => i.ScheduledSend == 1).Where(i => i.ScheduledTime <= currentTime).Where(i => i.Status == 0).ToList();
                        if (items.Any())
                        {
                            order.Items = items;
                            PrintToKitchen(order);
                        }
                        else
                        {
                            // With nothing due yet, the order is kept while any scheduled item is
                            // still pending. Only when none is pending is the OrderScheduled row
                            // deleted, ending all further checks for that order.
                            List<OrderItems> checkitems = MySqlORM.DB.Select<OrderItems>().Where(i => i.OrderId == order.OrderId)
                            .Where(i => i.ScheduledSend == 1).Where(i => i.Status == 0).ToList();
                            if (!checkitems.Any())
                            {
                                MySqlORM.DB.Delete<OrderScheduled>().Where(o => o.OrderId == order.OrderId).ExecuteAffrows();
                            }
                        }
                    }
                }
                catch { }
                finally
                {
                    Thread.Sleep(TimeSpan.FromMinutes(1));
                }
            }
        }
        /// <summary>
        /// Queries the due items again rather than using the Items set by the caller, adding sort
        /// order and additionals.
        /// </summary>
        private void PrintToKitchen(OrderScheduled OrderId)
        {
            bool havepack = false;
            bool havechecklist = false;
            // Taken once so the select and the closing Status update use the same cutoff; an item
            // falling due in between is neither printed nor marked, and it waits for the next
            // pass.
            DateTime scheduledTime = DateTime.Now;
            OrderListModel ordermodel = new OrderListModel();
            OrderLists myOrder = MySqlORM.DB.Select<OrderLists>().Where(ul => ul.Id == OrderId.OrderId).ToOne();
            ordermodel.Order = myOrder;

            ISelect<OrderItems> olitems = MySqlORM.DB.Select<OrderItems>();
            olitems.Where(item => item.ScheduledSend == 1);
            olitems.Where(item => item.ScheduledTime <= scheduledTime);
            olitems.Where(item => item.OrderId == myOrder.Id);
            olitems.Where(item => item.Status == 0);
            olitems.OrderBy(s => s.Sort);
            // Loads each item's additionals whose ParentId matches that item, for use by the
            // templates.
            olitems.IncludeMany(item => item.Additionals.Where(additonal => additonal.ParentId == item.Id));
            List<OrderItems> myItems = olitems.ToList();
            ordermodel.Items = myItems;
            // With nothing due, nothing is printed and no status changes.
            if (!myItems.Any()) return;

            LocalPrintServer localPrintServer = new LocalPrintServer();
            // Printers are matched by queue name against the trimmed PrinterName, so a configured
            // printer not installed here prints nothing.
            PrintQueueCollection printQueues = localPrintServer.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });
            List<SettingPrinterLists> k1 = SettingListCache.SettingPrinterLists.FindAll(p => p.Type == 2);
            if (k1 != null)
            {
                foreach (PrintQueue p in printQueues)
                {
                    foreach (SettingPrinterLists k in k1)
                    {
                        // One ticket is printed for each matching pair of queue and setting, so
                        // two settings naming the same printer print twice.
                        if (p.Name == k.PrinterName.Trim())
                        {
                            // A failed ticket is logged; the items are still marked sent below,
                            // so the next pass does not print them again.
                            try
                            {
                                new KitchenTemplate(ordermodel, k, false);
                            }
                            catch (Exception ex)
                            {
                                LogRecorder.WriteLog(ex.Message);
                            }
                        }
                    }
                }
            }
            //label
            List<SettingPrinterLists> k3 = SettingListCache.SettingPrinterLists.FindAll(p => p.Type == 3);
            if (k3 != null)
            {
                foreach (PrintQueue p in printQueues)
                {
                    foreach (SettingPrinterLists k in k3)
                    {
                        if (p.Name == k.PrinterName.Trim())
                        {
                            // Unlike the kitchen call, this is not wrapped: an exception
                            // propagates to ItemSchedule's catch before the Status update, leaving
                            // these items at 0 for the next pass.
                            new LabelTemplate(ordermodel, k);
                        }
                    }
                }
            }
            //package
            if (myOrder.Packer == 0)
            {
                // Package tickets are printed only while Packer is 0, and Packer is set to 1
                // below, so each order gets them at most once.
                List<SettingPrinterLists> k4 = SettingListCache.SettingPrinterLists.FindAll(p => p.Type == 4);
                if (k4 != null)
                {
                    // Set before any printer match, so Packer becomes 1 once this branch runs with
                    // a non-null list, even if no package ticket printed.
                    havepack = true;
                    foreach (PrintQueue p in printQueues)
                    {
                        foreach (SettingPrinterLists k in k4)
                        {
                            List<string> package = k.Package.Split(',').ToList();
                            // Package is a comma list of order types: with "1,3", an order of type
                            // 3 prints and one of type 2 is skipped.
                            if (!package.Contains(ordermodel.Order.OrderType.ToString())) continue;
                            if (p.Name == k.PrinterName.Trim())
                            {
                                new PackageTemplate(ordermodel, k);
                            }
                        }
                    }
                }
            }

            if (myOrder.Checklist == 0)
            {
                try
                {
                    // First throws when no station matches, and a missing "checkList" option
                    // throws on Value; either one lands in the empty catch with havechecklist
                    // still false, so Checklist stays 0.
                    SettingStationLists myStation = SettingListCache.SettingStationLists.Where(s => s.Id == myOrder.StationId).First();
                    if (myStation != null)
                    {
                        havechecklist = true;
                        string[] OrderTypes = SettingListCache.SettingConfigOptions.Find(c => c.Title.ToLower() == "checkList".ToLower()).Value.Split(',');
                        if (OrderTypes != null && OrderTypes.Length > 0)
                        {
                            // The checklist goes to the station's receipt printer, and only if
                            // that printer's setting has Type 1.
                            SettingPrinterLists myReceiptPrinter = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == 1);
                            if (myReceiptPrinter != null)
                            {
                                foreach (PrintQueue p in printQueues)
                                {
                                    if (!OrderTypes.Contains(ordermodel.Order.OrderType.ToString())) continue;
                                    if (p.Name == myReceiptPrinter.PrinterName.Trim())
                                    {
                                        new ChecklistTemplate(ordermodel, myReceiptPrinter);
                                    }
                                }
                            }
                        }
                    }
                }
                catch { }
            }


            // The same filters and cutoff as the select above, so exactly the items printed in
            // this call get Status 1.
            IUpdate<OrderItems> up = MySqlORM.DB.Update<OrderItems>();
            up.Set(o => o.Status == 1);
            up.Where(item => item.ScheduledSend == 1);
            up.Where(item => item.ScheduledTime <= scheduledTime);
            up.Where(o => o.OrderId == myOrder.Id);
            up.Where(item => item.Status == 0);
            up.ExecuteAffrows();

            if ((havepack || havechecklist))
            {
                IUpdate<OrderLists> ul = MySqlORM.DB.Update<OrderLists>();
                ul.Where(o => o.Id == myOrder.Id);
                if (havepack) ul.Set(o => o.Packer, 1);
                if (havechecklist) ul.Set(o => o.Checklist, 1);
                ul.ExecuteAffrows();
            }


            // SendStatus is taken from items whose Status is not -1: statuses {1,0} give 3, {0,0}
            // give 0, and {1,1} give 1. Any mix with no 0 gives 1.
            List<OrderItems> notsend = MySqlORM.DB.Select<OrderItems>().Where(item => item.OrderId == myOrder.Id).Where(item => item.Status != -1).ToList();
            if (notsend.Any(i => i.Status == 0))
            {
                if (notsend.Any(i => i.Status == 1))
                {
                    MySqlORM.DB.Update<OrderLists>().Set(o => o.SendStatus, 3).Where(o => o.Id == myOrder.Id).ExecuteAffrows();
                }
                else
                {
                    MySqlORM.DB.Update<OrderLists>().Set(o => o.SendStatus, 0).Where(o => o.Id == myOrder.Id).ExecuteAffrows();
                }
            }
            else
            {
                MySqlORM.DB.Update<OrderLists>().Set(o => o.SendStatus, 1).Where(o => o.Id == myOrder.Id).ExecuteAffrows();
            }
        }
    }
}
