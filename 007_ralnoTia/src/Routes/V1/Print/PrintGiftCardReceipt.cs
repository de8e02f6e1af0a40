/*
 * Prints a receipt for one gift-card history row on the calling station's receipt printer. The
 * JSON body's ReceiptID selects the GiftCardHistories row, and the StationID header selects the
 * station. That station's ReceiptPrinter id must match a cached printer of receipt type. Every
 * lookup finishes before the response, so bad input or a missing row returns 400 with the
 * exception text. The printing itself runs on a task that is not waited on, after the 200 may
 * already be sent.
 */
using System;
using Printer;
using SimpleHttp;
using System.Net;
using System.IO;
using System.Net.Sockets;
using ralnoTia.Common;
using ralnoTia.Enum;
using ralnoTia.GlobalCache;
using System.Printing;
using ralnoTia.Entity.Order;
using Newtonsoft.Json;
using ralnoTia.Entity.Setting;
using System.Threading.Tasks;
using ralnoTia.Entity.Common;
using ralnoTia.PrintTemplate;
using ralnoTia.Models;
using System.Linq;
using ralnoTia.BLL;
using Newtonsoft.Json.Linq;

namespace ralnoTia.Routes.V1.Print
{
    public class PrintGiftCardReceipt : BaseRoute
    {
        private string route;
        public PrintGiftCardReceipt()
        {
            this.route = GetRoutePath(this);
            Route.Add(this.route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream receiveStream = myRequest.InputStream)
                    {
                        using (StreamReader readStream = new StreamReader(receiveStream, myRequest.ContentEncoding))
                        {
                            string jsonParams = readStream.ReadToEnd();
                            JObject myParams = JsonConvert.DeserializeObject<JObject>(jsonParams);
                            // A body without ReceiptID makes GetValue return null, so ToString
                            // throws; a non-numeric or negative value makes uint.Parse throw. Both
                            // cases end in 400.
                            uint receiptID = uint.Parse(myParams.GetValue("ReceiptID").ToString());
                            string stationID = myRequest.Headers.Get("StationID");
                            if (stationID == null)
                            {
                                throw new InvalidOperationException("No Station Selected!");
                            }
                            ralnoTia.Entity.Setting.SettingStationLists myStation = MySqlORM.DB.Select<ralnoTia.Entity.Setting.SettingStationLists>()
                               .Where(s => s.Id == uint.Parse(stationID))
                               .ToOne();
                            if (myStation == null)
                            {
                                throw new InvalidOperationException("No Station!");
                            }
                            // Loading the receipt here, before the task starts, lets a missing id
                            // surface as a 400 "NO Data!" rather than as a failure inside the
                            // print task that nobody observes.
                            GiftCardHistories receipt = MySqlORM.DB.Select<GiftCardHistories>()
                                .Where(g => g.Id == receiptID)
                                .ToOne();
                            if (receipt == null) throw new InvalidOperationException("NO Data!");
                            SettingPrinterLists receiptPrinter = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == Convert.ToInt32(PrinterType.ReceiptPrinter));
                            if (receiptPrinter != null)
                            {
                                // Nothing waits on this task: its failures never reach the catch
                                // below, and the 200 does not wait for printing.
                                Task.Run(() =>
                                {
                                    LocalPrintServer printServer = new LocalPrintServer();
                                    PrintQueueCollection printQueues = printServer.GetPrintQueues(new[] {
                                        EnumeratedPrintQueueTypes.Local,
                                        EnumeratedPrintQueueTypes.Connections });
                                    foreach (PrintQueue pq in printQueues)
                                    {
                                        // The comparison is exact against the trimmed configured
                                        // name; if no local or connected queue matches, nothing
                                        // prints and the response is still 200.
                                        if(pq.Name == receiptPrinter.PrinterName.Trim())
                                        {
                                            // The template instance is not kept, so any print work
                                            // is done by its constructor from the receipt and
                                            // printer settings.
                                            new GiftCardReceiptTemplate(receipt, receiptPrinter);
                                        } 
                                    }
                                });
                            }
                            else
                            {
                                throw new InvalidOperationException("No Printer!");
                            }
                        


                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK).AsText("", "text/html");
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());
        }
    }
}
