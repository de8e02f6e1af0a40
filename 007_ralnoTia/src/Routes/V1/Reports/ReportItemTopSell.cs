/*
 * Serves a GET report of sold quantity and sales amount per menu item over a time window. The
 * handler turns the query string into a date range plus equality filters and loads the matching
 * order items from the database in one query. It then totals those items in memory against the
 * cached menu item list. Any exception along the way, such as a malformed date or an empty query,
 * is sent back as a 400 response whose body is the exception message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using ralnoTia.Common;
using ralnoTia.Enum;
using ralnoTia.GlobalCache;
using ralnoTia.Models.Report;

namespace ralnoTia.Routes.V1.Reports
{
    public class ReportItemTopSell : BaseRoute
    {
        /// <summary>
        /// Base path from GetRoutePath; the single endpoint is registered beneath it as "filter"
        /// followed by the query.
        /// </summary>
        private string route;
        public ReportItemTopSell()
        {
            route = GetRoutePath(this);
            Route.Add($"{route}/filter?{{query}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Drops the leading '?' and lowercases the whole query, keys and values alike,
                    // so key matching below ignores case and extra filter fields and values reach
                    // the database in lowercase; an empty query makes Remove throw and ends in the
                    // 400 branch.
                    var q = myRequest.Url.Query.Remove(0, 1).ToLower();
                    var dict = HttpUtility.ParseQueryString(q);
                    // ParseQueryString joins repeated keys into one comma-separated value;
                    // trimming can still make two keys equal, and then ToDictionary throws.
                    var queryParams = dict.Cast<string>().ToDictionary(k => k.Trim(), v => dict[v].Trim());
                    // Default window is all of today, 00:00:00 through 23:59:59, used for
                    // whichever bound the query leaves out.
                    var startDate = (DateTime)DateTime.Now.Date;
                    var endDate = (DateTime)DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                    var filters = new JObject();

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
                                // A bare day D with no time is widened to D 23:59:59 so the whole
                                // day counts; a value with a time such as 18:30 is kept as given.
                                endDate = DateTime.Parse(item.Value).AddDays(1).AddSeconds(-1);
                            }
                            else
                            {
                                endDate = DateTime.Parse(item.Value);
                            }
                        }
                        else
                        {
                            // Any other key becomes an equality condition on the column of that
                            // name, e.g. status=2 gives Field "status", Operator "EQ", Value "2".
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
                    // Round-tripping through JSON builds FreeSql's DynamicFilterInfo from the And
                    // group; with no extra keys its Filters list is empty and the check below
                    // skips it.
                    var result = JsonConvert.DeserializeObject<FreeSql.Internal.Model.DynamicFilterInfo>(filters.ToString());
                    var dtArray = new List<ReportTopSellModel>();


                    // Between on CreatedAt includes both ends, so the default window covers today
                    // up to 23:59:59.
                    var subItems = MySqlORM.DB.Select<Entity.Order.OrderItems>()
                        .Where(d => FreeSqlGlobalExpressionCallExtensions.Between(d.CreatedAt, startDate, endDate));
                    if (result.Filters.Count > 0)
                    {
                        subItems.WhereDynamicFilter(result);
                    }
                    var orderItems = subItems.ToList();
                    
                    // Output follows the cache's order, and order items whose ItemId matches no
                    // cached menu item are left out.
                    foreach (var menuItem in MenuListCache.MenuItems)
                    {
                        var dt = new ReportTopSellModel();
                        dt.Name = menuItem.Name;
                        // Lines with Status -1 are left out of both sums; e.g. two other lines
                        // with Quantity 2 and 1 and Total 50 and 25 give Quantity 3 and Amount 75.
                        dt.Quantity = orderItems.Where(i => i.ItemId == menuItem.Id).Where(i => i.Status != -1).Sum(c => c.Quantity);
                        dt.Amount = orderItems.Where(i => i.ItemId == menuItem.Id).Where(i => i.Status != -1).Sum(c => c.Total);
                        // Menu items whose summed quantity is 0 are dropped, so the array holds
                        // only items that sold in the window.
                        if (dt.Quantity == 0) continue;
                        dtArray.Add(dt);
                    }
                    var jsonResult = SerializeData(dtArray);

                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(jsonResult, myRequest, myResponse);
                }
                catch (Exception e)
                {

                    // The content type stays JSON although the body is the raw exception message.
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
        }
    }
}
