/*
 * Prints a driver report on the calling station's receipt printer from a POST body naming drivers,
 * payment methods, a date span and optionally a station. The span is reshaped around the station's
 * DayStart and DayEnd settings. Orders with Status 1, UpdatedAt in that span, a listed Driver and
 * a listed PaymentMethod are loaded through a FreeSql dynamic filter, optionally narrowed to one
 * StationId. The order list goes to DriverReportPrintTemplate on a background task for each
 * matching print queue. The caller gets 200 with SerializeData("") or 400 with the exception
 * message.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Printing;
using System.Threading.Tasks;
using System.Web;
using FreeSql;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using ralnoTia.Models.Report;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using ralnoTia.PrintTemplate;

namespace ralnoTia.Routes.V1.Print
{
    public class PrintDriverReport : BaseRoute
    {
        string route;

        public PrintDriverReport()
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
                            var reportDriverModel = JsonConvert.DeserializeObject<ReportDriverModel>(documentContents);

                            var stationID = myRequest.Headers.Get("StationID");
                            if (stationID == null)
                            {
                                throw new InvalidOperationException("No Station Selected!");
                            }

                            SettingStationLists myStation = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();
                            if (myStation == null)
                            {
                                throw new InvalidOperationException("No Station!");
                            }

                            // PaymentMethod and OperatorId are ";"-separated lists, so "1;3"
                            // becomes [1, 3]. An empty or non-numeric entry makes Parse throw and
                            // returns 400. The operator ids are matched against each order's
                            // Driver field.
                            var paymentMethod = reportDriverModel.PaymentMethod.Split(';').Select(n => short.Parse(n)).ToArray();
                            var operators = reportDriverModel.OperatorId.Split(';').Select(n => ulong.Parse(n)).ToList();
                            
                            // Dates arrive as "day" or "day time", and splitting on spaces
                            // separates the two parts.
                            var start1 = reportDriverModel.StartDate.Split(' ');
                            var end1 = reportDriverModel.EndDate.Split(' ');
                            
                            DateTime startDate;
                            DateTime endDate;
                            TimeSpan startTime;
                            TimeSpan endTime;
                            bool isSearchTime = true;
                            
                            // The start value decides the branch. When it carries a time, the end
                            // value must carry one too, or end1[1] throws and the reply is 400.
                            if (start1.Length>1)
                            {
                                startTime = TimeSpan.Parse(start1[1]);
                                endTime = TimeSpan.Parse(end1[1]);
                                
                                // The given start time is ignored for startDate: the range always
                                // opens at the station's DayStart on the start day.
                                startDate = DateTime.Parse(start1[0]+" "+ TimeSpan.Parse(myStation.DayStart).ToString());

                                endDate = DateTime.Parse(end1[0]);

                                // When DayStart is later than the requested end time, the end day
                                // moves forward by one.
                                if (TimeSpan.Parse(myStation.DayStart) > endTime)
                                {
                                    endDate = endDate.AddDays(1);
                                }
                                
                                // A start time of exactly midnight sets the end to the end day
                                // plus DayEnd, dropping any added day. Any other start time closes
                                // the range at DayStart on the possibly advanced end day. With
                                // DayStart 06:00, start "D 08:00" and end "E 03:00" give D 06:00
                                // to (E+1) 06:00. Start "D 00:00:00" and end "E 00:00:00" give D
                                // 06:00 to E at DayEnd.
                                if (TimeSpan.Parse(start1[1]) == TimeSpan.Parse("00:00:00"))
                                {
                                    endDate = DateTime.Parse(end1[0]+" "+ TimeSpan.Parse(myStation.DayEnd));
                                }
                                else
                                {
                                    endDate = endDate.Date + TimeSpan.Parse(myStation.DayStart);
                                }
                            }
                            else
                            {
                                // Without times, the range runs from the start day at DayStart to
                                // the end day at DayEnd.
                                startDate = DateTime.Parse(start1[0] + " " + TimeSpan.Parse(myStation.DayStart));
                                endDate = DateTime.Parse(end1[0] + " " + TimeSpan.Parse(myStation.DayEnd));
                                startTime = startDate.TimeOfDay;
                                endTime = endDate.TimeOfDay;
                            }

                            var receiptPrinter = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == (int)PrinterType.Receipt);

                            if (receiptPrinter != null)
                            {
                                // Both bounds are formatted as "yyyy-MM-dd HH:mm:ss" and joined by
                                // a comma, because BETWEENEND takes them as one string. The id
                                // lists become JSON arrays for the IN filters.
                                var jo = new JObject { { "Logic", "AND" }, { "Filters", new JArray() { 
                                    new JObject(){ { "Field", "Status" }, { "Operator", "EQ" }, { "Value", 1 } },    
                                    new JObject(){ { "Field", "UpdatedAt" }, { "Operator", "BETWEENEND" }, { "Value", startDate.ToString("yyyy-MM-dd HH:mm:ss") + "," + endDate.ToString("yyyy-MM-dd HH:mm:ss") } },
                                    new JObject(){ { "Field", "Driver" }, { "Operator", "IN" }, { "Value", JToken.FromObject(operators) } },
                                    new JObject(){ { "Field", "PaymentMethod" }, { "Operator", "IN" }, { "Value", JToken.FromObject(paymentMethod) } }
                                } } };

                                DynamicFilterInfo info = JsonConvert.DeserializeObject<DynamicFilterInfo>(jo.ToString());

                                var sql = MySqlORM.DB.Select<OrderLists>().WhereDynamicFilter(info);

                                // The body's StationId is separate from the StationID header: the
                                // header picks the printer, and this value filters orders, where 0
                                // means all stations.
                                if (reportDriverModel.StationId > 0)
                                {
                                    sql.Where(o => o.StationId == reportDriverModel.StationId);
                                }

                                // The query runs before the task starts, so database errors still
                                // reach the 400 branch.
                                var ordersList = sql.ToList();

                                // Printing is not awaited, so the reply goes out without waiting
                                // for it.
                                Task.Run(() =>
                                {
                                    var server = new LocalPrintServer();
                                    var queues = server.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });

                                    foreach (var n in queues)
                                    {
                                        // Case-insensitive match against the trimmed configured
                                        // name; each matching queue gets its own template.
                                        if (n.Name.ToLower() == receiptPrinter.PrinterName.Trim().ToLower())
                                        {
                                            new DriverReportPrintTemplate(ordersList, receiptPrinter,
                                                operators,startDate,endDate);
                                        }
                                    }
                                });
                            }
                            else
                            {
                                throw new InvalidOperationException("No Printer!");
                            }

                            var json = SerializeData("");

                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            
                            GZipResponse(json, myRequest, myResponse);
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
