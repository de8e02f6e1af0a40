/*
 * Prints a clock-in/clock-out report for the calling station from a GET request whose query string
 * carries the filters. Query pairs are sorted into a date range, an operator id, and any remaining
 * field=value pairs. Those remaining pairs become AND-joined equality filters in a FreeSql
 * DynamicFilterInfo. Matching ClockInOutList rows are loaded newest first and packed with the
 * range into a ReportClockInOutModel. That model goes to ClockInOutPrintTemplate on a background
 * task, once for each print queue matching the station's receipt printer. The reply is 200 with
 * SerializeData(1) as soon as that task is queued, or 400 with the exception message on any
 * earlier failure.
 */
using System;
using System.Linq;
using System.Net;
using ralnoTia.Entity.Setting;
using SimpleHttp;
using ralnoTia.Models.Report;
using ralnoTia.Common;
using ralnoTia.Enum;
using ralnoTia.PrintTemplate;
using ralnoTia.Entity.Common;
using System.Printing;
using System.Web;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ralnoTia.Entity.User;
using ralnoTia.GlobalCache;


namespace ralnoTia.Routes.V1.Print
{
    public class PrintClockInOutReport : BaseRoute
    {
        string route;
        public PrintClockInOutReport()
        {
            route = GetRoutePath(this);
            
            Route.Add(route+"/filter?{query}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // A missing header and an unknown station id both end as 400, carrying the
                    // message thrown below.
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
                    
                    // The leading "?" is dropped and the whole query, keys and values alike, is
                    // lowercased, so equality filter values reach the database in lower case. An
                    // empty query makes Remove throw and ends in the 400 branch.
                    var queryString = myRequest.Url.Query.Remove(0, 1).ToLower();
                    
                    var dict = HttpUtility.ParseQueryString(queryString);

                    // Keys and values are trimmed. ParseQueryString already joins repeated keys
                    // with commas, but two keys that differ only by surrounding spaces collide
                    // after trimming, and then ToDictionary throws.
                    var queryParams = dict.Cast<string>().ToDictionary<string,string,string>(k => k.Trim(), v => dict[v].Trim());

                    bool timeRange = false;
                    
                    var jo = new JObject {{"Logic", "And"}};
                    JArray value = new JArray();
                    
                    
                    // The default range is today from 00:00:00 to 23:59:59. It filters rows only
                    // when a date key is present, yet it is always copied into the report.
                    DateTime startDate = DateTime.Now.Date;
                    DateTime endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                    
                    uint? operatorId=null;
                    
                    foreach (var i in queryParams)
                    {
                        // Keys are already lowercased, so these tests amount to matching
                        // "startdate", "enddate" and "operatorid".
                        if (i.Key.ToLower()== "startDate".ToLower())
                        {
                            timeRange = true;
                            startDate = DateTime.Parse(i.Value);
                        }
                        else if(i.Key.ToLower() == "endDate".ToLower())
                        {
                            timeRange = true;
                            // An endDate without a time part parses to midnight and is widened to
                            // 23:59:59 of that day, so endDate=d covers all of day d. A value that
                            // includes a time is used exactly.
                            if (DateTime.Parse(i.Value).TimeOfDay == TimeSpan.Parse("00:00:00"))
                            {
                                endDate = DateTime.Parse(i.Value).AddDays(1).AddSeconds(-1);
                            }
                            else
                            {
                                endDate = DateTime.Parse(i.Value);
                            }
                            
                        }
                        else if (i.Key.ToLower() == "operatorId".ToLower())
                        {
                            // A non-numeric operatorId makes uint.Parse throw, giving 400.
                            operatorId = uint.Parse(i.Value);
                        }
                        else
                        {
                            // Any other key is treated as an entity field name, compared for
                            // equality with the raw string value.
                            JObject item1 = new JObject() { { "Field", i.Key }, { "Operator", "EQ" }, { "Value", i.Value } };
                            value.Add(item1);
                        }
                    }
                    
                    jo.Add("Filters", value);
                        
                    // Serializing the hand-built object and reading it back yields FreeSql's
                    // DynamicFilterInfo. Logic "And" requires every filter to hold.
                    DynamicFilterInfo info = JsonConvert.DeserializeObject<DynamicFilterInfo>(jo.ToString());

                    var clockInOutList = MySqlORM.DB.Select<ClockInOutList>();

                    if (timeRange)
                    {
                        // ClockIn must fall between the start and end values worked out above.
                        clockInOutList.Where(d => d.ClockIn.Between(startDate, endDate));
                    }

                    if (info.Filters.Count > 0)
                    {
                        clockInOutList.WhereDynamicFilter(info);
                    }
                    
                    if (operatorId.HasValue)
                    {
                        clockInOutList.Where(c => c.OperatorId == operatorId);
                    }

                    // Highest Id first, so the newest rows head the printed list.
                    clockInOutList.OrderByDescending(c => c.Id);
                    
                    var clockIoList = clockInOutList.ToList();

                    ReportClockInOutModel report = new ReportClockInOutModel();
                    
                    report.ClockInOutList = clockIoList;

                    report.StartDate = startDate;
                    report.EndDate = endDate;

                    // The printer lookup comes after the query, so a station without a receipt
                    // printer still costs a database read before the 400 "No Printer!" reply.
                    var receiptPrinter = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == (int)PrinterType.Receipt);
                            
                    if (receiptPrinter != null)
                    {
                        // Printing runs on a thread-pool task, so the reply does not wait for it,
                        // and errors raised while printing never reach the response.
                        System.Threading.Tasks.Task.Run(() =>
                        {
                            var server = new LocalPrintServer();
                            var queues = server.GetPrintQueues(new[]
                                { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });

                            foreach (var n in queues)
                            {
                                // Queue names are compared case-insensitively with the trimmed
                                // configured name. Every match, local or connected, gets its own
                                // template.
                                if (n.Name.ToLower() == receiptPrinter.PrinterName.Trim().ToLower())
                                {
                                    // operatorId is passed through as parsed, and is null when the
                                    // query had none.
                                    new ClockInOutPrintTemplate(report,
                                        receiptPrinter, operatorId);
                                }
                            }
                        });
                    }
                    else
                    {
                        throw new InvalidOperationException("No Printer!");
                    }
                            
                    var json = SerializeData(1);
                            
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                            
                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
                
            },ApiMethods.Method.GET.ToString());
        }
    }
}
