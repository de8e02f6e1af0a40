/*
 * Reports the quantity sold and the amount per menu category for a GET query. startDate and
 * endDate bound the items' creation time, today by default, and every other key becomes an
 * equality filter. Matching order items not in Status -1 are grouped by category through the
 * cached category-to-item links. Each category with a nonzero quantity is returned with its name,
 * quantity and total.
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

namespace ralnoTia.Routes.V1.Reports
{
    public class ReportCategoryTopSell : BaseRoute
    {
        private readonly string route;
        public ReportCategoryTopSell()
        {
            route = GetRoutePath(this);
            Route.Add(route + "/filter?{query}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Drops the leading "?" and lower-cases keys and values alike; a request with
                    // no query string makes Remove throw and is answered with 400.
                    string queryString = myRequest.Url.Query.Remove(0, 1).ToLower();
                    NameValueCollection dict = HttpUtility.ParseQueryString(queryString);
                    Dictionary<string, string> parameters = dict.Cast<string>().ToDictionary(k => k.Trim(), v => dict[v].Trim());

                    DateTime startDate = DateTime.Now.Date, endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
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
                            // A value at midnight becomes 23:59:59 of that day, so a bare day
                            // includes the whole day; other times are used as given.
                            if (DateTime.Parse(kvp.Value).TimeOfDay == TimeSpan.Parse("00:00:00"))
                            {
                                endDate = DateTime.Parse(kvp.Value).AddDays(1).AddSeconds(-1);
                            }
                            else
                            {
                                endDate = DateTime.Parse(kvp.Value);
                            }
                        }
                        else
                        {
                            // Every other key becomes an equality test on a column of that name,
                            // joined with And.
                            JObject beforeFilterVal = new JObject(){
                                        { "Field", kvp.Key },
                                        { "Operator", "EQ" },
                                        { "Value", kvp.Value }
                                    };
                            filters.Add(beforeFilterVal);
                        }
                    }
                    filter.Add("Filters", filters);

                    DynamicFilterInfo info = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter.ToString());
                    List<ReportTopSellModel> temp = new List<ReportTopSellModel>();

                    FreeSql.ISelect<OrderItems> list = MySqlORM.DB.Select<OrderItems>();
                    list.Where(d => d.CreatedAt.Between(startDate, endDate));

                    if (info.Filters.Count > 0)
                    {
                        list.WhereDynamicFilter(info);
                    }

                    // Items with Status -1 are excluded on top of the date range and any dynamic
                    // filter.
                    list.Where(item => item.Status != -1);

                    List<OrderItems> items = list.ToList();

                    // Categories come from the in-memory menu cache, and the output keeps the
                    // cache's order; it is not sorted by amount.
                    foreach (var category in MenuListCache.MenuCategories)
                    {
                        List<Entity.Menus.MenuCategoriesToItems> _categoriesToItems = MenuListCache.MenuCategoriesToItems.FindAll(item => item.CategoryId == category.Id).ToList();
                        uint[] ids = _categoriesToItems.Select(i => i.ItemId).ToArray();

                        // An item linked to two categories counts toward both, so the category
                        // totals can add up to more than the total sales.
                        List<OrderItems> _item = items.Where(item => ids.Contains(item.ItemId)).ToList();
                        ReportTopSellModel m = new ReportTopSellModel()
                        {
                            Name = category.Name,
                            Quantity = _item.Sum(c => c.Quantity),
                            Amount = _item.Sum(c => c.Total)
                        };

                        // Categories whose summed quantity is zero are left out, including those
                        // with no matching items.
                        if (m.Quantity == 0) continue;
                        temp.Add(m);
                    }

                    string responseText = SerializeData(temp);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(responseText, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    // Parse or query errors are answered with the exception message and status
                    // 400.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
        }
    }
}
