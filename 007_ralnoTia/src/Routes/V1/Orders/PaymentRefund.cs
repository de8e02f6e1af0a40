/*
 * Registers five HTTP handlers for payment refund records under this class's route path: a paged
 * list, a date-ranged filtered list, a lookup by id, a POST that inserts or updates a refund, and
 * a DELETE by id. Each handler reads or writes PaymentRefundLists through the shared DB instance
 * and sends the serialized result through GZipResponse with status 200. Any exception becomes a
 * 400 carrying the exception message. The GET-by-id and DELETE handlers share the "/{id}" path and
 * are told apart only by the HTTP method passed as the last argument.
 */
using ralnoTia.Common;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using static ralnoTia.Common.MySqlORM;
using FreeSql;
using ralnoTia.Enum;
using FreeSql.Internal.Model;
using System.Collections.Specialized;
using Newtonsoft.Json.Linq;
using System.Web;
using System.Linq;
using ralnoTia.Entity.Order;

namespace ralnoTia.Routes.V1.Orders
{
    public class PaymentRefund : BaseRoute
    {
        string route;

        public PaymentRefund()
        {
            route = GetRoutePath(this);

            // GET /Routes 
            // return paginated items
            SimpleHttp.Route.Add(route + "/{page}/{perpage}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // The total row count is captured by Count(out Count) but only the requested
                    // page is returned.
                    long Count;
                    // Page takes the page number and the page size from the path. Values that are
                    // not integers cause int.Parse to throw, which produces a 400. Results are
                    // sorted by descending Id.
                    var res = DB.Select<PaymentRefundLists>()
                                .Count(out Count)
                                .Page(int.Parse(data["page"]), int.Parse(data["perpage"]))
                                .OrderByDescending(o => o.Id)
                                .ToList();
                    var output = SerializeData(res);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(output, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, Enum.ApiMethods.Method.GET.ToString());

            // GET /Routes/filter?query
            SimpleHttp.Route.Add(route + "/filter?{query}", (myRequest, myResponse, data) =>
            {
                try
                {
                    var query = myRequest.Url.Query;
                    // The leading '?' of Url.Query is removed before parsing. With no query at
                    // all, Remove throws and the handler answers 400.
                    query = query.Remove(0, 1);
                    // Lowercasing the entire query means keys and values are compared and filtered
                    // in lower case, and the date keys match as "startdate" and "enddate".
                    query = query.ToLower();
                    NameValueCollection dict = HttpUtility.ParseQueryString(query);
                    var queryDict = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);
                    var startDate = DateTime.Now.Date;
                    // Without date keys, the window runs from the start of today to 23:59:59
                    // today.
                    var endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                    JObject jObj = new JObject();
                    jObj.Add("Logic", "And");
                    var Filters = new JArray();

                    foreach (var KeyVal in queryDict)
                    {
                        // startDate is used exactly as parsed. A bare day therefore starts at
                        // 00:00:00, and an unparsable value throws and gives 400.
                        if (KeyVal.Key.ToLower() == "startDate".ToLower())
                        {
                            startDate = DateTime.Parse(KeyVal.Value);
                        }
                        else if (KeyVal.Key.ToLower() == "endDate".ToLower())
                        {
                            // A midnight endDate is treated as a whole day and moved to 23:59:59
                            // of that day. An endDate with an explicit time is kept as given.
                            if (DateTime.Parse(KeyVal.Value).TimeOfDay == TimeSpan.Parse("00:00:00"))
                            {
                                endDate = DateTime.Parse(KeyVal.Value).AddDays(1).AddSeconds(-1);
                            }
                            else
                            {
                                endDate = DateTime.Parse(KeyVal.Value);
                            }
                        }
                        else
                        {
                            // Each remaining key becomes an "EQ" condition on the property of that
                            // name, and all conditions must hold because the logic is "And".
                            JObject Filter = new JObject
                            {
                                { "Field", KeyVal.Key},
                                { "Operator", "EQ"},
                                { "Value", KeyVal.Value}
                            };
                            Filters.Add(Filter);
                        }
                    }
                    jObj.Add("Filters", Filters);
                    // Serializing to a JObject and then deserializing yields a DynamicFilterInfo.
                    // An unknown field name surfaces as an exception when the query runs, which
                    // returns 400.
                    var _filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(jObj.ToString());
                    var select = DB.Select<PaymentRefundLists>();
                    select.OrderByDescending(o => o.Id);
                    // The CreatedAt window applies to every filter request, and both ends of the
                    // window are inclusive.
                    select.Where(d => d.CreatedAt.Between(startDate, endDate));
                    // The dynamic filter is added only when there are non-date conditions.
                    // Otherwise the date window is the only restriction.
                    if (_filter.Filters.Count > 0)
                    {
                        select.WhereDynamicFilter(_filter);
                    }
                    var res = select.ToList();
                    var output = SerializeData(res);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(output, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Enum.ApiMethods.Method.GET.ToString());

            // GET /Routes/{id}
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // When no refund has this id, ToOne gives null and that is serialized as the
                    // response. A malformed id throws in ulong.Parse and returns 400.
                    var res = DB.Select<PaymentRefundLists>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();
                    var output = SerializeData(res);
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(output, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Enum.ApiMethods.Method.GET.ToString());

            // POST /Routes
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream receiveStream = myRequest.InputStream)
                    {
                        using (StreamReader readStream = new StreamReader(receiveStream, myRequest.ContentEncoding))
                        {
                            var input = readStream.ReadToEnd();
                            // The body is taken as-is, with no operator or token lookup, unlike
                            // the void handler. Malformed JSON throws and gives 400.
                            var order = JsonConvert.DeserializeObject<PaymentRefundLists>(input);

                            PaymentRefundLists myEntity = null;
                            // The save runs inside a transaction, so a failure leaves no partial
                            // write and falls through to the 400 reply.
                            DB.Transaction(() =>
                            {
                                // InsertOrUpdate inserts a new row or updates the existing one
                                // with the same key, then returns the stored entity for the
                                // response.
                                myEntity = DB.GetGuidRepository<PaymentRefundLists>().InsertOrUpdate(order);
                            });

                            var output = SerializeData(myEntity);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(output, myRequest, myResponse);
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
            }, Enum.ApiMethods.Method.POST.ToString());

            // This registration reuses the "/{id}" path of the lookup above and answers only
            // DELETE requests.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream receiveStream = myRequest.InputStream)
                    {
                        using (StreamReader readStream = new StreamReader(receiveStream, myRequest.ContentEncoding))
                        {
                            // Only Id is filled on a blank entity, because Where(entity) matches
                            // on its primary key.
                            var order = new PaymentRefundLists();
                            order.Id = uint.Parse(data["id"]);

                            // ExecuteAffrows returns the number of rows removed. The response is 1
                            // when the refund existed and 0 when no row had that id. A non-numeric
                            // id throws earlier and gives 400.
                            var myEntity = DB.Delete<PaymentRefundLists>().Where(order).ExecuteAffrows();

                            var output = SerializeData(myEntity);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(output, myRequest, myResponse);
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
            }, Enum.ApiMethods.Method.DELETE.ToString());
        }
    }
}
