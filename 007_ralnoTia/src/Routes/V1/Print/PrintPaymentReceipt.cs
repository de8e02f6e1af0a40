/*
 * Handles a POST route that prints a receipt for an order payment or for a gift card sale. The
 * constructor registers a handler that reads the JSON body and passes it to PaymentReceipt. Any
 * exception becomes a 400 response carrying the exception message. PaymentReceipt fills an
 * OrderListModel from request fields and database rows, choosing payments by PaymentType and
 * PaymentMethod. It then resolves the station, the terminal and the station's receipt printer, and
 * renders a template on a background task. The 200 response is written without waiting for that
 * task.
 */
using FreeSql;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using ralnoTia.PrintTemplate;

namespace ralnoTia.Routes.V1.Print
{
    public class PrintPaymentReceipt : BaseRoute
    {
        // Fields
        private string route;

        public PrintPaymentReceipt()
        {
            // The path comes from the base class for this instance, so the route exists only once
            // an instance has been constructed.
            route = GetRoutePath(this);
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                // InvalidOperationExceptions thrown below for a missing station, split, terminal
                // or printer land in this catch too, so the caller gets a 400 with that message
                // rather than an empty 200.
                try
                {
                    using (var body = myRequest.InputStream)
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            var text = reader.ReadToEnd();
                            // The body must hold a JSON object, since PaymentReceipt reads its
                            // fields by name.
                            JObject myParams = JsonConvert.DeserializeObject<JObject>(text);
                            PaymentReceipt(myRequest, myResponse, data, myParams);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    this.GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Enum.ApiMethods.Method.POST.ToString());
        }

        private void PaymentReceipt(HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data, JObject myParams)
        {
            // PaymentMethod, PaymentType, SplitId, OrderId and PaymentId are required: GetValue
            // returns null for a missing key, and ToString on it throws. A negative or non-numeric
            // value fails uint.Parse; either way the result is a 400.
            uint paymentMethod = uint.Parse(myParams.GetValue("PaymentMethod").ToString());
            uint paymentType = uint.Parse(myParams.GetValue("PaymentType").ToString());
            uint splitId = uint.Parse(myParams.GetValue("SplitId").ToString());
            uint orderId = uint.Parse(myParams.GetValue("OrderId").ToString());
            uint paymentId = uint.Parse(myParams.GetValue("PaymentId").ToString());
            string splitTitle = (myParams.GetValue("SplitTitle")) == null ? "" : (myParams.GetValue("SplitTitle")).ToString();
            string authorization = myRequest.Headers.Get("Authorization");
            // The user id taken from the token is used only on the gift card path, where it is
            // parsed both as uint and as int.
            string userID = JWT_Token.GetToken(authorization);
            string stationID = myRequest.Headers.Get("StationID");
            SettingTerminalLists myTerminalProfile = null;
            SettingStationLists myStation = null;
            // The StationID header is required before any database work.
            if (stationID == null)
            {
                throw new System.InvalidOperationException("No Station Selected!");
            }
            myStation = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();

            OrderListModel order = new OrderListModel();
            order.RequestParams = myParams;
            if (paymentType == 1)
            {
                // PaymentType 1 prints against a stored order. A split order must have its split
                // row; an item-level split also loads the split's items together with each Item.
                order.PaymentType = 1;
                OrderLists myOrder = MySqlORM.DB.Select<OrderLists>().Where(ul => ul.Id == orderId).ToOne();
                order.Order = myOrder;
                if (myOrder.IsSplit > 0)
                {
                    OrderSplitLists myOrderSplits = MySqlORM.DB.Select<OrderSplitLists>().Where(ul => ul.Id == splitId).ToOne();
                    if (myOrderSplits == null)
                    {
                        throw new System.InvalidOperationException("Order Error!");
                    }
                    order.OrderSplit = myOrderSplits;
                    if (myOrderSplits.ItemSplit > 0)
                    {
                        order.OrderSplitItems = MySqlORM.DB.Select<OrderSplitItemLists>().Where(s => s.SplitId == myOrderSplits.Id).Include(s => s.Item).ToList();
                    }
                }
                // Deleted lines (Status -1) are left out, and the rest are ordered by Sort. Each
                // item brings its own non-deleted additionals.
                List<OrderItems> items = MySqlORM.DB.Select<OrderItems>().Where(item => item.OrderId == myOrder.Id).Where(i => i.Status != -1).OrderBy(s => s.Sort).IncludeMany(item =>
                    item.Additionals.Where(additonal => additonal.ParentId == item.Id).Where(addistional => addistional.Status != -1)
                ).ToList();
                order.Items = items;

                // Methods 1, 6 and 8 take Type 1 payments with Status 1, narrowed to the split
                // when SplitId is not 0. MultiPayment is counted before the PaymentId filter.
                // Example: three active payments on split 4 with PaymentId 12 give MultiPayment
                // true, while Payments holds only payment 12.
                if (paymentMethod == 1 || paymentMethod == 6 || paymentMethod == 8)
                {
                    var cmd = MySqlORM.DB.Select<OrderPayments>();
                    cmd.Where(b => b.Type == 1);
                    cmd.Where(item => item.OrderId == orderId);
                    if (splitId != 0)
                    {
                        cmd.Where(item => item.SplitId == splitId);
                    }
                    cmd.Where(item => item.Status == 1);
                    if (cmd.Count() > 1)
                    {
                        order.MultiPayment = true;
                    }
                    if (paymentId != 0)
                    {
                        cmd.Where(item => item.Id == paymentId);
                    }
                    List<OrderPayments> payments = cmd.ToList();
                    order.Payments = payments;
                }
                // Method 2 uses the same count-then-narrow steps but filters neither by split nor
                // by status. Any method other than 1, 2, 3, 6 or 8 leaves Payments unset.
                if (paymentMethod == 2)
                {
                    var cmd = MySqlORM.DB.Select<OrderPayments>();
                    cmd.Where(b => b.Type == 1);
                    cmd.Where(item => item.OrderId == orderId);
                    if (cmd.Count() > 1)
                    {
                        order.MultiPayment = true;
                    }
                    if (paymentId != 0)
                    {
                        cmd.Where(item => item.Id == paymentId);
                    }
                    List<OrderPayments> payments = cmd.ToList();
                    order.Payments = payments;
                }
                // Method 3 matches method 2 and then attaches gift card history to each payment
                // that references a card.
                if (paymentMethod == 3)
                {
                    var cmd = MySqlORM.DB.Select<OrderPayments>();
                    cmd.Where(b => b.Type == 1);
                    cmd.Where(item => item.OrderId == orderId);
                    if (cmd.Count() > 1)
                    {
                        order.MultiPayment = true;
                    }
                    if (paymentId != 0)
                    {
                        cmd.Where(item => item.Id == paymentId);
                    }
                    List<OrderPayments> payments = cmd.ToList();
                    List<OrderPayments> newPayments = new();
                    foreach (OrderPayments payment in payments)
                    {
                        if (payment.RefNum != null)
                        {
                            // RefNum must be numeric here, or int.Parse throws; zero or negative
                            // values skip the lookup, and the payment is kept either way.
                            if (int.Parse(payment.RefNum) > 0)
                            {
                                GiftCardHistories giftcard = MySqlORM.DB.Select<GiftCardHistories>().Where(g => g.Id == uint.Parse(payment.RefNum)).ToOne();
                                if (giftcard != null) payment.GiftCardHistory = giftcard;

                            }
                        }
                        newPayments.Add(payment);
                    }
                    order.Payments = newPayments;
                }
            }
            else if (paymentType == 2 && paymentId != 0)
            { // payment for gift Card
                // PaymentType 2 with a non-zero PaymentId prints a gift card sale. Any other
                // PaymentType combination reaches the printing step with no order or payments
                // filled in.
                order.PaymentType = 2;
                var cmd = MySqlORM.DB.Select<OrderPayments>();
                cmd.Where(b => b.Type == 2);
                cmd.Where(p => p.Id == paymentId);
                var myPayment = cmd.ToOne();
                // A missing Type 2 payment returns before any response status or body is set by
                // this method.
                if (myPayment == null) return;
                List<OrderPayments> newPayment = new();
                var cardDetails = MySqlORM.DB.Select<GiftCardHistories>().Where(g => g.PaymentId == myPayment.Id).ToOne();
                if (cardDetails != null) myPayment.GiftCardHistory = cardDetails;
                newPayment.Add(myPayment);
                order.Payments = newPayment;
                order.Station = myStation;
                // The order is built only in memory and never saved. It uses Id 0 and ticket "0",
                // with its totals taken from the card price, falling back to the payment total.
                // Example: a card price of 50 sets Subtotal, Total and the line Total to 50; with
                // no history row and a payment Total of 25, all three become 25.
                OrderLists memoryOrder = new OrderLists();
                memoryOrder.Id = 0;
                memoryOrder.OrderType = 0;
                memoryOrder.TicketNum = "0";
                memoryOrder.Subtotal = cardDetails?.Price ?? myPayment.Total;
                memoryOrder.Total = cardDetails?.Price ?? myPayment.Total;
                memoryOrder.CreatedAt = DateTime.Now;
                memoryOrder.OperatorId = uint.Parse(userID);
                // ServerTag holds the operator's user Name, looked up by the id from the token.
                memoryOrder.ServerTag = MySqlORM.DB.Select<Entity.User.UserList>().Where(u => u.Id == int.Parse(userID)).ToOne<string>(u => u.Name);
                memoryOrder.Station = myStation.Name;
                List<OrderItems> memoryItems = new();
                OrderItems memoryItem = new OrderItems();
                memoryItem.ItemName = "Gift Card";
                memoryItem.Total = cardDetails?.Price ?? myPayment.Total;
                memoryItem.ItemType = (sbyte)1;
                memoryItem.ItemId = 0;
                memoryItem.Quantity = 1;
                memoryItems.Add(memoryItem);
                memoryOrder.Items = memoryItems;
                order.Order = memoryOrder;
                order.Items = memoryItems;

            }


            if (stationID == null)
            {
                throw new System.InvalidOperationException("No Station Selected!");
            }
            // The station is read again, and from this point it must exist.
            myStation = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();
            if (myStation == null)
            {
                throw new System.InvalidOperationException("No Station!");
            }

            // Only method 1 needs a terminal profile, taken from the station's Terminal; every
            // other method prints with a null profile.
            if (paymentMethod == 1)
            {
                myTerminalProfile = MySqlORM.DB.Select<SettingTerminalLists>().Where(t => t.Id == myStation.Terminal).ToOne();
                if (myTerminalProfile == null)
                {
                    throw new System.InvalidOperationException("No Terminal Selected!");
                }
            }
            else
            {
                myTerminalProfile = null;
            }
            order.Station = myStation;
            // The printer comes from the settings cache, not the database, and must be the
            // station's ReceiptPrinter with Type 1.
            SettingPrinterLists receiptPrinter = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == 1);
            if (receiptPrinter != null)
            {
                // Printing runs on a separate task that is not awaited. Exceptions inside it
                // therefore never reach the handler's catch, and the 200 below can be sent before
                // printing ends.
                System.Threading.Tasks.Task.Run(() =>
                {
                    System.Printing.LocalPrintServer localPrintServer = new();
                    // Local and connected queues are both scanned. A template is built only for a
                    // queue whose name equals the trimmed PrinterName; if none matches, nothing
                    // prints and the response is still 200.
                    System.Printing.PrintQueueCollection printQueuesOnLocalMachine = localPrintServer.GetPrintQueues(new[] { System.Printing.EnumeratedPrintQueueTypes.Local, System.Printing.EnumeratedPrintQueueTypes.Connections });
                    foreach (System.Printing.PrintQueue printer in printQueuesOnLocalMachine)
                    {
                        if (printer.Name == receiptPrinter.PrinterName.Trim())
                        {
                            // The template objects are not kept, so their constructors must do the
                            // printing. Method 1 passes the terminal profile, method 8 passes a
                            // null profile plus the extra argument 1, and all other methods use
                            // the plain ReceiptTemplate.
                            if (paymentMethod == 1)
                            {
                                new PaymentReceiptTemplate(order, receiptPrinter, myTerminalProfile);
                            }
                            else if (paymentMethod == 8)
                            {
                                new PaymentReceiptTemplate(order, receiptPrinter, myTerminalProfile, 1);
                            }
                            else
                            {
                                new ReceiptTemplate(order, receiptPrinter);
                            }
                        }
                    }
                });
            }
            else
            {
                throw new System.InvalidOperationException("No Printer!");
            }
            myResponse.WithContentType("application/json");
            myResponse.WithCORS();
            myResponse.WithCode(HttpStatusCode.OK);
            // Success returns 200 with an empty text body and no JSON payload.
            myResponse.AsText("");
        }
    }
}
