/*
 * Handles one POST that checks a payment terminal stored in settings. It looks up the terminal by
 * the Id in the JSON body and builds a TerminalPayment from the stored IP, port, communication
 * type, timeout, manufacturer and model. It then returns the terminal's info as JSON. Unless the
 * mid app setting is "-1", it also compares the MID the terminal reports with the decrypted MID
 * saved for that terminal. A missing header, a lookup miss, a terminal error or a mismatch all
 * surface as 400 with the exception message.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using ralnoTia.Common;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum;
using SimpleHttp;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using ralnoTia.Routes;
using Payment.Models;
using Payment;

namespace ralnoTia.Routes.V1.Setting
{
    public class TerminalTester : BaseRoute
    {
        private readonly string route;

        public TerminalTester()
        {
            route        = GetRoutePath(this);
            Route.Add(route, (HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data) =>
            {
                try
                {
                    using (Stream stream = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(stream, myRequest.ContentEncoding))
                        {
                            var requestParam = reader.ReadToEnd();
                            // Only the Id of the posted terminal is used. Connection details come
                            // from the database row, so edits in the body that have not been saved
                            // are not tested.
                            SettingTerminalLists _terminalInfo = JsonConvert.DeserializeObject<SettingTerminalLists>(requestParam);
                            var   stationID    = myRequest.Headers.Get("StationID");
                            SettingTerminalLists terminalInfo = null;
                            SettingStationLists stationInfo = null;
                            // A request without a StationID header stops here and is answered with
                            // 400 and this message.
                            if (stationID == null)
                            {
                                throw new InvalidOperationException("No Station Selected!");
                            }

                            stationInfo = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();
                            terminalInfo =  MySqlORM.DB.Select<SettingTerminalLists>().Where(t => t.Id == _terminalInfo.Id).ToOne();
                            // ToOne gives null when no stored terminal has the posted Id, and that
                            // is reported as 400.
                            if (terminalInfo == null)
                            {
                                throw new InvalidOperationException("No Terminal Selected!");
                            }

                            PaymentModel payIniInf = new PaymentModel();
                            payIniInf.config = new TerminalConfigModel { Ip = terminalInfo.Ip, Port = terminalInfo.Port, CommunicationType = terminalInfo.CommunicationType, TimeOut = terminalInfo.TimeOut};
                            payIniInf.ECRRefNum = "1";
                            TerminalPayment payment = new TerminalPayment(payIniInf, terminalInfo.Manufacturer, terminalInfo.Model);
                            // Terminal info is fetched before the MID check, so a failed check
                            // discards an info result that was already obtained.
                            var TerminalInfo = payment.getTerminal("payment").GetTerminalInfo();
                            
                            // A missing mid key reads as null, which differs from "-1", so the
                            // check still runs; only the exact value "-1" skips it.
                            if (ConfigurationManager.AppSettings["mid"] != "-1")
                            {
                                // The reported MID is split on '-' into a flag and a value. For
                                // "1-ABC" the parts are "1" and "ABC", and "ABC" must equal the
                                // decrypted stored MID. Flag "0" raises the information error, and
                                // any other flag passes unchecked. Flag "1" without a dash throws
                                // at _v[1], which also ends as 400.
                                string[] _v = ((string)Convert.ToString(payment.getTerminal("payment").GetTerminalMID())).Split('-');
                                if (_v[0] == "1")
                                {
                                    if (_v[1] != Encrypt.StringDecrypt(terminalInfo.MID))
                                    {
                                        throw new InvalidOperationException("MID ERROR!");
                                    }
                                }
                                else if (_v[0] == "0")
                                {
                                    throw new InvalidOperationException("Can Not Get Terminal Infomation");
                                }
                            }
                            // Only the terminal info object is serialized. The MID result affects
                            // just whether the request fails.
                            string result = SerializeData(TerminalInfo);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            this.GZipResponse(result, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    this.GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());
        }
    }

}
