/*
 * Records a refund against an existing order payment and answers a POST with the stored refund row
 * as JSON. The handler reads the payment id, amount and notes from the body and the operator and
 * station from headers. It rejects the request if the amount plus earlier refunds would exceed the
 * original payment. Card payments with a terminal go to the device as a RETURN and are stored by
 * paxProcessing only when approved. Every other payment is stored directly by returnProcessing.
 * Any thrown exception, including a parse error, becomes a 400 whose body is the exception
 * message.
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
using ralnoTia.Entity.Setting;

using Payment;
using Payment.Models;
using Payment.Enum.Pax;
using Payment.Common.Pax;

using FreeSql;

namespace ralnoTia.Routes.V1.Payments
{
    /// <summary>
    /// The route exists only after an instance is constructed, because the constructor registers
    /// the handler; the two private helpers turn the outcome into a saved PaymentRefundLists row.
    /// </summary>
    public class RefundPayment : BaseRoute
    {
        /// <summary>
        /// Path derived from this class by GetRoutePath and used as the registration key.
        /// </summary>
        private String route;

        public RefundPayment()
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
                        // Only Id, Total, OrderId, Notes and EBT of the posted object are read;
                        // Total is the amount to refund, not the original payment total.
                        OrderPayments payment = JsonConvert.DeserializeObject<OrderPayments>(body);

                        PaymentModel myModel = new PaymentModel();
                        TerminalConfigModel config = new TerminalConfigModel();

                        String jwtToken = myRequest.Headers.Get("Authorization");
                        // The user id is later read with uint.Parse, so a token whose id is not
                        // numeric fails there and ends as a 400.
                        String userID = JWT_Token.GetToken(jwtToken);
                        String stationID = myRequest.Headers.Get("StationID");

                        SettingStationLists station = null;
                        SettingTerminalLists terminal = null;

                        // The header is checked before uint.Parse runs on it, so a missing station
                        // gives this message rather than a parse error.
                        if (stationID == null) throw new InvalidOperationException("No Station Selected!");

                        station = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();

                        // An Id of 0, which is also what a body without an Id deserializes to, is
                        // rejected before any lookup.
                        if (payment.Id == 0) throw new InvalidOperationException("No Payment ID Selected!");

                        OrderPayments myPayment = MySqlORM.DB.Select<OrderPayments>().Where(o => o.Id == payment.Id).ToOne();

                        if (myPayment == null) throw new InvalidOperationException("No Payment Item!");

                        // Sums ApprovedAmount of every refund already stored for this payment;
                        // each refund saved below adds to this sum for the next request.
                        decimal refundedTotal = MySqlORM.DB.Select<PaymentRefundLists>().Where(r => r.PaymentId == payment.Id).Sum(r => r.ApprovedAmount);

                        // Example: original total 100, already refunded 30; a request for 80 gives
                        // 110 > 100 and throws, while 70 gives exactly 100 and passes.
                        if (payment.Total + refundedTotal > myPayment.Total) throw new InvalidOperationException("Refund Amount Exceeds Payment Total!");

                        PaymentResponseModel objModel = null;
                        PaymentRefundLists returnModel = null;

                        // Only methods 1 and 8 with a positive Terminal id use the device; a
                        // payment with Terminal -1 or 0 takes the direct branch even when its
                        // method is 1 or 8.
                        if ((myPayment.PaymentMethod == 1 || myPayment.PaymentMethod == 8) && myPayment.Terminal > 0)
                        {
                            terminal = MySqlORM.DB.Select<SettingTerminalLists>().Where(t => t.Id == myPayment.Terminal).ToOne();

                            if (terminal.Manufacturer == null || terminal.Manufacturer == String.Empty) throw new InvalidOperationException("No Manufacturer Selected!");

                            // Configure Device
                            config.Ip = terminal.Ip;
                            config.Port = terminal.Port;
                            config.CommunicationType = terminal.CommunicationType.ToUpper();
                            config.TimeOut = terminal.TimeOut;
                            config.Manufacturer = terminal.Manufacturer;

                            // The default EDC type is the enum name with underscores turned into
                            // spaces.
                            String edcType = PaxEnums.EdcType.ALL.ToString("G").Replace('_', ' ');

                            // For method 8, the request's EBT string picks EBT_CASH or
                            // EBT_FOODSTAMP on an exact name match; anything else, including null,
                            // falls back to plain EBT.
                            if (myPayment.PaymentMethod == 8)
                            {
                                if (payment.EBT == PaxEnums.EdcType.EBT_CASH.ToString())
                                    edcType = PaxEnums.EdcType.EBT_CASH.ToString();
                                else if (payment.EBT == PaxEnums.EdcType.EBT_FOODSTAMP.ToString())
                                    edcType = PaxEnums.EdcType.EBT_FOODSTAMP.ToString();
                                else
                                    edcType = PaxEnums.EdcType.EBT.ToString();
                            }

                            myModel.EdcType = edcType ;

                            // Config
                            myModel.config = config;
                            myModel.Amount = payment.Total.ToString();
                            myModel.EdcType = edcType;
                            myModel.TransType = PaxEnums.TransType.RETURN.ToString("G").Replace('_', ' ');;
                            myModel.ECRRefNum = "1";
                            // OrigRefNum ties the return to the reference number stored with the
                            // original sale.
                            myModel.OrigRefNum = myPayment.RefNum.ToString();

                            // Payment
                            Payment.TerminalPayment paxTerminal = new Payment.TerminalPayment(myModel, config.Manufacturer, "");
                            // The terminal is dynamic, so MakePayment is bound at run time; a null
                            // terminal stops the refund with an error.
                            dynamic paymentTerminal = paxTerminal.getTerminal("payment");

                            if (paymentTerminal != null)
                            {
                                // The device call runs before the manufacturer switch below. The
                                // ids copied onto the response afterwards are what the helpers
                                // need to build the refund row.
                                objModel = paymentTerminal.MakePayment();
                                objModel.PaymentId = payment.Id;
                                objModel.OrderId = payment.OrderId;
                                objModel.StationId = int.Parse(myRequest.Headers.Get("StationID"));
                                objModel.TerminalId = terminal.Id;
                                objModel.OperatorId = uint.Parse(userID);
                                objModel.Notes = payment.Notes;
                                objModel.PaymentMethod = myPayment.PaymentMethod;

                                // Only "PAX" is handled; any other manufacturer throws after the
                                // device call has already returned.
                                switch (config.Manufacturer)
                                {
                                    case "PAX":
                                        returnModel = paxProcessing(objModel);
                                        break;
                                    default:
                                        throw new InvalidOperationException("Unsupported Manufacturer!");
                                }
                            }
                            else
                            {
                                throw new InvalidOperationException("Can Not Get Terminal!");
                            }
                        }
                        else
                        {
                            // No device is contacted here, so the approved amount is simply the
                            // requested Total.
                            objModel = new PaymentResponseModel();
                            objModel.PaymentId = payment.Id;
                            objModel.OrderId = payment.OrderId;
                            objModel.StationId = int.Parse(myRequest.Headers.Get("StationID"));
                            objModel.OperatorId = uint.Parse(userID);
                            objModel.Total = payment.Total;
                            objModel.Notes = payment.Notes;

                            returnModel = returnProcessing(objModel);
                        }
                        
                        // The response body is the saved refund row, not the device response.
                        string result_content = SerializeData(returnModel);
                        myResponse
                            .WithContentType("application/json")
                            .WithCORS()
                            .WithCode(HttpStatusCode.OK);

                        GZipResponse(result_content, myRequest, myResponse);
                    }
                }
                catch(Exception se)
                {
                    // Every failure, from a bad header to a declined device, ends here with status
                    // 400 and the plain message as the body.
                    myResponse
                        .WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(se.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());
        }

        /// <summary>
        /// A response code of "1" counts as approved here; any other code throws the device's
        /// ResponseMessage, and nothing is stored.
        /// </summary>
        private PaymentRefundLists paxProcessing(PaymentResponseModel myEntity)
        {
            if (myEntity.ResponseCode == "1")
            {
                PaymentRefundLists refund = new PaymentRefundLists();
                refund.PaymentId = myEntity.PaymentId;
                refund.PaymentMethod = myEntity.PaymentMethod;
                refund.Station = myEntity.StationId;
                refund.OperatorId = myEntity.OperatorId;
                // The stored amount is the device's approved amount as converted by
                // PaxHelper.commaAmount. Later over-refund checks sum this value, not the
                // requested amount.
                refund.ApprovedAmount = PaxHelper.commaAmount(myEntity.ResponseData.ApprovedAmount);
                refund.Notes = myEntity.Notes;

                refund.RefNum = myEntity.ResponseData.RefNum;
                refund.AuthCode = myEntity.ResponseData.AuthCode;
                refund.CardNum = myEntity.ResponseData.BogusAccountNum;
                refund.CardType = myEntity.ResponseData.CardType;

                // The insert runs inside a transaction; InsertOrUpdate picks insert or update by
                // the row's key.
                MySqlORM.DB.Transaction(() =>
                {
                    MySqlORM.DB.GetGuidRepository<PaymentRefundLists>().InsertOrUpdate(refund);
                });

                return refund;
            }
            else
            {
                throw new InvalidOperationException(myEntity.ResponseMessage);
            }
        }

        /// <summary>
        /// Stores a refund with method 2, whatever the original payment method was. It has no
        /// reference, auth or card fields because no device was involved.
        /// </summary>
        private PaymentRefundLists returnProcessing(PaymentResponseModel myEntity)
        {
            PaymentRefundLists refund = new PaymentRefundLists();
            refund.PaymentId = myEntity.PaymentId;
            refund.PaymentMethod = 2;
            refund.Station = myEntity.StationId;
            refund.OperatorId = myEntity.OperatorId;
            refund.ApprovedAmount = myEntity.Total;
            refund.Notes = myEntity.Notes;

            MySqlORM.DB.Transaction(() =>
            {
                MySqlORM.DB.GetGuidRepository<PaymentRefundLists>().InsertOrUpdate(refund);
            });

            return refund;
        }
    }
}
