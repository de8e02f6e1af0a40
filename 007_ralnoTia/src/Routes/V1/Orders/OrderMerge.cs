/*
 * Merges one order into another in a single POST. The JSON body names a master and a slave order,
 * and the slave's items and item additionals are moved onto the master. In one database
 * transaction the master order is inserted or updated from the body, the slave gets status -1, and
 * a void record noting the merge is stored with the caller's user id taken from the Authorization
 * header. The response is the saved master order, or null when the master has no id; errors become
 * a 400 with the exception message.
 */
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.IO;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Enum;
using ralnoTia.Models;

namespace ralnoTia.Routes.V1.Orders
{
    public class OrderMerge : BaseRoute
    {
        private string route;
        public OrderMerge()
        {
            route = GetRoutePath(this);
            //单个记录 POST
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) => {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            string body_content = reader.ReadToEnd();

                            // 反序列化获得实体
                            var items = JsonConvert.DeserializeObject<OrderMergeModel>(body_content);
                            string token = myRequest.Headers.Get("Authorization");
                            // If the id returned here is not numeric, uint.Parse below throws
                            // before the transaction starts, so nothing is written.
                            string tokenUserId = JWT_Token.GetToken(token);

                            OrderLists MyEntity = null;
                            // A master order without an id skips the whole merge, leaving MyEntity
                            // null in the response.
                            if (items.MasterOrder.Id != 0)
                            {
                                OrderVoidLists order = new OrderVoidLists();
                                order.OrderId = items.SlaveID;
                                order.OperatorId = uint.Parse(tokenUserId);
                                order.Notes = "Merge Table to Order" + items.MasterID;
                                // All five writes share one transaction, so if any of them fails,
                                // the item moves and the status change are rolled back together
                                // and the exception reaches the 400 branch.
                                MySqlORM.DB.Transaction(() => {
                                    //更新
                                    MySqlORM.DB.Update<OrderItems>().Set(o => o.OrderId, items.MasterID).Where(o => o.OrderId == items.SlaveID).ExecuteAffrows();
                                    MySqlORM.DB.Update<OrderItemAdditionals>().Set(o => o.OrderId, items.MasterID).Where(o => o.OrderId == items.SlaveID).ExecuteAffrows();
                                    // MyEntity is assigned inside the transaction lambda and read
                                    // after it returns; it holds the master row as saved.
                                    MyEntity = MySqlORM.DB.GetGuidRepository<OrderLists>().InsertOrUpdate(items.MasterOrder);
                                    MySqlORM.DB.Update<OrderLists>().Set(o => o.Status, -1).Where(o => o.Id == items.SlaveID).ExecuteAffrows();
                                    MySqlORM.DB.GetGuidRepository<OrderVoidLists>().InsertOrUpdate(order);
                                });
                            }

                            var item_found = SerializeData(MyEntity);
                            myResponse
                                .WithContentType("application/json")
                                .WithCORS()
                                .WithCode(HttpStatusCode.OK);
                            GZipResponse(item_found, myRequest, myResponse);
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
            }, ApiMethods.Method.POST.ToString());
        }
    }
}
