/*
 * Records voided order lines posted as a JSON array of OrderVoidLists. Each one is stamped with
 * the operator id taken from the request's Authorization header, and all are saved in one FreeSql
 * transaction. The reply is built from the last saved entity. Errors give a 400 with the exception
 * message.
 */
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.IO;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Enum;

namespace ralnoTia.Routes.V1.Orders
{
    public class OrderItemVoid : BaseRoute
    {
        private string route;
        public OrderItemVoid()
        {
            route = GetRoutePath(this);

            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {

                    var header = myRequest.Headers.Get("Authorization");
                    // This result is parsed as a uint for each order, so a value that is not a
                    // number throws inside the transaction and nothing is saved.
                    string userID = ralnoTia.Common.JWT_Token.GetToken(header);

                    using (Stream stream = myRequest.InputStream)
                    using (var reader = new StreamReader(stream, myRequest.ContentEncoding))
                    {
                        //把字符串转换为实体
                        string input = reader.ReadToEnd();
                        var orders = JsonConvert.DeserializeObject<OrderVoidLists[]>(input);

                        //用事务记录

                        OrderVoidLists myEntity = null;

                        MySqlORM.DB.Transaction(() =>
                        {
                            foreach (OrderVoidLists myOrder in orders)
                            {
                                myOrder.OperatorId = uint.Parse(userID);
                                // Overwritten on every pass, so only the last saved record is
                                // returned. It stays null when the array is empty.
                                myEntity = MySqlORM.DB.GetGuidRepository<OrderVoidLists>().InsertOrUpdate(myOrder);

                            }
                        }
                        );


                        var strData = SerializeData(myEntity);
                        myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                        GZipResponse(strData, myRequest, myResponse);
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    //返回错误消息
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, ApiMethods.Method.POST.ToString());
        }
    }
}
