/*
 * Registers two HTTP routes when an instance is constructed, both tied to the card terminal
 * assigned to a station. The GET route looks up the station from the StationID header, then its
 * terminal. It asks the terminal for its info, optionally checks the terminal's merchant ID
 * against the stored one, and returns the info as JSON. The POST route reads an order payment from
 * the body and runs a SALE on the terminal; for PAX terminals it hands the reply to paxProcessing,
 * which fills in the payment record and saves it together with order and split tip updates in one
 * transaction. In both routes any exception becomes a 400 response whose body is the exception
 * message, and SavePath ties the folder where signatures are written to the path stored on the
 * payment.
 */
using ralnoTia.Entity.Order;
using SimpleHttp;
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Payment;
using Newtonsoft.Json;
using Payment.Models;
using Payment.Common.Pax;
using System.Diagnostics;
using Payment.Enum.Pax;

namespace ralnoTia.Routes.V1.Payments
{
    public class TerminalPayment : BasePayment
    {
        private string route;
        /// <summary>
        /// Built once when the instance is created, so the yyyyMMdd folder name stays fixed for the
        /// instance's lifetime. It is joined to the base directory when a signature is captured,
        /// but stored relative on the payment record.
        /// </summary>
        private string SavePath = string.Format("signature\\{0}\\", System.DateTime.Now.ToString("yyyyMMdd"));

        public TerminalPayment()
        {
            // Both handlers use this route; the POST one adds a {station} segment, whose value
            // arrives in the data dictionary.
            route = GetRoutePath(this);

            SimpleHttp.Route.Add(route, (System.Net.HttpListenerRequest myRequest, System.Net.HttpListenerResponse myResponse, System.Collections.Generic.Dictionary<string, string> data) =>
            {
                try
                {
                    // A missing StationID header fails here, before any database access.
                    string stationID = myRequest.Headers.Get("StationID");
                    Entity.Setting.SettingTerminalLists terminal = null;
                    Entity.Setting.SettingStationLists myStation = null;
                    if (stationID == null)
                        throw new System.InvalidOperationException("No Station Selected!");

                    // A non-numeric header makes Convert.ToUInt32 throw, which the catch below
                    // turns into a 400.
                    myStation = ralnoTia.Common.MySqlORM.DB.Select<Entity.Setting.SettingStationLists>().Where(s => s.Id == Convert.ToUInt32(stationID)).ToOne();

                    terminal = ralnoTia.Common.MySqlORM.DB.Select<Entity.Setting.SettingTerminalLists>()
                        .Where(t => t.Id == myStation.Terminal).ToOne();

                    if (terminal == null)
                        throw new System.InvalidOperationException("No Terminal Selected!");

                    PaymentModel myEntity = new PaymentModel();
                    TerminalConfigModel config = new TerminalConfigModel();

                    config.Ip = terminal.Ip;
                    config.Port = terminal.Port;
                    config.CommunicationType = terminal.CommunicationType;
                    config.TimeOut = terminal.TimeOut;
                    myEntity.config = config;
                    // The reference number sent to the terminal is always "1" in both routes.
                    myEntity.ECRRefNum = "1";

                    // Manufacturer and Model select the terminal driver; getTerminal returns
                    // dynamic, so the members called on it are resolved only at run time.
                    Payment.TerminalPayment pax = new Payment.TerminalPayment(myEntity, terminal.Manufacturer, terminal.Model);

                    dynamic myEDC = pax.getTerminal("payment");

                    var myTerminal = myEDC.GetTerminalInfo();
                    // A setting of "-1" turns the merchant ID check off; any other value,
                    // including a missing setting, leaves it on.
                    var mid = ConfigurationManager.AppSettings["mid"];
                    if (mid != "-1")
                    {
                        // The reply is split on '-': a leading "1" means the second part is
                        // compared with the decrypted stored MID, for example "1-X" compares "X".
                        // A leading "0" fails the request, and any other leading part passes
                        // without a check.
                        string tMid = Convert.ToString(myEDC.GetTerminalMID());
                        string[] tMids = tMid.Split('-');
                        if (tMids[0] == "1")
                        {
                            if (tMids[1] != ralnoTia.Common.Encrypt.StringDecrypt(terminal.MID))
                                throw new System.InvalidOperationException("MID ERROR!");
                        }
                        else if (tMids[0] == "0")
                            throw new System.InvalidOperationException("Can Not Get Terminal Infomation");
                    }

                    // Terminal info is read before the MID check but is only sent once that check
                    // has passed.
                    string responseBody = SerializeData(myTerminal);


                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(responseBody, myRequest, myResponse);
                }
                catch (System.Exception ex)
                {
                    // The body is the bare exception message, even though the content type says
                    // JSON.
                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Enum.ApiMethods.Method.GET.ToString());


            SimpleHttp.Route.Add(route + "/{station}", (System.Net.HttpListenerRequest myRequest, System.Net.HttpListenerResponse myResponse, System.Collections.Generic.Dictionary<string, string> data) =>
            {
                try
                {
                    // The whole body is read and deserialized before any header or station checks
                    // run.
                    using (var body = myRequest.InputStream)
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            string storeData = reader.ReadToEnd();
                            OrderPayments paymentDetails = JsonConvert.DeserializeObject<OrderPayments>(storeData);

                            PaymentModel myEntity = new PaymentModel();

                            TerminalConfigModel config = new TerminalConfigModel();
                            // OperatorID is optional and becomes 0 when absent; it is only passed
                            // to NotifyClient, while the record's operator comes from the token.
                            uint OperatorID = myRequest.Headers.Get("OperatorID") == null ? 0 : Convert.ToUInt32(myRequest.Headers.Get("OperatorID"));

                            string token = myRequest.Headers.Get("Authorization");
                            // The id from the token is later read with uint.Parse, so a
                            // non-numeric id ends in a 400.
                            string id = ralnoTia.Common.JWT_Token.GetToken(token);

                            // The station comes from the route segment, not the header as in the
                            // GET route.
                            string stationID = data["station"];
                            Entity.Setting.SettingStationLists myStationProfile = null;
                            Entity.Setting.SettingTerminalLists terminal = null;
                            if (stationID == null)
                                throw new System.InvalidOperationException("No Station Selected!");

                            myStationProfile = ralnoTia.Common.MySqlORM.DB.Select<Entity.Setting.SettingStationLists>().Where(s => s.Id == Convert.ToUInt32(stationID)).ToOne();

                            terminal = ralnoTia.Common.MySqlORM.DB.Select<Entity.Setting.SettingTerminalLists>()
                                .Where(t => t.Id == myStationProfile.Terminal).ToOne();

                            // Manufacturer is required because it selects both the driver and the
                            // processing branch further down.
                            if (terminal.Manufacturer == null || terminal.Manufacturer == string.Empty)
                                throw new System.InvalidOperationException("No Manufacturer Selected!");

                            // Copies the wanted fields into a fresh record instead of saving the
                            // deserialized one.
                            OrderPayments orderPayment = new OrderPayments();
                            orderPayment.Type = paymentDetails.Type;
                            orderPayment.OrderId = paymentDetails.OrderId;
                            orderPayment.Station = int.Parse(myRequest.Headers.Get("StationID"));
                            orderPayment.PaymentMethod = paymentDetails.PaymentMethod;
                            orderPayment.Tax = paymentDetails.Tax;
                            orderPayment.Tips = paymentDetails.Tips;
                            orderPayment.Cdp = paymentDetails.Cdp;
                            orderPayment.Gratuity = paymentDetails.Gratuity;
                            orderPayment.DeliveryFee = paymentDetails.DeliveryFee;
                            orderPayment.ServiceFee = paymentDetails.ServiceFee;
                            orderPayment.Discount = paymentDetails.Discount;
                            orderPayment.DiscountTag = paymentDetails.DiscountTag;
                            orderPayment.Total = paymentDetails.Total;
                            orderPayment.OperatorId = uint.Parse(id);
                            // Paid excludes tips: with Paid 25.00 and Tips 5.00 the record holds
                            // 20.00, and this is the amount sent to the terminal.
                            orderPayment.Paid = paymentDetails.Paid - paymentDetails.Tips;
                            orderPayment.Change = paymentDetails.Change;
                            orderPayment.Station = Convert.ToInt32(stationID);
                            orderPayment.SplitId = paymentDetails.SplitId;
                            orderPayment.ExtralType = paymentDetails.ExtralType;
                            orderPayment.AdjustFee = paymentDetails.AdjustFee;

                            config.Ip = terminal.Ip;
                            config.Port = terminal.Port;
                            // Only this route upper-cases the communication type.
                            config.CommunicationType = terminal.CommunicationType.ToUpper();
                            config.TimeOut = terminal.TimeOut;
                            config.Manufacturer = terminal.Manufacturer;

                            // Payment method 8 is the branch that uses the EBT card types below;
                            // it never gets the signature or tip prompts.
                            if (terminal.PinpadSignature == 1)
                            {
                                if (orderPayment.PaymentMethod != 8)
                                {
                                    config.PinpadSignature = terminal.PinpadSignature;
                                    myEntity.ExtData += "<SignatureCapture>1</SignatureCapture><GetSign>1</GetSign>";
                                    // The folder is checked with CheckDir before its path is
                                    // handed to the driver for saving signatures.
                                    string savePath = System.AppDomain.CurrentDomain.BaseDirectory + "\\" + SavePath;
                                    ralnoTia.Common.HelperFunctions.CheckDir(savePath);
                                    myEntity.SigSavePath = savePath;
                                }

                            }
                            // The terminal's tip prompt is added only for payment Type 1.
                            if (terminal.PinpadTipAdjustment == 1 && orderPayment.Type == 1 )
                            {
                                if (orderPayment.PaymentMethod != 8)
                                {
                                    config.PinpadTipAdjustment = terminal.PinpadTipAdjustment;
                                    myEntity.ExtData += "<TipRequest>1</TipRequest>";
                                }
                                
                            }

                            // IsForceDuplicate is nullable; the Force flag is sent only for Type
                            // 1.
                            if (paymentDetails.IsForceDuplicate != null && paymentDetails.IsForceDuplicate == 1 && orderPayment.Type == 1)
                            {
                                myEntity.ExtData += "<Force>T</Force>";
                            }

                            myEntity.config = config;
                            // Amount is the decimal's own string, so 20.00 is sent as "20.00".
                            myEntity.Amount = orderPayment.Paid.ToString();

                            if (orderPayment.PaymentMethod != 8)
                            {
                                // TipAmt is sent in cents: Tips 5.00 gives 500.00, which "F0"
                                // formats as "500". It is left unset for method 8.
                                myEntity.TipAmt = (orderPayment.Tips * 100).ToString("F0");
                            }


                            // Enum names have underscores replaced by spaces before sending;
                            // ExtralType 1 switches the type from debit to credit.
                            var input = PaxEnums.EdcType.DEBIT.ToString("G").Replace('_', ' ');
                            if (orderPayment.ExtralType == 1)
                            {
                                input = PaxEnums.EdcType.CREDIT.ToString("G").Replace('_', ' ');
                            }
                            else { myEntity.EdcType = PaxEnums.EdcType.DEBIT.ToString("G").Replace('_', ' '); }

                            if (orderPayment.PaymentMethod == 8)
                            {
                                orderPayment.EBT = paymentDetails.EBT;
                                // The EBT value is compared with the raw enum names, underscores
                                // included; anything else falls back to QuickChip.
                                if (paymentDetails.EBT == PaxEnums.EdcType.EBT_CASH.ToString())
                                {
                                    input = PaxEnums.EdcType.EBT_CASH.ToString();
                                }
                                else if (paymentDetails.EBT == PaxEnums.EdcType.EBT_FOOD.ToString())
                                {
                                    input = PaxEnums.EdcType.EBT_FOOD.ToString();
                                }
                                else
                                {
                                    input = PaxEnums.EdcType.QuickChip.ToString();
                                }
                            }



                            myEntity.EdcType = input;
                            myEntity.TransType = PaxEnums.TransType.SALE.ToString("G").Replace('_', ' ');
                            myEntity.ECRRefNum = "1";

                            // Logging runs on another task, so a missing or bad "logs" setting
                            // throws there and does not fail this request.
                            Task.Run(() =>
                            {
                                bool logs = bool.Parse(ConfigurationManager.AppSettings["logs"].ToString());
                                if (logs)
                                {
                                    ralnoTia.Common.LogRecorder.WriteLog(JsonConvert.SerializeObject(myEntity));
                                }
                            });

                            // No model is passed here, unlike the GET route.
                            Payment.TerminalPayment pax = new Payment.TerminalPayment(myEntity, config.Manufacturer, "");
                            dynamic myEDC = pax.getTerminal("payment");
                            PaymentResponseModel response = new PaymentResponseModel();
                            object responseModel = null;
                            if (myEDC != null)
                            {
                                // MakePayment is called synchronously; the reply is then stamped
                                // with the order, the header's station, the terminal and the
                                // operator before processing.
                                response = myEDC.MakePayment();
                                response.OrderId = paymentDetails.OrderId;
                                response.StationId = int.Parse(myRequest.Headers.Get("StationID"));
                                response.TerminalId = terminal.Id;
                                response.OperatorId = uint.Parse(id);
                                // Matching is exact and case-sensitive; any other manufacturer
                                // ends in a 400 after MakePayment has already run.
                                switch (config.Manufacturer)
                                {
                                    case ("PAX"):
                                        responseModel = paxProcessing(response, orderPayment);
                                        break;
                                    default:
                                        throw new System.InvalidOperationException("Unsupported Manufacturer!");
                                }
                            }
                            else
                            {
                                throw new System.InvalidOperationException("Can Not Get Terminal!");
                            }

                            // The result is serialized before CheckPayment, which receives the
                            // record as filled in by paxProcessing.
                            string responseBody = SerializeData(responseModel);
                            ralnoTia.Common.PaymentFunction.CheckPayment(orderPayment);
                            // Clients are notified only for payments tied to an order.
                            if (paymentDetails.OrderId != 0)
                            {
                                NotifyClient(paymentDetails.OrderId, paymentDetails.TableId, OperatorID, 1);
                            }

                            myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.OK);
                            GZipResponse(responseBody, myRequest, myResponse);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Enum.ApiMethods.Method.POST.ToString());

        }
        private object paxProcessing(PaymentResponseModel myEntity, OrderPayments orderPayment)
        {

            // Only ResponseCode "1" is processed; any other code throws with the terminal's
            // message, which the route returns as a 400.
            if (myEntity.ResponseCode == "1")
            {

                // A failure while mapping the reply is only written to Debug, and saving continues
                // with whatever fields were set.
                try
                {
                    orderPayment.OrderId = myEntity.OrderId;
                    orderPayment.Station = myEntity.StationId;
                    orderPayment.Terminal = myEntity.TerminalId;
                    orderPayment.OperatorId = myEntity.OperatorId;
                    orderPayment.AuthCode = myEntity.ResponseData.AuthCode;
                    orderPayment.RefNum = myEntity.ResponseData.RefNum;
                    orderPayment.CardNum = myEntity.ResponseData.BogusAccountNum;
                    orderPayment.CardType = myEntity.ResponseData.CardType;
                    orderPayment.ApprovedAmount = myEntity.ResponseData.ApprovedAmount.commaAmount();
                    orderPayment.Signature = SavePath + myEntity.ResponseData.SigFileName;
                    orderPayment.CardTag = myEntity.ResponseData.ExtData;

                    //save tip to tips ,rest amount to paid
                    if (orderPayment.ApprovedAmount < orderPayment.Paid)
                    {
                        orderPayment.Paid = orderPayment.ApprovedAmount;
                    }
                    else if (orderPayment.ApprovedAmount < orderPayment.Paid+orderPayment.Tips)
                    {
                        orderPayment.Tips = orderPayment.ApprovedAmount - orderPayment.Paid;
                    }


                    // A positive ExtraBalance wins; otherwise RemainingBalance is used.
                    decimal? balance = 0;
                    if (myEntity.ResponseData.ExtraBalance.commaAmount() > 0)
                    {
                        balance = myEntity.ResponseData.ExtraBalance.commaAmount();
                    }
                    else
                    {
                        balance = myEntity.ResponseData.RemainingBalance.commaAmount();
                    }
                    orderPayment.Balance = balance.Value;
                }
                catch (System.Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }

                // A tip reported in the terminal's extra data replaces Tips. This runs after the
                // approved-amount adjustment, so the terminal's value wins.
                string cardTips = PaxHelper.findXMl("TipAmount", myEntity.ResponseData.ExtData);
                if (!String.IsNullOrEmpty(cardTips) && cardTips != "0")
                {
                    orderPayment.Tips = cardTips.commaAmount();
                }

                string cardHolder = PaxHelper.findXMl("PLNameOnCard", myEntity.ResponseData.ExtData);
                if (!String.IsNullOrEmpty(cardHolder) && cardHolder != "0")
                {
                    orderPayment.CardHolder = cardHolder;
                }

                
                // The insert and all order and split updates run inside one ORM transaction.
                ralnoTia.Common.MySqlORM.DB.Transaction(() =>
                {

                    OrderPayments detail = ralnoTia.Common.MySqlORM.DB.GetGuidRepository<OrderPayments>().Insert(orderPayment);
                    if (orderPayment.EBT == PaxEnums.EdcType.EBT_FOOD.ToString())
                    {
                        // EBT food payments add their AdjustFee to the order's running AdjustFee.
                        ralnoTia.Common.MySqlORM.DB.Update<Entity.Order.OrderLists>(myEntity.OrderId) //update order paidEBTfood
                        .Set(p => p.AdjustFee == p.AdjustFee + orderPayment.AdjustFee)
                        .ExecuteAffrows();
                    }

                    if (orderPayment.Tips > 0)
                    {
                        // Increments the order's Tips by this payment's tips rather than
                        // overwriting them.
                        ralnoTia.Common.MySqlORM.DB.Update<Entity.Order.OrderLists>(myEntity.OrderId)
                        .Set(p => p.Tips + orderPayment.Tips)
                        .ExecuteAffrows();
                    }


                    if (orderPayment.SplitId != 0)
                    {
                        // The sum includes the record just inserted in this transaction: with a
                        // split Amount of 50, an earlier 30 plus this 20 reaches 50 and marks the
                        // split Status 1.
                        var split = ralnoTia.Common.MySqlORM.DB.Select<OrderSplitLists>((uint)orderPayment.SplitId).ToOne();
                        decimal total = split.Amount;
                        decimal paid = ralnoTia.Common.MySqlORM.DB.Select<OrderPayments>().Where(o => o.OrderId == orderPayment.OrderId)
                            .Where(o => o.SplitId == orderPayment.SplitId).Sum(o => o.ApprovedAmount);

                        if (paid >= total)
                        {
                            ralnoTia.Common.MySqlORM.DB.Update<OrderSplitLists>().Set(o => o.Status == 1).Where(o => o.Id == orderPayment.SplitId).ExecuteAffrows();
                        }

                        // The split's tips are incremented whether or not the split was just
                        // marked paid.
                        ralnoTia.Common.MySqlORM.DB.Update<OrderSplitLists>().Where(s => s.Id == orderPayment.SplitId)
                            .Set(o => o.Tips + orderPayment.Tips)
                            .ExecuteAffrows();
                    }

                    // The saved record is attached to the response, which is what the route
                    // serializes and returns.
                    myEntity.ResponseModel = detail;
                });
                return myEntity;
            }
            else
            {
                throw new InvalidOperationException(myEntity.ResponseMessage);

            }
        }
    }
}
