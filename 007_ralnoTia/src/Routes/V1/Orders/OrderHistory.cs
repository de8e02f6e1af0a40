/*
 * Returns one customer's order history as a ListPageModel, holding a page of orders and the total
 * match count, optionally limited to a date range. The query string must contain customerId.
 * startDate and endDate turn on a CreatedAt range, and any other key becomes an equality condition
 * in a FreeSql dynamic filter. The {page} and {perpage} path segments control paging, and results
 * are ordered by Id, newest first. Any parse failure or missing customer ends in a 400 reply with
 * the exception message.
 */
using FreeSql;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.User;
using ralnoTia.Models;
using static ralnoTia.Enum.ApiMethods;

namespace ralnoTia.Routes.V1.Orders
{
    public class OrderHistory : BaseRoute
    {
        private string route;

        public OrderHistory()
        {
            route = GetRoutePath(this);

            SimpleHttp.Route.Add(route + "/{page}/{perpage}/filter?{query}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Drops the leading '?' and lowercases the pairs. An empty query string makes
                    // Remove throw, which yields 400.
                    var query = myRequest.Url.Query.Remove(0, 1).ToLower();
                    var dict = HttpUtility.ParseQueryString(query);
                    var outDict = new Dictionary<string, string>();

                    foreach (string k in dict)
                        outDict.Add(k, dict[k]);

                    // Default range is today.
                    DateTime startDate = DateTime.Now.Date;
                    // The default range runs from midnight to 23:59:59 today. It is used only when
                    // a date key sets isDayRange, so a query with only startDate has its range end
                    // at the close of today.
                    DateTime endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);

                    int? customerId = null;

                    // Stays false unless startDate or endDate is given, in which case no date
                    // condition is added at all.
                    bool isDayRange = false;

                    //組合查詢
                    JObject jfilter = new JObject();
                    jfilter.Add("Logic", "And");
                    JArray jarray = new JArray();
                    foreach (KeyValuePair<string, string> entry in outDict)
                    {
                        if (entry.Key.ToLower() == "startDate".ToLower())
                        {
                            isDayRange = true;
                            startDate = DateTime.Parse(entry.Value);
                        }
                        else if (entry.Key.ToLower() == "endDate".ToLower())
                        {
                            isDayRange = true;
                            // An endDate with no time part parses to midnight and is widened to
                            // 23:59:59 of that day, so the whole day is included. An endDate that
                            // carries a time is used as given.
                            if (DateTime.Parse(entry.Value).TimeOfDay == TimeSpan.Parse("00:00:00")) 
                            {
                                endDate = DateTime.Parse(entry.Value).AddDays(1).AddSeconds(-1);
                            }
                            else
                            {
                                endDate = DateTime.Parse(entry.Value);
                            }
                        }
                        else if (entry.Key.ToLower() == "customerId".ToLower())
                        {
                            // int.Parse throws on a non-numeric value, giving a 400.
                            customerId = int.Parse(entry.Value);
                        }
                        else
                        {
                            JObject jKey = new JObject { { "Field", entry.Key }, { "Operator", "EQ" }, { "Value", entry.Value } };
                            jarray.Add(jKey);
                        }
                    }

                    jfilter.Add("Filters", jarray);
                    DynamicFilterInfo filters = JsonConvert.DeserializeObject<DynamicFilterInfo>(jfilter.ToString());

                    // customerId is required. Without it the request fails with the message No
                    // Customer and a 400 status.
                    if (customerId == null)
                        throw new InvalidOperationException("No Customer");

                    var select = MySqlORM.DB.Select<OrderLists>();

                    select.Where(o => o.CustomerId == customerId);

                    if (isDayRange)
                    {
                        // Between includes both ends, which is why the end of a day is taken as
                        // one second before the next midnight.
                        select.Where(d => d.CreatedAt.Between(startDate, endDate));
                    }

                    if (filters.Filters.Count > 0)
                    {
                        select.WhereDynamicFilter(filters);
                    }

                    // The count runs before Page is applied, so listTotal counts all matching
                    // orders, not just the ones on this page.
                    select.Count(out long listTotal);

                    // A perpage of 0 or less turns paging off and returns every match. With paging
                    // on, page 2 and perpage 10 return matches 11 to 20.
                    if(int.Parse(data["perpage"]) > 0)
                    {
                        select.Page(int.Parse(data["page"]), int.Parse(data["perpage"]) );
                    }

                    // Ordering is added after Page, but the query runs only at ToList, so the
                    // ordering still decides which rows fall on each page.
                    select.OrderByDescending(c => c.Id);

                    var _query = select.ToList();

                    var listData = new ListPageModel();
                    listData.List = _query;
                    listData.Count = listTotal;

                    var myResponseBody = SerializeData(listData);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(myResponseBody, myRequest, myResponse);             
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Method.GET.ToString());
        }
    }
}
