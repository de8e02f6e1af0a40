/*
 * Serves HTTP endpoints that read, save and delete the splits of an order together with their item
 * lines. The constructor registers four handlers in the SimpleHttp route table under one base
 * path: a GET by order and split id, a GET by order, a POST taking a JSON array and a DELETE by
 * split id. Each handler serializes its result, sets CORS and a status, and hands the body to
 * GZipResponse. Any exception becomes a 400 whose body is the exception message. Writes run inside
 * one ORM transaction, so split rows, item rows and the order's flag change together.
 */
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using Method = ralnoTia.Enum.ApiMethods.Method;

namespace ralnoTia.Routes.V1.Orders
{
    public class OrderSplit : BaseRoute
    {
        string route;

        public OrderSplit()
        {
            // The base path is computed once and shared by all four registrations; each "{name}"
            // placeholder in a pattern becomes a key in the handler's data dictionary.
            route = GetRoutePath(this);

            Route.Add(route + "/{orderId}/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Both ids are parsed with uint.Parse inside the predicates, so a non-numeric
                    // or negative value throws and falls to the 400 branch. The result is a list,
                    // empty when nothing matches, with each split's item lines loaded through
                    // IncludeMany.
                    var split = MySqlORM.DB.Select<OrderSplitLists>()
                        .Where(s => s.OrderId == uint.Parse(data["orderId"]))
                        .Where(s => s.Id == uint.Parse(data["id"]))
                        .IncludeMany(l => l.SplitItemLists)
                        .ToList();

                    var json = SerializeData(split);

                    myResponse
                        .WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.OK);

                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse
                        .WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Method.GET.ToString());

            Route.Add(route + "/{orderId}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Same query without the split filter, so every split of the order comes back
                    // with its item lines.
                    var split = MySqlORM.DB.Select<OrderSplitLists>()
                       .Where(s => s.OrderId == uint.Parse(data["orderId"]))
                       .IncludeMany(l => l.SplitItemLists)
                       .ToList();

                    var json = SerializeData(split);

                    myResponse
                        .WithCORS()
                        .WithCode(HttpStatusCode.OK);

                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse
                        .WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Method.GET.ToString());

            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            var json = reader.ReadToEnd();
                            // The body must be a JSON array of splits, each of which may carry its
                            // own item lines.
                            var items = JsonConvert.DeserializeObject<List<OrderSplitLists>>(json);

                            var myEntity = new List<OrderSplitLists>();
                            uint? orderId = null;
                            // If any insert, delete or update inside throws, the whole batch is
                            // rolled back and the catch below answers 400.
                            MySqlORM.DB.Transaction(() =>
                            {
                                foreach (var item in items)
                                {
                                    // The saved entity that is returned supplies the Id and
                                    // OrderId used for the item rows below.
                                    var mySplit = MySqlORM.DB.GetGuidRepository<OrderSplitLists>().InsertOrUpdate(item);

                                    // Item lines are replaced only when the incoming split has a
                                    // non-empty list; a null or empty list leaves stored lines as
                                    // they are.
                                    if (item.SplitItemLists != null && item.SplitItemLists.Any())
                                    {
                                        // Existing lines of this split are deleted before the
                                        // inserts, so posting the same split twice does not
                                        // duplicate its lines.
                                        MySqlORM.DB.Delete<OrderSplitItemLists>().Where(s => s.OrderId == mySplit.OrderId)
                                                                           .Where(s => s.SplitId == mySplit.Id).ExecuteAffrows();
                                        foreach (var itemz in item.SplitItemLists)
                                        {
                                            // Each line is pointed at the saved split's Id,
                                            // overriding any SplitId sent by the client.
                                            itemz.SplitId = mySplit.Id;
                                            MySqlORM.DB.Insert(itemz).ExecuteAffrows();
                                        }
                                    }

                                    myEntity.Add(mySplit);

                                    // orderId ends up holding the order of the last element in the
                                    // array, and that is the order updated after the loop.
                                    orderId = item.OrderId;
                                }

                                // IsSplit receives the number of splits in this request; for
                                // example, posting three splits for order 7 sets order 7's IsSplit
                                // to 3.
                                MySqlORM.DB.Update<OrderLists>(orderId).Set(o => o.IsSplit, items.Count()).ExecuteAffrows();
                            });

                            // The response echoes the splits as saved, including ids assigned on
                            // insert.
                            var myJson = SerializeData(myEntity);

                            myResponse
                                .WithContentType("application/json")
                                .WithCORS()
                                .WithCode(HttpStatusCode.OK);

                            GZipResponse(myJson, myRequest, myResponse);
                        }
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
            }, Method.POST.ToString());

            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            var split = new OrderSplitLists();
                            // Only the id path value is used to pick the split to remove.
                            split.Id = uint.Parse(data["id"]);

                            // Holds the count of split rows deleted, which is 0 for an unknown id
                            // and becomes the response body.
                            int myEntity = 0;
                            MySqlORM.DB.Transaction(() =>
                            {
                                myEntity = MySqlORM.DB.Delete<OrderSplitLists>().Where(s => s.Id == split.Id).ExecuteAffrows();
                                // Item lines are removed by SplitId in the same transaction, so a
                                // split and its lines disappear together.
                                MySqlORM.DB.Delete<OrderSplitItemLists>().Where(s => s.SplitId == split.Id).ExecuteAffrows();
                            });

                            var json = SerializeData(myEntity);

                            myResponse
                                .WithContentType("application/json")
                                .WithCORS()
                                .WithCode(HttpStatusCode.OK);

                            GZipResponse(json, myRequest, myResponse);
                        }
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
            }, Method.DELETE.ToString());
        }
    }
}
