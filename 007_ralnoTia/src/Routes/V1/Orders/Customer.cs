/*
 * Registers the customer HTTP endpoints on the shared Route table: a filtered and paged list, a
 * lookup by id, a create-or-update keyed on phone number, an update by id and a delete by id. Each
 * handler reads route values from data, and for writes a JSON body. It runs a FreeSql query
 * through MySqlORM.DB, serializes the result with SerializeData and sends it through GZipResponse.
 * Any exception inside a handler is caught and answered with 400 and the exception message as the
 * body, so bad numbers, dates or JSON all surface the same way. All routes are wired in the
 * constructor.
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
    public class Customer : BaseRoute
    {
        /// <summary>
        /// Base path from GetRoutePath; every handler below appends its own pattern to it.
        /// </summary>
        private string route;
        public Customer()
        {
            route = GetRoutePath(this);
            // Filtered customer list: the page and perpage values come from the path, and the
            // filter conditions come from the query string.
            Route.Add(route + "/{page}/{perpage}/filter?{query}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Drops the leading '?' and lowercases the whole query, so both keys and
                    // values reach the filters in lower case; e.g. '?Phone=0912&Name=Ann' becomes
                    // 'phone=0912&name=ann'.
                    string query = myRequest.Url.Query.Remove(0, 1).ToLower();
                    NameValueCollection dict = System.Web.HttpUtility.ParseQueryString(query);
                    // ParseQueryString joins a repeated key's values with commas, so a duplicated
                    // key becomes one entry whose value is comma-joined.
                    Dictionary<string, string> dataDict = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);
                    //預設今天;
                    DateTime startDate = DateTime.Now.Date;
                    // Last second of today, so Between covers the whole current day.
                    DateTime endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                    string Phone = "";
                    // The date range is applied only when startDate or endDate appears; without
                    // either, the defaults above are ignored and customers from every date match.
                    bool hasStartEndDate = false;
                    var filter = new JObject();
                    filter.Add("Logic", "And");
                    var Filters = new JArray();
                    foreach (KeyValuePair<string, string> filter2 in dataDict)
                    {
                        if (filter2.Key.ToLower()== "startDate".ToLower())
                        {
                            hasStartEndDate = true;
                            // A value DateTime.Parse cannot read throws, and the catch answers
                            // 400.
                            startDate = DateTime.Parse(filter2.Value);
                            continue;
                        }
                        if (filter2.Key.ToLower() == "endDate".ToLower())
                        {
                            hasStartEndDate = true;
                            endDate = DateTime.Parse(filter2.Value);
                            // A value with no time part parses to midnight, so it is moved to
                            // 23:59:59 of that day to include the whole day; a value with a time
                            // keeps that exact moment.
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
                        if (filter2.Key.ToLower() == "Phone".ToLower())
                        {
                            // Kept out of the equality filters because the phone is matched by its
                            // start or end below.
                            Phone = filter2.Value;
                            continue;
                        }
                        // Every other key becomes an equality condition on the field of that name;
                        // e.g. 'status=1' adds {Field: status, Operator: EQ, Value: 1}.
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

                    // The built JSON is read into FreeSql's DynamicFilterInfo, with all conditions
                    // joined by And.
                    dlist = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter.ToString());
                    var select = MySqlORM.DB.Select<Customers>();
                    if (!string.IsNullOrEmpty(Phone))
                        select.Where(c=> c.Phone.StartsWith(Phone)||c.Phone.EndsWith(Phone));
                    if (hasStartEndDate)
                    {
                        select.Where(d => d.CreatedAt.Between(startDate, endDate));
                    }
                    // Skipped when every key was handled above, since Filters is then empty.
                    if (dlist.Filters.Count > 0)
                    {
                        select.WhereDynamicFilter(dlist);
                    }
                    // Count runs before Page, so total is the number of all matching rows, not
                    // just the rows of the current page.
                    select.Count(out long total);
                    // A perpage of 0 or less returns every matching row unpaged; a page or perpage
                    // that is not an integer throws and gives 400.
                    if (int.Parse(data["perpage"]) > 0)
                    {
                        select.Page(int.Parse(data["page"]), int.Parse(data["perpage"]));
                    }
                    select.OrderByDescending(c => c.Id);
                    List<Customers> list = select.ToList();
                    // Carries both the rows and the overall total in one response.
                    ListPageModel mod = new ListPageModel();
                    mod.List = list;
                    mod.Count = total;
                    var listorderJson = SerializeData(mod);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(listorderJson, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    // The same 400 reply is used by every handler in this class, with the
                    // exception text as the body.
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
                    // Looks up one customer by the numeric id from the path; an id that is not a
                    // valid ulong throws and gives 400.
                    Customers model = MySqlORM.DB.Select<Customers>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();
                    var Json = SerializeData(model);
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

            //新增客戶
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // Reads the whole request body as text in the request's declared encoding
                    // before deserializing it.
                    using (Stream stream = myRequest.InputStream)
                    using (StreamReader reader = new StreamReader(stream, myRequest.ContentEncoding))
                    {
                        string content = reader.ReadToEnd();
                        Customers items = JsonConvert.DeserializeObject<Customers>(content);
                        // Checks for a customer with exactly the same phone so that posting a
                        // known phone does not create a second row.
                        var ifExistCustomer = MySqlORM.DB.Select<Customers>().Where(c => c.Phone == items.Phone).ToOne();
                        if (ifExistCustomer != null)
                        {
                            // Copying the existing Id makes InsertOrUpdate update that row instead
                            // of inserting a new one.
                            items.Id = ifExistCustomer.Id;
                        }
                        // InsertOrUpdate chooses between insert and update by primary key, and the
                        // saved entity is sent back.
                        var result = MySqlORM.DB.GetGuidRepository<Customers>().InsertOrUpdate(items);


                        var pageJson = SerializeData(result);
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
            }, Enum.ApiMethods.Method.POST.ToString());



            //修改客戶
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream stream = myRequest.InputStream)
                    using (StreamReader reader = new StreamReader(stream, myRequest.ContentEncoding))
                    {
                        string content = reader.ReadToEnd();
                        Customers items = JsonConvert.DeserializeObject<Customers>(content);
                        // The path id overrides any Id in the body, so the body cannot redirect
                        // the update to another row; an id outside the uint range throws and gives
                        // 400.
                        items.Id = uint.Parse(data["id"]);
                        var result = MySqlORM.DB.GetGuidRepository<Customers>().InsertOrUpdate(items);

                        var pageJson = SerializeData(result);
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
            }, Enum.ApiMethods.Method.PUT.ToString());

            //刪除客戶
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream stream = myRequest.InputStream)
                    using (StreamReader reader = new StreamReader(stream, myRequest.ContentEncoding))
                    {
                        // An entity holding only the id is enough, because the delete below
                        // matches on its key.
                        Customers items = new Customers();
                        items.Id = uint.Parse(data["id"]);
                        // Deletes by the entity's primary key and returns the affected row count,
                        // which is 0 when no customer has that id.
                        int count = MySqlORM.DB.Delete<Customers>().Where(items).ExecuteAffrows();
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
