/*
 * Registers a GET endpoint that reports, for each day in a date range, how many units of every
 * cached menu item were sold. Query parameters set the range through startdate and enddate, which
 * default to today, and every other key becomes an equality filter joined with And. For each day
 * it loads the order items created that day with status 1, applies the filter, and sums quantities
 * per menu item by id. The result maps MM/dd/yyyy keys to name and quantity pairs and is returned
 * gzipped, while any exception yields a 400 carrying the exception message.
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
using ralnoTia.Helper;

namespace ralnoTia.Routes.V1.Reports
{
    public class ReportDailyItemSell : BaseRoute
    {
        private string route;

        public ReportDailyItemSell()
        {
            route = GetRoutePath(this);
            Route.Add($"{route}/filter?{{query}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    Dictionary<String, List<KeyValuePair<string, int>>> items =
                        new Dictionary<string, List<KeyValuePair<string, int>>>();

                    // Remove strips the leading '?', and an empty query makes Remove throw, which
                    // ends as a 400. ToLower also lowercases the values, so filter values are
                    // matched in lower case.
                    var queryString = myRequest.Url.Query.Remove(0,1).ToLower();
                    NameValueCollection dict = HttpUtility.ParseQueryString(queryString);

                    // NameValueCollection joins repeated keys into one comma-separated value, so
                    // the dictionary never receives a duplicate key.
                    Dictionary<string, string> parameters = new Dictionary<string, string>(dict.Cast<string>().ToDictionary(k => k.Trim(), v => dict[v].Trim()));
                    var startDate = DateTime.Now.Date;
                    // The default end is one second before tomorrow, which is 23:59:59 today.
                    var endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                    JObject filterObj = new JObject();
                    filterObj.Add("Logic", "And");
                    JArray filerArray = new JArray();
                    foreach (KeyValuePair<string, string> parameter in parameters)
                    {
                        if (parameter.Key.ToLower() == "startDate".ToLower())
                        {
                            startDate = DateTime.Parse(parameter.Value);
                        }
                        else if (parameter.Key.ToLower() == "endDate".ToLower())
                        {
                            // An end date at exactly midnight is widened to 23:59:59 of that day,
                            // so a date-only end includes the whole day. An end with a time of day
                            // is kept exactly.
                            if (DateTime.Parse(parameter.Value).TimeOfDay == TimeSpan.Parse("00:00:00"))
                            {
                                endDate = DateTime.Parse(parameter.Value).AddDays(1).AddSeconds(-1);
                            }
                            else
                            {
                                endDate = DateTime.Parse(parameter.Value);
                            }
                        }
                        else
                        {
                            // Any key other than the two dates becomes an EQ condition on the
                            // field of that lowercased name.
                            JObject jsonObj = new JObject
                            {
                                {"Field",parameter.Key },
                                {"Operator","EQ" },
                                {"Value",parameter.Value }
                            };
                            filerArray.Add(jsonObj);
                        }
                    }
                    var dateList = global::ralnoTia.Helper.DateHelper.GetAllDays(startDate, endDate);
                    filterObj.Add("Filters", filerArray);
                    var dynamicFilter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterObj.ToString());
                    foreach (DateTime myItem in dateList)
                    {
                        List<KeyValuePair<string, int>> daylyData = new List<KeyValuePair<string, int>>();
                        DateTime currentDate = myItem;

                        DateTime dayStart = currentDate;
                        DateTime dayEnd = currentDate.AddDays(1).AddSeconds(-1);
                        var orderItems = MySqlORM.DB.Select<OrderItems>()
                            .Where(d =>  (d.CreatedAt).Between(dayStart, dayEnd));
                        // The dynamic filter is applied only when at least one extra parameter was
                        // given.
                        if(dynamicFilter.Filters.Count>0)
                            orderItems = orderItems.WhereDynamicFilter(dynamicFilter);
                        // Only items with status 1 count toward the totals.
                        orderItems = orderItems.Where(o=>o.Status==1);

                        // Each day runs one query, and the grouping by menu item is then done in
                        // memory on that list.
                        var orderItemList = orderItems.ToList();
                        foreach (var item in GlobalCache.MenuListCache.MenuItems)
                        {
                            int totalQty = 0;
                            // Menu items with no matching order items keep a total of 0, so every
                            // cached menu item appears in every day's list.
                            var tempOrderItems = orderItemList.FindAll(o => o.ItemId == item.Id).ToList();
                            if (tempOrderItems.Any())
                            {
                                foreach (var tempOrderItem in tempOrderItems)
                                {
                                    totalQty = totalQty + tempOrderItem.Quantity;
                                }
                            }

                            KeyValuePair<string, int> KeyPair = new KeyValuePair<string, int>(item.Name, totalQty);
                            daylyData.Add(KeyPair);
                        }
                        // Dictionary.Add throws if two days produce the same key, which would turn
                        // the whole response into a 400.
                        items.Add(myItem.ToString("MM/dd/yyyy"),daylyData);
                    }

                    var content = SerializeData(items);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(content, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    // The error body is the exception message rather than the serialized report.
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
        }
    }
}
