/*
 * Lists menu items and their quantities for a GET query. startDate and endDate bound the items'
 * CreatedAt, today by default, and every other key becomes an equality filter. Only items with
 * Status 1 are kept; they are sorted by Quantity, lowest first, and returned as name and quantity
 * pairs.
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
using ralnoTia.Entity.Menus;
using ralnoTia.Enum;
using ralnoTia.GlobalCache;

namespace ralnoTia.Routes.V1.Reports.WareHouse
{
    public class ReportStocks : BaseRoute
    {
        private readonly string route;
        public ReportStocks()
        {
            route = GetRoutePath(this);
            Route.Add(route + "/filter?{query}", (myRequest, myResponse, data) =>
            {
                try
                {
                    Dictionary<string, decimal> data1 = new Dictionary<string, decimal>();
                    // Drops the leading "?" and lower-cases keys and values alike; with no query
                    // string Remove throws and the request gets a 400.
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
                            // A midnight value is widened to 23:59:59 of that day, so a bare day
                            // covers the whole day.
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
                            // Any other key becomes an equality test on a column of that name,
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

                    List<KeyValuePair<string, int>> temp = new List<KeyValuePair<string, int>>();

                    FreeSql.ISelect<MenuItems> list = MySqlORM.DB.Select<MenuItems>();
                    // The range applies to when the menu item record was created, so items created
                    // outside it are left out whatever their quantity.
                    list.Where(d => d.CreatedAt.Between(startDate, endDate));

                    if (info.Filters.Count > 0)
                    {
                        list.WhereDynamicFilter(info);
                    }

                    list.Where(o => o.Status == 1);
                    // Ascending order puts the lowest quantities first.
                    list.OrderBy(o => o.Quantity);

                    List<MenuItems> items = list.ToList();
                    // Each item gives one pair, so two items with the same name give two pairs.
                    temp.AddRange(items.Select(i => new KeyValuePair<string, int>(i.Name, i.Quantity)));
                    string responseText = SerializeData(temp);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(responseText, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    // Parse or query errors return the exception message with status 400.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
        }
    }
}
