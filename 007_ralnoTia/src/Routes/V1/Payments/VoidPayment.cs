/*
 * Registers a PUT route that voids one recorded order payment. The JSON body is read as
 * OrderPayments and the StationID header and payment id are checked. The stored payment is then
 * loaded and the code branches on its stored PaymentMethod: card payments with a reference number
 * are voided on the terminal, gift cards get their balance restored, QR code payments are voided
 * through the third-party service, and all others are recorded as offline voids. Each branch
 * builds a PaymentVoidLists record and, inside one database transaction, reverses fees, marks the
 * payment Status -1, saves the void record and calls PaymentFunction.CheckPayment. Any exception
 * becomes a 400 response carrying its message; success returns the serialized void record with
 * 200.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum;
using Newtonsoft.Json;
using Payment;
using Payment.Enum.Pax;
using Payment.Models;
using static Payment.Common.Pax.PaxHelper;
using SimpleHttp;
using System.Data;
using ralnoTia.Entity.Common;
using ralnoTia.ThirdPartyPayments;

namespace ralnoTia.Routes.V1.Payments
{
    /// <summary>
    /// Route class whose constructor does all the registration; the private helpers below do the
    /// database work for each payment method.
    /// </summary>
    public class VoidPayment : BaseRoute
    {
        #region decleare local variables
        /// <summary>
        /// Path returned by GetRoutePath for this class, used as the key under which the handler is
        /// added to Route.
        /// </summary>
        private string route;
        #endregion
        public VoidPayment()
        {
            #region register route
            route = GetRoutePath(this);
            // The handler is registered for the PUT method, per the last argument of Route.Add.
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                // Every failure in the handler, including header parse errors and null
                // dereferences, ends in the catch below and becomes a 400 with the exception
                // message.
                try
                {
                    #region retrieve data from client
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            //convert obj and declare new class instances
                            var rcvData = reader.ReadToEnd();
                            // Fields read from the request body are Id, Terminal, OrderId, Notes,
                            // ApprovedAmount, Type and TableId. If the body deserializes to null,
                            // the Id check below throws and the client gets a 400.
                            var paymentData = JsonConvert.DeserializeObject<OrderPayments>(rcvData);
                            PaymentModel pObj = new PaymentModel();
                            var tObj = new TerminalConfigModel();

                            #region get header values
                            // Header operator id, defaulting to 0 when absent, is only passed to
                            // NotifyClient; the void records use the token's operator instead. A
                            // non-numeric header makes uint.Parse throw, which gives a 400.
                            var OperatorId = myRequest.Headers.Get("OperatorID") == null ? 0 : uint.Parse(myRequest.Headers.Get("OperatorID"));
                            var token = myRequest.Headers.Get("Authorization");
                            // The value taken from the token is later passed to uint.Parse in
                            // every branch, so it must be a numeric string or the request fails.
                            var JWT_OperatorId = JWT_Token.GetToken(token);
                            var stationID = myRequest.Headers.Get("StationID");
                            #endregion

                            SettingStationLists station = null;
                            SettingTerminalLists terminal = null;

                            #region check param validation
                            // StationID is required here and is parsed again with int.Parse in
                            // each branch when the response model is filled.
                            if (stationID == null) { throw new InvalidOperationException("No Station Selected!"); }
                            station = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();

                            // Id 0 is rejected before any database lookup, since it cannot name a
                            // stored payment.
                            if (paymentData.Id == 0) { throw new InvalidOperationException("No Payment ID Selected!"); }
                            #endregion

                            //get selected payment detail
                            var orderRecord = MySqlORM.DB.Select<OrderPayments>().Where(o => o.Id == paymentData.Id).ToOne();
                            if (orderRecord == null) { throw new InvalidOperationException("No Payment Item!"); }
                            // Status -1 marks a voided payment. This read-time check runs outside
                            // any transaction; only the gift card path repeats it with a
                            // conditional update.
                            if (orderRecord.Status == -1) { throw new InvalidOperationException("Payment Already Voided!"); }


                            PaymentResponseModel resp = null;
                            PaymentVoidLists response = null;

                            #region credit card processing
                            // A card payment is voided on the terminal only when it has a
                            // non-empty RefNum; without one it is not matched here and is handled
                            // by the later branches.
                            if (orderRecord.PaymentMethod == (short)OrderPaymentMethod.CARD && (orderRecord.RefNum != null && !string.IsNullOrEmpty(orderRecord.RefNum)))
                            {
                                // The terminal id comes from the request body, not from the stored
                                // payment; if no terminal matches, the null dereference below
                                // gives a 400.
                                terminal = MySqlORM.DB.Select<SettingTerminalLists>().Where(t => t.Id == paymentData.Terminal).ToOne();

                                #region check payment terminal
                                if (terminal.Manufacturer == null || terminal.Manufacturer == string.Empty) { throw new InvalidOperationException("No Manufacturer Selected!"); }
                                #endregion

                                #region prepare parameters for credit card processing
                                tObj.Ip = terminal.Ip;
                                tObj.Port = terminal.Port;
                                // Communication type is upper-cased before it is handed to the
                                // payment library.
                                tObj.CommunicationType = terminal.CommunicationType.ToUpper();
                                tObj.TimeOut = terminal.TimeOut;
                                tObj.Manufacturer = terminal.Manufacturer;

                                //pax
                                pObj.config = tObj;
                                // Enum names are formatted with "G" and underscores are replaced
                                // by spaces, so a member named A_B is sent as "A B"; ALL and VOID
                                // pass through unchanged.
                                pObj.EdcType = PaxEnums.EdcType.ALL.ToString("G").Replace('_', ' ');
                                pObj.TransType = PaxEnums.TransType.VOID.ToString("G").Replace('_', ' ');
                                // OrigRefNum tells the terminal which earlier transaction to
                                // reverse; ECRRefNum is a constant "1" for every void.
                                pObj.OrigRefNum = orderRecord.RefNum;
                                pObj.ECRRefNum = "1";
                                #endregion

                                //initialize payment terminal object
                                var paymentObj = new Payment.TerminalPayment(pObj, tObj.Manufacturer, "");
                                //get terminal setting
                                dynamic param = paymentObj.getTerminal("payment");
                                //can't connect terminal
                                if (param != null)
                                {
                                    //process void payment
                                    resp = param.MakePayment();
                                    // The terminal reply is filled with context from the request,
                                    // station header and token so PaxProcessing can build the void
                                    // record from it.
                                    resp.PaymentId = paymentData.Id;
                                    resp.OrderId = paymentData.OrderId;
                                    resp.StationId = int.Parse(myRequest.Headers.Get("StationID"));
                                    resp.TerminalId = terminal.Id;
                                    resp.OperatorId = uint.Parse(JWT_OperatorId);
                                    resp.Notes = paymentData.Notes;

                                    // Matching is on the exact, case-sensitive manufacturer
                                    // string, so only "PAX" reaches PaxProcessing; any other value
                                    // is rejected after the terminal call above has run.
                                    switch (tObj.Manufacturer)
                                    {
                                        case "PAX":
                                            response = PaxProcessing(resp, orderRecord);
                                            break;
                                        default:
                                            throw new InvalidOperationException("Unsupported Manufacturer!");
                                    }
                                }
                                else
                                {
                                    // getTerminal returned null, so no void was sent and nothing
                                    // in the database changes.
                                    throw new InvalidOperationException("Can't Connect Terminal!");
                                }
                            }
                            #endregion

                            #region Gift card processing
                            else if (orderRecord.PaymentMethod == (short)OrderPaymentMethod.GIFTCARD)
                            {
                                // Gift card voids need no device. Total is taken from the
                                // request's ApprovedAmount, while the balance restore below uses
                                // the stored payment's ApprovedAmount.
                                resp = new PaymentResponseModel();
                                resp.PaymentId = paymentData.Id;
                                resp.OrderId = paymentData.OrderId;
                                resp.StationId = int.Parse(myRequest.Headers.Get("StationID"));
                                resp.OperatorId = uint.Parse(JWT_OperatorId);
                                resp.Total = paymentData.ApprovedAmount;
                                resp.Notes = paymentData.Notes;

                                response = ReturnGiftCardProcessing(resp, orderRecord);
                            }
                            #endregion

                            #region QR code processing
                            else if (orderRecord.PaymentMethod == (short)PaymentMethod.QRCode)
                            {
                                // QR code payments are built like gift cards, but the void goes to
                                // the third-party service before any database change.
                                resp = new PaymentResponseModel();
                                resp.PaymentId = paymentData.Id;
                                resp.OrderId = paymentData.OrderId;
                                resp.StationId = int.Parse(myRequest.Headers.Get("StationID"));
                                resp.OperatorId = uint.Parse(JWT_OperatorId);
                                resp.Total = paymentData.ApprovedAmount;
                                resp.Notes = paymentData.Notes;

                                response = ReturnThirdPartyPaymentProcessing(resp, orderRecord);
                            }
                            #endregion

                            #region offline card processing
                            else
                            {
                                // Every remaining method, including cash and card payments without
                                // a RefNum, is recorded locally as an offline void with no
                                // external call.
                                resp = new PaymentResponseModel();
                                resp.PaymentId = paymentData.Id;
                                resp.OrderId = paymentData.OrderId;
                                resp.StationId = int.Parse(myRequest.Headers.Get("StationID"));
                                resp.OperatorId = uint.Parse(JWT_OperatorId);
                                resp.Total = paymentData.ApprovedAmount;
                                resp.Notes = paymentData.Notes;

                                response = ReturnProcessing(resp, orderRecord);
                            }
                            #endregion

                            // Each branch above either sets response or throws, so a void record
                            // is always available to serialize here.
                            var returnResp = SerializeData(response);

                            #region notify cliet for re-print order
                            // The re-print notification is sent only when the request's Type is 1
                            // and it names an order; it runs after the database work and before
                            // the response is written.
                            if (paymentData.Type == 1)
                            {
                                if (paymentData.OrderId != 0)
                                {
                                    NotifyClient(paymentData.OrderId, paymentData.TableId, OperatorId, 1);
                                }
                            }
                            #endregion

                            #region response to client request
                            // Success status is set before the gzipped body is written by
                            // GZipResponse.
                            myResponse
                                .WithContentType("application/json")
                                .WithCORS()
                                .WithCode(HttpStatusCode.OK);

                            GZipResponse(returnResp, myRequest, myResponse);
                            #endregion
                        }
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    // Errors reuse the JSON content type and CORS headers, but the body is the raw
                    // exception message.
                    myResponse
                        .WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.PUT.ToString());
            #endregion
        }

        /// <summary>
        /// Terminal reply handling: ResponseCode "1" counts as approved; any other code throws the
        /// terminal's ResponseMessage, and the database is left unchanged.
        /// </summary>
        private PaymentVoidLists PaxProcessing(PaymentResponseModel myEntity, OrderPayments orderPayment)
        {
            if(myEntity.ResponseCode == "1")
            {
                #region update order database
                PaymentVoidLists myVoid = new PaymentVoidLists();
                myVoid.PaymentId = myEntity.PaymentId;
                myVoid.PaymentMethod = (short)OrderPaymentMethod.CARD;
                myVoid.Station = myEntity.StationId;
                myVoid.OperatorId = myEntity.OperatorId;
                myVoid.ApprovedAmount = commaAmount(myEntity.ResponseData.RequestedAmount);
                myVoid.Notes = myEntity.Notes;
                myVoid.RefNum = myEntity.ResponseData.RefNum;
                myVoid.AuthCode = myEntity.ResponseData.AuthCode;
                myVoid.CardNum = myEntity.ResponseData.BogusAccountNum;
                myVoid.CardType = myEntity.ResponseData.CardType;
                // The record is marked VOID up front because this method reaches the database only
                // after the terminal approved the void.
                myVoid.Status = (sbyte)PaymentStatus.VOID;

                // Fee reversal, the status update, the void insert and CheckPayment are grouped in
                // one transaction. Here the status update is by id only, with no check of the
                // current status.
                MySqlORM.DB.Transaction(() =>
                {
                    // Fees are reversed using the values on the stored payment record, not on the
                    // request.
                    CancelFees(orderPayment);

                    //update void status to payment log
                    MySqlORM.DB.Update<OrderPayments>(myEntity.PaymentId).Set(p => p.Status == -1).ExecuteAffrows();

                    //insert void payment history 
                    MySqlORM.DB.GetGuidRepository<PaymentVoidLists>().InsertOrUpdate(myVoid);

                    // CheckPayment receives the stored record and runs last, after the payment has
                    // been marked voided within the same transaction.
                    PaymentFunction.CheckPayment(orderPayment);
                });
                #endregion

                // The returned record is what the route serializes back to the client.
                return myVoid;
            }
            else
            {
                throw new InvalidOperationException(myEntity.ResponseMessage);
            }
        }

        /// <summary>
        /// Offline void: nothing external is called, and PaymentMethod is stored as OFFLINE
        /// whatever the original method was, for example cash.
        /// </summary>
        private PaymentVoidLists ReturnProcessing(PaymentResponseModel myEntity, OrderPayments orderPayment)
        {
            #region update order database
            PaymentVoidLists myVoid = new PaymentVoidLists();
            myVoid.PaymentId = myEntity.PaymentId;
            myVoid.PaymentMethod = (short)OrderPaymentMethod.OFFLINE;
            myVoid.Station = myEntity.StationId;
            myVoid.OperatorId = myEntity.OperatorId;
            // The approved amount recorded here comes from the request body's ApprovedAmount,
            // carried in Total.
            myVoid.ApprovedAmount = myEntity.Total;
            myVoid.Notes = myEntity.Notes;
            myVoid.Status = (sbyte)PaymentStatus.VOID;

            // Same transactional sequence as the terminal path: reverse fees, mark voided, insert
            // the void record, then CheckPayment.
            MySqlORM.DB.Transaction(() =>
            {
                CancelFees(orderPayment);

                //update void status to payment log
                MySqlORM.DB.Update<OrderPayments>(myEntity.PaymentId).Set(p => p.Status == -1).ExecuteAffrows();

                //insert void payment history 
                MySqlORM.DB.GetGuidRepository<PaymentVoidLists>().InsertOrUpdate(myVoid);

                PaymentFunction.CheckPayment(orderPayment);
            });
            #endregion

            return myVoid;
        }

        /// <summary>
        /// Third-party void: the record starts as APPROVE and becomes VOID only if the external
        /// void succeeds. Unlike the other helpers, it leaves PaymentMethod unset.
        /// </summary>
        private PaymentVoidLists ReturnThirdPartyPaymentProcessing(PaymentResponseModel myEntity, OrderPayments orderPayment)
        {
            #region update order database
            PaymentVoidLists myVoid = new PaymentVoidLists();
            myVoid.PaymentId = myEntity.PaymentId;
            myVoid.Station = myEntity.StationId;
            myVoid.OperatorId = myEntity.OperatorId;
            myVoid.ApprovedAmount = myEntity.Total;
            myVoid.Notes = myEntity.Notes;
            myVoid.Status = (sbyte)PaymentStatus.APPROVE;

            // The stored third-party row, looked up by payment id, supplies the ReferenceId the
            // external service needs.
            var orderThirdpartyPayment = MySqlORM.DB
                .Select<OrderThirdpartyPayments>()
                .Where(p => p.PaymentId == myVoid.PaymentId)
                .ToOne();

            #region no any third party payment
            // Without a third-party row, the record is returned with status APPROVE and no
            // database change, and the route still answers 200.
            if (orderThirdpartyPayment == null) return myVoid;
            #endregion

            ThirdPartyPay thirdPartyPay = new ThirdPartyPay();

            #region void third party transaction
            // When TransactionVoid returns false, the block is skipped and the APPROVE record is
            // returned unchanged, again with a 200 response.
            if (thirdPartyPay.TransactionVoid(orderThirdpartyPayment.ReferenceId))
            {
                // Status is switched before the transaction so the inserted and returned record
                // both show VOID.
                myVoid.Status = (sbyte)PaymentStatus.VOID;

                MySqlORM.DB.Transaction(() =>
                {
                    CancelFees(orderPayment);
                    //update void status to payment log
                    MySqlORM.DB.Update<OrderPayments>(myEntity.PaymentId).Set(p => p.Status == -1).ExecuteAffrows();

                    //insert void payment history 
                    MySqlORM.DB.GetGuidRepository<PaymentVoidLists>().InsertOrUpdate(myVoid);

                    PaymentFunction.CheckPayment(orderPayment);
                });
            }
            #endregion

            #endregion

            // The returned status tells the caller whether the external void happened: VOID after
            // success, APPROVE otherwise.
            return myVoid;
        }

        /// <summary>
        /// Gift card void: adds the paid amount back to the card, logs the change in the card
        /// history, then marks the payment voided.
        /// </summary>
        private PaymentVoidLists ReturnGiftCardProcessing(PaymentResponseModel myEntity, OrderPayments orderPayment)
        {
            #region update order database
            PaymentVoidLists myVoid = new PaymentVoidLists();
            myVoid.PaymentId = myEntity.PaymentId;
            myVoid.PaymentMethod = (short)OrderPaymentMethod.GIFTCARD;
            myVoid.Station = myEntity.StationId;
            myVoid.OperatorId = myEntity.OperatorId;
            myVoid.ApprovedAmount = myEntity.Total;
            myVoid.Notes = myEntity.Notes;
            // VOID is set before any work because this path has no external step that can decline.
            myVoid.Status = (sbyte)PaymentStatus.VOID;

            //get gift card
            GiftCards giftCard = MySqlORM.DB
                .Select<GiftCards>()
                .Where(c => c.Card == orderPayment.CardNum)
                .ToOne();

            // If no card matched CardNum above, giftCard is null and the dereference inside this
            // block throws, ending in a 400.
            MySqlORM.DB.Transaction(() =>
            {
                // The card is read again inside the transaction so the refund is added to its
                // current balance, not to the copy read outside.
                CancelFees(orderPayment);

                //get gift card repository
                var giftcardRepo = MySqlORM.DB.GetRepository<GiftCards>();

                //get latest gift card info
                var latestGiftCard = giftcardRepo
                    .Where(c => c.Card == giftCard.Card)
                    .First();

                //restore amount
                var newBalance = latestGiftCard.Amount + orderPayment.ApprovedAmount;

                // Example: balance 20.00 plus an approved amount of 15.50 gives 35.50, which is
                // saved and logged as the history balance.
                latestGiftCard.Amount = newBalance;

                //update gift card records
                giftcardRepo.Update(latestGiftCard);

                // The history row stores both the change (Amount) and the resulting balance,
                // linked to the order, payment and card id.
                GiftCardHistories historyObj = new GiftCardHistories();
                historyObj.CardId = latestGiftCard.Id;
                historyObj.Card = giftCard.Card;
                historyObj.Balance = newBalance;
                historyObj.Amount = orderPayment.ApprovedAmount;
                historyObj.OrderId = orderPayment.OrderId; ;
                historyObj.PaymentId = orderPayment.Id;
                historyObj.Type = -1;//1: deduce, -1: add amount due to void payment

                // History is inserted before the status update, inside the same transaction.
                MySqlORM.DB.GetRepository<GiftCardHistories>().Insert(historyObj);

                //update void status to payment log
                var voidedRows = MySqlORM.DB.Update<OrderPayments>(myEntity.PaymentId).Set(p => p.Status == -1).Where(p => p.Status != -1).ExecuteAffrows();
                // The update only matches a payment not yet voided, so a concurrent void makes it
                // affect 0 rows; the exception is thrown inside the transaction, after the balance
                // update and history insert.
                if (voidedRows == 0) { throw new InvalidOperationException("Payment Already Voided!"); }

                //insert void payment history 
                MySqlORM.DB.GetGuidRepository<PaymentVoidLists>().InsertOrUpdate(myVoid);

                // CheckPayment runs last, as in the other helpers, after the payment is marked
                // voided.
                PaymentFunction.CheckPayment(orderPayment);
            });
            #endregion

            // The route serializes this record as the success body.
            return myVoid;
        }

        /// <summary>
        /// Reverses the fee and tip amounts a voided payment added to its order. It acts only when
        /// the payment's Type is PAYMENT; otherwise it does nothing.
        /// </summary>
        private void CancelFees(OrderPayments orderRecord)
        {
            if (orderRecord.Type == (int)PaymentType.PAYMENT)
            {
                #region cancel adjustment fee
                // Subtraction happens in the update expression against the current column.
                // Example: order AdjustFee 3.00 minus payment AdjustFee 1.00 leaves 2.00.
                if(orderRecord.PaymentMethod == (short)OrderPaymentMethod.CASH)
                {
                    //cancel adjustment fee feature only for cash
                    MySqlORM.DB
                        .Update<OrderLists>(orderRecord.OrderId)
                        .Set(p => p.AdjustFee == p.AdjustFee - orderRecord.AdjustFee)
                        .ExecuteAffrows();
                }
                #endregion

                #region cancel tip value
                // Tips are reversed only when positive. Example: order Tips 5.00 minus payment
                // Tips 2.00 leaves 3.00.
                if (orderRecord.Tips > 0)
                {
                    #region cancel order tip
                    MySqlORM.DB
                        .Update<OrderLists>(orderRecord.OrderId)
                        .Set(o => o.Tips == o.Tips - orderRecord.Tips)
                        .ExecuteAffrows();
                    #endregion

                    #region cancel split order tip
                    // SplitId 0 means the payment is not tied to a split, so only the order total
                    // is reduced.
                    if (orderRecord.SplitId != 0)
                    {
                        MySqlORM.DB
                            .Update<OrderSplitLists>(orderRecord.SplitId)
                            .Set(o => o.Tips == o.Tips - orderRecord.Tips)
                            .ExecuteAffrows();
                    }
                    #endregion
                }
                #endregion
            }
        }
    }
}
