/*
 * Prints a batch report, for the id in the URL, on the calling station's receipt printer. The
 * station comes from the StationID header, and its ReceiptPrinter id must match a cached printer
 * of receipt-printer type. Unlike the routes that scan print queues, the report call runs on the
 * request thread. The 200 is therefore sent only after BPrintBatch.PrintBatchReport returns, and
 * any exception it throws becomes a 400.
 */
using System;
using SimpleHttp;
using System.Net;
using System.Net.Sockets;
using ralnoTia.Common;
using ralnoTia.Enum;
using ralnoTia.GlobalCache;
using ralnoTia.Entity.Order;
using Newtonsoft.Json;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.Common;
using ralnoTia.Models;
using ralnoTia.BLL;

namespace ralnoTia.Routes.V1.Print
{
    public class PrintBatch : BaseRoute
    {
        private string route;
        public PrintBatch()
        {
            this.route = GetRoutePath(this);
            Route.Add(this.route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    string stationID = myRequest.Headers.Get("StationID");
                    SettingStationLists myStation = null;
                    if (stationID == null)
                    {
                        throw new InvalidOperationException("No Station Selected!");
                    }
                    // A non-numeric StationID makes uint.Parse throw FormatException, which is
                    // answered as 400 with that message.
                    myStation = MySqlORM.DB.Select<SettingStationLists>()
                   .Where(s => s.Id == uint.Parse(stationID))
                   .ToOne();
                    if (myStation == null)
                    {
                        throw new InvalidOperationException("No Station!");
                    }

                    SettingPrinterLists printerProfiles = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == Convert.ToInt32(PrinterType.ReceiptPrinter));
                    if (printerProfiles != null)
                    {
                        // The id is passed on unparsed, as the raw path segment string.
                        BPrintBatch.PrintBatchReport(data["id"], printerProfiles);
                    }
                    else
                    {
                        throw new InvalidOperationException("No Printer!");
                    }
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK).AsText("", "text/html");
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
