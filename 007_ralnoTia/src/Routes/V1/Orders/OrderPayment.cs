/*
 * Serves order payment records over HTTP: listing them, filtering them by query string, fetching
 * those of one order, upserting one from a JSON body, and deleting one by id. Each handler reads
 * its input from the route data, the query string or the body, runs one FreeSql call against
 * OrderPayments, serializes the result with SerializeData and writes it through GZipResponse with
 * CORS and status 200. Any exception in a handler becomes a 400 whose body is the exception
 * message. The three read handlers load the RefundLists and ThirdpartyPayments collections, so
 * every payment comes back with its related rows. The POST and PUT handlers run the same upsert
 * code.
 */
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Enum;
using ralnoTia.Entity.Order;

namespace ralnoTia.Routes.V1.Orders
{
    public class OrderPayment : BaseRoute
    {
        /// <summary>
        /// Base path set once in the constructor; the other handlers append "/filter?{query}" or
        /// "/{id}" to it.
        /// </summary>
        private string route;
        public OrderPayment()
        {
            route = GetRoutePath(this);

            // get all
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                // Returns every payment whose Status is not -1, so rows marked -1 are left out.
                // There is no paging, so all other rows are loaded at once.
                try
                {
                    var _result = MySqlORM.DB.Select<OrderPayments>()
                    .Where(p => p.Status != -1)
                    .IncludeMany(p => p.RefundLists)
                    .IncludeMany(p => p.ThirdpartyPayments)
                    .ToList();

                    string responseStr = SerializeData(_result);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(responseStr, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            // filter
            Route.Add(route + "/filter?{query}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Turns the query string into a FreeSql DynamicFilterInfo. Every key except
                    // batchid becomes an equality filter, and the filters are joined by And;
                    // batchid becomes a typed uint condition instead. Example: ?batchid=7&status=1
                    // gives BatchId == 7 plus {Field: status, Operator: Eq, Value: 1}.
                    const string BatchId = "BatchId";
                    // Drops the leading '?' and lowercases the whole query, keys and values alike.
                    // Field names therefore reach the dynamic filter in lower case, and batchid
                    // matches in any case the caller used.
                    var queries = myRequest.Url.Query.Remove(0, 1).ToLower();
                    var dict = HttpUtility.ParseQueryString(queries);
                    // ParseQueryString returns a key given more than once as one comma-joined
                    // value, so each key appears once in this dictionary.
                    Dictionary<string, string> dictFilters = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);
                    uint? batchID = null;

                    JObject queryBase = new JObject();
                    queryBase.Add("Logic", "And");
                    JArray jArray = new JArray();
                    foreach (var item in dictFilters)
                    {
                        if (item.Key.ToLower() == BatchId.ToLower())
                        {
                            // uint.Parse throws on a batchid that is non-numeric or negative, and
                            // the catch then returns 400.
                            batchID = uint.Parse(item.Value);
                            continue;
                        }

                        JObject query = new JObject
                    {
                        { "Field", item.Key },
                        { "Operator", "Eq" },
                        { "Value", item.Value },
                    };

                        jArray.Add(query);
                    }

                    queryBase.Add("Filters", jArray);

                    // Filters is an empty array rather than null when only batchid, or nothing,
                    // was passed; the Count check below relies on that.
                    DynamicFilterInfo dynamicFilterInfo = JsonConvert.DeserializeObject<DynamicFilterInfo>(queryBase.ToString());

                    var dbFilter = MySqlORM.DB.Select<OrderPayments>();
                    if (batchID != null)
                    {
                        // No Status condition is added on this route, unlike the list route, so
                        // rows with Status -1 can appear in filter results.
                        dbFilter.Where(o => o.BatchId == batchID);
                    }

                    // WhereDynamicFilter is skipped when there are no filters, which leaves either
                    // the batchid condition alone or no condition at all.
                    if (dynamicFilterInfo.Filters.Count > 0)
                    {
                        dbFilter.WhereDynamicFilter(dynamicFilterInfo);
                    }

                    dbFilter.IncludeMany(p => p.RefundLists);
                    dbFilter.IncludeMany(p => p.ThirdpartyPayments);

                    var _result = dbFilter.ToList();

                    string responseStr = SerializeData(_result);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(responseStr, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            // get
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Matches on OrderId rather than on the payment Id and keeps only rows with
                    // Status 1. The result is a list of that order's payments and may be empty. If
                    // data["id"] fails UInt64.Parse, the handler returns 400.
                    var _result = MySqlORM.DB.Select<OrderPayments>()
                            .Where(o => o.OrderId == UInt64.Parse(data["id"]))
                            .Where(p => p.Status == 1)
                            .IncludeMany(p => p.RefundLists)
                            .IncludeMany(p => p.ThirdpartyPayments)
                            .ToList();

                    string responseStr = SerializeData(_result);
                    myResponse.WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(responseStr, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            // insert or updata
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // Reads the whole body as one OrderPayments JSON object and upserts it through
                    // the repository, then echoes back the entity the repository returns.
                    // Malformed JSON throws and gives 400.
                    using (var body = myRequest.InputStream)
                    using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                    {
                        var stringData = reader.ReadToEnd();
                        OrderPayments itmes = JsonConvert.DeserializeObject<OrderPayments>(stringData);

                        OrderPayments _result = MySqlORM.DB.GetGuidRepository<OrderPayments>().InsertOrUpdate(itmes);
                        string responseStr = SerializeData(_result);
                        myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                        GZipResponse(responseStr, myRequest, myResponse);
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());

            // update
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Runs the same upsert as the POST handler, so whether a row is inserted or
                    // updated depends on the key fields in the body.
                    using (var body = myRequest.InputStream)
                    using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                    {
                        var stringData = reader.ReadToEnd();
                        OrderPayments itmes = JsonConvert.DeserializeObject<OrderPayments>(stringData);

                        OrderPayments _result = MySqlORM.DB.GetGuidRepository<OrderPayments>().InsertOrUpdate(itmes);
                        string responseStr = SerializeData(_result);
                        myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                        GZipResponse(responseStr, myRequest, myResponse);
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.PUT.ToString());

            // delete
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var body = myRequest.InputStream)
                    using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                    {
                        // Builds an entity that holds only the Id taken from the path and deletes
                        // by that entity, so the match is on the primary key. The response is the
                        // affected row count, which is 0 when no row has that id.
                        OrderPayments itmes = new OrderPayments();
                        itmes.Id = uint.Parse(data["id"]);
                        var _result = MySqlORM.DB.Delete<OrderPayments>().Where(itmes).ExecuteAffrows();

                        string responseStr = SerializeData(_result);
                        myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                        GZipResponse(responseStr, myRequest, myResponse);
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.DELETE.ToString());

        }
    }
}
