/*
 * Registers HTTP endpoints for BatchNotifications records under a prefix from GetRoutePath: a
 * paged GET and a filtered GET that both return only unread notifications newest id first, a PUT
 * that inserts or updates from a JSON body, and a DELETE by numeric id. Every handler goes through
 * the shared MySqlORM.DB instance, serializes its result with SerializeData and hands it to
 * GZipResponse after setting JSON content type, CORS headers and status. Any exception is caught
 * and answered with 400 carrying the exception message, so bad ids, page numbers, dates or JSON
 * all fail the same way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Enum;
using FreeSql.Internal.Model;

namespace ralnoTia.Routes.V1.Common
{
    public class BatchNotification : BaseRoute
    {
        /// <summary>
        /// Path prefix for all routes below; it must be set before the Route.Add calls that build
        /// on it.
        /// </summary>
        string route;

        public BatchNotification()
        {
            route = GetRoutePath(this);

            // Page and perpage are parsed with int.Parse, so non-numeric segments throw and
            // produce a 400 reply.
            Route.Add(route + "/{page}/{perpage}", (myRequest, myResponse, data) =>
            {
                try
                {
                    long total;
                    // FreeSql builds the SQL only at ToList, so the Where and OrderByDescending
                    // added after Page still apply before paging: page 1 with perpage 10 gives the
                    // ten highest-id rows whose IsRead is 0.
                    var results = MySqlORM.DB.Select<BatchNotifications>()
                        .Count(out total)
                        .Page(int.Parse(data["page"]), int.Parse(data["perpage"]))
                        .OrderByDescending(o => o.Id)
                        .Where(o => o.IsRead == 0)
                        .ToList();
                    var json = SerializeData(results);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
            
            // Returns unread notifications created within a date window, optionally narrowed by
            // further field equality tests from the query string.
            Route.Add(route + "/filter?{query}", (myRequest, myResponse, data) =>
            {
                try
                {
                    //Get the url parameters
                    string url = myRequest.Url.Query.Remove(0, 1).ToLower();
                    // The query string was lowercased as a whole, so both keys and values arrive
                    // in lower case; a repeated key yields a single comma-joined value from the
                    // collection.
                    System.Collections.Specialized.NameValueCollection dict = HttpUtility.ParseQueryString(url);
                    var queryDict = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);

                    // Without date keys the window is today from 00:00:00 through 23:59:59.
                    DateTime startDate = DateTime.Now.Date, endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                    JObject jsonObject = new JObject
                    {
                        {"Logic", "And"},
                        {"Filters", new JArray()}
                    };
                    foreach (var item in queryDict)
                    {
                        // Matches the lowercase key "startdate"; its value, time included, becomes
                        // the lower bound.
                        if (item.Key.ToLower() == "startDate".ToLower())
                        {
                            startDate = DateTime.Parse(item.Value);
                        }
                        else if (item.Key.ToLower() == "endDate".ToLower())
                        {
                            // A date with no time part is widened to the end of that day, so a
                            // bare day D becomes D 23:59:59; a value with a time is kept as given.
                            if (DateTime.Parse(item.Value).TimeOfDay == TimeSpan.Parse("00:00:00"))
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
                            // Any key other than the two dates becomes an EQ condition on the
                            // field named by the key, joined to the rest with And.
                            JObject jObj = new JObject
                            {
                                {"Field", item.Key},
                                {"Operator", "EQ"},
                                {"Value", item.Value}
                            };
                            ((JArray)jsonObject["Filters"]).Add(jObj);
                        }
                    }
                    
                    // The JObject matches DynamicFilterInfo's JSON layout, so one deserialize call
                    // yields the filter object.
                    DynamicFilterInfo filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(jsonObject.ToString());
                    var query = MySqlORM.DB.Select<BatchNotifications>();
                    // These calls change the select builder itself, so the date window, unread
                    // test and ordering stay on query without reassignment.
                    query.Where(d => d.CreatedAt.Between(startDate, endDate)).OrderByDescending(o => o.Id)
                        .Where(o => o.IsRead == 0);
                    // When only date keys were sent the Filters list is empty and no dynamic
                    // filter is applied.
                    if (filter.Filters.Count > 0)
                        query.WhereDynamicFilter(filter);
                    var results = query.ToList();
                    var json = SerializeData(results);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            // The stored record, key included, comes from the JSON body; the {id} segment plays no
            // part here.
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream bodyStream = myRequest.InputStream)
                    {
                        using (StreamReader streamReader = new StreamReader(bodyStream, myRequest.ContentEncoding))
                        {
                            var requestText = streamReader.ReadToEnd();

                            var dataRequest = JsonConvert.DeserializeObject<BatchNotifications>(requestText);
                            // InsertOrUpdate inserts when the body's key has no row yet and
                            // updates the existing row otherwise; the returned entity is
                            // serialized back.
                            var results = MySqlORM.DB.GetGuidRepository<BatchNotifications>().InsertOrUpdate(dataRequest);
                            var json = SerializeData(results);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(json, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.PUT.ToString());
            
            // Shares the PUT route's path; the DELETE method string is what selects this handler.
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream bodyStream = myRequest.InputStream)
                    {
                        using (StreamReader streamReader = new StreamReader(bodyStream, myRequest.ContentEncoding))
                        {
                            // Only Id is set, and this entity is used as the match for the delete;
                            // uint.Parse rejects negative or non-numeric ids with an exception.
                            var item = new BatchNotifications()
                            {
                                Id = uint.Parse(data["id"])
                            };
                            
                            // ExecuteAffrows gives the number of rows removed, so a missing id
                            // returns 0 with status 200.
                            var results = MySqlORM.DB.Delete<BatchNotifications>().Where(item).ExecuteAffrows();
                            var json = SerializeData(results);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(json, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.DELETE.ToString());
        }
    }
}
