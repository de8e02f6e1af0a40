/*
 * Answers whether any order matches a set of query-string conditions, returning a JSON boolean
 * rather than the orders. Four keys take pipe-separated lists of short codes and become membership
 * tests: orderType, status, sendStatus and paymentMethod. Every other key becomes an equality
 * condition in a FreeSql dynamic filter. All conditions are combined with And, and any parse error
 * ends in a 400 reply carrying the exception message.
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
using static ralnoTia.Enum.ApiMethods;

namespace ralnoTia.Routes.V1.Orders
{
    public class OrderFilters : BaseRoute
    {
        private string route;

        public OrderFilters()
        {
            route = GetRoutePath(this);

         
            SimpleHttp.Route.Add(route + "/filter?{query}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Drops the leading '?' and lowercases keys and values. A missing query string
                    // makes Remove throw, which ends in the 400 reply.
                    var query = myRequest.Url.Query.Remove(0, 1).ToLower();
                    var dict = HttpUtility.ParseQueryString(query);
                    var outDict = new Dictionary<string, string>();

                    // Repeated keys arrive from ParseQueryString as one comma-joined value, which
                    // short.Parse below rejects.
                    foreach (string k in dict)
                        outDict.Add(k, dict[k]);

                    // Each list stays null when its key is absent, and null is what leaves that
                    // column unfiltered.
                    short[] orderType = null;
                    short[] orderStatus = null;
                    short[] sendStatus = null;
                    short[] paymentMethod = null;

                    //組合查詢
                    JObject jfilter = new JObject();
                    jfilter.Add("Logic", "And");
                    JArray jarray = new JArray();
                    foreach (KeyValuePair<string, string> entry in outDict)
                    {
                        if (entry.Key.ToLower() == "orderType".ToLower())
                        {                        
                            // For example, orderType=1|3 becomes {1, 3}. An empty piece, as in
                            // 1||3, or a non-number makes short.Parse throw.
                            orderType = entry.Value.Split('|').Select(n => short.Parse(n)).ToArray();
                        }else if (entry.Key.ToLower() == "Status".ToLower())
                        {
                            orderStatus = entry.Value.Split('|').Select(n => short.Parse(n)).ToArray();
                        }
                        else if (entry.Key.ToLower() == "sendStatus".ToLower())
                        {
                            sendStatus = entry.Value.Split('|').Select(n => short.Parse(n)).ToArray();
                        }
                        else if (entry.Key.ToLower() == "paymentMethod".ToLower())
                        {
                            paymentMethod = entry.Value.Split('|').Select(n => short.Parse(n)).ToArray();
                        }
                        else
                        {
                            // Any key not recognised above is passed through as a field name with
                            // an equality test on its lowercased value.
                            JObject jKey = new JObject { { "Field", entry.Key }, { "Operator", "EQ" }, { "Value", entry.Value } };
                            jarray.Add(jKey);
                        }
                    }
                    jfilter.Add("Filters", jarray);
                    // Built as JSON and then deserialized, so DynamicFilterInfo receives Logic And
                    // with one EQ entry per remaining key.
                    DynamicFilterInfo filters = JsonConvert.DeserializeObject<DynamicFilterInfo>(jfilter.ToString());

                    var select = MySqlORM.DB.Select<OrderLists>();

                    if (orderType != null)
                    {
                        // The column is cast to short to match the array's element type, and
                        // FreeSql turns Contains on the captured array into a membership test in
                        // the query.
                        select.Where(o => orderType.Contains((short)o.OrderType));
                    }

                    if (orderStatus != null)
                    {
                        select.Where(o => orderStatus.Contains((short)o.Status));
                    }

                    if (sendStatus != null)
                    {
                        select.Where(o => sendStatus.Contains((short)o.SendStatus));
                    }

                    if (paymentMethod != null)
                    {
                        select.Where(o => paymentMethod.Contains((short)o.PaymentMethod));
                    }

                    // Skipped when every key was one of the four list keys, leaving only the typed
                    // conditions.
                    if (filters.Filters.Count > 0)
                    {
                        select.WhereDynamicFilter(filters);
                    }

                    // Any runs an existence check, so the response body is true or false, never a
                    // list of orders.
                    var _query = select.Any();

                    var myResponseBody = SerializeData(_query);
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
