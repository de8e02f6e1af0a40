/*
 * Handles a POST that changes the tip on an existing order payment and returns the result as JSON.
 * The handler reads an OrderPayments body and a StationID header, then loads the stored payment.
 * Card payments that have a reference number are adjusted on the payment terminal first, and the
 * database is updated only if the terminal reports success. All other payments are updated in the
 * database alone. paxProcessing and tipsProcessing share one update pattern: they move the order's
 * and split's tip totals by the difference between the new and old payment tip, then overwrite the
 * payment's tip.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using SimpleHttp;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum;

namespace ralnoTia.Routes.V1.Payments
{
    /// <summary>
    /// Route class whose constructor registers the tip-adjust handler, so creating an instance is
    /// what makes the endpoint live.
    /// </summary>
    public class AdjustTips : BaseRoute
    {
        string route;
        public AdjustTips()
        {
            // The base path comes from GetRoutePath and is extended with a {TerminalID} path
            // segment, which arrives in the handler's data dictionary.
            route = this.GetRoutePath(this);
            SimpleHttp.Route.Add($"{route}/{{TerminalID}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream request = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(request, myRequest.ContentEncoding))
                        {
                            //process `JSON` custom request data
                            string json = reader.ReadToEnd();
                            // Only Id and Tips of the deserialized body are read below. Id selects
                            // the stored payment, and Tips is the new absolute tip, not an
                            // increment.
                            OrderPayments orderPayments = JsonConvert.DeserializeObject<OrderPayments>(json);
                            Payment.Models.PaymentModel myData = new Payment.Models.PaymentModel();
                            Payment.Models.TerminalConfigModel myTerminalConfig = new Payment.Models.TerminalConfigModel();

                            //get "JWT Token" from `Header`
                            string authorizationHeader = myRequest.Headers.Get("Authorization");
                            // The token string is later parsed with uint.Parse into OperatorId, so
                            // a non-numeric result makes the request fail with 400.
                            string szToken = ralnoTia.Common.JWT_Token.GetToken(authorizationHeader);

                            // Stays empty when the route carries no TerminalID. That only matters
                            // on the terminal branch, where uint.Parse of an empty string throws.
                            string terminalID = "";
                            if (data.TryGetValue("TerminalID", out terminalID))
                            { 
                                terminalID = data["TerminalID"];
                            }

                            string stationID = myRequest.Headers.Get("StationID");

                            SettingStationLists MyStations = null;
                            SettingTerminalLists MyTerminals = null;

                            if (stationID == null) { throw new InvalidOperationException("No Station Selected!"); }

                            // uint.Parse throws on a non-numeric StationID header. The catch block
                            // below turns that into a 400 whose body is the exception message.
                            MyStations = ralnoTia.Common.MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();

                            // An Id of 0, including a body that omits Id, is rejected before any
                            // database lookup.
                            if(orderPayments.Id == 0) { throw new InvalidOperationException("No Payment ID Selected!"); }

                            //get the payment item info
                            OrderPayments paymentItem = ralnoTia.Common.MySqlORM.DB.Select<OrderPayments>().Where(o => o.Id == orderPayments.Id).ToOne();
                            if(paymentItem == null) { throw new InvalidOperationException("No Payment Item!"); }
                            Payment.Models.PaymentResponseModel tt = null;

                            // The terminal adjustment path is taken only when PaymentMethod is 1
                            // and the stored payment has a RefNum. Every other payment skips the
                            // terminal and only has its stored tip rewritten.
                            if(paymentItem.PaymentMethod == 1 &&
                               (!String.IsNullOrEmpty(paymentItem.RefNum)))
                            {
                                MyTerminals = ralnoTia.Common.MySqlORM.DB.Select<SettingTerminalLists>().Where(t => t.Id == uint.Parse(terminalID)).ToOne();
                                if (MyTerminals == null) { throw new InvalidOperationException("No Terminal Selected!"); }
                                if (MyTerminals.Manufacturer == null || MyTerminals.Manufacturer == string.Empty) { throw new InvalidOperationException("No Manufacturer Selected!"); }

                                //Get terminal configuration
                                myTerminalConfig.Ip = MyTerminals.Ip;
                                myTerminalConfig.Port = MyTerminals.Port;
                                // Upper-casing normalizes the stored communication type before it
                                // reaches the terminal configuration.
                                myTerminalConfig.CommunicationType = MyTerminals.CommunicationType.ToUpper();
                                myTerminalConfig.TimeOut = MyTerminals.TimeOut;
                                myTerminalConfig.Manufacturer = MyTerminals.Manufacturer;

                                myData.config = myTerminalConfig;

                                //start transaction..
                                myData.Amount = orderPayments.Tips.ToString();  //amount to be adjust
                                // Enum names are turned into text with each underscore replaced by
                                // a space.
                                myData.EdcType = Payment.Enum.Pax.PaxEnums.EdcType.ALL.ToString("G").Replace('_', ' ');
                                myData.TransType = Payment.Enum.Pax.PaxEnums.TransType.ADJUST.ToString("G").Replace('_', ' ');
                                myData.ECRRefNum = "1";
                                // The stored payment's RefNum identifies which earlier transaction
                                // the ADJUST applies to.
                                myData.OrigRefNum = paymentItem.RefNum.ToString();  //original reference number

                                Payment.TerminalPayment TempPayment = new Payment.TerminalPayment(myData, myTerminalConfig.Manufacturer, "");

                                // getTerminal returns dynamic, so MakePayment is bound at run time
                                // and a missing member fails only when called.
                                dynamic terminal = TempPayment.getTerminal("payment");
                                if(terminal != null)
                                {
                                    Payment.Models.PaymentResponseModel Response = terminal.MakePayment();
                                    Response.PaymentId = paymentItem.Id;
                                    Response.OrderId = paymentItem.OrderId;
                                    Response.StationId = Int32.Parse(myRequest.Headers.Get("StationID"));
                                    Response.TerminalId = MyTerminals.Id;
                                    Response.OperatorId = uint.Parse(szToken);
                                    Response.Tips = decimal.Parse(myData.Amount);

                                    // The manufacturer check comes after MakePayment. For a
                                    // manufacturer other than "PAX", the device has already been
                                    // contacted but no database row changes before the exception.
                                    switch (myTerminalConfig.Manufacturer)
                                    {
                                        case "PAX":
                                            paxProcessing(Response);
                                            break;
                                        default:
                                            throw new InvalidOperationException("Unsupported Manufacturer!");
                                    }

                                    tt = Response;
                                }
                                else
                                {
                                    throw new InvalidOperationException("Can Not Get Terminal!");
                                }
                            }
                            else
                            {
                                // Without a terminal there is no device response. The model is
                                // built by hand, and TerminalId is left at its default.
                                Payment.Models.PaymentResponseModel Response = new Payment.Models.PaymentResponseModel();
                                Response.PaymentId = paymentItem.Id;
                                Response.OrderId = paymentItem.OrderId;
                                Response.StationId = Int32.Parse(myRequest.Headers.Get("StationID"));
                                Response.OperatorId = uint.Parse(szToken);
                                Response.Tips = orderPayments.Tips;

                                tipsProcessing(Response);

                                tt = Response;
                            }


                            // Both branches leave tt set before this point, because every other
                            // path throws.
                            string szResponse = SerializeData(tt);

                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(System.Net.HttpStatusCode.OK);

                            GZipResponse(szResponse, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());
        }

        /// <summary>
        /// Applies a terminal-approved tip change to the database. Only a ResponseCode of "1" leads
        /// to updates, and any other code throws so the client gets a 400.
        /// </summary>
        private void paxProcessing(Payment.Models.PaymentResponseModel myEntity)
        {
            if (myEntity.ResponseCode == "1")
            {
                ralnoTia.Common.MySqlORM.DB.Transaction(() =>
                {
                    //get the old tips and update the tips to here
                    ralnoTia.Entity.Order.OrderPayments MyPayment = ralnoTia.Common.MySqlORM.DB.Select<ralnoTia.Entity.Order.OrderPayments>().Where(o => o.Id == myEntity.PaymentId).ToOne();
                    // The old tip is read inside the same DB.Transaction call as the updates, so
                    // the delta is taken from the row being replaced.
                    decimal old_tips = MyPayment.Tips;

                    // A SplitId of 0 means the payment has no split row, so only the order total
                    // is adjusted.
                    if(MyPayment.SplitId != 0)
                    {
                        //Update the "Order split lists"
                        ralnoTia.Common.MySqlORM.DB.Update<ralnoTia.Entity.Order.OrderSplitLists>()
                                                .Where(s => s.Id == MyPayment.SplitId)
                                                .Set(o => o.Tips + myEntity.Tips - old_tips)
                                                .ExecuteAffrows();
                    }

                    //Update the "Order list"
                    ralnoTia.Common.MySqlORM.DB.Update<ralnoTia.Entity.Order.OrderLists>(MyPayment.OrderId)
                        .Set(o => o.Tips + myEntity.Tips - old_tips)
                        .ExecuteAffrows();

                    //if manufacturer was online terminal, we need to update the approved amount, too.. 
                    ralnoTia.Common.MySqlORM.DB.Update<ralnoTia.Entity.Order.OrderPayments>()
                        .Set(o => o.Tips, myEntity.Tips)
                        .Set(o => o.ApprovedAmount, Payment.Common.Pax.PaxHelper.commaAmount(myEntity.ResponseData.ApprovedAmount))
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
        /// Database-only counterpart of paxProcessing. It applies the same tip delta to the split
        /// and the order, then stores the new tip. ApprovedAmount is not touched, because there is
        /// no terminal response here.
        /// </summary>
        private void tipsProcessing(Payment.Models.PaymentResponseModel myEntity)
        {
            ralnoTia.Common.MySqlORM.DB.Transaction(() =>
            {
                //get the old tips and update the tips to here
                ralnoTia.Entity.Order.OrderPayments MyPayment = ralnoTia.Common.MySqlORM.DB.Select<ralnoTia.Entity.Order.OrderPayments>().Where(o => o.Id == myEntity.PaymentId).ToOne();
                // Totals move by the difference, not the new value. With an old tip of 2.00, a new
                // tip of 5.00 and an order tip total of 10.00, the order becomes 10.00 + 5.00 −
                // 2.00 = 13.00.
                decimal old_tips = MyPayment.Tips;

                if (MyPayment.SplitId != 0)
                {
                    //Update the "Order split lists"
                    ralnoTia.Common.MySqlORM.DB.Update<ralnoTia.Entity.Order.OrderSplitLists>()
                                            .Where(s => s.Id == MyPayment.SplitId)
                                            .Set(o => o.Tips + myEntity.Tips - old_tips)
                                            .ExecuteAffrows();
                }

                //Update the "Order list"
                ralnoTia.Common.MySqlORM.DB.Update<ralnoTia.Entity.Order.OrderLists>(MyPayment.OrderId)
                    .Set(o => o.Tips + myEntity.Tips - old_tips)
                    .ExecuteAffrows();

                // The payment's own tip is overwritten last, after old_tips has been read, so
                // repeating the same request adds a delta of zero.
                ralnoTia.Common.MySqlORM.DB.Update<ralnoTia.Entity.Order.OrderPayments>()
                    .Set(o => o.Tips, myEntity.Tips)
                    .Where(o => o.Id == myEntity.PaymentId)
                    .ExecuteAffrows();
            });
        }
    }
}
