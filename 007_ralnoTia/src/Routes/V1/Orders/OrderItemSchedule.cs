/*
 * Handles a PUT that schedules the items of one order. It records an OrderScheduled row with
 * Status 0 and sets each listed item's send time, all inside one FreeSql transaction. The body is
 * a JSON list of ItemScheduleModel. On success the reply is the serialized string "1". Any
 * exception, including one that rolls the transaction back, yields a 400 with its message.
 */
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.IO;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Enum;
using ralnoTia.Models;

namespace ralnoTia.Routes.V1.Orders
{

    public class OrderItemSchedule : BaseRoute
    {
        private string route;
        public OrderItemSchedule()
        {
            route = GetRoutePath(this);

            SimpleHttp.Route.Add(route + "/{orderID}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream stream = myRequest.InputStream)
                    using (var reader = new StreamReader(stream, myRequest.ContentEncoding))
                    {
                        //把字符串转换为实体
                        string input = reader.ReadToEnd();
                        var myEntitys = JsonConvert.DeserializeObject<System.Collections.Generic.List<ItemScheduleModel>>(input);

                        DateTime scheduledTime = DateTime.Now;

                        //2021-06-09 做成一个事务处理 

                        MySqlORM.DB.Transaction(() =>
                        {
                            //先记录排程单
                            OrderScheduled os = new OrderScheduled();
                            // This runs inside the transaction, so a non-numeric orderID, or a
                            // failure on any later item, rolls back the schedule row and every
                            // item update made before it.
                            os.OrderId = uint.Parse(data["orderID"]);
                            os.Status = 0; //status 0 just schedule
                            var myResult = MySqlORM.DB.GetGuidRepository<OrderScheduled>().InsertOrUpdate(os);

                            foreach (ItemScheduleModel item in myEntitys)
                            {
                                // ScheduledTime is taken as minutes from now: 15 at 10:00 stores
                                // 10:15 and sets ScheduledSend to 1. A value of zero or less
                                // clears the time and sets ScheduledSend to 0.
                                if (item.ScheduledTime > 0) {
                                    scheduledTime = DateTime.Now.AddMinutes(item.ScheduledTime);
                                    // Updates by primary key ItemID. An id with no matching item
                                    // affects 0 rows and raises no error.
                                    MySqlORM.DB.Update<OrderItems>(item.ItemID).Set(i => i.ScheduledSend, 1).Set(i => i.ScheduledTime, scheduledTime).ExecuteAffrows();
                                }
                                else
                                {
                                    //立即送出的设定
                                    MySqlORM.DB.Update<OrderItems>(item.ItemID).Set(i => i.ScheduledSend, 0).Set(i => i.ScheduledTime, null).ExecuteAffrows();
                                }
                            }

                        }
                        );


                        var strData = SerializeData("1");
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

            }, ApiMethods.Method.PUT.ToString());
        }

    }
}
