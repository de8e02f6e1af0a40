/*
 * Prints a tips report for one operator over a date and time window on the calling station's
 * receipt printer, through a GET route whose filters come from the query string. The handler
 * parses the payment methods, operator and window, checks the StationID header and finds the
 * station's type 1 receipt printer. It then loads the matching payments with their orders and
 * reads the operator's name. Building the TipsPrintTemplate runs on a task that is not awaited, so
 * the OK response does not wait for printing. Any parse or lookup failure is returned as a 400
 * with the exception message.
 */
using FreeSql;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Printing;
using System.Threading.Tasks;
using SimpleHttp;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.User;
using ralnoTia.Enum;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using ralnoTia.PrintTemplate;

namespace ralnoTia.Routes.V1.Print
{
    public class PrintTipsReport : BaseRoute
    {
        private string route;
        public PrintTipsReport()
        {
            route = GetRoutePath(this);
            
            SimpleHttp.Route.Add($"{route}/filter?{{query}}",(myRequest, myResponse, data) => 
            {
                try
                {
                    string stationID = null;
                    NameValueCollection dict = myRequest.QueryString;

                    // Without payment_methods the array stays empty, so the Contains filter below
                    // matches no payment and the report has no rows.
                    short[] paymentMethod = {};
                    if (dict["payment_methods"] != null)
                    {
                        // Example: "1, 3 " is trimmed to "1, 3", split into "1" and " 3", trimmed
                        // again and parsed to {1, 3}; an empty entry, as in "1,,3", makes
                        // short.Parse throw.
                        paymentMethod = dict["payment_methods"].ToString().Trim().Split(',').Select(k => k.Trim()).ToArray().Select(n => short.Parse(n)).ToArray();
                    }
                    // A missing operator, start_date, end_date, start_time or end_time leaves the
                    // value null, so Trim throws and the request gets a 400.
                    int operatorId = int.Parse(dict["operator"].Trim());
                    DateTime startDate = DateTime.Parse(dict["start_date"].Trim());
                    DateTime endDate = DateTime.Parse(dict["end_date"].Trim());
                    TimeSpan startTime = TimeSpan.Parse(dict["start_time"].Trim());
                    TimeSpan endTime = TimeSpan.Parse(dict["end_time"].Trim());

                    SettingStationLists myStation = null;
                    stationID = myRequest.Headers.Get("StationID");
                    if (stationID == null)
                    {
                        throw new InvalidOperationException("No Station Selected!");
                    }
                    myStation = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();
                    if (myStation == null)
                    {
                        throw new InvalidOperationException("No Station!");
                    }
                    SettingPrinterLists receiptPrinter = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == 1);
                    if (receiptPrinter != null)
                    {
                        // The window is inclusive at both ends and is built by adding each time to
                        // its date, e.g. start_time 08:00 and end_time 17:30 cover 08:00 on the
                        // start date through 17:30 on the end date.
                        List<OrderPayments> tipsList = MySqlORM.DB.Select<OrderPayments>()
                            .Where(p => paymentMethod.Contains(p.PaymentMethod))
                            .Where(p => p.OperatorId == operatorId)
                            .Where(p => p.CreatedAt >= startDate.Add(startTime) && p.CreatedAt <= endDate.Add(endTime))
                            .Include(p => p.Order)
                            .ToList();
                        // Only the operator's name is read, for the report header; it is null
                        // if no user has that id.
                        string operators = MySqlORM.DB.Select<UserList>().Where(p => p.Id == operatorId).ToOne(p => p.Name);

                        Task.Run(() =>
                        {
                            LocalPrintServer printServer = new LocalPrintServer();
                            PrintQueueCollection printQueuesOnLocalServer = printServer.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });
                            foreach (PrintQueue printer in printQueuesOnLocalServer)
                            {
                                // Unlike PrintRefund, the queue name and the configured name are
                                // compared case-insensitively.
                                if (printer.Name.ToLower() == receiptPrinter.PrinterName.Trim().ToLower())
                                {
                                    TipsPrintTemplate tipsPrintTemplate = new TipsPrintTemplate(tipsList, receiptPrinter, operators);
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
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
        }
    }
}
