/*
 * Handles a GET request that prints a payment detail report on the requesting station's receipt
 * printer and also returns the payments as JSON. The StationID header picks the station. The query
 * string supplies a date range, optional time-of-day bounds and equality filters, which go to
 * DetailReport.Get as a FreeSql DynamicFilterInfo. Payment-method and operator lists are then
 * taken out of the filter parameters and used to narrow the returned payments in memory. Printing
 * runs on a background task, so the response does not wait for it, and any exception raised in the
 * handler itself becomes a 400 carrying the exception message.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Web;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Models;
using ralnoTia.Enum.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.PrintTemplate;
using SimpleHttp;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Printing;
using System.Threading.Tasks;
using ralnoTia.Entity.User;

namespace ralnoTia.Routes.V1.Print
{
    public class PrintDetailReport : BaseRoute
    {
        private string route;
        /// <summary>
        /// Registers Get for GET on the path from GetRoutePath plus "/filter?{query}"; the handler
        /// parses myRequest.Url.Query itself rather than reading the data dictionary.
        /// </summary>
        public PrintDetailReport()
        {
            route = GetRoutePath(this);
            Route.Add(route + "/filter?{query}", Get, ralnoTia.Enum.ApiMethods.Method.GET.ToString());
        }

        private void Get(HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data)
        {
            try
            {
                // StationID is required and is parsed as a uint inside the query expression, so a
                // non-numeric header throws and ends in the 400 response.
                string stationID = myRequest.Headers.Get("StationID");
                SettingStationLists myStation = null;
                if (stationID == null)
                {
                    throw new InvalidOperationException("No Station Selected!");
                }
                myStation = MySqlORM.DB.Select<SettingStationLists>()
           .Where(s => s.Id == uint.Parse(stationID)).ToOne();
                if (myStation == null)
                {
                    throw new InvalidOperationException("No Station!");
                }

                // Drops the leading '?' and lowercases the whole query, keys and values alike,
                // which is why every key check below compares against a lowercased name; an empty
                // query would make Remove throw.
                string stringQuery = myRequest.Url.Query.Remove(0, 1).ToLower();
                NameValueCollection dict = HttpUtility.ParseQueryString(stringQuery);
                // ParseQueryString joins a repeated key's values with commas under one key, and
                // both keys and values are trimmed here.
                Dictionary<string, string> getParam = dict.Cast<string>().ToDictionary(k => k.Trim(), v => dict[v].Trim());

                // 預設查詢時間，從今日00:00:00到今日23:59:59
                DateTime startDate = DateTime.Now.Date;
                // Without startDate or endDate parameters the range is today from midnight to
                // 23:59:59; isTimeFilter stays false unless a startTime or endTime parameter is
                // present.
                DateTime endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                TimeSpan startTime = TimeSpan.Parse("00:00:00");
                TimeSpan endTime = TimeSpan.Parse("23:59:59");
                bool isTimeFilter = false;

                JObject jsonBody = new JObject();
                jsonBody.Add("Logic", "And");
                JArray jsonArray = new JArray();

                foreach (var param in getParam)
                {
                    if (param.Key.ToLower() == "startDate".ToLower())
                    {
                        startDate = DateTime.Parse(param.Value);
                    }
                    else if (param.Key.ToLower() == "endDate".ToLower())
                    {
                        // A value whose parsed time is exactly midnight, such as a bare date, is
                        // moved to 23:59:59 of that day so the whole day is included; any other
                        // time is kept as given.
                        endDate = DateTime.Parse(param.Value);
                        // 如果endDate 為 0000-00-00 00:00:00沒有時分秒，end date = 23:59:59
                        endDate = endDate.TimeOfDay == TimeSpan.Parse("00:00:00") ? DateTime.Parse(param.Value).AddDays(1).AddSeconds(-1) : DateTime.Parse(param.Value);
                    }
                    else if (param.Key.ToLower() == "startTime".ToLower())
                    {
                        isTimeFilter = true;
                        startTime = TimeSpan.Parse(param.Value);
                    }
                    else if (param.Key.ToLower() == "endTime".ToLower())
                    {
                        isTimeFilter = true;
                        endTime = TimeSpan.Parse(param.Value);
                    }
                    else
                    {
                        // Every other parameter becomes an equality condition on a field with that
                        // lowercased name, and all such conditions are joined with And; unknown
                        // keys are not rejected here.
                        JObject filter = new JObject() { { "Field", param.Key }, { "Operator", "EQ" }, { "Value", param.Value } };
                        jsonArray.Add(filter);
                    }
                }

                jsonBody.Add("Filters", jsonArray);
                // The JSON is built by hand and then deserialized so it takes the shape
                // DynamicFilterInfo expects: Logic And plus a Filters array of
                // Field/Operator/Value entries.
                DynamicFilterInfo dynamicFilterInfo = JsonConvert.DeserializeObject<DynamicFilterInfo>(jsonBody.ToString());

                List<OrderPayments> paymentList = Service.Reports.DetailReport.Get(dynamicFilterInfo, startDate, endDate, startTime, endTime, isTimeFilter).ToList();
                var myParam = HelperFunctions.GetDynamicFilterParameters(dynamicFilterInfo);

                short[] paymentMethod = new short[0];
                if (myParam.ContainsKey(nameof(OrderPayments.PaymentMethod)))
                {
                    // A comma-separated value such as "1,3" becomes {1, 3}, and a non-numeric
                    // entry throws; removing the key keeps it out of myParam, which is passed to
                    // the print template.
                    paymentMethod = myParam[nameof(OrderPayments.PaymentMethod)].Split(',').Select(n => short.Parse(n)).ToArray();
                    myParam.Remove(nameof(OrderPayments.PaymentMethod));
                }

                List<uint> operatorId = new List<uint>();
                if (myParam.ContainsKey("OperatorId"))
                {
                    operatorId = myParam["OperatorId"].Split(',').Select(n => uint.Parse(n)).ToList();
                    myParam.Remove("OperatorId"); // the value is not a same column value
                }
                // details is a lazy sequence over paymentList, so the Where clauses below run only
                // when the result is serialized; an empty method or operator list leaves that
                // field un-narrowed.
                IEnumerable<OrderPayments> details = paymentList;
                if (paymentMethod.Length > 0)
                {
                    details = details.Where(p => paymentMethod.Contains((short)p.PaymentMethod));
                }
                if (operatorId.Count > 0)
                {
                    details = details.Where(p => operatorId.Contains((uint)p.OperatorId));
                }

                // Names of the cached operators whose ids were requested, passed to the print
                // template; this is empty when no OperatorId parameter was given.
                var operatorList = OperatorCache.Operator.FindAll(p => operatorId.Contains(p.Id)).Select(n => n.Name).ToList();

                // The printer must be the station's configured ReceiptPrinter and must have the
                // Receipt type; if none matches, "No Printer!" is thrown after the report query
                // has already run.
                SettingPrinterLists receiptPrinter = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == (uint)PrinterTypes.Receipt);
                if (receiptPrinter != null)
                {
                    // The print is not awaited: exceptions inside this task never reach the
                    // handler's catch, and the JSON response is written without waiting.
                    Task.Run(() =>
                    {
                        global::System.Printing.LocalPrintServer defaultQueue = new global::System.Printing.LocalPrintServer();
                        PrintQueueCollection queues = defaultQueue.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });
                        foreach (PrintQueue pq in queues)
                        {
                            // Queue names are compared case-insensitively with the trimmed
                            // configured name, and the template is constructed once for each
                            // matching queue. It receives the full paymentList, not the method-
                            // and operator-narrowed details.
                            if (pq.Name.ToLower() == receiptPrinter.PrinterName.Trim().ToLower())
                            {
                                new DetailReportPrintTemplate(paymentList, receiptPrinter, myParam, operatorList);
                            }
                        }
                    });
                }
                else
                {
                    throw new InvalidOperationException("No Printer!");
                }

                // Every tax row is returned next to the payments under TaxConfig.
                SettingTaxLists[] taxes = MySqlORM.DB.Select<SettingTaxLists>().ToArray();
                var result = new { PaymentModel = details, TaxConfig = taxes };

                myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                GZipResponse(SerializeData(result), myRequest, myResponse);
            }
            catch (Exception e)
            {
                // Any failure, including a malformed header, date, time or number, produces a 400
                // whose body is only the exception message.
                myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                GZipResponse(e.Message, myRequest, myResponse);
            }
        }
    }
}
