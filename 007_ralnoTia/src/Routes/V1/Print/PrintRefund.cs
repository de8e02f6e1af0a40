/*
 * Prints a refund receipt on the calling station's receipt printer, through a POST route whose
 * path carries a refund id and a payment id. The handler loads the payment, its order and the
 * refund rows matching both ids into one OrderListModel. It then reads the StationID header to
 * find the station and picks the cached printer with that station's receipt printer id and type 1.
 * Printing runs on a task that is not awaited, so the empty OK response does not wait for it, and
 * errors raised while printing do not change it.
 */
using FreeSql;
using System;
using System.Net;
using System.Net.Http.Headers;
using System.Printing;
using System.Threading.Tasks;
using SimpleHttp;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.User;
using ralnoTia.Enum;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using ralnoTia.PrintTemplate;

namespace ralnoTia.Routes.V1.Print
{
    /// <summary>
    /// The route is registered in the constructor, so it exists only once an instance has been
    /// created.
    /// </summary>
    public class PrintRefund : BaseRoute
    {
        private string route;
        public PrintRefund()
        {
            route = GetRoutePath(this);
            SimpleHttp.Route.Add($"{route}/{{id}}/{{payment_id}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // If no payment has this id, myPayment is null and reading its OrderId in the
                    // next lookup throws, which the catch turns into a 400 carrying the exception
                    // message.
                    var myPayment = MySqlORM.DB.Select<OrderPayments>().Where(ul => ul.Id == ulong.Parse(data["payment_id"])).ToOne();
                    OrderListModel order = new OrderListModel();
                    var orderlist = MySqlORM.DB.Select<OrderLists>().Where(ul => ul.Id == myPayment.OrderId).ToOne();
                    order.Order = orderlist;

                    // Both ids must match, so a refund id that belongs to a different payment
                    // gives an empty list rather than an error.
                    var myRefundPayment = MySqlORM.DB.Select<PaymentRefundLists>().Where(item => item.Id == ulong.Parse(data["id"])).Where(item => item.PaymentId == ulong.Parse(data["payment_id"])).ToList();
                    order.PaymentRefunds = myRefundPayment;

                    string stationID = null;
                    SettingStationLists myStation = null;
                    SettingTerminalLists myTerminalProfile = null;

                    stationID = myRequest.Headers.Get("StationID");
                    if (stationID == null)
                    {
                        throw new InvalidOperationException("No Station Selected!");
                    }
                    myStation = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();
                    if (myStation == null)
                    {
                        throw new InvalidOperationException("No Station!");
                    }
                    // Example: a station whose ReceiptPrinter is 4 needs a cached printer with Id
                    // 4 and Type 1; a printer with Id 4 of any other type leads to "No Printer!".
                    SettingPrinterLists receiptPrinter = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == 1);
                    if (receiptPrinter != null)
                    {
                        Task.Run(() =>
                        {
                            LocalPrintServer printServer = new LocalPrintServer();
                            PrintQueueCollection printQueuesOnLocalServer = printServer.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });
                            foreach (PrintQueue printer in printQueuesOnLocalServer)
                            {
                                // Matching is exact and case-sensitive against the trimmed
                                // configured name; if no queue matches, nothing is printed and the
                                // response is still OK.
                                if (printer.Name == receiptPrinter.PrinterName.Trim())
                                {
                                    PaymentRefundTemplate paymentRefundTemplate = new PaymentRefundTemplate(order, receiptPrinter, myTerminalProfile);
                                }
                            }
                        });
                    }
                    else
                    {
                        throw new InvalidOperationException("No Printer!");
                    }
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK).AsText("", "text/html");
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
