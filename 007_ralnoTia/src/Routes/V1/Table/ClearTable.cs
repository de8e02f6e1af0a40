/*
 * Registers a PUT handler at this class's route plus an id that frees a table: the orders listed
 * in the body lose their table and zone, and the table named in the path gets status 0. Any error
 * becomes a 400 whose body is the exception message.
 */
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Tables;
using ralnoTia.Enum;
using Newtonsoft.Json;
namespace ralnoTia.Routes.V1.Table
{
    public class ClearTable : BaseRoute
    {
        private string route;
        public ClearTable()
        {
            route = GetRoutePath(this);

            Route.Add(route + "/{id}", (myRequest, myResponse, data) => {
                try
                {
                    using (var myStream = myRequest.InputStream)
                    using (var streamReader = new System.IO.StreamReader(myStream, myRequest.ContentEncoding))
                    {
                        var receivePostData = streamReader.ReadToEnd();
                        // The body must be a JSON array of unsigned order ids, such as [12,15],
                        // and each matching order gets TableId and Zone set to null.
                        var items = JsonConvert.DeserializeObject<List<uint>>(receivePostData);
                        // A non-numeric or negative path id makes uint.Parse throw, and the
                        // request ends as a 400.
                        uint tableId = uint.Parse(data["id"]);
                        //* 更新订单状态
                        var tmp = MySqlORM.DB.Update<OrderLists>(items).Set(o => o.TableId, null).Set(o => o.Zone, null).ExecuteAffrows();

                        //* 更新table状态
                        var tmp1 = MySqlORM.DB.Update<ZoneTables>()
                                            .Set(t => t.Status, 0)
                                                .Where(o => o.Id == tableId)
                                                    .ExecuteAffrows();

                        // The reply is always the serialized "1", whatever row counts the two
                        // updates report.
                        var returnValue = SerializeData("1");
                        myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                        GZipResponse(returnValue, myRequest, myResponse);

                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.PUT.ToString());
        }
    }
}
