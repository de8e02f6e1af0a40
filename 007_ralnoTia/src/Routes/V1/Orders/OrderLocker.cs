/*
 * Exposes three HTTP endpoints that use an order's Locked column as a lock: the string "0" means
 * free, and any other value is the code of whoever holds it. One GET lists locked orders with
 * paging and with filters built from the query string. A second GET returns one order only when
 * the given code holds it, and a PUT takes or releases a lock. All three query OrderLists through
 * the shared MySqlORM.DB, serialize with SerializeData and write through GZipResponse. Any
 * exception becomes a 400 whose body is the exception message, and lock changes run under one
 * static monitor so they happen one at a time within this process.
 */
using FreeSql;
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
using ralnoTia.Models;

namespace ralnoTia.Routes.V1.Orders
{
    public class OrderLocker : BaseRoute
    {
        private string route;
        /// <summary>
        /// Static, so one monitor is shared by every OrderLocker instance and the read-then-update
        /// in the lock/unlock handler cannot interleave between requests served by this process; it
        /// has no effect across processes or on other writers of the table.
        /// </summary>
        private static object lockme = new object();
        public OrderLocker() {
            // Base path for all three routes below; each handler appends its own segments to it.
            route = GetRoutePath(this);

            //查询记录
            SimpleHttp.Route.Add(route + "/{page}/{perpage}/filter?{query}", (myRequest, myResponse, data) => {
                try
                {
                    // Url.Query starts with '?', which Remove(0, 1) strips. The whole string is
                    // lowercased, values included, so keys are compared in lower case below and
                    // equality filters use lowercased values. An empty query makes Remove throw,
                    // giving a 400.
                    string query_string = myRequest.Url.Query.Remove(0, 1).ToLower();
                    NameValueCollection dict = HttpUtility.ParseQueryString(query_string);
                    Dictionary<string, string> query = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);

                    //筛选时间范围=============================================
                    DateTime startDate = DateTime.Now.Date;
                    // The defaults are today 00:00:00 to 23:59:59 and apply only once dateFilter
                    // is set, so when just one of startDate or endDate is given, the other keeps
                    // today's bound.
                    DateTime endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                    bool dateFilter = false;

                    // Builds by hand the JSON shape of FreeSql's DynamicFilterInfo, which is
                    // deserialized further down: Logic "And" over a Filters list of
                    // Field/Operator/Value entries.
                    JObject jObject = new JObject();
                    jObject.Add("Logic", "And");
                    JArray jArray = new JArray();

                    foreach (var item in query)
                    {
                        if (item.Key.ToLower() == "startDate".ToLower())
                        {
                            dateFilter = true;
                            startDate = DateTime.Parse(item.Value);
                        }
                        else if (item.Key.ToLower() == "endDate".ToLower())
                        {
                            dateFilter = true;
                            DateTime end = DateTime.Parse(item.Value);
                            // A value with no time part parses to midnight and is widened to the
                            // last second of that day, so a bare date D becomes D 23:59:59 and the
                            // whole day is included; a value with a time is used as given.
                            if (end.TimeOfDay == TimeSpan.Parse("00:00:00"))
                            {
                                endDate = DateTime.Parse(item.Value).AddDays(1).AddSeconds(-1);
                            }
                            else
                            {
                                endDate = DateTime.Parse(item.Value);
                            }
                        }
                        else
                        {
                            // Every other query key becomes an equality test on the column of that
                            // name, and all of them are ANDed together; page and perpage come from
                            // the path, not from this dictionary.
                            JObject jObject1 = new JObject{
                            { "Field", item.Key },
                            { "Operator", "EQ" },
                            { "Value", item.Value }
                        };
                            jArray.Add(jObject1);
                        }
                    }

                    jObject.Add("Filters", jArray);

                    var filterModel = JsonConvert.DeserializeObject<DynamicFilterInfo>(jObject.ToString());
                    var model = MySqlORM.DB.Select<OrderLists>();

                    if (dateFilter)
                    {
                        model.Where(d => d.CreatedAt.Between(startDate, endDate));
                    }

                    // WhereDynamicFilter is skipped when no field filters were given, leaving only
                    // the date and lock conditions.
                    if (filterModel.Filters.Count > 0)
                    {
                        model.WhereDynamicFilter(filterModel);
                    }

                    // Lists only locked orders, meaning any row whose Locked is not the free
                    // marker "0".
                    model.Where(o => o.Locked != "0");
                    // Count runs before Page, so it reports the total number of matches rather
                    // than the size of the returned page.
                    model.Count(out long Count);

                    // A perpage of 0 or less returns every match unpaged; page goes straight to
                    // FreeSql's Page, which numbers pages from 1.
                    if (int.Parse(data["perpage"]) > 0)
                    {
                        model.Page(int.Parse(data["page"]), int.Parse(data["perpage"]));
                    }
                    model.OrderByDescending(c => c.Id);
                    var items = model.ToList();
                    var json = new ListPageModel();
                    json.List = items;
                    json.Count = Count;
                    var item_found = SerializeData(json);

                    myResponse
                        .WithContentType("application/json")
                        .WithCORS()
                        .WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(item_found, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse
                        .WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
            //查询记录
            SimpleHttp.Route.Add(route + "/{orderId}/{code}", (myRequest, myResponse, data) => {
                try
                {
                    // Returns the order only when it exists and the supplied code currently holds
                    // its lock; otherwise ToOne yields null, which is serialized as the body. A
                    // non-numeric orderId throws and gives 400.
                    var items = MySqlORM.DB.Select<OrderLists>()
                        .Where(ul => ul.Id == ulong.Parse(data["orderId"]))
                        .Where(o => o.Locked == data["code"]).ToOne();

                    var item_found = SerializeData(items);

                    myResponse
                        .WithCORS()
                        .WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(item_found, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse
                        .WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            SimpleHttp.Route.Add(route + "/{orderId}/{code}/{operation}", (myRequest, myResponse, data) => {
                try
                {
                    // Reading the current Locked value and writing the new one happen inside this
                    // block, so two requests in this process cannot both see "0" and both take the
                    // lock.
                    lock (lockme)
                    {
                        int rowAffected = 0;
                        string code = data["code"];
                        sbyte operation = sbyte.Parse(data["operation"]);
                        var orderId = ulong.Parse(data["orderId"]);
                        // A non-zero orderId finds the order by id; orderId 0 finds it by lock
                        // code instead, giving the first order whose Locked equals the code.
                        ISelect<OrderLists> select = MySqlORM.DB.Select<OrderLists>();
                        if (orderId != 0)
                        {
                            select.Where(ul => ul.Id == orderId);
                        }
                        if (orderId == 0)
                        {
                            select.Where(o => o.Locked == code);
                        }

                        var items = select.ToOne();

                        // Result codes: 1 means locked or already held by this code, -1 means held
                        // by another code, and 0 means nothing was done; for unlock the result is
                        // the number of rows cleared. Any operation other than 0 or 1 leaves 0.
                        switch (operation)
                        {
                            //上锁
                            case 1:
                                // Locking needs an explicit id; with orderId 0 or an unknown id
                                // the result stays 0.
                                if (items != null && orderId != 0)
                                {
                                    string locked = items.Locked;
                                    if (locked == "0")
                                    {
                                        // The update matches by id only and returns the affected
                                        // row count, normally 1.
                                        rowAffected = MySqlORM.DB.Update<OrderLists>().Where(ul => ul.Id == orderId).Set(o => o.Locked, code).ExecuteAffrows();
                                    }
                                    else if (locked == code)
                                    {
                                        // Re-locking with the same code succeeds without a write,
                                        // so repeating the request gives the same result.
                                        rowAffected = 1;
                                    }
                                    else
                                    {
                                        rowAffected = -1;
                                    }
                                }
                                break;
                            //解锁
                            case 0:
                                if (items != null)
                                {
                                    string locked = items.Locked;
                                    if (locked == "0")
                                    {
                                        // An order that is already free has nothing to clear and
                                        // reports 0, the same as a missing order.
                                        rowAffected = 0;
                                    }
                                    else if (locked != "0")
                                    {
                                        // With an id, the row is cleared whatever code holds it.
                                        // With orderId 0, every order held by the code is cleared,
                                        // so the count can exceed 1.
                                        var model = MySqlORM.DB.Update<OrderLists>();
                                        if (orderId != 0)
                                        {
                                            model.Where(ul => ul.Id == orderId);
                                            model.Set(o => o.Locked, "0");
                                        }
                                        if (orderId == 0)
                                        {
                                            model.Where(o => o.Locked == code);
                                            model.Set(o => o.Locked, "0");
                                        }

                                        rowAffected = model.ExecuteAffrows();
                                    }
                                }
                                break;
                        }

                        var item_found = SerializeData(rowAffected);
                        myResponse
                            .WithContentType("application/json")
                            .WithCORS()
                            .WithCode(HttpStatusCode.OK);
                        GZipResponse(item_found, myRequest, myResponse);
                    }
                }
                catch (Exception ex)
                {
                    myResponse
                        .WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.PUT.ToString());

        }
    }
}
