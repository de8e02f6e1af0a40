/*
 * Handles a POST that changes the tip on an existing online-order payment. The payment is
 * identified by the Id in the JSON body, the terminal by the TerminalID route segment, and the
 * station by the StationID header. A credit payment with a stored reference number is first
 * adjusted on the card terminal. Only a PAX terminal is accepted there, and the database changes
 * only when the terminal answers with response code "1". Other payments skip the terminal and go
 * straight to the database. Both paths move the order's tip total by the difference between the
 * new and stored payment tip, then give the payment row the new tip. Any exception ends as a 400
 * reply whose body is the exception message.
 */
using Payment.Common.Pax;
using Payment.Models;
using Payment.Enum.Pax;
using Payment;
using System;
using System.IO;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum;
using System.Linq;
using SimpleHttp;
using Newtonsoft.Json;
using FreeSql;

namespace ralnoTia.Routes.V1.Payments
{
    public class OnlineAdjustTips : BaseRoute
    {
        private string route;
        public OnlineAdjustTips()
        {
            // The route path comes from the base class for this type, with the terminal id
            // appended as a route parameter.
            route = GetRoutePath(this);
            Route.Add(route + "/{TerminalID}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var body = myRequest.InputStream) // here we have data
                    {
                        using (var reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            string json = reader.ReadToEnd();
                            OnlineOrderPayments orderPayments = JsonConvert.DeserializeObject<OnlineOrderPayments>(json);
                            Payment.Models.PaymentModel paymentModel = new Payment.Models.PaymentModel();
                            TerminalConfigModel terminalConfig = new TerminalConfigModel();
                            string tok = myRequest.Headers.Get("Authorization");
                            string token = JWT_Token.GetToken(tok);
                            string terminalID = "";
                            // The TerminalID value is only parsed in the credit branch, so a
                            // request without it can still adjust a payment that does not go
                            // through the terminal.
                            if (data.TryGetValue("TerminalID", out terminalID))
                            {
                                terminalID = data["TerminalID"];
                            }
                            string stationID = myRequest.Headers.Get("StationID");
                            SettingStationLists station = null;
                            SettingTerminalLists terminal = null;
                            // Validation failures are thrown as InvalidOperationException, so
                            // their message text becomes the 400 response body in the catch block.
                            if (stationID == null)
                            {
                                throw new InvalidOperationException("No Station Selected!");
                            }
                            // uint.Parse throws on a non-numeric header, which also ends in the
                            // catch block as a 400.
                            station = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();
                            // An Id of 0 means the body named no stored payment. The stored row is
                            // loaded because the payment method and reference number are taken
                            // from the database, not from the request.
                            if (orderPayments.Id == 0)
                            {
                                throw new InvalidOperationException("No Payment ID Selected!");
                            }

                            var old_op_item = MySqlORM.DB.Select<OnlineOrderPayments>().Where(o => o.Id == orderPayments.Id).ToOne();
                            if(old_op_item == null)
                            {
                                throw new InvalidOperationException("No Payment Item!");
                            }
                            PaymentResponseModel cls = null;
                            // Only a credit payment with a stored reference number goes to the
                            // terminal, since the ADJUST transaction points back to it through
                            // OrigRefNum.
                            if (old_op_item.PaymentMethod == (sbyte)PaymentEnum.Credit && !string.IsNullOrEmpty(old_op_item.RefNum))
                            {
                                terminal = MySqlORM.DB.Select<SettingTerminalLists>().Where(t => t.Id == uint.Parse(terminalID)).ToOne();
                                if (terminal == null)
                                {
                                    throw new InvalidOperationException("No Terminal Selected!");
                                }

                                if (terminal.Manufacturer == null || terminal.Manufacturer == string.Empty)
                                {
                                    throw new InvalidOperationException("No Manufacturer Selected!");
                                }
                                // The terminal settings from the database are copied into the
                                // config the payment library uses, with the communication type
                                // upper-cased.
                                terminalConfig.Ip = terminal.Ip;
                                terminalConfig.Port = terminal.Port;
                                terminalConfig.CommunicationType = terminal.CommunicationType.ToUpper();
                                terminalConfig.TimeOut = terminal.TimeOut;
                                terminalConfig.Manufacturer = terminal.Manufacturer;
                                paymentModel.config = terminalConfig;

                                // For ADJUST the amount sent is the new tip, not the payment
                                // total. Enum names become the terminal's strings by replacing
                                // underscores with spaces.
                                paymentModel.Amount = orderPayments.Tips.ToString();
                                paymentModel.EdcType = PaxEnums.EdcType.ALL.ToString("G").Replace('_', ' ');
                                paymentModel.TransType = PaxEnums.TransType.ADJUST.ToString("G").Replace('_', ' ');
                                paymentModel.ECRRefNum = "1";
                                paymentModel.OrigRefNum = old_op_item.RefNum.ToString();

                                Payment.TerminalPayment payment = new Payment.TerminalPayment(paymentModel, terminalConfig.Manufacturer, "");
                                // getTerminal returns a dynamic object, so MakePayment is bound at
                                // run time.
                                dynamic terminalAuto = payment.getTerminal("payment");
                                if(terminalAuto != null)
                                {
                                    cls = terminalAuto.MakePayment();

                                    // The terminal's response is reused as the record passed to
                                    // the database step, so ids, operator and tip are filled in
                                    // here. The operator id is the value read from the
                                    // Authorization token and must parse as uint.
                                    cls.PaymentId = orderPayments.Id;
                                    cls.OrderId = orderPayments.OrderId;
                                    cls.StationId = int.Parse(myRequest.Headers.Get("StationID"));
                                    cls.TerminalId = terminal.Id;

                                    cls.OperatorId = uint.Parse(token);
                                    // Parsing back the string made from Tips gives the same
                                    // decimal value.
                                    cls.Tips = decimal.Parse(paymentModel.Amount);

                                    // Only the exact string "PAX" leads to the database update;
                                    // any other manufacturer is rejected with an error reply.
                                    switch (terminalConfig.Manufacturer)
                                    {
                                        case "PAX":
                                            paxProcessing(cls);
                                            break;
                                        default:
                                            throw new InvalidOperationException("Unsupported Manufacturer!");
                                    }
                                }
                                else
                                {
                                    throw new InvalidOperationException("Can Not Get Terminal!");
                                }
                                
                            } else
                            {
                                // Without a terminal step, a fresh response object carries the
                                // values the tip update needs, and TerminalId is left unset.
                                cls = new PaymentResponseModel();
                                cls.PaymentId = orderPayments.Id;
                                cls.OrderId = orderPayments.OrderId;
                                cls.StationId = int.Parse(myRequest.Headers.Get("StationID"));

                                cls.OperatorId = uint.Parse(token);
                                cls.Tips = orderPayments.Tips;
                                tipsProcessing(cls);
                            }

                            // Both paths return the response object, serialized and then gzipped
                            // by GZipResponse.
                            string serializeObject = SerializeData(cls);

                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(serializeObject, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());
        }

        /// <summary>
        /// Applies the tip change only when the terminal reported response code "1"; anything else
        /// becomes a 400 reply with "Payment Error!". Besides the tip, the payment's approved
        /// amount is replaced with the terminal's approved amount after PaxHelper.commaAmount
        /// converts it.
        /// </summary>
        private void paxProcessing(PaymentResponseModel myEntity)
        {
            if (myEntity.ResponseCode == "1")
            {
                // The old payment tip must be read before the payment row is updated, because the
                // order total is shifted by the difference between the two.
                MySqlORM.DB.Transaction(() =>
                {
                    //app POS save adjusted tips process
                    var old_tips = MySqlORM.DB.Select<OnlineOrderPayments>().Where(o => o.Id == myEntity.PaymentId).ToOne().Tips;
                    // Example: order tips 5, stored payment tip 2, new tip 3 gives order tips 5 +
                    // 3 - 2 = 6.
                    MySqlORM.DB.Update<OnlineOrders>(myEntity.OrderId)
                       .Set(o => o.Tips + myEntity.Tips - old_tips)
                       .ExecuteAffrows();
                    MySqlORM.DB.Update<OnlineOrderPayments>()
                        .Set(o => o.Tips, myEntity.Tips)
                        .Set(o => o.ApprovedAmount, PaxHelper.commaAmount(myEntity.ResponseData.ApprovedAmount)) 
                        .Where(o => o.Id == myEntity.PaymentId)
                        .ExecuteAffrows();
                });
            }
            else
            {
                throw new InvalidOperationException("Payment Error!");
            }
        }

        /// <summary>
        /// Does the same tip update as the PAX path but leaves the approved amount alone. Both
        /// statements run in one transaction, so the order total and the payment tip change
        /// together.
        /// </summary>
        private void tipsProcessing(PaymentResponseModel myEntity)
        {
            MySqlORM.DB.Transaction(() =>
            {
                var old_tips = MySqlORM.DB.Select<OnlineOrderPayments>().Where(o => o.Id == myEntity.PaymentId).ToOne().Tips;
                MySqlORM.DB.Update<OnlineOrders>(myEntity.OrderId)
                   .Set(o => o.Tips + myEntity.Tips - old_tips)
                   .ExecuteAffrows();
                MySqlORM.DB.Update<OnlineOrderPayments>()
                    .Set(o => o.Tips, myEntity.Tips)
                    .Where(o => o.Id == myEntity.PaymentId)
                    .ExecuteAffrows();
            });

        }
    }
}
