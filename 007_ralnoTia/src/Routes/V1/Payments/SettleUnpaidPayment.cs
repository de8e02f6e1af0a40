/*
 * Marks every open order as paid by inserting payment rows for it and then setting its status to
 * 1. An order is open when its status is 0 or above and not 1. Unsplit orders get one payment for
 * their full total. Split orders get one payment per open split, and those splits are then closed.
 * The posted body only supplies the payment type and method; the amounts come from each order or
 * split. The inserts and status updates run in one transaction.
 */
using System;
using System.IO;

using System.Net;
using System.Collections.Generic;

using Newtonsoft.Json;

using SimpleHttp;

using ralnoTia.Common;
using ralnoTia.Enum;
using ralnoTia.Entity.Order;
using System.Linq;

namespace ralnoTia.Routes.V1.Payments
{
    public class SettleUnpaidPayment : BasePayment
    {
        private String route;

        public SettleUnpaidPayment()
        {
            route = GetRoutePath(this);

            SimpleHttp.Route.Add(route, (HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data) =>
            {
                try
                {
                    using (var inputStream = myRequest.InputStream)
                    using (var sr = new StreamReader(inputStream, myRequest.ContentEncoding))
                    {
                        string body = sr.ReadToEnd();
                        // Only Type and PaymentMethod of this object are copied onto the new
                        // payments.
                        OrderPayments payment = JsonConvert.DeserializeObject<OrderPayments>(body);

                        String jwtToken = myRequest.Headers.Get("Authorization");
                        String userID = JWT_Token.GetToken(jwtToken);
                        String stationID = myRequest.Headers.Get("StationID");

                        if (stationID == null) throw new InvalidOperationException("No Station Selected!");

                        // The open orders are selected across all stations, not only the calling
                        // one; negative statuses and status 1 are both excluded.
                        List<OrderLists> orders = MySqlORM.DB.Select<OrderLists>()
                                                        .Where(o => o.Status >= 0)
                                                        .Where(o => o.Status != 1)
                                                        .ToList();

                        MySqlORM.DB.Transaction(() =>
                        {
                            foreach (OrderLists order in orders)
                            {
                                // An IsSplit of 0 means the whole order is paid in one row; any
                                // other value pays its splits one by one.
                                if (order.IsSplit == 0)
                                {
                                    OrderPayments paymentModel = new OrderPayments();
                                    paymentModel.OrderId = order.Id;
                                    paymentModel.Type = payment.Type;
                                    paymentModel.Station = int.Parse(myRequest.Headers.Get("StationID"));
                                    paymentModel.PaymentMethod = payment.PaymentMethod;

                                    paymentModel.Tax = order.Tax;
                                    paymentModel.Tips = order.Tips;
                                    paymentModel.Cdp = order.Cdp;
                                    paymentModel.DeliveryFee = order.DeliveryFee;
                                    paymentModel.ServiceFee = order.ServiceFee;
                                    paymentModel.Total = order.Total;

                                    paymentModel.OperatorId = uint.Parse(userID);
                                    // Paid and ApprovedAmount both equal the total and Change is
                                    // 0, so each row records an exact full payment.
                                    paymentModel.Paid = order.Total;
                                    paymentModel.Change = 0;
                                    paymentModel.Station = int.Parse(stationID);
                                    // With Terminal -1, a later RefundPayment on this row takes
                                    // its non-device branch.
                                    paymentModel.Terminal = -1;

                                    paymentModel.ApprovedAmount = order.Total;

                                    MySqlORM.DB.GetGuidRepository<OrderPayments>().Insert(paymentModel);
                                }
                                else
                                {
                                    // Splits use the same open-status rule as orders. A split
                                    // order with no open splits gets no payment rows but is still
                                    // closed below.
                                    List<OrderSplitLists> splits = MySqlORM.DB.Select<OrderSplitLists>()
                                                        .Where(o => o.OrderId == order.Id)
                                                        .Where(o => o.Status >= 0)
                                                        .Where(o => o.Status != 1)
                                                        .ToList();

                                    foreach (OrderSplitLists split in splits)
                                    {
                                        OrderPayments paymentModel = new OrderPayments();
                                        paymentModel.SplitId = split.Id;
                                        paymentModel.OrderId = order.Id;
                                        paymentModel.Type = payment.Type;
                                        paymentModel.Station = int.Parse(myRequest.Headers.Get("StationID"));
                                        paymentModel.PaymentMethod = payment.PaymentMethod;

                                        paymentModel.Tax = split.Tax;
                                        paymentModel.Tips = split.Tips;
                                        paymentModel.Cdp = split.Cdp;
                                        paymentModel.DeliveryFee = split.DeliveryFee;
                                        paymentModel.ServiceFee = split.ServiceFee;
                                        paymentModel.Total = split.Total;

                                        paymentModel.OperatorId = uint.Parse(userID);
                                        paymentModel.Paid = split.Total;
                                        paymentModel.Change = 0;
                                        paymentModel.Station = int.Parse(stationID);
                                        paymentModel.Terminal = -1;

                                        paymentModel.ApprovedAmount = split.Total;

                                        MySqlORM.DB.GetGuidRepository<OrderPayments>().Insert(paymentModel);
                                    }

                                     // The splits are closed only after their payments are
                                     // inserted, inside the same transaction, so a failure leaves
                                     // no half-settled split.
                                     MySqlORM.DB.Update<OrderSplitLists>()
                                        .Where(o => o.OrderId == order.Id)
                                        .Where(o => o.Status >= 0)
                                       .Where(o => o.Status != 1)
                                       .Set(o => o.Status, 1)
                                       .ExecuteAffrows();
                                }
                            }

                            // The orders are closed with the same filter used for the initial
                            // read, so the orders read above are closed here.
                            MySqlORM.DB.Update<OrderLists>()
                                .Where(o => o.Status >= 0)
                                .Where(o => o.Status != 1)
                                .Set(o => o.Status, 1)
                                .ExecuteAffrows();
                        });


                        // Returns "1" whether or not any order was open; an empty list inserts
                        // nothing and updates nothing.
                        string result_content = "1";
                        myResponse
                            .WithContentType("application/json")
                            .WithCORS()
                            .WithCode(HttpStatusCode.OK);

                        GZipResponse(result_content, myRequest, myResponse);
                    }
                }
                catch (Exception se)
                {
                    // An exception thrown inside the transaction reaches this point. The caller
                    // receives a 400 with the message instead of "1".
                    myResponse
                        .WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(se.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());
        }
    }
}
