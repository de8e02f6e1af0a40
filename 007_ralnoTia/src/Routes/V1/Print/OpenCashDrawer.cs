/*
 * Opens the cash drawer linked to the calling station through a POST route. The StationID header
 * selects a station row. That station's CashDrawer id selects a drawer row, and the drawer's
 * Printer id must match a cached printer of receipt-printer type. Only when that whole chain
 * resolves does the handler start a second, unawaited task. That task scans local and connected
 * print queues for the printer's trimmed name and tells PrinterCore to open the drawer on each
 * match.
 */
using System;
using Printer;
using SimpleHttp;
using System.Net;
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
using System.Web;

namespace ralnoTia.Routes.V1.Print
{
    public class OpenCashDrawer : BaseRoute
    {
        private string route;
        public OpenCashDrawer()
        {
            // The route path comes from the base class's GetRoutePath for this instance, and the
            // handler below is registered for POST only.
            this.route = GetRoutePath(this);
            Route.Add(this.route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // All lookups run on a background task that is waited on, so their exceptions
                    // reach the catch below and the caller gets 400 when there is no station,
                    // drawer or printer.
                    Task.Run(() =>
                    {
                        string stationID = myRequest.Headers.Get("StationID");
                        if (stationID == null)
                        {
                            throw new InvalidOperationException("No Station Selected!");
                        }
                        // uint.Parse runs inside the filter, so a non-numeric header such as "abc"
                        // raises FormatException, which ends in 400 with that message.
                        ralnoTia.Entity.Setting.SettingStationLists myStation = MySqlORM.DB.Select<ralnoTia.Entity.Setting.SettingStationLists>()
                           .Where(s => s.Id == uint.Parse(stationID))
                           .ToOne();
                        if (myStation == null)
                        {
                            throw new InvalidOperationException("No Station!");
                        }
                        SettingCashDrawerLists myDrawer = MySqlORM.DB.Select<SettingCashDrawerLists>()
                        .Where(d => d.Id == myStation.CashDrawer)
                        .ToOne();
                        // The printer must carry the drawer's Printer id and also be of
                        // receipt-printer type; a printer matching on id alone is not taken.
                        SettingPrinterLists cashDrawer = SettingListCache.SettingPrinterLists.Find(p => p.Id == myDrawer.Printer && p.Type == Convert.ToInt32(PrinterType.ReceiptPrinter));
                        if (cashDrawer != null)
                        {
                            // This inner task is not waited on, so a queue that is absent or fails
                            // to open the drawer does not change the 200 response.
                            Task.Run(() =>
                            {
                                LocalPrintServer printServer = new LocalPrintServer();
                                PrintQueueCollection printQueues = printServer.GetPrintQueues(new[] {
                                    EnumeratedPrintQueueTypes.Local,
                                    EnumeratedPrintQueueTypes.Connections });
                                foreach (PrintQueue pq in printQueues)
                                {
                                    // Only the configured name is trimmed and the comparison is
                                    // exact, so any other difference in the queue name means no
                                    // match and no drawer command.
                                    if(pq.Name == cashDrawer.PrinterName.Trim())
                                    {
                                        PrinterCore printer = new PrinterCore(pq.Name, 0, 0);
                                        printer.OpenDrawer();
                                    } 
                                }
                            });
                        }
                        else
                        {
                            throw new InvalidOperationException("No CashDrawer!");
                        }
                    }).GetAwaiter().GetResult();

                    // Responds once the lookups are done, before any drawer command is sent.
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK).AsText("", "text/html");
                }
                catch (Exception e)
                {
                    // The message of whichever exception stopped the lookups, including a parse
                    // failure, becomes the body passed to GZipResponse.
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());
        }
    }
}
