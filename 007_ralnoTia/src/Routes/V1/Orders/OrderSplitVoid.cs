/*
 * Registers a PUT handler under this class's route path that undoes the split of one order. Inside
 * one database transaction it resets the order's IsSplit flag to 0 and deletes the order's split
 * rows and split item rows. It answers 200 with the serialized value 1 once all three statements
 * have run. If parsing or any statement fails, it answers 400 with the exception message instead.
 */
using FreeSql;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using ralnoTia.Common;
using static ralnoTia.Common.MySqlORM;
using ralnoTia.Entity.Order;
using System.Linq;
using System.Data;
using ralnoTia.Enum;

namespace ralnoTia.Routes.V1.Orders
{
    public class OrderSplitVoid : BaseRoute
    {
        string route;

        public OrderSplitVoid()
        {
            route = GetRoutePath(this);

            SimpleHttp.Route.Add(route + "/{orderId}", (myRequest, myResponse, data) =>
            {
                {
                    try
                    {
                        using (Stream receiveStream = myRequest.InputStream)
                        {
                            using (StreamReader readStream = new StreamReader(receiveStream, myRequest.ContentEncoding))
                            {
                                // A missing, negative or non-numeric orderId makes uint.Parse
                                // throw, which lands in the catch and yields a 400 before the
                                // database is touched.
                                uint orderId = uint.Parse(data["orderId"]);

                                int myEntity = 0;
                                // The three statements share one transaction, so a failure in
                                // either delete also rolls back the IsSplit reset. The deletes
                                // match on OrderId, so an order that has no split rows still
                                // succeeds with zero rows removed.
                                DB.Transaction(() =>
                                {
                                    DB.Update<OrderLists>(orderId).Set(o => o.IsSplit, 0).ExecuteAffrows();
                                    DB.Delete<OrderSplitLists>().Where(o => o.OrderId == orderId).ExecuteAffrows();
                                    DB.Delete<OrderSplitItemLists>().Where(o => o.OrderId == orderId).ExecuteAffrows();
                                    // This is set only after every statement has returned, so the
                                    // reply 1 means the whole undo ran. If the transaction throws,
                                    // control jumps to the catch and the 0 is never sent.
                                    myEntity = 1;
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
                }
            }, Enum.ApiMethods.Method.PUT.ToString());
        }
    }
}
