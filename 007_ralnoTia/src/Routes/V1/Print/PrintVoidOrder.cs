/*
 * Handles a POST that voids a whole order and prints a void slip for it. The order named by id and
 * all of its items, sorted by Sort with their additionals, go into one model. After the StationID
 * header is checked against the station table, a background task prints that model to each Type 2
 * printer found among the local print queues. The task also prints it to each Type 4 printer whose
 * package list includes the order's type. The 200 reply does not wait for printing, and failures
 * before the task starts answer 400 with the exception message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Printing;
using System.Threading.Tasks;
using SimpleHttp;
using ralnoTia.Common;
using ralnoTia.Enum;
using ralnoTia.Entity.Order;
using ralnoTia.Models;
using ralnoTia.PrintTemplate;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;

namespace ralnoTia.Routes.V1.Print
{
    public class PrintVoidOrder : BaseRoute
    {
        /// <summary>
        /// RESTFUL Resource
        /// </summary>
        private string route;

        public PrintVoidOrder()
        {
            this.route = base.GetRoutePath(this);
            Route.Add($"{this.route}/{{id}}", HandleVoidOrder, nameof(ralnoTia.Enum.ApiMethods.Method.POST));
        }

        private void HandleVoidOrder(HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data)
        {
            try
            {
                OrderListModel order = new OrderListModel();
                // A non-numeric id throws while parsing; an unknown id leaves myOrder null and the
                // item query's myOrder.Id throws, so both end in 400.
                OrderLists myOrder = MySqlORM.DB.Select<OrderLists>()
                    .Where(ul=>ul.Id == ulong.Parse(data["id"]))
                    .ToOne();
                order.Order = myOrder;

                List<OrderItems> myItems = MySqlORM.DB.Select<OrderItems>()
                    .Where(item => item.OrderId == myOrder.Id)
                    .OrderBy(s=>s.Sort)
                    .IncludeMany(item => item.Additionals.Where(additonal => additonal.ParentId == item.Id))
                    .ToList();
                // Every item of the order is printed with its stored quantity, not a selection.
                order.Items = myItems;

                //获取站点
                string stationID = myRequest.Headers.Get("StationID");
                SettingStationLists myStation = null;
                // Requests lacking the StationID header, or naming no existing station, are
                // rejected before any printing starts.
                if (stationID == null)
                {
                    throw new InvalidOperationException("No Station Selected!");
                }
                myStation = MySqlORM.DB.Select<SettingStationLists>()
                    .Where(s => s.Id == uint.Parse(stationID))
                    .ToOne();
                if (myStation == null)
                {
                    throw new InvalidOperationException("No Station!");
                }
                List<SettingPrinterLists> kitchenPrinters = SettingListCache.SettingPrinterLists.FindAll(p => p.Type == 2);
                if (kitchenPrinters != null)
                {
                    // This runs after the handler has replied, so its exceptions never reach the
                    // catch below.
                    Task.Run(() =>
                    {
                        LocalPrintServer printServer = new LocalPrintServer();
                        PrintQueueCollection localPrinterCollection = printServer.GetPrintQueues(new[]
                        {
                            EnumeratedPrintQueueTypes.Local
                            , EnumeratedPrintQueueTypes.Connections,
                        });

                        //打印销毁菜品
                        foreach (PrintQueue printer in localPrinterCollection)
                        {
                            foreach (var i in kitchenPrinters)
                            {
                                // Kitchen names match case-insensitively after trimming the
                                // configured name.
                                if (printer.Name.ToLower() == i.PrinterName.Trim().ToLower())
                                {
                                    new OrderVoidTemplate(order, i);
                                }
                            }
                        }
                        //打印包装机
                        var printers = SettingListCache.SettingPrinterLists.FindAll(p => p.Type == 4);
                        if (printers != null)
                        {
                            foreach (PrintQueue printer in localPrinterCollection)
                            {
                                foreach (var i in printers)
                                {
                                    // Package is a comma-separated list of order types matched
                                    // exactly against the OrderType text. Packer names then match
                                    // case-sensitively, and these printers get the same void
                                    // template as the kitchen ones.
                                    var pakcageList = i.Package.Split(',').ToList();
                                    if (!pakcageList.Contains(order.Order.OrderType.ToString()))
                                    {
                                        continue;
                                    }
                                    if (printer.Name == i.PrinterName.Trim())
                                    {
                                        new OrderVoidTemplate(order, i);
                                    }
                                }
                            }
                        }
                    });
                }
                myResponse.WithContentType("application/json");
                myResponse.WithCORS();
                myResponse.WithCode(HttpStatusCode.OK);
                myResponse.AsText("", "text/html");
            }
            catch (Exception err)
            {
                myResponse.WithContentType("application/json");
                myResponse.WithCORS();
                myResponse.WithCode(HttpStatusCode.BadRequest);
                GZipResponse(err.Message, myRequest, myResponse);
            }
        }
    }
}
