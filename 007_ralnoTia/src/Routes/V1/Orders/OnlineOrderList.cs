/*
 * Registers the online order HTTP endpoints: a plain paged list, a date-bounded filter, a detail
 * view and a delete by id. The detail view assembles an order, its items and each item's modifier
 * rows into one nested response. Each handler runs a FreeSql query through MySqlORM.DB, serializes
 * the result with SerializeData and sends it through GZipResponse. Any exception inside a handler
 * becomes a 400 reply whose body is the exception message.
 */
using FreeSql;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Models;

namespace ralnoTia.Routes.V1.Orders
{
    public class OnlineOrderList : BaseRoute
    {
        private string route;
        public OnlineOrderList()
        {
            // Base path from GetRoutePath, shared by all routes below.
            route = GetRoutePath(this);

            // Returns one page of orders, newest id first, as a bare list.
            Route.Add(route + "/{page}/{perpage}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Page and perpage are parsed straight from the path; non-integer values throw
                    // and give 400.
                    List<OnlineOrders> orders = MySqlORM.DB.Select<OnlineOrders>().Count(out long total).Page(int.Parse(data["page"]), int.Parse(data["perpage"])).OrderByDescending(o => o.Id).ToList();
                    var listorderJson = SerializeData(orders);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(listorderJson, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }

            }

            , Enum.ApiMethods.Method.GET.ToString());

            Route.Add(route + "/filter?{query}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Removes the '?' and lowercases keys and values alike, as in the customer
                    // filter.
                    string query = myRequest.Url.Query.Remove(0, 1).ToLower();
                    NameValueCollection dict = System.Web.HttpUtility.ParseQueryString(query);
                    // A repeated key becomes a single entry whose value is comma-joined.
                    Dictionary<string, string> dataDict = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);
                    // Unlike the customer filter, the date range here is always applied, so a
                    // query with no dates returns only orders dated today.
                    DateTime startDate = DateTime.Now.Date;
                    DateTime endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                    short[] orderType = null;
                    short[] Status = null;
                    short[] sendStatus = null;
                    short[] paymentMethod = null;
                    var filter = new JObject();
                    filter.Add("Logic", "And");
                    var Filters = new JArray();
                    foreach (KeyValuePair<string, string> filter2 in dataDict)
                    {
                        if (filter2.Key.ToLower() == "startDate".ToLower())
                        {
                            startDate = DateTime.Parse(filter2.Value);
                            continue;
                        }
                        if (filter2.Key.ToLower() == "endDate".ToLower())
                        {
                            endDate = DateTime.Parse(filter2.Value);
                            // A date without a time is extended to 23:59:59 of that day; a value
                            // with a time is kept as given.
                            if (endDate.TimeOfDay == TimeSpan.Parse("00:00:00"))
                            {
                                endDate = DateTime.Parse(filter2.Value).AddDays(1).AddSeconds(-1);
                            }
                            else
                            {
                                endDate = DateTime.Parse(filter2.Value);
                            }

                            continue;
                        }

                        if (filter2.Key.ToLower() == "orderType".ToLower())
                        {
                            // '|'-separated codes become an array, e.g. 'orderType=1|3' gives {1,
                            // 3}; a part that is not a short throws and yields 400. The continue
                            // keeps the key out of the equality filters.
                            orderType = filter2.Value.Split('|').Select(n => short.Parse(n)).ToArray();
                            continue;
                        }
                        if (filter2.Key.ToLower() == "Status".ToLower())
                        {
                            Status = filter2.Value.Split('|').Select(n => short.Parse(n)).ToArray();
                            continue;
                        }
                        if (filter2.Key.ToLower() == "sendStatus".ToLower())
                        {
                            sendStatus = filter2.Value.Split('|').Select(n => short.Parse(n)).ToArray();
                            continue;
                        }

                        if (filter2.Key.ToLower() == "paymentMethod".ToLower())
                        {
                            paymentMethod = filter2.Value.Split('|').Select(n => short.Parse(n)).ToArray();
                            continue;
                        }

                        // Each remaining key becomes an EQ condition on the field of that name,
                        // joined with And.
                        JObject Filters2 = new JObject
                        {
                            { "Field", filter2.Key },
                            { "Operator", "EQ" },
                            { "Value", filter2.Value }
                        };
                        Filters.Add(Filters2);
                    }
                    filter.Add("Filters", Filters);
                    var dlist = new DynamicFilterInfo();

                    dlist = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter.ToString());
                    var select = MySqlORM.DB.Select<OnlineOrders>();
                    // Filters on OrderDate, the order's own date, between the start and end worked
                    // out above.
                    select.Where(d => d.OrderDate.Between(startDate, endDate));
                    select.OrderByDescending(o => o.Id);
                    // With only known keys present, Filters is empty and no dynamic condition is
                    // added.
                    if (dlist.Filters.Count > 0)
                    {
                        select.WhereDynamicFilter(dlist);
                    }
                    
                    

                    // No paging here: every matching order is returned.
                    List<OnlineOrders> list = select.ToList();

                    var Json = SerializeData(list);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(Json, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }

            }

            , Enum.ApiMethods.Method.GET.ToString());

            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Bundles the order and its items so the client gets the whole order in one
                    // reply.
                    OrderListModel mod = new OrderListModel();

                    // An id that is not a valid ulong throws and gives 400.
                    OnlineOrders myOrder = MySqlORM.DB.Select<OnlineOrders>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();
                    mod.OnlineOrder = myOrder;
                    List<OnlineOrderItems> items = new List<OnlineOrderItems>();
                    // When no order has the id, myOrder is null and reading its Id throws, so the
                    // catch replies 400.
                    List<OnlineOrderItems> dbitems = MySqlORM.DB.Select<OnlineOrderItems>().Where(item => item.OrderId == myOrder.Id).ToList();

                    foreach (OnlineOrderItems item in dbitems)
                    {
                        List<OnlineOrderModifies> Additionals = new List<OnlineOrderModifies>();
                        // One query per item loads its modifier rows, so an order with N items
                        // costs N extra queries; they are attached as Additionals and nested under
                        // the item.
                        List<OnlineOrderModifies> dbadditionals = MySqlORM.DB.Select<OnlineOrderModifies>().Where(additonal => additonal.ItemId == item.Id).ToList();
                        foreach (OnlineOrderModifies dbadditional in dbadditionals)
                        {
                            Additionals.Add(dbadditional);
                        }
                        item.Additionals = Additionals;

                        items.Add(item);

                    }
                    mod.OnlineItems = items;

                    var listorderJson = SerializeData(mod);
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(listorderJson, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }

            }

            , Enum.ApiMethods.Method.GET.ToString());

            //刪除訂單
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream stream = myRequest.InputStream)
                    using (StreamReader reader = new StreamReader(stream, myRequest.ContentEncoding))
                    {
                        // Only the key is set, since the delete matches on the entity's primary
                        // key.
                        OnlineOrders items = new OnlineOrders();
                        items.Id = uint.Parse(data["id"]);
                        // Returns the number of deleted rows, 0 when no order has that id; an id
                        // outside the uint range throws and gives 400.
                        int count = MySqlORM.DB.Delete<OnlineOrders>().Where(items).ExecuteAffrows();
                        var pageJson = SerializeData(count);
                        myResponse.WithContentType("application/json");
                        myResponse.WithCORS();
                        myResponse.WithCode(HttpStatusCode.OK);
                        GZipResponse(pageJson, myRequest, myResponse);
                    }

                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, Enum.ApiMethods.Method.DELETE.ToString());



        }
    }
}
