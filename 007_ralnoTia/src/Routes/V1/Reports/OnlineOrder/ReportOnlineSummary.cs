/*
 * Sums the money columns of online orders over a date range, today by default, for a GET query.
 * The query pairs are split into a date range, an optional time-of-day window, and equality tests
 * on every other key, which become a FreeSql dynamic filter. The matching orders are loaded and
 * their totals are put into a name-to-decimal map that is serialized and sent through
 * GZipResponse.
 */
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Web;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Enum;
using ralnoTia.GlobalCache;
using ralnoTia.Models.Report;

namespace ralnoTia.Routes.V1.Reports.OnlineOrder
{
    public class ReportOnlineSummary : BaseRoute
    {
        private readonly string route;
        public ReportOnlineSummary()
        {
            route = GetRoutePath(this);
            Route.Add(route + "/filter?{query}", (myRequest, myResponse, data) =>
            {
                try
                {
                    Dictionary<string, decimal> data1 = new Dictionary<string, decimal>();
                    // Remove(0, 1) drops the leading "?"; the whole string, values included, is
                    // lower-cased, so keys match the lower-cased names below and filter values
                    // reach the query in lower case. With no query string at all, Remove throws
                    // and the 400 branch answers.
                    string queryString = myRequest.Url.Query.Remove(0, 1).ToLower();
                    NameValueCollection dict = HttpUtility.ParseQueryString(queryString);
                    Dictionary<string, string> parameters = dict.Cast<string>().ToDictionary(k => k.Trim(), v => dict[v].Trim());

                    // The defaults cover today from 00:00:00 to 23:59:59 in local time.
                    DateTime startDate = DateTime.Now.Date, endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                    TimeSpan startTime = TimeSpan.Parse("00:00:00"), endTime = TimeSpan.Parse("23:59:59");
                    // Set when either time bound is given; it adds a per-day time-of-day condition
                    // on top of the date range.
                    bool inDateTime = false;

                    JObject filter = new JObject();
                    filter.Add("Logic", "And");

                    JArray filters = new JArray();
                    foreach (KeyValuePair<string, string> kvp in parameters)
                    {
                        if (kvp.Key.ToLower() == "startDate".ToLower())
                        {
                            startDate = DateTime.Parse(kvp.Value);
                        }
                        else if (kvp.Key.ToLower() == "endDate".ToLower())
                        {
                            // A value that parses to midnight is widened to the last second of
                            // that day, so a bare day ends at 23:59:59 of that day; a value with
                            // any other time is used as given.
                            if (DateTime.Parse(kvp.Value).TimeOfDay == TimeSpan.Parse("00:00:00"))
                            {
                                endDate = DateTime.Parse(kvp.Value).AddDays(1).AddSeconds(-1);
                            }
                            else
                            {
                                endDate = DateTime.Parse(kvp.Value);
                            }
                        }
                        else if (kvp.Key.ToLower() == "startTime".ToLower())
                        {
                            inDateTime = true;
                            startTime = TimeSpan.Parse(kvp.Value);
                        }
                        else if (kvp.Key.ToLower() == "endTime".ToLower())
                        {
                            inDateTime = true;
                            endTime = TimeSpan.Parse(kvp.Value);
                        }
                        else
                        {
                            // Every key not named above becomes an equality test on a column of
                            // that name, and all such tests are joined with And.
                            JObject beforeFilterVal = new JObject(){
                                        { "Field", kvp.Key },
                                        { "Operator", "EQ" },
                                        { "Value", kvp.Value }
                                    };
                            filters.Add(beforeFilterVal);
                        }
                    }

                    filter.Add("Filters", filters);

                    // Round-trips through JSON to build FreeSql's DynamicFilterInfo from the Logic
                    // and Filters properties.
                    DynamicFilterInfo info = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter.ToString());

                    int totalNumber = 0;
                    decimal totalAmount = 0;
                    decimal tax = 0;
                    decimal _discount = 0;
                    decimal _delivery = 0;
                    decimal _service = 0;
                    decimal _subtotal = 0;
                    decimal orderTotal = 0;

                    FreeSql.ISelect<OnlineOrders> list = MySqlORM.DB.Select<OnlineOrders>();
                    list.Where(d => d.CreatedAt.Between(startDate, endDate));
                    // If only startTime=11:00 is sent, endTime stays 23:59:59, so orders from
                    // 11:00 to the end of each day in the range match.
                    if (inDateTime)
                    {
                        list.Where(o => o.CreatedAt.TimeOfDay >= startTime && o.CreatedAt.TimeOfDay <= endTime);
                    }

                    // Skipped when no extra keys were sent.
                    if (info.Filters.Count > 0)
                    {
                        list.WhereDynamicFilter(info);
                    }

                    List<OnlineOrders> items = list.ToList();
                    // Sums over an empty list are zero, so a range with no orders returns every
                    // total as 0 and orderCount as 0.
                    _subtotal = items.Sum(t => t.Subtotal);
                    data1.Add("subTotal", _subtotal);
                    totalNumber = items.Count();
                    // Tips are reported as paymentTips and CdpTotal as serviceFeeTotal; orderCount
                    // is stored as a decimal because the map holds only decimals.
                    totalAmount = items.Sum(t => t.Tips);
                    data1.Add("paymentTips", totalAmount);
                    tax = items.Sum(t => t.Tax);
                    _discount = items.Sum(t => t.Discount);
                    _delivery = items.Sum(t => t.Shipping);
                    _service = items.Sum(t => t.CdpTotal);
                    orderTotal = items.Sum(t => t.Total);
                    data1.Add("total", orderTotal);
                    data1.Add("orderCount", totalNumber);
                    data1.Add("taxTotal", tax);
                    data1.Add("orderDiscountTotal", _discount);
                    data1.Add("deliveryFeeTotal", _delivery);
                    data1.Add("serviceFeeTotal", _service);
                    string responseText = SerializeData(data1);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(responseText, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    // Bad dates, times or filter fields, and query errors, all end here with the
                    // exception message and status 400.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
        }
    }
}
