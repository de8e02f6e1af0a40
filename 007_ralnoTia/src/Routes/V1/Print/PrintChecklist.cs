/*
 * Runs a checklist printout for one order on a background task and answers the POST at once. The
 * task loads the order's active items with their additionals and finds the station named by the
 * StationID header. It then picks that station's checklist printer from the settings cache, or its
 * receipt printer if there is none, and builds a ChecklistTemplate for each Windows print queue
 * whose name matches. The HTTP reply does not depend on whether anything printed.
 */
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Printing;
using System.Threading.Tasks;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using ralnoTia.PrintTemplate;

namespace ralnoTia.Routes.V1.Print
{
    public class PrintChecklist : BaseRoute
    {
        private readonly string route;
        public PrintChecklist()
        {
            route = GetRoutePath(this);
            // The {id} segment arrives as data["id"] and must parse as an unsigned 64-bit integer;
            // the route answers POST only.
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream stream = myRequest.InputStream)
                    {
                        using (StreamReader readStream = new StreamReader(stream, myRequest.ContentEncoding))
                        {
                            // The task is not awaited, so the 200 below is sent before any lookup
                            // or printing runs, and exceptions thrown inside the task never reach
                            // the outer catch.
                            Task.Run(() =>
                            {
                                OrderListModel onlineOrder = new OrderListModel();
                                OrderLists myOrder = MySqlORM.DB.Select<OrderLists>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();
                                onlineOrder.Order = myOrder;

                                // Each Where and OrderBy adds to the same select builder, so only
                                // this order's items with Status 0 are loaded, sorted by Course
                                // and then by Sort within a course.
                                FreeSql.ISelect<OrderItems> items = MySqlORM.DB.Select<OrderItems>();
                                items.Where(item => item.OrderId == myOrder.Id);
                                items.Where(item => item.Status == 0);
                                items.OrderBy<int>(s => s.Course);
                                items.OrderBy<uint?>(s => s.Sort);
                                // Attaches to each item the additionals whose ParentId is that
                                // item's Id, so the template receives items together with their
                                // add-ons.
                                items.IncludeMany<OrderItemAdditionals>(item => item.Additionals.Where(additonal => additonal.ParentId == item.Id));
                                List<OrderItems> _items = items.ToList();
                                // With no qualifying items the task ends here and nothing prints.
                                if (_items.Count == 0) return;

                                // The station comes from a request header, not the body; a missing
                                // header or an unknown station id also ends the task without
                                // printing.
                                string stationID = myRequest.Headers.Get("StationID");
                                SettingStationLists myStation = null;
                                if (stationID == null) return;
                                myStation = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();
                                if (myStation == null) return;

                                onlineOrder.Station = myStation;

                                LocalPrintServer ps = new LocalPrintServer();

                                PrintQueueCollection printQueueCollection = ps.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });
                                try
                                {
                                    SettingPrinterLists printerItem;
                                    // Only printers with Type 1 qualify.
                                    printerItem = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ChecklistPrinter && p.Type == 1);

                                    if (printerItem == null)
                                    {
                                        printerItem = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == 1);
                                    }
                                    if (printerItem != null)
                                    {
                                        foreach (PrintQueue queue in printQueueCollection)
                                        {
                                            // Case is ignored and only the configured name is
                                            // trimmed, so a setting of " Kitchen " matches a queue
                                            // named "kitchen".
                                            if (queue.Name.ToLower() == printerItem.PrinterName.ToLower().Trim())
                                            {
                                                onlineOrder.Items = _items;
                                                if (onlineOrder.Items.Count() == 0) continue;
                                                ChecklistTemplate orderPrint = new ChecklistTemplate(onlineOrder, printerItem);
                                            }
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            });
                            // The reply is empty text with status 200.
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            myResponse.AsText("", "text/html");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only failures before the task is queued reach this branch; the exception
                    // message goes back with status 400.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());
        }
    }
}
