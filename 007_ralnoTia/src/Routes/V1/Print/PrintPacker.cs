/*
 * Prints packing slips for one order on every cached printer of Type 4 that exists as a local or
 * connected print queue. The path carries the order id and a print option, and the body is a JSON
 * list of integers. Only reading and parsing that body happen before the 200. Loading the order,
 * choosing items by the option, finding the station and printing all run on a task that is not
 * waited on. If a piece is missing there, that task stops and nothing prints.
 */
using System;
using Printer;
using SimpleHttp;
using System.Net;
using System.IO;
using System.Net.Sockets;
using ralnoTia.Common;
using ralnoTia.Enum;
using ralnoTia.GlobalCache;
using ralnoTia.Entity.Order;
using Newtonsoft.Json;
using ralnoTia.Entity.Setting;
using System.Threading.Tasks;
using ralnoTia.Entity.Common;
using ralnoTia.PrintTemplate;
using ralnoTia.Models;
using System.Collections.Generic;
using System.Linq;
using ralnoTia.BLL;
using System.Printing;

namespace ralnoTia.Routes.V1.Print
{
    public class PrintPacker : BaseRoute
    {
        private string route;
        public PrintPacker()
        {
            this.route = GetRoutePath(this);
            Route.Add(this.route + "/{id}/{printOption}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream receiveStream = myRequest.InputStream)
                    {
                        using (StreamReader readStream = new StreamReader(receiveStream, myRequest.ContentEncoding))
                        {
                            string jsonParams =  readStream.ReadToEnd();
                            // The list is deserialized outside the task, so a body that is not a
                            // JSON array of integers is answered with 400. Only print option 1
                            // uses it.
                            var items = JsonConvert.DeserializeObject<List<int>>(jsonParams);
                            Task.Run(() =>
                            {
                               
                                // This time is taken when the task starts; option 2 keeps only
                                // scheduled items due at or after this moment.
                                var scheduledTime = DateTime.Now;
                                OrderListModel order = new OrderListModel();
                                OrderLists myOrder = MySqlORM.DB.Select<OrderLists>()
                                .Where(ul => ul.Id == ulong.Parse(data["id"]))
                                .ToOne();
                                order.Order = myOrder;
                                var itemsResult = MySqlORM.DB.Select<OrderItems>()
                                 .Where(item => item.OrderId == myOrder.Id);
                                // Option 1 filters by the posted list through WhereDynamic.
                                // Because the next test is a separate if, option 1 also falls into
                                // its else branch and gets the ScheduledSend == 0 filter.
                                if (int.Parse(data["printOption"]) == 1)
                                {
                                    itemsResult.WhereDynamic(items, false);
                                }
                                // Option 2 keeps items with ScheduledSend 1 and a ScheduledTime
                                // not before scheduledTime. Option 1 gets the dynamic filter plus
                                // ScheduledSend 0. Any other number, such as 0 or 3, keeps only
                                // items with ScheduledSend 0. A non-numeric option throws inside
                                // the task, and nothing prints.
                                if (int.Parse(data["printOption"]) == 2)
                                {
                                    itemsResult.Where(item => item.ScheduledSend == 1);
                                    itemsResult.Where(item => item.ScheduledTime >= scheduledTime);
                                }
                                else
                                {
                                    itemsResult.Where(item => item.ScheduledSend == 0);
                                }
                                // Ordering is requested by Course and by Sort. The query also
                                // includes each item's additionals whose ParentId is that item's
                                // Id.
                                itemsResult.OrderBy(s => s.Course)
                                .OrderBy(s => s.Sort)
                                .IncludeMany(item => item.Additionals.Where(additonal => additonal.ParentId == item.Id));

                                List<OrderItems> orderItems = itemsResult.ToList();
                                // No matching items means no slip rather than an error; the client
                                // already has its 200.
                                if (orderItems.Count == 0)
                                {
                                    return;
                                }
                                string stationID = myRequest.Headers.Get("StationID");
                                SettingStationLists myStation = null;
                                // Unlike the other print routes, a missing header or station here
                                // is not reported; the task simply stops.
                                if (stationID == null)
                                {
                                    return;
                                }
                                myStation = MySqlORM.DB.Select<SettingStationLists>()
                               .Where(s => s.Id == uint.Parse(stationID))
                               .ToOne();
                                if (myStation == null)
                                {
                                    return;
                                }
                                order.Station = myStation;
                                LocalPrintServer printServer = new LocalPrintServer();
                                PrintQueueCollection printQueues = printServer.GetPrintQueues(new[] {
                            EnumeratedPrintQueueTypes.Local,
                            EnumeratedPrintQueueTypes.Connections });
                                try
                                {

                                    // Printers are chosen by Type 4 alone, not by the station, so
                                    // every such printer with a matching queue gets a slip.
                                    List<SettingPrinterLists> cachePrinters = SettingListCache.SettingPrinterLists.FindAll(p => p.Type == 4);
                                    if (cachePrinters != null)
                                    {
                                        foreach (PrintQueue pq in printQueues)
                                        {
                                            foreach (SettingPrinterLists item in cachePrinters)
                                            {
                                                if (pq.Name == item.PrinterName.Trim())
                                                {
                                                    order.Items = orderItems;
                                                    if (order.Items.Count() == 0)
                                                    {
                                                        continue;
                                                    }
                                                    // The template instance is not kept, so any print
                                                    // work happens in its constructor with the full item
                                                    // list.
                                                    new PackageTemplate(order, item);
                                                }
                                            }

                                        }
                                    }
                                }
                                catch
                                {
                                    // A failure while matching queues or building templates stops
                                    // the remaining printers without any report.
                                    return;
                                }
                            });


                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK).AsText("", "text/html");
                        }
                    }

                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());
        }
    }
}
