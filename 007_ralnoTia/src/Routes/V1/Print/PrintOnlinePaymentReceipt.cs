/*
 * Prints a payment receipt for an online order on the calling station's receipt printer. The POST
 * handler only reads the JSON body and hands it to PaymentReceipt. PaymentReceipt builds an
 * OrderListModel from the body's ids and the station. For PaymentType 1 it also adds the
 * OnlineOrders row and that order's payments, converted to OrderPayments. It then starts the print
 * on a task that is not waited on. Any exception while building the model, such as a missing or
 * non-numeric id in the body, is caught by the handler and returned as 400.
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
using System.Printing;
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
using Newtonsoft.Json.Linq;

namespace ralnoTia.Routes.V1.Print
{
    public class PrintOnlinePaymentReceipt : BaseRoute
    {
        private string route;
        public PrintOnlinePaymentReceipt()
        {
            this.route = GetRoutePath(this);
            Route.Add(this.route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream receiveStream = myRequest.InputStream)
                    {
                        using (StreamReader readStream = new StreamReader(receiveStream, myRequest.ContentEncoding))
                        {
                            string jsonParams = readStream.ReadToEnd();
                            JObject myParams = JsonConvert.DeserializeObject<JObject>(jsonParams);
                            // PaymentReceipt writes the 200 itself; this handler adds only the 400
                            // path for exceptions thrown while the model is built.
                            PaymentReceipt(myRequest, myResponse, data, myParams);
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
        private void PaymentReceipt(HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data, JObject myParams)
        {
             // All five ids must be present and parse as uint; otherwise GetValue(...).ToString()
             // or uint.Parse throws before any database work. SplitTitle alone is optional and
             // becomes an empty string when absent.
             uint paymentMethod = uint.Parse(myParams.GetValue("PaymentMethod").ToString());
             uint PaymentType = uint.Parse(myParams.GetValue("PaymentType").ToString());
             uint splitId = uint.Parse(myParams.GetValue("SplitId").ToString());
             uint orderId = uint.Parse(myParams.GetValue("OrderId").ToString());
            uint paymentId = uint.Parse(myParams.GetValue("PaymentId").ToString());
            string splitTitle = myParams.GetValue("SplitTitle") == null ? "" : myParams.GetValue("SplitTitle").ToString();
            string auth = myRequest.Headers.Get("Authorization");
            string jwtToken = ralnoTia.Common.JWT_Token.GetToken(auth);

            string stationID = myRequest.Headers.Get("StationID");

            SettingTerminalLists myTerminalProfile = null;
            SettingStationLists myStation = null;
            if (stationID == null)
            {
                throw new InvalidOperationException("No Station Selected!");
            }
            myStation = MySqlORM.DB.Select<SettingStationLists>()
               .Where(s => s.Id == uint.Parse(stationID))
               .ToOne();
            OnlineOrders orderProfiles;
            var order = new OrderListModel();
            order.RequestParams = myParams;
            // Only PaymentType 1 fills order.Order and order.Payments. For any other value they
            // keep whatever OrderListModel starts with, and only the station and the request
            // params are set.
            if (PaymentType == 1)
            {
                order.PaymentType = 1;
                orderProfiles = MySqlORM.DB.Select<OnlineOrders>()
                .Where(ul => ul.Id == orderId)
                .ToOne();
                var myOrder = new OrderLists();
                // order.Order is typed OrderLists, so the online order's id, totals, tax, tips and
                // date are copied across field by field, with fixed ServerTag text and the
                // station's name.
                myOrder.Id = orderProfiles.Id;
                myOrder.Tips = orderProfiles.Tips;
                myOrder.Total = orderProfiles.Total;
                myOrder.Subtotal = orderProfiles.Subtotal;
                myOrder.Tax = orderProfiles.Tax;
                myOrder.CreatedAt = orderProfiles.OrderDate;
                myOrder.ServerTag = "Unknow";
                myOrder.Station = myStation.Name;
                // Status becomes 0 for a null or empty Payid and 1 for any other value.
                if (String.IsNullOrEmpty(orderProfiles.Payid))
                {
                    myOrder.Status = 0;
                }
                else
                {
                    myOrder.Status = 1;
                }
                order.Order = myOrder;
                // Cash and Manual receipts list only successful payments of this online order. The
                // list narrows to one payment when PaymentId is nonzero and to one split when
                // SplitId is nonzero; a value of 0 adds no filter.
                if (paymentMethod == Convert.ToInt32(PayMethod.Cash) || paymentMethod == Convert.ToInt32(PayMethod.Manual))
                {
                    var paymentsResult = MySqlORM.DB.Select<OnlineOrderPayments>()
                    .Where(b => b.Type == Convert.ToInt32(OrderType.OnlineOrder))
                    .Where(item => item.OrderId == orderId);
                    if (paymentId != 0) paymentsResult.Where(item => item.Id == paymentId);
                    if (splitId != 0) paymentsResult.Where(item => item.SplitId == splitId);
                    paymentsResult.Where(item => item.Status == Convert.ToInt32(PayStatus.Success));
                    List<OnlineOrderPayments> paymentsTemp = paymentsResult.ToList();
                    var payments = new List<OrderPayments>();
                    foreach (var item in paymentsTemp)
                    {
                        // order.Payments holds OrderPayments, so each online payment row is copied
                        // into one through MapperCopy.
                        var res = HelperFunctions.MapperCopy<OrderPayments, OnlineOrderPayments>(item);
                        payments.Add(res);
                    }
                    order.Payments = payments;
                }
                // EVLCard receipts use the same order and type filters plus the optional PaymentId
                // filter, but apply neither the SplitId filter nor the success-status filter. A
                // method that is none of Cash, Manual or EVLCard leaves order.Payments unset.
                if (paymentMethod == Convert.ToInt32(PayMethod.EVLCard))
                {
                    var paymentsResult = MySqlORM.DB.Select<OnlineOrderPayments>()
                    .Where(b => b.Type == Convert.ToInt32(OrderType.OnlineOrder))
                    .Where(item => item.OrderId == orderId);
                    if (paymentId != 0) paymentsResult.Where(item => item.Id == paymentId);
                    List<OnlineOrderPayments> paymentsTemp = paymentsResult.ToList();
                    var payments = new List<OrderPayments>();
                    foreach (var item in paymentsTemp)
                    {
                        var res = HelperFunctions.MapperCopy<OrderPayments, OnlineOrderPayments>(item);
                        payments.Add(res);
                    }
                    order.Payments = payments;
                }
            }
            
            if (stationID == null)
            {
                throw new InvalidOperationException("No Station Selected!");
            }
            // The station is loaded again and checked here. For a PaymentType other than 1, this
            // is the check that turns a missing station into "No Station!".
            myStation = MySqlORM.DB.Select<SettingStationLists>()
               .Where(s => s.Id == uint.Parse(stationID))
               .ToOne();
            if (myStation == null)
            {
                throw new InvalidOperationException("No Station!");
            }
            // Only cash receipts load the station's terminal profile, and a cash receipt with no
            // terminal row fails with 400. Every other method passes a null terminal to the
            // template.
            if (paymentMethod == Convert.ToInt32(PayMethod.Cash))
            {
                myTerminalProfile = MySqlORM.DB.Select<SettingTerminalLists>()
                   .Where(t => t.Id == myStation.Terminal)
                   .ToOne();
                if (myTerminalProfile == null)
                {
                    throw new InvalidOperationException("No Terminal Selected!");
                }
            }
            else
            {
                myTerminalProfile = null;
            }
            order.Station = myStation;
            SettingPrinterLists receiptPrinter = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == Convert.ToInt32(PrinterType.ReceiptPrinter));
            if (receiptPrinter != null)
            {
                // The 200 below is written right after this task starts, so printing errors are
                // not reported to the caller.
                Task.Run(() =>
                {
                    LocalPrintServer printServer = new LocalPrintServer();
                    PrintQueueCollection printQueues = printServer.GetPrintQueues(new[] {
                        EnumeratedPrintQueueTypes.Local,
                        EnumeratedPrintQueueTypes.Connections });
                    foreach (PrintQueue pq in printQueues)
                    {
                        // A template is built for each queue whose name equals the trimmed printer
                        // name; with no match, nothing prints.
                        if(pq.Name == receiptPrinter.PrinterName.Trim())
                        {
                            new PaymentReceiptTemplate(order, receiptPrinter, myTerminalProfile);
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
    }
}
