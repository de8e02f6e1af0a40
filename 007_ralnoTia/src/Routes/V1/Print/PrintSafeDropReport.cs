/*
 * Prints a safe-drop receipt for one stored cash-history record on the calling station's receipt
 * printer. The POST body is read for the record Id and an optional operator id, and the StationID
 * header selects the station. That station's printer is looked up among the receipt-type printers
 * in SettingListCache and matched by name against local and connected Windows print queues.
 * CashSafeDropTemplate receives the record, the printer entry and the operator's name from
 * OperatorCache. The reply is 200 with an empty body, or 400 with the message when an exception
 * escapes the print step.
 */
using System;
using System.IO;
using System.Net;
using System.Printing;
using Newtonsoft.Json;
using SimpleHttp;
using ralnoTia.Models.Report;
using ralnoTia.Common;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.User;
using ralnoTia.Enum;
using ralnoTia.GlobalCache;
using ralnoTia.PrintTemplate;

namespace ralnoTia.Routes.V1.Print
{
    public class PrintSafeDropReport : BaseRoute
    {
        private readonly string route;
        public PrintSafeDropReport()
        {
            route = GetRoutePath(this);
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream receiveStream = myRequest.InputStream)
                    {
                        using (StreamReader readStream = new StreamReader(receiveStream, myRequest.ContentEncoding))
                        {
                            string documentContents = readStream.ReadToEnd();
                            // Safe-drop requests use the same body shape as cash payouts.
                            var myDatas = JsonConvert.DeserializeObject<CashPayoutModel>(documentContents);
                            
                            // If no row has the given Id, cash is null, and that null is what
                            // reaches the template.
                            var cash = MySqlORM.DB.Select<SettingCashHistory>().Where(ul => ul.Id == myDatas.Id).ToOne();
                            
                            var stationID = myRequest.Headers.Get("StationID");

                            SettingStationLists myStation = null;
                            if (stationID == null) return;

                            // uint.Parse throws on a non-numeric header, which the outer catch
                            // turns into 400.
                            myStation = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();
                            if (myStation == null)
                            {
                                return;
                            }
                            
                            uint operatorId = 0;
                            string operators = null;

                            // A missing or empty OperatorId keeps operatorId at 0 and skips the
                            // name lookup, so operators stays null.
                            if (!string.IsNullOrEmpty(myDatas.OperatorId))
                            {
                                operatorId = uint.Parse(myDatas.OperatorId);
                            }
                            
                            var server = new LocalPrintServer();
                            var queues = server.GetPrintQueues(new[]
                            {
                                EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections
                            });

                            if (operatorId != 0)
                            {
                                // An id that is not in OperatorCache also leaves operators null.
                                if (OperatorCache.Operator.Find(p => p.Id==operatorId) != null)
                                {
                                    operators = OperatorCache.Operator.Find(p => p.Id==operatorId)?.Name;
                                }
                            }

                            try
                            {
                                // Exceptions from this lookup or from building the template are
                                // caught just below, so they still end in the 200 reply.
                                var receiptPrinter = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == (int)PrinterType.Receipt);

                                if (receiptPrinter != null)
                                {
                                    foreach (var PrinterName in queues)
                                    {
                                        // Only the configured name is trimmed, and both sides are
                                        // lowercased. Every matching queue yields one template.
                                        if (PrinterName.Name.ToLower() == receiptPrinter.PrinterName.ToLower().Trim())
                                        {
                                            // The instance is discarded at once, so the template
                                            // does its work while being constructed.
                                            CashSafeDropTemplate printTemplate = new CashSafeDropTemplate(cash, receiptPrinter, operators);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                            
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            myResponse.AsText("", "text/html");
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());
        }

    }
}
