/*
 * Handles a POST that creates a QR-code payment request for an order and prints a QR receipt for
 * it. The JSON body supplies the order, payment, split and amount. When PaymentId is nonzero, the
 * handler loads the order with its items, split and matching payments, then checks the StationID
 * header against a station. Next it asks ThirdPartyPay for a QR code. If one comes back, the
 * third-party response is saved as an OrderThirdpartyPayments row, and printing is started on a
 * background task against the station's receipt printer. The saved row, or null, is returned as
 * gzipped JSON, and any exception becomes a 400 with its message.
 */
using FreeSql;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Payment;
using Payment.Models;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Printing;
using System.Threading.Tasks;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum;
using ralnoTia.GlobalCache;
using ralnoTia.PrintTemplate;
using ralnoTia.ThirdPartyPayments;

namespace ralnoTia.Routes.V1.Print { 
    public class PrintQRCodeReceipt : BaseRoute {
        string route;
        public PrintQRCodeReceipt()
        {
            route = GetRoutePath(this);
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    string SerializedData = null;
                    // Both the request stream and its reader are disposed when the block ends.
                    using (var myRequestStream = myRequest.InputStream)
                    {
                        using (var myStreamValue = new System.IO.StreamReader(myRequestStream, myRequest.ContentEncoding))
                        {
                            //get data from request
                            string postData = myStreamValue.ReadToEnd();
                            JObject requestParams = JsonConvert.DeserializeObject<JObject>(postData);


                            OrderThirdpartyPayments payment = null;
                            //get operatorID
                            uint operatorID = myRequest.Headers.Get("OperatorID") == null ? 0 : uint.Parse(myRequest.Headers.Get("OperatorID"));

                            // Each optional field falls back to 0, "" or false when absent. A
                            // present but malformed value throws a FormatException, which ends in
                            // a 400.
                            uint methodId = requestParams.GetValue("PaymentMethod") == null ? 0 : uint.Parse(requestParams.GetValue("PaymentMethod").ToString());
                            uint typeId = requestParams.GetValue("PaymentType") == null ? 0 : uint.Parse(requestParams.GetValue("PaymentType").ToString());

                            //get spitid
                            uint splitId = requestParams.GetValue("SplitId") == null ? 0 : uint.Parse(requestParams.GetValue("SplitId").ToString());
                            uint orderId = requestParams.GetValue("OrderId") == null ? 0 : uint.Parse(requestParams.GetValue("OrderId").ToString());
                            uint paymentId = requestParams.GetValue("PaymentId") == null ? 0 : uint.Parse(requestParams.GetValue("PaymentId").ToString());
                            string splitTitle = requestParams.GetValue("SplitTitle") == null ? "" : requestParams.GetValue("SplitTitle").ToString();

                            decimal qrPayAmount = requestParams.GetValue("QRPayAmount") == null ? 0 : decimal.Parse(requestParams.GetValue("QRPayAmount").ToString());
                            // The flag is true only when "Print" is present and parses as true; a
                            // missing key gives false.
                            bool? forcePrintReceipt = requestParams.GetValue("Print") != null && bool.Parse(requestParams.GetValue("Print").ToString());

                            // With PaymentId 0, nothing is loaded or saved, and the response is a
                            // 200 whose body is the serialized null.
                            if (paymentId != 0)
                            {
                                Models.OrderListModel order = new Models.OrderListModel();
                                order.RequestParams = requestParams;
                                order.IsQRCode = true;
                                order.QRPayAmount = qrPayAmount;
                                //get orderdata
                                OrderLists myOrder = MySqlORM.DB.Select<OrderLists>()
                                    .Where(ul => ul.Id == orderId)
                                    .ToOne();
                                order.Order = myOrder;
                                // Items with Status -1 are excluded. The rest are sorted by Course
                                // descending, then Sort ascending, with each item's additionals
                                // loaded through IncludeMany.
                                List<OrderItems> orderItem = MySqlORM.DB.Select<OrderItems>()
                                    .Where(item => item.OrderId == myOrder.Id)
                                    .Where(i => i.Status != -1)
                                    .OrderByDescending(s => s.Course)
                                    .OrderBy(s => s.Sort)
                                    .IncludeMany(item => item.Additionals.Where(additonal => additonal.ParentId == item.Id)).ToList();
                                order.Items = orderItem;

                                //get splits
                                if (myOrder.IsSplit > 0 && splitId != 0)
                                {
                                    OrderSplitLists myOrderSplits = MySqlORM.DB.Select<OrderSplitLists>()
                                        .Where(ul => ul.Id == splitId)
                                        .ToOne();
                                    if (myOrderSplits == null)
                                    {
                                        throw new InvalidOperationException("Order Error!");
                                    }
                                    order.OrderSplit = myOrderSplits;

                                    //The way of spliting is specific Items
                                    if (myOrderSplits.ItemSplit > 0)
                                    {
                                        List<OrderSplitItemLists> myOrderSplitItems = new List<OrderSplitItemLists>();
                                        List<OrderSplitItemLists> mc = MySqlORM.DB.Select<OrderSplitItemLists>()
                                            .Where(s => s.SplitId == myOrderSplits.Id)
                                            .Include(s => s.Item).ToList();
                                        foreach (var item in mc)
                                        {
                                            OrderSplitItemLists si = HelperFunctions.MapperCopy<OrderSplitItemLists, OrderSplitItemLists>(item);
                                            //get Addtionals
                                            List<OrderItemAdditionals> Additionals = MySqlORM.DB.Select<OrderItemAdditionals>()
                                                .Where(a => a.ParentId == item.Item.Id).ToList();

                                            si.Item.Additionals = Additionals;
                                            myOrderSplitItems.Add(si);
                                        }
                                        order.OrderSplitItems = myOrderSplitItems;
                                    }
                                }
                                //get payments
                                var mypayment = MySqlORM.DB.Select<OrderPayments>();
                                mypayment.Where(b => b.Type == 1);
                                mypayment.Where(item => item.OrderId == orderId);
                                // Inside this branch paymentId is always nonzero, so the
                                // payment-ID filter is always applied.
                                if (paymentId != 0)
                                {
                                    mypayment.Where(item => item.Id == paymentId);
                                }
                                if (splitId != 0)
                                {
                                    mypayment.Where(item => item.SplitId == splitId);
                                }
                                mypayment.Where(item => item.Status == 1);
                                List<OrderPayments> payments = mypayment.ToList();
                                List<OrderPayments> myPayments = new List<OrderPayments>();
                                foreach (var item in payments)
                                {
                                    // A positive numeric RefNum is treated as a GiftCardHistories
                                    // ID. For example, "42" attaches gift card history 42 when
                                    // that row exists. A non-numeric RefNum makes Int32.Parse
                                    // throw and fails the whole request.
                                    if (!string.IsNullOrEmpty(item.RefNum) && Int32.Parse(item.RefNum) > 0) {
                                        GiftCardHistories giftCardHistory = MySqlORM.DB.Select<GiftCardHistories>().Where(g => g.Id == uint.Parse(item.RefNum)).ToOne();
                                        if(giftCardHistory != null)
                                            item.GiftCardHistory = giftCardHistory;
                                    }
                                    myPayments.Add(item);
                                }
                                
                                order.Payments = myPayments;

                                //get station info
                                string stationID = myRequest.Headers.Get("StationID");

                                SettingStationLists myStation = null;
                                // The StationID header is required, and it is checked only after
                                // the order data has been loaded.
                                if (stationID == null)
                                {
                                    throw new InvalidOperationException("No Station Selected!");
                                }
                                myStation = MySqlORM.DB.Select<SettingStationLists>()
                                    .Where(s => s.Id == uint.Parse(stationID)).ToOne();

                                if (myStation == null)
                                {
                                    throw new InvalidOperationException("No Station!");
                                }

                                ThirdPartyPay tpp = new ThirdPartyPay();

                                // A null QR code skips saving and printing entirely, and the route
                                // still answers 200 with a null body.
                                order.QRCode = tpp.GetQRCode(order.Order.Id, paymentId, qrPayAmount);

                                if (order.QRCode == null) {
                                    payment = null;
                                } else {
                                    OrderThirdpartyPayments orderThirdpartyPayments = new OrderThirdpartyPayments();
                                    orderThirdpartyPayments.Amount = qrPayAmount;
                                    orderThirdpartyPayments.OrderId = orderId;
                                    orderThirdpartyPayments.SplitId = splitId;
                                    orderThirdpartyPayments.PaymentId = paymentId;
                                    // Response and GetReferenceId are read from the same
                                    // ThirdPartyPay instance after GetQRCode, so they describe
                                    // that call.
                                    orderThirdpartyPayments.ResponseData = tpp.Response();
                                    orderThirdpartyPayments.ReferenceId = tpp.GetReferenceId();

                                    // The saved entity returned here becomes the response body.
                                    payment = MySqlORM.DB.GetGuidRepository<OrderThirdpartyPayments>().InsertOrUpdate(orderThirdpartyPayments);

                                    // The printer must match the station's ReceiptPrinter ID and
                                    // have Type 1. If none does, "No Printer!" yields a 400, but
                                    // the third-party payment row saved above stays in place.
                                    var receiptPrinter = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == 1);
                                    if (receiptPrinter != null)
                                    {
                                        // Printing runs on a background task, so the response is
                                        // sent without waiting for it. Exceptions raised inside
                                        // the task do not reach the catch below.
                                        Task.Run(() =>
                                        {
                                            var ReceiptList = SettingListCache.SettingConfigOptions.Find(c => c.Title.ToLower() == "receiptList".ToLower()).Value;
                                            // The "receiptList" config value is read as a
                                            // comma-separated list of order types allowed to
                                            // print.
                                            string[] shouldPrintWay = ReceiptList.Split(',');

                                            LocalPrintServer printServer = new LocalPrintServer();
                                            PrintQueueCollection printQueuesOnLocalServer = printServer.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });
                                            foreach (PrintQueue printer in printQueuesOnLocalServer)
                                            {
                                                // Unless printing is forced, a nonempty list must
                                                // contain the order's OrderType. For example, a list
                                                // of "1,3" with OrderType 2 skips every queue. An
                                                // empty list puts no limit on order types.
                                                if (forcePrintReceipt != true && !string.IsNullOrEmpty(ReceiptList) && shouldPrintWay != null && shouldPrintWay.Length != 0)
                                                    if (!shouldPrintWay.Contains(order.Order.OrderType.ToString()))
                                                        continue;
                                                // Queue names are compared exactly against the
                                                // configured printer name with surrounding spaces
                                                // trimmed.
                                                if (printer.Name == receiptPrinter.PrinterName.Trim())
                                                {
                                                    // Constructing the template with the order and
                                                    // printer is the only step taken for the matching
                                                    // queue.
                                                    QRCodeReceiptTemplate receipt = new QRCodeReceiptTemplate(order, receiptPrinter);
                                                }
                                            }
                                        });
                                    }
                                    else
                                    {
                                        throw new InvalidOperationException("No Printer!");
                                    }
                                }
                            }
                            
                            SerializedData = SerializeData(payment);

                            myResponse
                                .WithContentType("application/json")
                                .WithCORS()
                                .WithCode(HttpStatusCode.OK);
                            GZipResponse(SerializedData, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure before the response, including parse errors, missing station or
                    // missing printer, is reported as a 400 carrying the exception message.
                    myResponse
                        .WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);

                }
            }, ApiMethods.Method.POST.ToString());
        }
    }
}
