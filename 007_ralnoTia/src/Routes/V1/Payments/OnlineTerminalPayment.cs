/*
 * Registers two HTTP routes on the path derived from this class. The GET route finds the station
 * named by the StationID header and its linked terminal, reads the device info, and can check the
 * terminal's MID against the stored one. The POST route on route/{station} reads an order payment
 * from the JSON body, builds a sale request from the station's terminal profile, runs it on the
 * terminal, and passes PAX results to paxProcessing, which saves the approved payment and updates
 * the order. Both routes answer OK with serialized JSON, or BadRequest with the exception message,
 * through GZipResponse with CORS headers.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using SimpleHttp;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Enum;
using System.Configuration;
using Newtonsoft.Json;
using Payment;
using Payment.Enum.Pax;
using ralnoTia.Entity.Setting;
using FreeSql;
using System.Diagnostics;
using Payment.Common.Pax;
using Payment.Models;
using System.Data;

namespace ralnoTia.Routes.V1.Payments
{
    /// <summary>
    /// Make Online Payment Route
    /// </summary>
    public class OnlineTerminalPayment : BasePayment
    {

        /// <summary>
        /// Set once in the constructor; the GET route uses it as is and the POST route appends
        /// /{station}.
        /// </summary>
        private string route;

        /// <summary>
        /// Computed once when the instance is created, so every signature this instance saves goes
        /// under the yyyyMMdd folder of that moment. paxProcessing also stores this relative prefix
        /// in the payment's Signature.
        /// </summary>
        private string SavePath = $"signature\\{ System.DateTime.Now.ToString("yyyyMMdd")}\\";

        public OnlineTerminalPayment()
        {

            route = GetRoutePath(this);

            //Querry the terminal deviceinfo
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {

                    // A missing header fails below; a value that is not an unsigned number makes
                    // uint.Parse throw, and both end as BadRequest.
                    string stationID = myRequest.Headers.Get("StationID");
                    SettingTerminalLists myTerminal = null;
                    SettingStationLists myStation = null;

                    if (stationID == null)
                        throw new InvalidOperationException("No Station Selected!");

                    myStation = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();


                    // The station's Terminal column holds the Id of its terminal row.
                    myTerminal = MySqlORM.DB.Select<SettingTerminalLists>().Where(t => t.Id == myStation.Terminal).ToOne();

                    if (myTerminal == null)
                        throw new InvalidOperationException("No Terminal Selected!");

                    PaymentModel paras = new PaymentModel();
                    TerminalConfigModel config = new TerminalConfigModel();
                    config.Ip = myTerminal.Ip;
                    config.Port = myTerminal.Port;
                    config.CommunicationType = myTerminal.CommunicationType;
                    config.TimeOut = myTerminal.TimeOut;
                    paras.config = config;
                    paras.ECRRefNum = "1";

                    // The manufacturer and model choose the driver. getTerminal returns a dynamic
                    // object, so GetTerminalInfo and GetTerminalMID are resolved only at run time.
                    Payment.TerminalPayment myPayment = new Payment.TerminalPayment(paras, myTerminal.Manufacturer, myTerminal.Model);


                    dynamic terminal = myPayment.getTerminal("payment");

                    dynamic myResult = terminal.GetTerminalInfo();

                    // The MID check is skipped when the "mid" app setting is "-1". Otherwise the
                    // terminal answers "flag-value". Flag "1" compares the value with the
                    // decrypted stored MID, so "1-12345" must match 12345. Flag "0" fails, and any
                    // other flag passes. An answer with no '-' makes midParts[1] throw, which also
                    // ends as BadRequest.
                    if (ConfigurationManager.AppSettings["mid"] != "-1")
                    {
                        string terminalMID = Convert.ToString(terminal.GetTerminalMID());
                        string[] midParts = terminalMID.Split('-');

                        if (midParts[0] == "1")
                        {
                            if (midParts[1] != Encrypt.StringDecrypt(myTerminal.MID))
                                throw new InvalidOperationException("MID ERROR!");
                        }
                        else if (midParts[0] == "0")
                        {
                            throw new InvalidOperationException("Can Not Get Terminal Infomation");
                        }
                    }

                    string jsonString;
                    // The info is serialized only after the MID check, so a failed check returns
                    // the error instead of device data.
                    jsonString = SerializeData(myResult);



                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(jsonString, myRequest, myResponse);

                }
                catch (Exception err)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(err.Message, myRequest, myResponse);
                }

            }, ApiMethods.Method.GET.ToString());

            //Total terminal payment route
            Route.Add($"{route}/{{station}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // The body is read whole with the request's own encoding before it is
                    // deserialized.
                    using (Stream whereFrom = myRequest.InputStream)
                    {
                        using (StreamReader sr = new StreamReader(whereFrom, myRequest.ContentEncoding))
                        {
                            string html = sr.ReadToEnd();
                            // An empty body gives null here, and the first property read then
                            // throws into the BadRequest path.
                            OnlineOrderPayments onlineOrderPayments = JsonConvert.DeserializeObject<OnlineOrderPayments>(html);

                            PaymentModel paras = new PaymentModel();
                            TerminalConfigModel config = new TerminalConfigModel();

                            string myAuthorization = myRequest.Headers.Get("Authorization");
                            // uid is later parsed as an unsigned number for the operator on both
                            // the payment record and the response entity.
                            string uid = JWT_Token.GetToken(myAuthorization);

                            // The station comes from the URL segment, while the StationID header
                            // must also be present and numeric below.
                            string stationID = data["station"];
                            SettingStationLists myStationProfile = null;
                            SettingTerminalLists myTerminalProfile = null;

                            if (stationID == null)
                                throw new InvalidOperationException("No Station Selected!");

                            myStationProfile = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();


                            myTerminalProfile = MySqlORM.DB.Select<SettingTerminalLists>().Where(t => t.Id == myStationProfile.Terminal).ToOne();

                            // Manufacturer is required because it chooses the payment driver and
                            // the switch that handles the result.
                            if (myTerminalProfile.Manufacturer == null || myTerminalProfile.Manufacturer == string.Empty)
                                throw new InvalidOperationException("No Manufacturer Selected!");

                            // Only the listed request fields are copied. Terminal, card and auth
                            // fields are filled by paxProcessing from the terminal's response.
                            OnlineOrderPayments myOrderPayment = new OnlineOrderPayments();
                            myOrderPayment.Type = onlineOrderPayments.Type;
                            myOrderPayment.OrderId = onlineOrderPayments.OrderId;
                            myOrderPayment.Station = int.Parse(myRequest.Headers.Get("StationID"));
                            myOrderPayment.PaymentMethod = onlineOrderPayments.PaymentMethod;
                            myOrderPayment.Tax = onlineOrderPayments.Tax;
                            // Tips arrive in currency units and are stored as they arrive. The tip
                            // sent to the terminal below is scaled by 100, so 2.50 becomes 250, and
                            // the "F0" format sends it as a whole number with no decimals.
                            myOrderPayment.Tips = onlineOrderPayments.Tips;
                            myOrderPayment.Cdp = onlineOrderPayments.Cdp;
                            myOrderPayment.DeliveryFee = onlineOrderPayments.DeliveryFee;
                            myOrderPayment.ServiceFee = onlineOrderPayments.ServiceFee;
                            myOrderPayment.Discount = onlineOrderPayments.Discount;
                            myOrderPayment.DiscountTag = onlineOrderPayments.DiscountTag;
                            myOrderPayment.Total = onlineOrderPayments.Total;
                            myOrderPayment.OperatorId = uint.Parse(uid);
                            myOrderPayment.Paid = onlineOrderPayments.Paid;
                            myOrderPayment.Change = onlineOrderPayments.Change;
                            // Replaces the header value with the URL station. paxProcessing later
                            // sets Station again from myEntity.StationId, which is read from the
                            // header, so the header value is the one stored.
                            myOrderPayment.Station = int.Parse(stationID);
                            myOrderPayment.SplitId = onlineOrderPayments.SplitId;
                            myOrderPayment.ExtralType = onlineOrderPayments.ExtralType;

                            config.Ip = myTerminalProfile.Ip;
                            config.Port = myTerminalProfile.Port;
                            // Uppercased here, though the GET route passes it unchanged.
                            config.CommunicationType = myTerminalProfile.CommunicationType.ToUpper();
                            config.TimeOut = myTerminalProfile.TimeOut;
                            config.Manufacturer = myTerminalProfile.Manufacturer;


                            // When signature capture is on, XML tags in ExtData ask the terminal
                            // for a signature. The dated folder under the application base
                            // directory is created first and handed to the driver as the place to
                            // save it.
                            if (myTerminalProfile.PinpadSignature == 1)
                            {
                                config.PinpadSignature = myTerminalProfile.PinpadSignature;

                                paras.ExtData += "<SignatureCapture>1</SignatureCapture><GetSign>1</GetSign>";

                                string mySigSavePath = AppDomain.CurrentDomain.BaseDirectory + "\\" + SavePath;

                                HelperFunctions.CheckDir(mySigSavePath);

                                paras.SigSavePath = mySigSavePath;
                            }

                            // The pinpad tip prompt is requested only when the profile enables it
                            // and the payment Type is 1.
                            if (myTerminalProfile.PinpadTipAdjustment == 1 && myOrderPayment.Type == 1)
                            {
                                config.PinpadTipAdjustment = myTerminalProfile.PinpadTipAdjustment;

                                paras.ExtData += "<TipRequest>1</TipRequest>";
                            }

                            paras.config = config;
                            // The charged amount is Paid, not Total, sent as the decimal's default
                            // string.
                            paras.Amount = myOrderPayment.Paid.ToString();
                            paras.TipAmt = (myOrderPayment.Tips * 100).ToString("F0");
                            // Enum names become terminal strings by turning underscores into
                            // spaces.
                            paras.EdcType = PaxEnums.EdcType.ALL.ToString("G").Replace('_', ' ');
                            paras.TransType = PaxEnums.TransType.SALE.ToString("G").Replace('_', ' ');
                            paras.ECRRefNum = "1";


                            // The model is passed empty here, unlike the GET route, so only the
                            // manufacturer chooses the driver.
                            Payment.TerminalPayment myPayment = new Payment.TerminalPayment(paras, config.Manufacturer, "");

                            dynamic terminal = myPayment.getTerminal("payment");

                            PaymentResponseModel myEntity = new PaymentResponseModel();
                            object myConsoleResults = null;

                            if (terminal != null)
                            {
                                // These ids are stamped on the result so that paxProcessing can
                                // copy them into the stored payment.
                                myEntity = terminal.MakePayment();

                                myEntity.OrderId = myOrderPayment.OrderId;
                                myEntity.StationId = int.Parse(myRequest.Headers.Get("StationID"));
                                myEntity.TerminalId = myTerminalProfile.Id;

                                myEntity.OperatorId = uint.Parse(uid);


                                // Only "PAX" results are processed and stored. Any other
                                // manufacturer, or a null terminal, answers BadRequest.
                                switch (config.Manufacturer)
                                {

                                    case "PAX":
                                        myConsoleResults = paxProcessing(myEntity, myOrderPayment);
                                        break;
                                    default:
                                        throw new InvalidOperationException("Unsupported Manufacturer!");
                                }
                            }
                            else
                            {
                                throw new InvalidOperationException("Can Not Get Terminal!");
                            }

                            string jsonString;

                            // For PAX this is the response entity, with ResponseModel holding the
                            // inserted payment row.
                            jsonString = SerializeData(myConsoleResults);

                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(jsonString, myRequest, myResponse);

                        }
                    }
                }
                catch (Exception err)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(err.Message, myRequest, myResponse);
                }

            }, ApiMethods.Method.POST.ToString());
        }

        private object paxProcessing(PaymentResponseModel myEntity, OnlineOrderPayments orderpayment)
        {
            // Only ResponseCode "1" is stored. Any other code throws with the terminal's message,
            // and the route answers BadRequest.
            if (myEntity.ResponseCode == "1")
            {
                string tiptag;
                // A failure while copying is only written to the debug output, so the payment is
                // still saved with whatever fields were set before it.
                try
                {
                    orderpayment.OrderId = myEntity.OrderId;
                    orderpayment.Station = myEntity.StationId;
                    orderpayment.Terminal = myEntity.TerminalId;
                    orderpayment.OperatorId = myEntity.OperatorId;
                    orderpayment.PaymentMethod = 1;

                    orderpayment.AuthCode = myEntity.ResponseData.AuthCode;
                    orderpayment.RefNum = myEntity.ResponseData.RefNum;
                    orderpayment.CardNum = myEntity.ResponseData.BogusAccountNum;
                    orderpayment.CardType = myEntity.ResponseData.CardType;
                    orderpayment.ApprovedAmount = PaxHelper.commaAmount(myEntity.ResponseData.ApprovedAmount);
                    // A relative path made from the folder prefix of this instance and the file
                    // name the terminal reports.
                    orderpayment.Signature = SavePath + myEntity.ResponseData.SigFileName;
                    orderpayment.CardTag = myEntity.ResponseData.ExtData;

                 
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.Message);

                }

                // The terminal's ExtData may carry the tip the customer entered on the pinpad.
                // When present and not "0", it overrides the request tip. An empty tag or "0"
                // keeps that value.
                tiptag = PaxHelper.findXMl("TipAmount", myEntity.ResponseData.ExtData);
                if (!string.IsNullOrEmpty(tiptag))
                {
                    if (tiptag != "0")
                    {
                        orderpayment.Tips = PaxHelper.commaAmount(tiptag);
                    }
                }

                // Done in one transaction. The insert comes first because the payment's Id is read
                // afterwards for the order's Payid. If any step fails, the exception reaches the
                // route, which answers BadRequest.
                MySqlORM.DB.Transaction(() =>
                {
                    OnlineOrderPayments mySql = MySqlORM.DB.GetGuidRepository<OnlineOrderPayments>().Insert(orderpayment);

                  
                    // Adds this payment's tip, either the request tip or the pinpad tip, to the
                    // order's stored Tips instead of replacing it.
                    MySqlORM.DB.Update<OnlineOrders>((myEntity.OrderId)).Set(p => p.Tips + orderpayment.Tips).ExecuteAffrows();

                    MySqlORM.DB.Update<OnlineOrders>()
                   .Set(o => o.Payid, orderpayment.Id.ToString())
                   .Where(o => o.Id == orderpayment.OrderId).ExecuteAffrows();

                     // The inserted row is attached so that the client receives the saved payment
                     // along with the terminal result.
                     myEntity.ResponseModel = mySql;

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
