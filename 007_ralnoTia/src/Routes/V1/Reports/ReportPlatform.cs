/*
 * Serves a GET summary report, computed by PlatformReport.SummaryReport, over a date range with an
 * optional time-of-day window. The handler itself only parses the query into dates, times, an
 * enabling flag and equality filters, and passes them all on. The returned object is serialized
 * and sent back through GZipResponse. Any exception, including unparsable dates or times, becomes
 * a 400 response carrying the exception message.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using ralnoTia.Enum;
using ralnoTia.Service.Reports;

namespace ralnoTia.Routes.V1.Reports
{
    public class ReportPlatform : BaseRoute
    {
        string route;

        public ReportPlatform()
        {
            route = GetRoutePath(this);

            Route.Add($"{route}/filter?{{query}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Strips the '?' and lowercases keys and values, so "startTime" and
                    // "starttime" both match below; an empty query makes Remove throw.
                    var q = myRequest.Url.Query.Remove(0, 1).ToLower();
                    var dict = HttpUtility.ParseQueryString(q);
                    var queryParams = dict.Cast<string>().ToDictionary(k => k.Trim(), v => dict[v].Trim());
                    DateTime startDate = DateTime.Now.Date;
                    DateTime endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                    // The default time window covers the whole day and is passed on even when
                    // enableTime stays false.
                    var startTime = TimeSpan.Parse("00:00:00");
                    var endTime = TimeSpan.Parse("23:59:59");
                    var filters = new JObject();
                    // Becomes true as soon as either startTime or endTime is present; giving only
                    // startTime=09:00 yields 09:00:00 to the default 23:59:59.
                    var enableTime = false;

                    filters.Add("Logic", "And");
                    var paramsCondition = new JArray();
                    foreach (var item in queryParams)
                    {
                        if (item.Key.ToLower() == "startDate".ToLower())
                        {
                            startDate = DateTime.Parse(item.Value);
                        }
                        else if (item.Key.ToLower() == "endDate".ToLower())
                        {
                            //如果小時分鐘秒等於0，自動修正成23,59,59
                            if (DateTime.Parse(item.Value).TimeOfDay == TimeSpan.Parse("00:00:00"))
                            {
                                // A midnight endDate is widened to 23:59:59 of that day; any other
                                // time is kept as given.
                                endDate = DateTime.Parse(item.Value).AddDays(1).AddSeconds(-1);
                            }
                            else
                            {
                                endDate = DateTime.Parse(item.Value);
                            }
                        }
                        else if (item.Key.ToLower() == "startTime".ToLower())
                        {
                            enableTime = true;
                            // TimeSpan.Parse reads "9:30" as 09:30:00; unparsable text throws into
                            // the 400 branch.
                            startTime = TimeSpan.Parse(item.Value);
                        }
                        else if (item.Key.ToLower() == "endTime".ToLower())
                        {
                            enableTime = true;
                            endTime = TimeSpan.Parse(item.Value);
                        }
                        else
                        {
                            // Remaining keys become EQ conditions joined with And for the dynamic
                            // filter.
                            var append = new JObject
                            {
                                {"Field", item.Key},
                                {"Operator", "EQ"},
                                {"Value", item.Value}
                            };
                            paramsCondition.Add(append);
                        }
                    }
                    filters.Add("Filters", paramsCondition);
                    var result = JsonConvert.DeserializeObject<FreeSql.Internal.Model.DynamicFilterInfo>(filters.ToString());
                    // All parsed values go to SummaryReport, including the dynamic filter even
                    // when its Filters list is empty, and that method decides how they are
                    // applied.
                    var dict1 = PlatformReport.SummaryReport(result, startDate, endDate, startTime, endTime, enableTime);
                    var jsonResult = SerializeData(dict1);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(jsonResult, myRequest, myResponse);
                }
                catch (Exception e)
                {

                    // Failures are reported as 400 with the exception message as the body.
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
        }
    }
}
