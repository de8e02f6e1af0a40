/*
 * Assigns an operator to an order. A PUT with the order id in the path and a user record as the
 * JSON body copies the user's Id into the order's OperatorId and its Name into ServerTag. It
 * replies with the text "1" whether or not a row matched; parse or database errors give a 400 with
 * the exception message.
 */
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.IO;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.User;
using ralnoTia.Enum;

namespace ralnoTia.Routes.V1.Orders
{
    public class OrderOperator : BaseRoute
    {
        private string route;
        public OrderOperator()
        {
            route = GetRoutePath(this);
            //单个记录 POST
            SimpleHttp.Route.Add(route+"/{id}", (myRequest, myResponse, data) => {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            string body_content = reader.ReadToEnd();
                            // 反序列化获得实体
                            var items = JsonConvert.DeserializeObject<UserList>(body_content);
                            // Only Id and Name of the deserialized UserList are used. An id that
                            // is not a valid uint throws and lands in the 400 branch, while an
                            // unknown id updates no rows.
                            MySqlORM.DB.Update<OrderLists>().Where(o=>o.Id==uint.Parse(data["id"])).Set(o => o.OperatorId, items.Id).Set(o => o.ServerTag, items.Name).ExecuteAffrows();
                            myResponse
                                .WithContentType("application/json")
                                .WithCORS()
                                .WithCode(HttpStatusCode.OK)
                                .AsText("1", "text/html");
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
            }, ApiMethods.Method.PUT.ToString());
        }
    }
}
