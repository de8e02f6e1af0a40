/*
 * Handles PUT requests that void a payment on an online order, either by sending a VOID
 * transaction to a card terminal or, for other payment methods, by recording the void directly.
 * The route reads the payment id, terminal and notes from the JSON body and the station and
 * operator from headers, reloads the stored online payment, and copies it into an OrderPayments
 * record. Both branches build a PaymentResponseModel and pass it to paxProcessing or
 * returnProcessing. Each of those runs one transaction that removes the payment's tips from the
 * order, sets the payment to HOLDON, clears the order's Payid and saves a PaymentVoidLists row.
 * Any exception becomes a 400 response carrying its message.
 */
using Newtonsoft.Json;
using Payment;
using Payment.Common.Pax;
using Payment.Enum.Pax;
using Payment.Models;
using SimpleHttp;
using System;
using System.Data;
using System.IO;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using static ralnoTia.Enum.ApiMethods;

namespace ralnoTia.Routes.V1.Payments
{
    public class OnlineVoidPayment : BaseRoute
    {
        private string route;

        public OnlineVoidPayment()
        {
            // The path comes from GetRoutePath for this type and becomes the key of the single PUT
            // handler registered below.
            route = GetRoutePath(this);
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream receiveStream = myRequest.InputStream)
                    {
                        using (StreamReader readStream = new StreamReader(receiveStream, myRequest.ContentEncoding))
                        {
                            string parameter = readStream.ReadToEnd();

                            OnlineOrderPayments orderPayments = JsonConvert.DeserializeObject<OnlineOrderPayments>(parameter);

                            PaymentModel mypayment = new PaymentModel();
                            TerminalConfigModel myTerminalConfigModel = new TerminalConfigModel();

                            // The operator id on the void record is the token value from the
                            // Authorization header, parsed later with uint.Parse, so a token that
                            // is not a number fails the request with 400.
                            string headerAuthorization = myRequest.Headers.Get("Authorization");
                            string token = JWT_Token.GetToken(headerAuthorization);
                            string stationID = myRequest.Headers.Get("StationID");

                            SettingStationLists station = null;
                            SettingTerminalLists terminal = null;

                            // A missing StationID header stops the request before any lookup; a
                            // header that is present but not numeric throws from uint.Parse and is
                            // also reported as 400.
                            if (stationID == null) { throw new InvalidOperationException("No Station Selected!"); }

                            station = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();

                            // An id of 0 is rejected here, and a body that has no Id deserializes
                            // to 0.
                            if (orderPayments.Id == 0) { throw new InvalidOperationException("No Payment ID Selected!"); }

                            // From the body only the id, terminal, order id, notes and total are
                            // used; the payment itself is reloaded and converted to OrderPayments
                            // so the processing methods and CancelTips read the stored tips, order
                            // id and reference number.
                            OnlineOrderPayments findD = MySqlORM.DB.Select<OnlineOrderPayments>().Where(o => o.Id == orderPayments.Id).ToOne();

                            OrderPayments myEntity = HelperFunctions.MapperCopy<OrderPayments, OnlineOrderPayments>(findD);
                            if (myEntity == null) { throw new InvalidOperationException("No Payment Item!"); }

                            PaymentResponseModel responseModel = null;
                            PaymentVoidLists paymentVoids = null;

                            // Payment method 1 goes through the card terminal; every other method
                            // is voided locally using the total sent in the body.
                            if (myEntity.PaymentMethod == 1)
                            {
                                // The terminal comes from the Terminal value in the body, not from
                                // the stored payment; if no row matches, terminal is null and the
                                // Manufacturer check throws, giving a 400.
                                terminal = MySqlORM.DB.Select<SettingTerminalLists>().Where(t => t.Id == orderPayments.Terminal).ToOne();
                                if (terminal.Manufacturer == null || terminal.Manufacturer == string.Empty) throw new InvalidOperationException("No Manufacturer Selected!");

                                myTerminalConfigModel.Ip = terminal.Ip;
                                myTerminalConfigModel.Port = terminal.Port;
                                myTerminalConfigModel.CommunicationType = terminal.CommunicationType.ToUpper();
                                myTerminalConfigModel.TimeOut = terminal.TimeOut;
                                myTerminalConfigModel.Manufacturer = terminal.Manufacturer;

                                mypayment.config = myTerminalConfigModel;
                                mypayment.EdcType = PaxEnums.EdcType.ALL.ToString("G").Replace('_', ' ');
                                // Underscores in the enum names become spaces to form the text
                                // passed to the terminal library, and OrigRefNum ties the VOID to
                                // the stored payment's reference number.
                                mypayment.TransType = PaxEnums.TransType.VOID.ToString("G").Replace('_', ' ');
                                mypayment.OrigRefNum = myEntity.RefNum;
                                mypayment.ECRRefNum = "1";

                                Payment.TerminalPayment payment = new Payment.TerminalPayment(mypayment, myTerminalConfigModel.Manufacturer, "");

                                // getTerminal returns a dynamic object, so MakePayment is bound at
                                // run time; a null result is reported as a failed connection.
                                dynamic req_data = payment.getTerminal("payment");
                                if (req_data != null)
                                {
                                    responseModel = req_data.MakePayment();
                                    responseModel.PaymentId = orderPayments.Id;
                                    responseModel.OrderId = orderPayments.OrderId;
                                    responseModel.StationId = int.Parse(myRequest.Headers.Get("StationID"));
                                    responseModel.TerminalId = terminal.Id;
                                    responseModel.OperatorId = uint.Parse(token);
                                    responseModel.Notes = orderPayments.Notes;

                                    // Only PAX replies can be turned into a void record; for any
                                    // other manufacturer the terminal call has already run when
                                    // this throws.
                                    switch (myTerminalConfigModel.Manufacturer)
                                    {
                                        case "PAX":
                                            paymentVoids = paxProcessing(responseModel, myEntity);
                                            break;
                                        default:
                                            throw new InvalidOperationException("Unsupported Manufacturer!");
                                    }
                                }
                                else
                                {
                                    throw new InvalidOperationException("Can't Connect Terminal!");
                                }
                            }
                            else
                            {
                                // No terminal id is set on this path, and Total comes from the
                                // request body rather than from the stored payment.
                                responseModel = new PaymentResponseModel();
                                responseModel.PaymentId = orderPayments.Id;
                                responseModel.OrderId = orderPayments.OrderId;
                                responseModel.StationId = int.Parse(myRequest.Headers.Get("StationID"));
                                responseModel.OperatorId = uint.Parse(token);
                                responseModel.Total = orderPayments.Total;
                                responseModel.Notes = orderPayments.Notes;

                                paymentVoids = returnProcessing(responseModel, myEntity);
                            }

                            // The response body is the saved void record, compressed by
                            // GZipResponse.
                            string json = SerializeData(paymentVoids);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            this.GZipResponse(json, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception err)
                {
                    // Every failure, including parse errors and terminal refusals, returns 400
                    // whose body is the exception message text.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    this.GZipResponse(err.Message, myRequest, myResponse);
                }
            }, Method.PUT.ToString());
        }

        /// <summary>
        /// Turns a PAX terminal reply into a void record and saves it. Only ResponseCode "1" is
        /// accepted; any other code throws with the terminal's ResponseMessage before anything is
        /// written. On success the record takes card details from ResponseData, the approved amount
        /// from RequestedAmount via PaxHelper.commaAmount, and the method CREDIT_CARD.
        /// </summary>
        private PaymentVoidLists paxProcessing(PaymentResponseModel myEntity, OrderPayments orderPayment)
        {
            if (myEntity.ResponseCode == "1")
            {
                PaymentVoidLists myVoid = new PaymentVoidLists
                {
                    PaymentId = myEntity.PaymentId,
                    PaymentMethod = (short)PaymentMethod.CREDIT_CARD,
                    Station = myEntity.StationId,
                    OperatorId = myEntity.OperatorId,
                    ApprovedAmount = PaxHelper.commaAmount(myEntity.ResponseData.RequestedAmount),
                    Notes = myEntity.Notes,
                    RefNum = myEntity.ResponseData.RefNum,
                    AuthCode = myEntity.ResponseData.AuthCode,
                    CardNum = myEntity.ResponseData.BogusAccountNum,
                    CardType = myEntity.ResponseData.CardType
                };

                // The four writes share one transaction so tips, payment status, order link and
                // void row change together; an exception inside rolls them all back.
                MySqlORM.DB.Transaction(() =>
                {
                    CancelTips(orderPayment);

                    MySqlORM.DB.Update<OnlineOrderPayments>(myEntity.PaymentId)
                        .Set(p => p.Status == (short)OnlineOrderStatus.HOLDON)
                        .ExecuteAffrows();

                    // The order is matched by the OrderId from the request body, which was copied
                    // onto the response model.
                    MySqlORM.DB.Update<OnlineOrders>()
                        .Set(o => o.Payid, (string)null)
                        .Where(o => o.Id == myEntity.OrderId)
                        .ExecuteAffrows();

                    // InsertOrUpdate saves the void whether or not a row with the same key already
                    // exists.
                    MySqlORM.DB.GetGuidRepository<PaymentVoidLists>()
                        .InsertOrUpdate(myVoid);
                });

                return myVoid;
            }
            else
            {
                throw new InvalidOperationException(myEntity.ResponseMessage);
            }
        }

        /// <summary>
        /// Records a void for a payment that has no terminal step, without contacting any device.
        /// The approved amount is the Total sent in the request and the method is CUSTOM_PAYMENT.
        /// It runs the same transaction as paxProcessing, except that the order is matched by the
        /// stored payment's OrderId.
        /// </summary>
        private PaymentVoidLists returnProcessing(PaymentResponseModel myEntity, OrderPayments orderPayment)
        {
            PaymentVoidLists myVoid = new PaymentVoidLists
            {
                PaymentId = myEntity.PaymentId,
                PaymentMethod = (short)PaymentMethod.CUSTOM_PAYMENT,
                Station = myEntity.StationId,
                OperatorId = myEntity.OperatorId,
                ApprovedAmount = myEntity.Total,
                Notes = myEntity.Notes
            };

            MySqlORM.DB.Transaction(() =>
            {
                CancelTips(orderPayment);

                MySqlORM.DB.Update<OnlineOrderPayments>(myEntity.PaymentId)
                    .Set(p => p.Status == (short)OnlineOrderStatus.HOLDON)
                    .ExecuteAffrows();

                MySqlORM.DB.Update<OnlineOrders>()
                    .Set(o => o.Payid, (string)null)
                    .Where(o => o.Id == orderPayment.OrderId)
                    .ExecuteAffrows();

                MySqlORM.DB.GetGuidRepository<PaymentVoidLists>()
                    .InsertOrUpdate(myVoid);
            });

            return myVoid;
        }

        /// <summary>
        /// Subtracts the stored payment's tips from the online order's Tips column in place; for
        /// example an order holding 8.00 in tips and a payment carrying 3.00 ends with 5.00. Zero
        /// or negative tips leave the order untouched. It runs inside the caller's transaction.
        /// </summary>
        private void CancelTips(OrderPayments orderRecord)
        {
            if (orderRecord.Tips > 0)
            {
                MySqlORM.DB.Update<OnlineOrders>(orderRecord.OrderId)
                    .Set(o => o.Tips - orderRecord.Tips)
                    .ExecuteAffrows();
            }
        }
    }
}
