/*
 * Registers HTTP handlers at construction that list, look up by parent, save and delete
 * OrderItemAdditionals rows through the shared MySqlORM.DB instance. Each reply is serialized with
 * SerializeData and sent through GZipResponse. Any exception becomes a 400 response whose body is
 * the exception message.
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
    public class OrderItemAdditional : BaseRoute
    {

        private string route;
        public OrderItemAdditional()
        {
            // Set first because every route pattern registered below is built from this path.
            route = GetRoutePath(this);

            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // Returns every row whose Status is not -1, unpaged.
                    var mainDatas = MySqlORM.DB.Select<OrderItemAdditionals>().Where(p => p.Status != -1).ToList();

                    //用 json.net 转换该实体
                    var strData = SerializeData(mainDatas);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(strData, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);

                    //返回错误消息
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Selects by ParentId, so the path id is the parent's key and the reply is a
                    // list, possibly empty. The two Where calls are joined with AND, so Status -1
                    // rows are left out here too. A non-numeric id throws in ulong.Parse and gives
                    // a 400.
                    var mainDatas = MySqlORM.DB.Select<OrderItemAdditionals>().Where(ul => ul.ParentId == ulong.Parse(data["id"])).Where(p => p.Status != -1).ToList();


                    //用 json.net 转换该实体
                    var strData = SerializeData(mainDatas);
                    myResponse.WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(strData, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);

                    //返回错误消息
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            // 不接受 "{id}" with Post
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream stream = myRequest.InputStream)
                    using (var reader = new StreamReader(stream, myRequest.ContentEncoding))
                    {
                        //把字符串转换为实体
                        string input = reader.ReadToEnd();
                        // Deserializes the body into one entity. InsertOrUpdate uses its primary
                        // key to choose between insert and update, and the saved entity is
                        // serialized back.
                        var myEntity = JsonConvert.DeserializeObject<OrderItemAdditionals>(input);
                        var myResult = MySqlORM.DB.GetGuidRepository<OrderItemAdditionals>().InsertOrUpdate(myEntity);

                        var strData = SerializeData(myResult);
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

            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream stream = myRequest.InputStream)
                    using (var reader = new StreamReader(stream, myRequest.ContentEncoding))
                    {
                        //把字符串转换为实体
                        string input = reader.ReadToEnd();
                        // Works like POST. The {id} path value is not read, so the key in the JSON
                        // body picks the row to update.
                        var myEntity = JsonConvert.DeserializeObject<OrderItemAdditionals>(input);
                        var myResult = MySqlORM.DB.GetGuidRepository<OrderItemAdditionals>().InsertOrUpdate(myEntity);

                        var strData = SerializeData(myResult);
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

            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream stream = myRequest.InputStream)
                    using (var reader = new StreamReader(stream, myRequest.ContentEncoding))
                    {
                        OrderItemAdditionals myEntity = new OrderItemAdditionals();
                        // Only Id is set, so Where(entity) filters on the primary key. A negative
                        // or non-numeric id fails uint.Parse and yields a 400.
                        myEntity.Id = uint.Parse(data["id"]);
                        //RowAffects
                        var myResult = MySqlORM.DB.Delete<OrderItemAdditionals>().Where(myEntity).ExecuteAffrows();

                        // The reply is the count of deleted rows, which is 0 when the id matched
                        // nothing. The row is removed rather than marked with Status -1.
                        var strData = SerializeData(myResult);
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
            }, ApiMethods.Method.DELETE.ToString());
        }
    }
}
