/*
 * Registers a POST endpoint that sends an order's items to the kitchen, label, checklist and
 * package printers set up for the calling station, then marks those items as sent. The handler
 * reads the body and headers, starts the work on a background task and replies 200 at once, so
 * printing results never reach the caller. The background task selects items by print option and
 * keeps one shared OrderListModel whose Items list is reassigned before each printer group. Each
 * configured printer is matched by name against the local print queues. After printing, the task
 * may queue the order on order displayers, set the order's Packer and Checklist flags, set the
 * printed items' Status to 1, recompute the order's SendStatus and notify clients.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Printing;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SimpleHttp;
using ralnoTia.Enum;
using ralnoTia.Common;
using static ralnoTia.Common.MySqlORM;
using ralnoTia.Entity.Setting;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Web.UI;
using ralnoTia.Models;
using ralnoTia.Entity.Order;
using ralnoTia.PrintTemplate;
using ralnoTia.GlobalCache;

namespace ralnoTia.Routes.V1.Print
{
    /// <summary>
    /// Route class whose constructor does all the work: it registers the handler under the path
    /// that GetRoutePath derives from this instance.
    /// </summary>
    public class PrintKitchen : BaseRoute
    {
        private string route;

        public PrintKitchen()
        {
            route = GetRoutePath(this);

            // Path parameters: id is the order id, and printOption chooses the item set (1 =
            // posted item ids, 2 = due scheduled items, anything else = unscheduled items). Both
            // are parsed only inside the background task, so a non-numeric value there cannot turn
            // into the 400 reply below.
            SimpleHttp.Route.Add(route + "/{id}/{printOption}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var bodyStream = myRequest.InputStream)
                    {
                        using (var bodyReader = new StreamReader(bodyStream, myRequest.ContentEncoding))
                        {
                            var myBody = bodyReader.ReadToEnd();
                            // The body is expected to be a JSON array of item ids, such as [12,
                            // 15]. It only narrows the query when printOption is 1, but a
                            // malformed body still throws here and produces the 400 reply.
                            var items = JsonConvert.DeserializeObject<List<int>>(myBody);
                            // A missing OperatorID header gives 0. A non-numeric one makes
                            // uint.Parse throw, which also ends in the 400 reply.
                            uint operatorID = (myRequest.Headers.Get("OperatorID") == null) ? 0 : uint.Parse(myRequest.Headers.Get("OperatorID"));

                            // Everything in this task runs after the reply is sent. An exception
                            // outside the inner try is never seen by the caller, and the early
                            // returns leave item and order status unchanged.
                            Task.Run(() =>
                            {
                                // These are set once a checklist printer or the package printer
                                // list is found, even if nothing is then printed. They decide
                                // which order flags are written near the end.
                                bool Packer = false;
                                bool Checklist = false;

                                // Captured once so that the item query and the later status update
                                // filter on the same cut-off time.
                                DateTime scheduledTime = DateTime.Now;

                                OrderListModel order = new OrderListModel();
                                OrderLists myOrder = MySqlORM.DB.Select<OrderLists>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();
                                order.Order = myOrder;

                                var queryItem = MySqlORM.DB.Select<OrderItems>();
                                // Option 1 limits the query to the posted ids. Because the option
                                // 2 test below is a separate if, option 1 also takes its else
                                // branch and keeps only items with ScheduledSend 0.
                                if (int.Parse(data["printOption"]) == 1)
                                {
                                    queryItem.WhereDynamic(items, false);
                                }
                                if (int.Parse(data["printOption"]) == 2)
                                {
                                    // Option 2 takes scheduled items whose ScheduledTime is now or
                                    // later. An item scheduled before the moment captured above is
                                    // left out.
                                    queryItem.Where(item => item.ScheduledSend == 1);
                                    queryItem.Where(item => item.ScheduledTime >= scheduledTime);
                                }
                                else // Default Is Printing New Orders
                                {
                                    queryItem.Where(item => item.ScheduledSend == 0);
                                }
                                queryItem.Where(item => item.OrderId == myOrder.Id);

                                // Rows come sorted by Course, then by Sort within a course. This
                                // is the order the templates receive them in.
                                queryItem.OrderBy(s => s.Course);
                                queryItem.OrderBy(s => s.Sort);

                                // Each item is loaded with those additionals whose ParentId is
                                // that item's id.
                                queryItem.IncludeMany(item => item.Additionals.Where(additonal => additonal.ParentId == item.Id));
                                var query = queryItem.ToList();

                                // memberNew holds items still at Status 0. memberAll also holds
                                // items at 1 or higher and serves the full-list reprints. Items
                                // with a negative status are in neither list.
                                List<OrderItems> memberNew = query.Where(i => i.Status == 0).ToList();
                                List<OrderItems> memberAll = query.Where(i => i.Status >= 0).ToList();

                                // With no matching items, nothing is printed and no status is
                                // touched.
                                if (query.Count == 0)
                                    return;

                                // Get Station
                                string stationID = myRequest.Headers.Get("StationID");
                                SettingStationLists myStation = null;
                                // Without a StationID header, or with an unknown station id, the
                                // task ends before any printing or status change.
                                if (stationID == null)
                                    return;
                                myStation = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();

                                if (myStation == null)
                                    return;

                                order.Station = myStation;
                                LocalPrintServer localPrintServer = new LocalPrintServer();
                                // Only print queues installed on or connected to this machine are
                                // candidates. A configured printer prints only when one of these
                                // queue names matches it.
                                PrintQueueCollection printQueues = localPrintServer.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });

                                // Generate Kitchen Printer Templates
                                try
                                {
                                    // Type 2 printers are kitchen printers, and each receives only
                                    // the new items. For every queue whose name matches such a
                                    // printer, a KitchenTemplate is built from the shared order.
                                    List<SettingPrinterLists> kitchenPrinters = SettingListCache.SettingPrinterLists.FindAll(p => p.Type == 2);

                                    if (kitchenPrinters != null)
                                    {
                                        foreach (var printQueue in printQueues)
                                        {
                                            foreach (var kitchenPrinter in kitchenPrinters)
                                            {
                                                // PrinterName is trimmed and lower-cased, but the
                                                // queue name is only lower-cased. So a setting of
                                                // "Kitchen1 " matches a queue named "kitchen1",
                                                // while a queue named "kitchen1 " would match
                                                // nothing.
                                                if (printQueue.Name.ToLower() == kitchenPrinter.PrinterName.ToLower().Trim())
                                                {
                                                    // order is one shared object. Items is reassigned
                                                    // here before each use because the checklist and
                                                    // package groups may switch it to memberAll.
                                                    order.Items = memberNew;

                                                    if (order.Items.Count() == 0)
                                                    {
                                                        continue;
                                                    }

                                                    KitchenTemplate kitchenTemplate = new KitchenTemplate(order, kitchenPrinter, false);
                                                }
                                            }
                                        }
                                    }

                                    // Type 3 printers are label printers. They follow the same
                                    // name rule and receive the same new items.
                                    List<SettingPrinterLists> labelPrinters = SettingListCache.SettingPrinterLists.FindAll(p => p.Type == 3);

                                    if (labelPrinters != null)
                                    {
                                        foreach (var printQueue in printQueues)
                                        {
                                            foreach (var labelPrinter in labelPrinters)
                                            {
                                                if (printQueue.Name.ToLower() == labelPrinter.PrinterName.ToLower().Trim())
                                                {
                                                    order.Items = memberNew;

                                                    if (order.Items.Count() == 0)
                                                    {
                                                        continue;
                                                    }

                                                    LabelTemplate kitchenTemplate = new LabelTemplate(order, labelPrinter);
                                                }
                                            }
                                        }
                                    }

                                    // PRINT CHECKLIST
                                    SettingConfigOptions checklist = SettingListCache.SettingConfigOptions.Find(c => c.Title.ToLower() == "checklist".ToLower());
                                    // The checklist option's Value is a comma-separated list of
                                    // order types, such as "1,3". When it is set, the checklist
                                    // prints only for orders whose OrderType text is in that list.
                                    string listOrderType = null;
                                    string[] listOrderTypes = null;

                                    if (checklist != null)
                                    {
                                        listOrderType = checklist.Value;
                                        // Entries are not trimmed, so a Value of "1, 3" would not
                                        // match an order of type 3.
                                        listOrderTypes = listOrderType.Split(',');
                                    }
                                    // The station's ChecklistPrinter is used when it names a Type
                                    // 1 printer, otherwise its ReceiptPrinter if that is Type 1.
                                    // With neither, no checklist prints and the Checklist flag
                                    // stays false.
                                    SettingPrinterLists checklistPrinter = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ChecklistPrinter && p.Type == 1);

                                    if (checklistPrinter == null)
                                        checklistPrinter = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == 1);


                                    if (checklistPrinter != null)
                                    {
                                        Checklist = true;
                                        SettingConfigOptions checklistItemIncrement = SettingListCache.SettingConfigOptions.Find(t => t.Title.ToLower() == "checklistItemIncrement".ToLower());

                                        // With checklistItemIncrement at Status 0, the checklist
                                        // lists every item with a non-negative status; any other
                                        // Status gives only the new ones. If the option is
                                        // missing, Items keeps whatever an earlier group last
                                        // assigned.
                                        if (checklistItemIncrement != null)
                                        {
                                            if (checklistItemIncrement.Status == 0)
                                            {
                                                order.Items = memberAll;
                                            }
                                            else
                                            {
                                                order.Items = memberNew;
                                            }
                                        }

                                        foreach (var printQueue in printQueues)
                                        {
                                            // When an order-type list is configured, an order
                                            // whose type is absent, or one with no items, skips
                                            // every queue.
                                            if (!string.IsNullOrEmpty(listOrderType) && listOrderTypes != null && listOrderTypes.Any())
                                            {
                                                if (!listOrderTypes.Contains(order.Order.OrderType.ToString()) || !order.Items.Any())
                                                {
                                                    continue;
                                                }
                                            }
                                            if (printQueue.Name.ToLower() == checklistPrinter.PrinterName.ToLower().Trim())
                                            {
                                                if (order.Items.Count() == 0)
                                                {
                                                    continue;
                                                }

                                                // In full-list mode the checklist prints once per
                                                // order. After the first run sets the order's
                                                // Checklist flag to 1, later calls skip it.
                                                if (checklistItemIncrement != null && checklistItemIncrement.Status == 0 && myOrder.Checklist == 1)
                                                {
                                                    continue;
                                                }
                                                else
                                                {
                                                    ChecklistTemplate kitchenTemplate = new ChecklistTemplate(order, checklistPrinter);
                                                }
                                            }
                                        }
                                    }

                                    // PRINT PACKAGE
                                    List<SettingPrinterLists> packagePrinters = SettingListCache.SettingPrinterLists.FindAll(p => p.Type == 4);

                                    if (packagePrinters != null)
                                    {
                                        // Packer turns true whenever the package printer list is
                                        // present, whether or not any of those printers prints.
                                        Packer = true;
                                        // packerItemIncrement chooses between all items and new
                                        // items in the same way as the checklist option.
                                        SettingConfigOptions packerItemIncrement = SettingListCache.SettingConfigOptions.Find(t => t.Title.ToLower() == "packerItemIncrement".ToLower());

                                        if (packerItemIncrement != null)
                                        {
                                            if (packerItemIncrement.Status == 0)
                                            {
                                                order.Items = memberAll;
                                            }
                                            else
                                            {
                                                order.Items = memberNew;
                                            }
                                        }

                                        foreach (var printQueue in printQueues)
                                        {
                                            foreach (var packagePrinter in packagePrinters)
                                            {
                                                // Each package printer has its own comma-separated
                                                // list of order types in Package. A printer with no
                                                // list never prints, and a printer whose list lacks
                                                // this order's type is skipped.
                                                string Package = packagePrinter.Package;
                                                List<string> listPackage = null;
                                                if (Package != null && !string.IsNullOrEmpty(Package))
                                                {
                                                    listPackage = packagePrinter.Package.Split(',').ToList();
                                                }

                                                if (listPackage == null)
                                                {
                                                    continue;
                                                }

                                                if (listPackage != null && !listPackage.Contains(order.Order.OrderType.ToString()))
                                                {
                                                    continue;
                                                }

                                                if (printQueue.Name.ToLower() == packagePrinter.PrinterName.ToLower().Trim())
                                                {
                                                    if (order.Items.Count() == 0)
                                                    {
                                                        continue;
                                                    }

                                                    // With packerItemIncrement at Status 0, package
                                                    // slips print once per order: the Packer flag
                                                    // written below makes later calls skip them.
                                                    if (packerItemIncrement != null && packerItemIncrement.Status == 0 && myOrder.Packer == 1)
                                                    {
                                                        continue;
                                                    }
                                                    else
                                                    {
                                                        PackageTemplate packageTemplate = new PackageTemplate(order, packagePrinter);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // OrderDisplayer is a comma-separated list of displayer ids. A
                                    // non-numeric entry makes uint.Parse throw, and the catch
                                    // below then ends the task before any item is marked sent.
                                    if (!string.IsNullOrEmpty(myStation.OrderDisplayer))
                                    {
                                        List<uint> orderDisplayerId = myStation.OrderDisplayer.Split(',').Select(uint.Parse).ToList();

                                        if (orderDisplayerId.Any())
                                        {
                                            if (memberNew.Any())
                                            {
                                                // Queue rows are created only when the order has new
                                                // items and no row exists for it yet, so each order
                                                // is queued on its displayers once. One row is
                                                // written per displayer at Status 0, followed by one
                                                // NotifyClient call with code 9.
                                                if (!MySqlORM.DB.Select<OrderQueuesLists>().Where(q => q.OrderId == order.Order.Id).Any())
                                                {
                                                    foreach (uint id in orderDisplayerId)
                                                    {
                                                        OrderQueuesLists orderQueuesLists = new OrderQueuesLists();

                                                        orderQueuesLists.OrderId = order.Order.Id;
                                                        orderQueuesLists.TicketNum = order.Order.TicketNum;
                                                        orderQueuesLists.DisplayerId = id;
                                                        orderQueuesLists.Status = 0;
                                                        MySqlORM.DB.GetGuidRepository<OrderQueuesLists>().InsertOrUpdate(orderQueuesLists);
                                                    }

                                                    NotifyClient(order.Order.Id, order.Order.TableId, operatorID, 9);
                                                }
                                            }
                                        }
                                    }
                                    // Writing 1 to Packer or Checklist here is what makes later
                                    // full-list runs skip those printers for this order.
                                    if (Packer || Checklist)
                                    {
                                        var OrderUpdated = MySqlORM.DB.Update<OrderLists>();
                                        OrderUpdated.Where(o => o.Id == order.Order.Id);
                                        if (Packer) OrderUpdated.Set(o => o.Packer, 1);
                                        if (Checklist) OrderUpdated.Set(o => o.Checklist, 1);
                                        OrderUpdated.ExecuteAffrows();
                                    }
                                }
                                catch (Exception)
                                {
                                    // Any failure during printing or the writes above ends the
                                    // task here. Items then stay at Status 0, SendStatus is not
                                    // recomputed and no code 1 notification is sent.
                                    return;
                                }

                                // Marks the printed set as sent. It repeats the selection filters,
                                // including the same scheduledTime and option 1 falling through to
                                // ScheduledSend 0, and it only changes items still at Status 0.
                                var updateItem = MySqlORM.DB.Update<OrderItems>().Set(o => o.Status == 1);

                                if (int.Parse(data["printOption"]) == 1)
                                {
                                    updateItem.WhereDynamic(items, false);
                                }
                                if (int.Parse(data["printOption"]) == 2)
                                {
                                    updateItem.Where(item => item.ScheduledSend == 1);
                                    updateItem.Where(item => item.ScheduledTime >= scheduledTime);
                                }
                                else // Default Is Printing New Orders
                                {
                                    updateItem.Where(item => item.ScheduledSend == 0);
                                }

                                updateItem.Where(o => o.OrderId == myOrder.Id);
                                updateItem.Where(item => item.Status == 0);
                                updateItem.ExecuteAffrows();

                                // Items at Status -1 are ignored when the order's SendStatus is
                                // derived.
                                var listItem = MySqlORM.DB.Select<OrderItems>().Where(item => item.OrderId == myOrder.Id).Where(item => item.Status != -1).ToList();

                                // SendStatus is derived from the remaining item statuses: {0, 1}
                                // gives 3, {0} or {0, 2} gives 0, and {1, 1} gives 1. When no
                                // items remain, no status is 0, so the result is also 1.
                                if (listItem.Any(i => i.Status == 0))
                                {
                                    if (listItem.Any(i => i.Status == 1))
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

                                // Clients are notified with code 1 on every path that gets past
                                // the printing block, after SendStatus is written.
                                NotifyClient(order.Order.Id, order.Order.TableId, operatorID, 1);
                            });

                            // This 200 reply with an empty body goes out once the background task
                            // has been started. It does not mean that anything was printed.
                            SimpleHttp.ResponseExtensions.WithContentType(myResponse, "application/json");
                            SimpleHttp.ResponseExtensions.WithCORS(myResponse);
                            SimpleHttp.ResponseExtensions.WithCode(myResponse, HttpStatusCode.OK);
                            SimpleHttp.ResponseExtensions.AsText(myResponse, "", "text/html");
                        }
                    }
                }
                catch (Exception e)
                {
                    // Only failures while reading the body or the OperatorID header reach this
                    // handler. The exception message is returned with a 400 via GZipResponse.
                    SimpleHttp.ResponseExtensions.WithContentType(myResponse, "application/json");
                    SimpleHttp.ResponseExtensions.WithCORS(myResponse);
                    SimpleHttp.ResponseExtensions.WithCode(myResponse, HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ralnoTia.Enum.ApiMethods.Method.POST.ToString());
        }
    }
}
