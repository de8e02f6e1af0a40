/*
 * Exposes two payment endpoints: GET with an id returns that payment only while it is UNVOID, and
 * POST records a new payment against an order. The POST body is deserialized into OrderPayments
 * and copied field by field into a fresh record, stamped with the station header, the operator
 * from the JWT and terminal -1. That record is saved in one transaction together with its side
 * effects: tips added to the order and split, the split marked complete once fully paid, and a
 * gift card debited with a history entry. After the commit it calls PaymentFunction.CheckPayment
 * and notifies clients that the order is paid. Errors become 400 responses with the exception
 * message.
 */
using FreeSql;
using Newtonsoft.Json;
using Payment;
using Payment.Common.Pax;
using Payment.Enum.Pax;
using Payment.Models;
using SimpleHttp;
using System;
using System.IO;
using System.Net;
using System.Printing;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using static ralnoTia.Enum.ApiMethods;

namespace ralnoTia.Routes.V1.Payments
{
    public class OrderPayment : BasePayment
    {
        private string route;

        public OrderPayment()
        {
            route = GetRoutePath(this);
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // data["id"] comes from the path; a non-numeric id throws from ulong.Parse and
                    // yields 400. Voided payments are filtered out, so asking for one behaves like
                    // asking for an id that does not exist.
                    OrderPayments myEntity = MySqlORM.DB.Select<OrderPayments>()
                        .Where(P => P.Id == ulong.Parse(data["id"]))
                        .Where(p => p.Status == (short)OrderPaymentStatus.UNVOID)
                        .ToOne();
                    string json = SerializeData(myEntity);
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    this.GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception err)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    this.GZipResponse(err.Message, myRequest, myResponse);
                }
            }, Method.GET.ToString());

            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream receiveStream = myRequest.InputStream)
                    {
                        using (StreamReader readStream = new StreamReader(receiveStream, myRequest.ContentEncoding))
                        {
                            string parameter = readStream.ReadToEnd();

                            OrderPayments payment = JsonConvert.DeserializeObject<OrderPayments>(parameter);

                            // The payment's operator id is the JWT token value parsed as uint, so
                            // a token that is not numeric fails the whole request.
                            string myToken = myRequest.Headers.Get("Authorization"); string token = JWT_Token.GetToken(myToken);

                            // OperatorID is optional and defaults to 0; it is used only for
                            // NotifyClient, while the payment's own OperatorId comes from the
                            // token.
                            uint mobileOperatorId = myRequest.Headers.Get("OperatorID") == null ? 0 : uint.Parse(myRequest.Headers.Get("OperatorID"));

                            TerminalConfigModel myTerminalConfigModel = new TerminalConfigModel();

                            string saleStationID = myRequest.Headers.Get("StationID");

                            if (saleStationID == null) { throw new InvalidOperationException("No Station Selected!"); }

                            OrderPayments orderPayment = new OrderPayments();

                            orderPayment.OrderId = payment.OrderId;
                            orderPayment.SplitId = payment.SplitId;
                            orderPayment.Type = payment.Type;
                            orderPayment.Station = int.Parse(myRequest.Headers.Get("StationID"));
                            orderPayment.PaymentMethod = payment.PaymentMethod;
                            orderPayment.Tax = payment.Tax;
                            orderPayment.Tips = payment.Tips;
                            orderPayment.Cdp = payment.Cdp;
                            orderPayment.Gratuity = payment.Gratuity;
                            orderPayment.DeliveryFee = payment.DeliveryFee;
                            orderPayment.ServiceFee = payment.ServiceFee;
                            orderPayment.Discount = payment.Discount;
                            orderPayment.DiscountTag = payment.DiscountTag;
                            orderPayment.Total = payment.Total;
                            orderPayment.OperatorId = uint.Parse(token);
                            // Paid excludes tips while ApprovedAmount keeps them: a body with Paid
                            // 55.00 and Tips 5.00 stores Paid 50.00 and ApprovedAmount 55.00.
                            orderPayment.Paid = payment.Paid - payment.Tips;
                            orderPayment.Change = payment.Change;
                            orderPayment.Station = int.Parse(saleStationID);
                            orderPayment.Terminal = -1;
                            orderPayment.ApprovedAmount = payment.Paid;
                            orderPayment.CardNum = payment.CardNum;
                            orderPayment.ExtralType = payment.ExtralType;

                            OrderPayments myEntity = new OrderPayments();
                            // All writes below share one transaction, so a gift card error thrown
                            // partway through also undoes the tip and split updates already made.
                            MySqlORM.DB.Transaction(() =>
                            {
                                GiftCardHistories history = null;

                                if (payment.Tips > 0)
                                {
                                    // Tips are added to the order's stored value in place rather
                                    // than overwritten, so several payments on one order
                                    // accumulate.
                                    MySqlORM.DB.Update<OrderLists>(payment.OrderId)
                                        .Set(p => p.Tips + orderPayment.Tips)
                                        .ExecuteAffrows();
                                }

                                if (payment.SplitId != 0)
                                {
                                    // A split is complete when its unvoided approved amounts, this
                                    // payment included, reach the split amount. For example, a
                                    // split of 100.00 with 60.00 already approved and 40.00 now
                                    // gives 100.00 >= 100.00 and COMPLETE, while 30.00 leaves it
                                    // open. The sum runs before this payment is inserted, so its
                                    // ApprovedAmount, tips included, is added by hand.
                                    decimal splitAmount = MySqlORM.DB.Select<OrderSplitLists>(payment.SplitId)
                                        .ToOne(a => a.Amount);

                                    decimal payAmount = MySqlORM.DB.Select<OrderPayments>()
                                        .Where(o => o.OrderId == payment.OrderId)
                                        .Where(o => o.SplitId == payment.SplitId)
                                        .Where(o => o.Status == (short)OrderPaymentStatus.UNVOID)
                                        .Sum(o => o.ApprovedAmount);

                                    if (payAmount + orderPayment.ApprovedAmount >= splitAmount)
                                    {
                                        MySqlORM.DB.Update<OrderSplitLists>()
                                            .Set(o => o.Status == (short)OrderSplittlistStatus.COMPLETE)
                                            .Where(o => o.Id == orderPayment.SplitId)
                                            .ExecuteAffrows();
                                    }

                                    // Split tips grow by this payment's tips even when they are
                                    // zero, which leaves the value unchanged.
                                    MySqlORM.DB.Update<OrderSplitLists>()
                                        .Where(s => s.Id == orderPayment.SplitId)
                                        .Set(o => o.Tips + orderPayment.Tips)
                                        .ExecuteAffrows();

                                }

                                if (payment.PaymentMethod == (short)PaymentMethod.GIFT_CARD)
                                {
                                    GiftCards myCard = new GiftCards(); decimal CardBalance;
                                    CardBalance = default;

                                    IBaseRepository<GiftCards> cardRepo = MySqlORM.DB.GetRepository<GiftCards>();

                                    // The gift card is found by the card number in the body; an
                                    // unknown number throws and ends the transaction.
                                    GiftCards checkCard = cardRepo.Where(c => c.Card == payment.CardNum).First();

                                    if (checkCard == null) { throw new InvalidOperationException("Gift Card Error!"); }

                                    // The approved amount, tips included, is debited: a 30.00 card
                                    // paying 25.00 keeps 5.00, while paying 35.00 gives -5.00 and
                                    // throws, so this path never leaves a negative balance.
                                    CardBalance = checkCard.Amount - (orderPayment.ApprovedAmount);
                                    if (CardBalance < 0) { throw new InvalidOperationException("Gift Card Amount Error!"); }

                                    myCard = checkCard;
                                    myCard.Amount = (CardBalance);

                                    // PaymentId is taken from the payment before it is inserted;
                                    // the update after the payment insert sets it to the saved
                                    // payment's Id.
                                    GiftCardHistories myHistory = new GiftCardHistories
                                    {
                                        Type = (sbyte)WalletActionType.PURCHASE,
                                        CardId = myCard.Id,
                                        Card = checkCard.Card,
                                        Balance = CardBalance,
                                        Amount = orderPayment.ApprovedAmount,
                                        OrderId = orderPayment.OrderId,
                                        PaymentId = orderPayment.Id,
                                        Status = (sbyte)GiftCardHistoryStatus.APPROVED
                                    };

                                    MySqlORM.DB.GetGuidRepository<GiftCards>()
                                        .InsertOrUpdate(myCard);

                                    // The history row is inserted before the payment so that its
                                    // generated Id can become the payment's RefNum.
                                    history = MySqlORM.DB.GetRepository<GiftCardHistories>()
                                        .Insert(myHistory);

                                    orderPayment.RefNum = history.Id.ToString();
                                }

                                // The entity returned by Insert is what the response serializes.
                                myEntity = MySqlORM.DB.GetGuidRepository<OrderPayments>()
                                    .Insert(orderPayment);

                                // Links the history row back to the payment now that the payment
                                // has an Id, pairing it with the RefNum set above.
                                if (history != null)
                                {
                                    MySqlORM.DB.Update<GiftCardHistories>()
                                        .Set(h => h.PaymentId == myEntity.Id)
                                        .Where(h => h.Id == history.Id)
                                        .ExecuteAffrows();
                                }
                            });

                            // CheckPayment runs after the transaction block, so whatever it does
                            // is not undone with the payment writes.
                            PaymentFunction.CheckPayment(orderPayment);

                            string json = SerializeData(myEntity);


                            // Clients are told the order is PAID only for payments attached to an
                            // order, using the TableId from the body and the optional mobile
                            // operator id.
                            if (orderPayment.OrderId != 0)
                            {
                                this.NotifyClient(payment.OrderId, payment.TableId, mobileOperatorId, (ushort)OrderStatus.PAID);
                            }

                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            this.GZipResponse(json, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception err)
                {
                    // Any failure, including those thrown inside the transaction, is reported as
                    // 400 with the exception message.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    this.GZipResponse(err.Message, myRequest, myResponse);
                }
            }, Method.POST.ToString());
        }
    }
}
