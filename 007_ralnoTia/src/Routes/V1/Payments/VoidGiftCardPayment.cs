/*
 * Registers a PUT route that voids one order payment and reports the saved void record as gzipped
 * JSON. The body names the payment and, for return payments, the gift card history row tied to it.
 * After checking the headers and the payment's state, the handler picks one of three void paths. A
 * payment made on a terminal with a reference number goes through the device, and only the PAX
 * result is turned into a void. A gift card payment credits the card back, and any other payment
 * is voided in the database only. When the voided payment was itself a return, the linked gift
 * card history is also voided and its amount taken back off the card.
 */
using Newtonsoft.Json;
using Payment.Common.Pax;
using Payment.Enum.Pax;
using Payment.Models;
using System;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using static ralnoTia.Common.MySqlORM;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum;
using ralnoTia.Models;
using SimpleHttp;

namespace ralnoTia.Routes.V1.Payments
{
    /// <summary>
    /// Route class whose constructor does all the work by registering the handler, and whose three
    /// private helpers each build and save a PaymentVoidLists row for one payment kind.
    /// </summary>
    public class VoidGiftCardPayment : BaseRoute
    {
        /// <summary>
        /// Path taken from GetRoutePath for this class and used as the key for
        /// SimpleHttp.Route.Add.
        /// </summary>
        string route;
        public VoidGiftCardPayment()
        {
            route = GetRoutePath(this);
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) => {
                // Every throw in the handler, including the InvalidOperationException checks and
                // parse errors, ends in the catch below as a 400 response whose body is the
                // exception message.
                try
                {
                    using (var receivedStream = myRequest.InputStream)
                    {
                        using (var readStream = new System.IO.StreamReader(receivedStream, myRequest.ContentEncoding))
                        {
                            string jsonBody = readStream.ReadToEnd();
                            // Only PaymentId and, for return payments, Id are read from the body;
                            // Id points at the gift card history row to void.
                            var myEntity = JsonConvert.DeserializeObject<GiftCardHistories>(jsonBody);

                            PaymentModel payment = new PaymentModel();
                            TerminalConfigModel TerminalConfig = new TerminalConfigModel();

                            // A missing OperatorID header gives 0, but a value that is not a
                            // number makes uint.Parse throw, which becomes a 400.
                            var OperatorID = myRequest.Headers.Get("OperatorID") == null ? 0 : uint.Parse(myRequest.Headers.Get("OperatorID"));

                            //Get Authorization Header
                            var authHeader = myRequest.Headers.Get("Authorization");
                            // The operator written on the void comes from this token, parsed with
                            // uint.Parse further down, not from the OperatorID header.
                            var jwt = JWT_Token.GetToken(authHeader);

                            //StationID
                            var stationID = myRequest.Headers.Get("StationID");
                            SettingStationLists stationLists = null;
                            SettingTerminalLists terminalLists = null;
                            // StationID is required before any payment work; later steps parse
                            // this same header again as an int for the void's Station.
                            if (stationID == null)
                            {
                                throw new InvalidOperationException("No Station Selected!");
                            }
                            else
                            {
                                // A StationID that is not numeric makes uint.Parse throw here and
                                // the request ends as a 400.
                                stationLists = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();
                            }

                            PaymentResponseModel paxResponse;
                            PaymentVoidLists myVoid = null;

                            if (myEntity.PaymentId == 0)
                            {
                                throw new InvalidOperationException("No Payment ID Selected!");
                            }

                            var myPayment = MySqlORM.DB.Select<OrderPayments>().Where(o => o.Id == myEntity.PaymentId).ToOne();
                            if (myPayment == null)
                            {
                                throw new InvalidOperationException("No Payment Item!");
                            }

                            // Stops a second void before any device or balance change; the gift
                            // card path also checks this again inside its own transaction.
                            if (myPayment.Status == (sbyte)ralnoTia.Enum.PaymentModes.Status.Voided)
                            {
                                throw new InvalidOperationException("Payment Already Voided!");
                            }

                            // For a return payment the body's Id must name a history row with this
                            // PaymentId, because the final step voids that row and subtracts its
                            // amount from the card.
                            if (myPayment.Type == (uint)ralnoTia.Enum.PaymentModes.PaymentType.Return && MySqlORM.DB.Select<GiftCardHistories>().Where(h => h.Id == myEntity.Id && h.PaymentId == myPayment.Id).ToOne() == null)
                            {
                                throw new InvalidOperationException("No Gift Card History!");
                            }

                            paxResponse = null;
                            // A terminal payment with no RefNum skips this branch and, not being a
                            // gift card payment, is voided through ReturnProcessing with no device
                            // call.
                            if (myPayment.PaymentMethod == (uint)ralnoTia.Enum.PaymentModes.PaymentMethod.Terminal && !string.IsNullOrEmpty(myPayment.RefNum))
                            {
                                // If no terminal row matches, terminalLists is null and the
                                // Manufacturer check throws, which is returned as a 400.
                                terminalLists = MySqlORM.DB.Select<SettingTerminalLists>().Where(t => t.Id == myPayment.Terminal).ToOne();

                                if (terminalLists.Manufacturer == null || terminalLists.Manufacturer == string.Empty)
                                {
                                    throw new InvalidOperationException("No Manufacturer Selected!");
                                }
                                else
                                {
                                    TerminalConfig.Ip = terminalLists.Ip;
                                    TerminalConfig.Port = terminalLists.Port;
                                    TerminalConfig.CommunicationType = terminalLists.CommunicationType.ToUpper();
                                    TerminalConfig.TimeOut = terminalLists.TimeOut;
                                    TerminalConfig.Manufacturer = terminalLists.Manufacturer;

                                    payment.config = TerminalConfig;

                                    // The enum name has underscores turned into spaces, so a name
                                    // like A_B is sent as "A B"; ALL and RETURN have none and pass
                                    // through unchanged.
                                    payment.EdcType = PaxEnums.EdcType.ALL.ToString("G").Replace('_', ' ');
                                    payment.TransType = PaxEnums.TransType.RETURN.ToString("G").Replace('_', ' ');
                                    // The device is asked for a RETURN against the original
                                    // reference number rather than a void transaction.
                                    payment.OrigRefNum = myPayment.RefNum;
                                    payment.ECRRefNum = "1";

                                    var terminalPayment = new Payment.TerminalPayment(payment, TerminalConfig.Manufacturer, "");
                                    var terminalResult = terminalPayment.getTerminal("payment");

                                    // When getTerminal returns null, or the manufacturer is not
                                    // PAX, myVoid stays null and the check after the branches
                                    // throws "Void Not Processed!".
                                    if (terminalResult != null)
                                    {
                                        paxResponse = terminalResult.MakePayment();
                                        paxResponse.PaymentId = myPayment.Id;
                                        paxResponse.OrderId = myPayment.OrderId;
                                        paxResponse.StationId = int.Parse(myRequest.Headers.Get("StationID"));
                                        paxResponse.TerminalId = terminalLists.Id;
                                        // Fails with a 400 if the token value is not an unsigned
                                        // number.
                                        paxResponse.OperatorId = uint.Parse(jwt);
                                        paxResponse.Notes = myPayment.Notes;

                                        switch (TerminalConfig.Manufacturer)
                                        {
                                            case "PAX":
                                                myVoid = PaxProcessing(paxResponse, myPayment);
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        paxResponse = null;
                                    }
                                }
                            }
                            else if (myPayment.PaymentMethod == (uint)ralnoTia.Enum.PaymentModes.PaymentMethod.Giftcard)
                            {
                                // No device is involved here; Total is the payment's own
                                // ApprovedAmount, and that sum is put back on the card in
                                // ReturnGiftCardProcessing.
                                paxResponse = new PaymentResponseModel();
                                paxResponse.PaymentId = myPayment.Id;
                                paxResponse.OrderId = myPayment.OrderId;
                                paxResponse.StationId = int.Parse(myRequest.Headers.Get("StationID"));
                                paxResponse.OperatorId = uint.Parse(jwt);
                                paxResponse.Total = myPayment.ApprovedAmount;
                                paxResponse.Notes = myPayment.Notes;

                                myVoid = ReturnGiftCardProcessing(paxResponse, myPayment);
                            }
                            else
                            {
                                paxResponse = new PaymentResponseModel();
                                paxResponse.PaymentId = myPayment.Id;
                                paxResponse.OrderId = myPayment.OrderId;
                                paxResponse.StationId = int.Parse(myRequest.Headers.Get("StationID"));
                                paxResponse.OperatorId = uint.Parse(jwt);
                                paxResponse.Total = myPayment.ApprovedAmount;
                                paxResponse.Notes = myPayment.Notes;

                                myVoid = ReturnProcessing(paxResponse, myPayment);
                            }

                            if (myVoid == null)
                            {
                                throw new InvalidOperationException("Void Not Processed!");
                            }

                            // The response body is built from the void record alone, before the
                            // return step below runs.
                            var result = SerializeData(myVoid);

                            // Runs in a transaction of its own after the void's transaction has
                            // already run, so an exception here comes back as a 400 even though
                            // the void was already written.
                            if (myPayment.Type == (uint)ralnoTia.Enum.PaymentModes.PaymentType.Return)
                            {
                                MySqlORM.DB.Transaction(() =>
                                {
                                    MySqlORM.DB.Update<GiftCardHistories>(myEntity.Id)
                                    .Set(g => g.Status == (sbyte)ralnoTia.Enum.PaymentModes.Status.Voided)
                                    .ExecuteAffrows();

                                    var cardHistory = MySqlORM.DB.Select<GiftCardHistories>(myEntity.Id).ToOne();
                                    var giftCardRepository = MySqlORM.DB.GetRepository<GiftCards>();
                                    var getCard = giftCardRepository.Where(c => c.Id == cardHistory.CardId).First();
                                    var newAmount = cardHistory.Amount;
                                    // The history amount is taken back off the card, so a card at
                                    // 50 with a history amount of 20 ends at 30.
                                    var newBalance = getCard.Amount - newAmount;

                                    getCard.Amount = newBalance;
                                    giftCardRepository.Update(getCard);
                                });
                            }

                            myResponse
                            .WithContentType("application/json")
                            .WithCORS()
                            .WithCode(HttpStatusCode.OK);

                            GZipResponse(result, myRequest, myResponse);
                        }

                    }
                }
                catch (Exception ex)
                {
                    myResponse
                        .WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, ApiMethods.Method.PUT.ToString());
        }

        /// <summary>
        /// Turns the PAX reply into a void row; ResponseCode "1" is the only reply treated as
        /// approved, and any other reply throws the device's ResponseMessage and writes nothing.
        /// </summary>
        private PaymentVoidLists PaxProcessing(PaymentResponseModel myEntity, OrderPayments orderPayment)
        {
            if (myEntity.ResponseCode == "1")
            {
                PaymentVoidLists myVoid = new PaymentVoidLists();
                myVoid.PaymentId = myEntity.PaymentId;
                myVoid.PaymentMethod = (short)ralnoTia.Enum.PaymentModes.PaymentMethod.Terminal;
                myVoid.Station = myEntity.StationId;
                myVoid.OperatorId = myEntity.OperatorId;
                // The approved amount is the amount the device reports as requested, passed
                // through PaxHelper.commaAmount, not the payment's stored ApprovedAmount.
                myVoid.ApprovedAmount = PaxHelper.commaAmount(myEntity.ResponseData.RequestedAmount);
                myVoid.Notes = myEntity.Notes;
                myVoid.RefNum = myEntity.ResponseData.RefNum;
                myVoid.AuthCode = myEntity.ResponseData.AuthCode;
                // Card data comes from the device reply (BogusAccountNum and CardType), not from
                // the stored payment.
                myVoid.CardNum = myEntity.ResponseData.BogusAccountNum;
                myVoid.CardType = myEntity.ResponseData.CardType;

                // The status change, the void row and the CheckPayment call share one transaction.
                // CheckPayment receives the payment object loaded before the update, so its Status
                // still holds the old value.
                MySqlORM.DB.Transaction(() =>
                {
                    MySqlORM.DB.Update<OrderPayments>(myEntity.PaymentId)
                        .Set(p => p.Status == (sbyte)ralnoTia.Enum.PaymentModes.Status.Voided).ExecuteAffrows();

                    MySqlORM.DB.GetGuidRepository<PaymentVoidLists>().InsertOrUpdate(myVoid);

                    //Update Payment
                    PaymentFunction.CheckPayment(orderPayment);
                });

                return myVoid;
            }
            else
            {
                throw new InvalidOperationException(myEntity.ResponseMessage);
            }
        }

        /// <summary>
        /// Voids a payment that needed no device, recording the method as Return and the payment's
        /// ApprovedAmount, with no change to any card balance.
        /// </summary>
        private PaymentVoidLists ReturnProcessing(PaymentResponseModel myEntity, OrderPayments orderPayment)
        {
            PaymentVoidLists myVoid = new PaymentVoidLists();
            myVoid.PaymentId = myEntity.PaymentId;
            myVoid.PaymentMethod = (short)ralnoTia.Enum.PaymentModes.PaymentMethod.Return;
            myVoid.Station = myEntity.StationId;
            myVoid.OperatorId = myEntity.OperatorId;
            myVoid.ApprovedAmount = myEntity.Total;
            myVoid.Notes = myEntity.Notes;

            // Same three steps as the PAX path, but here the Status update has no guard against an
            // already-voided row, so only the handler's earlier status check prevents a repeat.
            MySqlORM.DB.Transaction(() =>
            {
                MySqlORM.DB.Update<OrderPayments>(myEntity.PaymentId)
                        .Set(p => p.Status == (sbyte)ralnoTia.Enum.PaymentModes.Status.Voided).ExecuteAffrows();

                MySqlORM.DB.GetGuidRepository<PaymentVoidLists>().InsertOrUpdate(myVoid);

                //Update Payment
                PaymentFunction.CheckPayment(orderPayment);
            });

            return myVoid;
        }

        /// <summary>
        /// Voids a gift card payment by crediting the payment's ApprovedAmount back to the card and
        /// writing a Refund history row.
        /// </summary>
        private PaymentVoidLists ReturnGiftCardProcessing(PaymentResponseModel myEntity, OrderPayments orderPayment)
        {
            PaymentVoidLists myVoid = new PaymentVoidLists();
            myVoid.PaymentId = myEntity.PaymentId;
            myVoid.PaymentMethod = (short)(ralnoTia.Enum.PaymentModes.PaymentMethod.Giftcard);
            myVoid.Station = myEntity.StationId;
            myVoid.OperatorId = myEntity.OperatorId;
            myVoid.ApprovedAmount = myEntity.Total;
            myVoid.Notes = myEntity.Notes;

            // The card is found by the card number stored on the payment, outside the transaction.
            // If none matches, giftCard is null and reading giftCard.Card inside the transaction
            // throws, which comes back as a 400.
            var giftCard = MySqlORM.DB
                .Select<GiftCards>()
                .Where(c => c.Card == orderPayment.CardNum)
                .ToOne();

            MySqlORM.DB.Transaction(() =>
            {
                // Only a row not already voided is updated, so if two requests race past the
                // handler's status check, just one gets a row back and goes on to credit the card.
                var voidedRows = MySqlORM.DB.Update<OrderPayments>(myEntity.PaymentId)
                        .Set(p => p.Status == (sbyte)ralnoTia.Enum.PaymentModes.Status.Voided)
                        .Where(p => p.Status != (sbyte)ralnoTia.Enum.PaymentModes.Status.Voided)
                        .ExecuteAffrows();

                // Throwing before any balance or history write means a repeated void leaves the
                // card untouched.
                if (voidedRows == 0)
                {
                    throw new InvalidOperationException("Payment Already Voided!");
                }

                var giftCardRepository = MySqlORM.DB.GetRepository<GiftCards>();
                // The card is read again through the repository inside the transaction, and it is
                // this copy that is changed and saved.
                var getCard = giftCardRepository.Where(c => c.Card == giftCard.Card).First();
                // The payment amount is added back, so a card holding 10 after a 25 payment
                // returns to 35.
                var newAmount = getCard.Amount + orderPayment.ApprovedAmount;

                getCard.Amount = newAmount;
                giftCardRepository.Update(getCard);

                GiftCardHistories giftCardHistories = new GiftCardHistories();

                giftCardHistories.CardId = getCard.Id;
                giftCardHistories.Card = giftCard.Card;
                // Balance records the card total after the refund and Amount records the refunded
                // sum, for example 35 and 25.
                giftCardHistories.Balance = newAmount;
                giftCardHistories.Amount = orderPayment.ApprovedAmount;
                giftCardHistories.OrderId = orderPayment.OrderId;
                giftCardHistories.PaymentId = orderPayment.Id;
                giftCardHistories.Type = (sbyte)ralnoTia.Enum.PaymentModes.GiftcardAdjustmentType.Refund;

                MySqlORM.DB.GetRepository<GiftCardHistories>()
                        .Insert(giftCardHistories);

                // The void row is saved only after the card credit and history insert in the same
                // transaction, then CheckPayment gets the payment object loaded before its status
                // changed.
                MySqlORM.DB.GetGuidRepository<PaymentVoidLists>().InsertOrUpdate(myVoid);

                //Update Payment
                PaymentFunction.CheckPayment(orderPayment);
            });

            return myVoid;
        }
    }
}
