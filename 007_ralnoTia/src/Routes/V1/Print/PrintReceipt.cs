/*
 * Handles a POST that prints a receipt for one order on the requesting station's receipt printer,
 * optionally narrowed to one payment or one split. The JSON body names the order and payment. The
 * handler gathers the order, its active items with their additionals, its paid payments with any
 * gift-card history and, for split orders, the split and its items into one OrderListModel. Once
 * the StationID header resolves a receipt printer, a background task updates the order's Print
 * flag and prints; unless Print is true in the body, the receiptList order-type setting decides
 * whether this happens. The client is then notified, and a 200 with an empty body is returned
 * without waiting for the print.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.User;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using ralnoTia.PrintTemplate;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using SimpleHttp;
using System.Printing;
using System.Threading.Tasks;

namespace ralnoTia.Routes.V1.Print
{
    public class PrintReceipt : BaseRoute
    {
        private string route;
        public PrintReceipt()
        {
            route = GetRoutePath(this);
            // Registers HandlePrintReceipt for POST on the bare route path; all request data comes
            // from the body and headers.
            Route.Add(route, HandlePrintReceipt, ralnoTia.Enum.ApiMethods.Method.POST.ToString());
        }
        private void HandlePrintReceipt(HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data)
        {
            try
            {
                // The input stream and the reader are both disposed once the handler is done with
                // the body.
                using (var body = myRequest.InputStream)
                {
                    using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                    {
                        string requestBody = reader.ReadToEnd();
                        JObject jsonBody = JsonConvert.DeserializeObject<JObject>(requestBody);
                        // OperatorID is optional and becomes 0 when absent; it is used only for
                        // the client notification at the end.
                        uint operatorId = myRequest.Headers.Get("OperatorID") == null ? 0 : uint.Parse(myRequest.Headers.Get("OperatorID")); // 操作員ID
                        // PaymentMethod, PaymentType, SplitId, OrderId and PaymentId must all be
                        // present and numeric: a missing key makes GetValue return null, the
                        // ToString call then throws, and the request ends in a 400.
                        uint paymentMethod = uint.Parse(jsonBody.GetValue("PaymentMethod").ToString());
                        uint paymentType = uint.Parse(jsonBody.GetValue("PaymentType").ToString());
                        // A SplitId or PaymentId of 0 means no particular split or payment, as the
                        // payment and split queries below show.
                        uint splitId = uint.Parse(jsonBody.GetValue("SplitId").ToString());
                        uint orderId = uint.Parse(jsonBody.GetValue("OrderId").ToString());
                        uint paymentId = uint.Parse(jsonBody.GetValue("PaymentId").ToString());
                        string splitTitle = jsonBody.GetValue("SplitTitle") == null ? "" : jsonBody.GetValue("SplitTitle").ToString();
                        // forcePrintReceipt is true only when Print is present and parses as true;
                        // a Print value that is not a boolean string throws.
                        bool? forcePrintReceipt = jsonBody.GetValue("Print") != null && bool.Parse(jsonBody.GetValue("Print").ToString());

                        OrderListModel order = new OrderListModel();
                        // The whole request body is kept on the model next to the loaded data.
                        order.RequestParams = jsonBody;

                        OrderLists myOrder = MySqlORM.DB.Select<OrderLists>()
                         .Where(ul => ul.Id == orderId)
                         .ToOne();
                        order.Order = myOrder;

                        // items
                        List<OrderItems> myOrderItems = MySqlORM.DB.Select<OrderItems>()
                             .Where(item => item.OrderId == myOrder.Id)
                             .Where(i => i.Status != -1)
                             .OrderByDescending(s => s.Course)
                             .OrderBy(s => s.Sort)
                             .IncludeMany(item => item.Additionals.Where(additonal => additonal.ParentId == item.Id))
                             .ToList();
                        // Items with Status -1 were left out above, and each item's Additionals
                        // were loaded by ParentId in the same query, ordered by Course descending
                        // and by Sort.
                        order.Items = myOrderItems;

                        // payment
                        var paymentsQuery = MySqlORM.DB.Select<OrderPayments>();
                        // Each Where call adds to the same FreeSql builder, so the conditions
                        // accumulate into one And query: real payments of this order that have
                        // Paid status.
                        paymentsQuery.Where(b => b.Type == (uint)PaymentTypeEnum.Payment); // add filter for real payment
                        paymentsQuery.Where(item => item.OrderId == orderId);
                        // A PaymentId of 0 selects every paid payment of the order; a non-zero
                        // value limits the receipt to that one payment.
                        if (paymentId != 0)
                        {
                            paymentsQuery.Where(item => item.Id == paymentId);
                        }

                        // Likewise, a SplitId of 0 keeps paid payments from every split.
                        if (splitId != 0)
                        {
                            paymentsQuery.Where(item => item.SplitId == splitId);
                        }

                        paymentsQuery.Where(item => item.Status == (uint)PaymentStatus.Paid);
                        List<OrderPayments> paymentData = paymentsQuery.ToList();
                        List<OrderPayments> myPaymentLists = new List<OrderPayments>();
                        foreach (OrderPayments payment in paymentData)
                        {
                            // When RefNum is set it must be an integer string or int.Parse throws;
                            // a positive value is looked up as a GiftCardHistories id, and a
                            // record that is found is attached to the payment.
                            if (!string.IsNullOrEmpty(payment.RefNum))
                            {
                                if (int.Parse(payment.RefNum) > 0)
                                {
                                    GiftCardHistories giftCardHistories = MySqlORM.DB.Select<GiftCardHistories>()
                                    .Where(g => g.Id == uint.Parse(payment.RefNum)).ToOne();
                                    if (giftCardHistories != null)
                                    {
                                        payment.GiftCardHistory = giftCardHistories;
                                    }
                                }
                            }
                            // Each payment is kept whether or not a gift card record was found.
                            myPaymentLists.Add(payment);
                        }
                        order.Payments = myPaymentLists;

                        // Split data is loaded only when the order is marked split and a non-zero
                        // SplitId was sent; an unknown split id fails the request with "Order
                        // Error!".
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
                            // Item-level splits also need the split's item rows: each row is
                            // copied with MapperCopy, and its item's additionals are queried by
                            // ParentId and set on tempItem.Item.
                            if (myOrderSplits.ItemSplit > 0)
                            {
                                List<OrderSplitItemLists> splitItemsList = new List<OrderSplitItemLists>();
                                List<OrderSplitItemLists> mySplitItemData = MySqlORM.DB.Select<OrderSplitItemLists>()
                                .Where(s => s.SplitId == myOrderSplits.Id)
                                .Include(s => s.Item)
                                .ToList();

                                foreach (OrderSplitItemLists item in mySplitItemData)
                                {
                                    OrderSplitItemLists tempItem = HelperFunctions.MapperCopy<OrderSplitItemLists, OrderSplitItemLists>(item);
                                    List<OrderItemAdditionals> additionals = MySqlORM.DB.Select<OrderItemAdditionals>()
                                    .Where(a => a.ParentId == item.Item.Id)
                                    .ToList();
                                    tempItem.Item.Additionals = additionals;
                                    splitItemsList.Add(tempItem);
                                }

                                order.OrderSplitItems = splitItemsList;
                            }
                        }

                        // station and printers
                        string stationID = myRequest.Headers.Get("StationID");
                        SettingStationLists myStation = null;
                        // The station is checked only after all order data has been read, so a
                        // missing or unknown StationID still ends in a 400 before anything is
                        // printed or notified.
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

                        // The station's ReceiptPrinter id must name a cached printer of Receipt
                        // type; otherwise "No Printer!" is thrown, and neither the print nor the
                        // client notification happens.
                        SettingPrinterLists receiptPrinter = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == (uint)ralnoTia.Enum.Setting.PrinterTypes.Receipt);

                        if (receiptPrinter != null)
                        {
                            // Everything in this task, including the Print flag update, runs
                            // alongside the rest of the handler, and exceptions here are not seen
                            // by the handler's catch.
                            Task.Run(() =>
                            {
                                // check if print depend on order type
                                string receiptPrinterOrderType = SettingListCache.SettingConfigOptions.Find(c => c.Title.ToLower() == ("receiptList").ToLower()).Value;
                                // receiptList is a comma-separated list of order types; for
                                // example, "1,3" allows automatic receipts for orders of type 1 or
                                // 3.
                                string[] receiptPrinterOrderTypeList = receiptPrinterOrderType.Split(',');

                                global::System.Printing.LocalPrintServer defaultQueue = new global::System.Printing.LocalPrintServer();
                                PrintQueueCollection queues = defaultQueue.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });
                                foreach (PrintQueue pq in queues)
                                {
                                    // Print true in the body skips the order-type check. Otherwise
                                    // a non-empty receiptList skips every queue when the order's
                                    // OrderType is not listed: with "1,3" and type 2, nothing
                                    // prints and the Print flag is left unset. An empty setting
                                    // lets every order print.
                                    if (forcePrintReceipt == true)
                                    { // manual print receipt
                                        // do nothing and print
                                    }
                                    else if (!String.IsNullOrEmpty(receiptPrinterOrderType) && receiptPrinterOrderTypeList != null && receiptPrinterOrderTypeList.Length > 0)
                                    { // not empty check order type
                                        //if not , continue to next queue
                                        if (!receiptPrinterOrderTypeList.Contains(order.Order.OrderType.ToString()))
                                        {
                                            continue;
                                        }
                                    }

                                    // Unlike the report routes, this match is exact and
                                    // case-sensitive against the trimmed configured name; on a
                                    // match, the order's Print column is set to 1 before the
                                    // receipt template is constructed.
                                    if (pq.Name == receiptPrinter.PrinterName.Trim()) // Queue finded Printer
                                    {
                                        MySqlORM.DB.Update<OrderLists>().Set(o => o.Print, 1).Where(o => o.Id == order.Order.Id).ExecuteAffrows();
                                        new ReceiptTemplate(order, receiptPrinter);
                                    }
                                }
                            });
                        }
                        else
                        {
                            throw new InvalidOperationException("No Printer!");
                        }

                        // The notification goes out once the print task has been queued, without
                        // waiting for it to finish.
                        NotifyClient(order.Order.Id, order.Order.TableId, operatorId, 1);

                        // Success returns an empty plain body, while errors go through
                        // GZipResponse.
                        myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK).AsText("");
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions raised before the print task starts leave the order unprinted and
                // unnotified, and the 400 body is the exception message.
                myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                GZipResponse(e.Message, myRequest, myResponse);
            }
        }
    }
}
