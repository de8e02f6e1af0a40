/*
 * Serves the order queue table over HTTP: listing entries, optionally for one displayer only;
 * fetching the entry for an order; upserting an entry; setting the status of every entry of an
 * order; and deleting an order's entries. On success each handler serializes its result and sets
 * CORS and status 200 before writing through GZipResponse; an exception becomes a 400 carrying the
 * message. The GET, POST and PUT handlers on the base path are told apart only by HTTP method. The
 * status change is the only handler that also calls NotifyClient, and it does so after all
 * matching rows are saved.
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
using ralnoTia.Entity.Setting;

namespace ralnoTia.Routes.V1.Orders
{
    public class OrderQueues : BaseRoute
    {
        private readonly string route;
        public OrderQueues()
        {
            // Base path computed once; the "/{id}" routes append the order id to it.
            route = GetRoutePath(this);

            // get
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var body = myRequest.InputStream)
                    using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                    {
                        // The displayer comes from an OrderDisplayer request header that carries
                        // JSON, not from the body. Without that header, entries for all displayers
                        // are returned.
                        var stringData = myRequest.Headers.Get("OrderDisplayer");

                        SettingOrderDisplayers itmes = stringData == null ? null : JsonConvert.DeserializeObject<SettingOrderDisplayers>(stringData);

                        var _db = MySqlORM.DB.Select<OrderQueuesLists>();
                        if (itmes != null) {
                            _db.Where(q=>q.DisplayerId== itmes.Id);
                        }

                        // Entries with a negative Status are always excluded, in addition to the
                        // displayer condition when one is given.
                        _db.Where(q=>q.Status>=0);
                        List<OrderQueuesLists> _result = _db.ToList();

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
            }, ApiMethods.Method.GET.ToString());

            // get
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // ToOne returns the first row for the order, or null when there is none, so an
                    // unknown order serializes as null with status 200.
                    OrderQueuesLists _result = MySqlORM.DB.Select<OrderQueuesLists>()
                            .Where(ul => ul.OrderId == UInt64.Parse(data["id"])).ToOne();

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
                    using (var body = myRequest.InputStream)
                    using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                    {
                        var stringData = reader.ReadToEnd();
                        // Deserializes the body into one queue entry; malformed JSON throws and
                        // gives 400.
                        OrderQueuesLists itmes = JsonConvert.DeserializeObject<OrderQueuesLists>(stringData);

                        // Inserts or updates based on the entry's key, and echoes back the saved
                        // entity.
                        OrderQueuesLists _result = MySqlORM.DB.GetGuidRepository<OrderQueuesLists>().InsertOrUpdate(itmes);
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
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var body = myRequest.InputStream)
                    using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                    {
                        var stringData = reader.ReadToEnd();         
                        OrderQueuesLists items= JsonConvert.DeserializeObject<OrderQueuesLists>(stringData);

                        // The OperatorID header is optional and becomes 0 when it is absent. A
                        // non-numeric value throws and gives 400.
                        uint userId = myRequest.Headers.Get("OperatorID") == null ? 0 : uint.Parse(myRequest.Headers.Get("OperatorID"));

                        // Only Status is taken from the body. Every queue row for the order gets
                        // that status and is saved one row at a time; an order with no rows skips
                        // the loop.
                        var dbqueues= MySqlORM.DB.Select<OrderQueuesLists>().Where(q => q.OrderId == items.OrderId).ToList();
                        if (dbqueues.Any()) {
                            foreach (var queue in dbqueues)
                            {
                                queue.Status = items.Status;
                               OrderQueuesLists data1 = MySqlORM.DB.GetGuidRepository<OrderQueuesLists>().InsertOrUpdate(queue);
                            }
                        }

                        // The response body is the serialized string "1" however many rows were
                        // changed.
                        var _result = SerializeData("1");
                        // Passes the order id, the operator id and the code 9 to NotifyClient. The
                        // call happens even when no queue row matched the order.
                        NotifyClient(items.OrderId,null,userId,9);
                        myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                        GZipResponse(_result, myRequest, myResponse);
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
                        OrderQueuesLists itmes = new OrderQueuesLists();
                        // The id is parsed as uint, so a value outside uint range throws and gives
                        // 400.
                        itmes.OrderId = uint.Parse(data["id"]);
                        // Deletes every queue row of the order and returns the count, which is 0
                        // when the order had none.
                        var _result = MySqlORM.DB.Delete<OrderQueuesLists>().Where(q=>q.OrderId== itmes.OrderId).ExecuteAffrows();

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
