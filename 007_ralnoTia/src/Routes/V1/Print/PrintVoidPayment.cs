/*
 * Handles a POST that prints a payment-void receipt for an order to the station's receipt printer.
 * The path carries the void record id, its payment id and the order id, and the void records
 * matching both ids are attached to the order model. The station named by the StationID header
 * must exist, and its ReceiptPrinter must be a configured Type 1 printer; otherwise the request
 * fails with 400. When both checks pass, printing runs on a background task and the 200 reply is
 * sent at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Printing;
using SimpleHttp;
using ralnoTia.Common;
using ralnoTia.Enum;
using ralnoTia.GlobalCache;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Models;
using ralnoTia.PrintTemplate;

namespace ralnoTia.Routes.V1.Print
{
    public class PrintVoidPayment : BaseRoute
    {
        /// <summary>
        /// RESTFUL Resource
        /// </summary>
        private string route;

        public PrintVoidPayment()
        {
            this.route = base.GetRoutePath(this);
            // Parameters are read by name, so id, payment_id and order_id must each be numeric, or
            // parsing throws and the request answers 400.
            Route.Add($"{this.route}/{{id}}/{{payment_id}}/{{order_id}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    OrderListModel order = new OrderListModel();
                    // An unknown order_id is not rejected here, so order.Order is then null when
                    // the template receives it.
                    OrderLists myOrder = MySqlORM.DB.Select<OrderLists>()
                        .Where(ul=>ul.Id == ulong.Parse(data["order_id"]))
                        .ToOne();
                    order.Order = myOrder;

                   // Both filters must hold, so a void id under another payment yields an empty
                   // list rather than an error.
                   List<PaymentVoidLists> myPaymentVoid = MySqlORM.DB.Select<PaymentVoidLists>()
                    .Where(item => item.Id == ulong.Parse(data["id"]))
                    .Where(item => item.PaymentId == ulong.Parse(data["payment_id"]))
                    .ToList();
                    order.PaymentVoids = myPaymentVoid;
                    
                    //获取站点
                    string stationID = myRequest.Headers.Get("StationID");
                    SettingStationLists myStation = null;
                    SettingTerminalLists myTerminalProfile = null;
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
                    // Only the printer this station names as its receipt printer qualifies, and
                    // only when its Type is 1.
                    SettingPrinterLists receiptPrinter = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == 1);
                    if (receiptPrinter != null)
                    {
                        // This work happens after the 200 reply, so printing errors never reach
                        // the catch below.
                        System.Threading.Tasks.Task.Run(() =>
                        {
                            LocalPrintServer printServer = new LocalPrintServer();
                            PrintQueueCollection localPrinterCollection = printServer.GetPrintQueues(new[]
                            {
                                    EnumeratedPrintQueueTypes.Local
                                    , EnumeratedPrintQueueTypes.Connections,
                             });

                            foreach (PrintQueue printer in localPrinterCollection)
                            {
                                // This compare is case-sensitive against the trimmed configured
                                // name, and a template is built for each matching queue.
                                if (printer.Name == receiptPrinter.PrinterName.Trim())
                                {
                                    new PaymentVoidTemplate(order, receiptPrinter, myTerminalProfile);
                                }
                            }
                        });
                    }
                    else
                    {
                        throw new InvalidOperationException("No Printer!");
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
            }, nameof(ralnoTia.Enum.ApiMethods.Method.POST));
        }
    }
}
