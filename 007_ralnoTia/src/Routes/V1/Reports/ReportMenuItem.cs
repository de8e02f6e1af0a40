/*
 * Serves a GET report that totals order items per menu type over a time window. The query is
 * parsed the same way as in the other report routes, into a date range and equality filters. Only
 * order items with Status 1 are loaded, each with its additional lines. Totals are then computed
 * in memory for each menu type in the settings cache. The result is an object keyed by each
 * setting's title, whose value is a four-number array. Any exception becomes a 400 response
 * carrying the exception message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using ralnoTia.GlobalCache;
using ralnoTia.Common;
using ralnoTia.Enum;

namespace ralnoTia.Routes.V1.Reports
{
    public class ReportMenuItem : BaseRoute
    {
        private string route;
        public ReportMenuItem()
        {
            route = GetRoutePath(this);
            Route.Add($"{route}/filter?{{query}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Keyed by setting title; Add throws if two settings share a title, which ends
                    // in the 400 branch.
                    var dt = new Dictionary<string, JArray>();
                    // Strips the '?' and lowercases keys and values; an empty query makes Remove
                    // throw.
                    var q = myRequest.Url.Query.Remove(0, 1).ToLower();
                    var dict = HttpUtility.ParseQueryString(q);
                    var queryParams = dict.Cast<string>().ToDictionary(k => k.Trim(), v => dict[v].Trim());
                    var startDate = (DateTime)DateTime.Now.Date;
                    // Without startDate or endDate the window is today from 00:00:00 to 23:59:59.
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
                                // A midnight endDate is widened to 23:59:59 of that day; any other
                                // time is kept.
                                endDate = DateTime.Parse(item.Value).AddDays(1).AddSeconds(-1);
                            }
                            else
                            {
                                endDate = DateTime.Parse(item.Value);
                            }
                        }
                        else
                        {
                            // Unrecognised keys become EQ conditions joined with And, applied only
                            // when at least one exists.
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
                    var dtArray = new List<KeyValuePair<string, int>>();

                    var subItems = MySqlORM.DB.Select<Entity.Order.OrderItems>();
                    // The date range, the dynamic filters and Status == 1 are all conditions on
                    // this same query, so a row must satisfy every one.
                    subItems.Where(d => FreeSqlGlobalExpressionCallExtensions.Between(d.CreatedAt, startDate, endDate));
                    if (result.Filters.Count > 0)
                    {
                        subItems.WhereDynamicFilter(result);
                    }
                    subItems.Where(o => o.Status == 1);
                        
                    // Each loaded item carries the additional lines whose ParentId is its own Id;
                    // they feed the money sums but not the quantity.
                    var orderItems = subItems.IncludeMany(m => m.Additionals.Where(a => a.ParentId == m.Id)).ToList();

                    // Every menu type setting gets an entry even when no item matches, in which
                    // case all four numbers are 0.
                    foreach (var setting in SettingListCache.SettingMenuType)
                    {
                        var quantity = (int)0;
                        var amount = (decimal)0;
                        var total = (decimal)0;
                        var tax = (decimal)0;
                        quantity = orderItems.Where(i => i.MenuType == setting.Id).Sum(a => a.Quantity);
                        // For one item with Total 100, additional totals 20, Tax 6 and Discount
                        // 10: amount is 100 + 20 + 6 - 10 = 116, total is 110 and tax is 6.
                        amount = orderItems.Where(o => o.MenuType == setting.Id).Sum(a => a.Total + a.Additionals.Sum(b => b.Total) + a.Tax - a.Discount);
                        total = orderItems.Where(o => o.MenuType == setting.Id).Sum(a => a.Total + a.Additionals.Sum(b => b.Total) - a.Discount);
                        tax = orderItems.Where(o => o.MenuType == setting.Id).Sum(a => a.Tax);
                        // The array carries no names, so this fixed order (quantity, amount with
                        // tax, total without tax, tax) is the only key to each value.
                        var detail = new JArray();
                        detail.Add(quantity);
                        detail.Add(amount);
                        detail.Add(total);
                        detail.Add(tax);
                        dt.Add(setting.Title, detail);
                    }
                    var jsonResult = SerializeData(dt);

                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(jsonResult, myRequest, myResponse);
                }
                catch (Exception e)
                {

                    // Any failure, including a duplicate title or a bad date, is returned as 400
                    // with the exception text.
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
        }
    }
}
