/*
 * Serves order item rows over HTTP by registering handlers for listing, filtered listing, lookup
 * by order, save and delete when the class is constructed. Each handler reads or writes through
 * the shared MySqlORM.DB FreeSql instance, turns the result into text with SerializeData and sends
 * it through GZipResponse. Any exception inside a handler is caught and its message is sent with
 * status 400, so bad paths, bad JSON and database errors all reach the client the same way.
 */
using FreeSql;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Enum;

namespace ralnoTia.Routes.V1.Orders
{
    public class OrderItem : BaseRoute
    {

        private string route;
        public OrderItem()
        {
            // Must run before the Route.Add calls, because every pattern below is built from this
            // value.
            route = GetRoutePath(this);

            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // Lists every row except those whose Status is -1. There is no paging, so the
                    // whole table minus those rows is returned.
                    var mainDatas = MySqlORM.DB.Select<OrderItems>().Where(p =>p.Status != -1).ToList();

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

            //Main with querystring
            SimpleHttp.Route.Add(route + "?{query}", (myRequest, myResponse, data) =>
            {
                try
                {
                    //OrderItems?tableId=#
                    //OrderItems?orderID=#
                    string s = myRequest.Url.Query.Remove(0, 1).ToLower();
                    NameValueCollection dict = System.Web.HttpUtility.ParseQueryString(s);
                    // Flattens the parsed pairs into a dictionary. A repeated key such as
                    // 'a=1&a=2' comes back from the collection as one entry, '1,2'. A segment with
                    // no '=' has a null key, which ToDictionary rejects, so the request ends in
                    // the 400 branch.
                    Dictionary<string, string> myDict = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);

                    // Builds the JSON shape of FreeSql's DynamicFilterInfo. Each query pair
                    // becomes an Eq filter and all are joined with And, so 'tableid=5&orderid=9'
                    // means tableid equals '5' AND orderid equals '9'.
                    JObject main = new JObject();
                    main.Add("Logic", "And");
                    JArray ary = new JArray();

                    foreach (KeyValuePair<string, string> item in myDict)
                    {
                        JObject jobj = new JObject()
                        {
                            {"Field", item.Key},
                            {"Operator", "Eq"},
                            {"Value", item.Value}
                        };

                        ary.Add(jobj);
                    }

                    main.Add("Filters", ary);
                    // Round-trips through JSON text so that Newtonsoft maps the strings 'And' and
                    // 'Eq' onto FreeSql's filter enums.
                    var request = JsonConvert.DeserializeObject<FreeSql.Internal.Model.DynamicFilterInfo>(main.ToString());

                    var select = MySqlORM.DB.Select<OrderItems>();
                    // Skips the dynamic filter when no pairs were parsed, leaving only the Status
                    // condition.
                    if (request.Filters.Count > 0)
                    {
                        select.WhereDynamicFilter(request);
                    }
                    // FreeSql joins successive Where calls with AND, so the Status -1 exclusion
                    // applies on top of the query filters.
                    select.Where(p => p.Status != -1);
                    var mainDatas = select.ToList();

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
                    // Matches on OrderId, not the row Id, so it returns every item of one order as
                    // a list. Unlike the list routes, this lookup does not leave out Status -1
                    // rows. A non-numeric id makes ulong.Parse throw, which ends in the 400
                    // branch.
                    var mainDatas = MySqlORM.DB.Select<OrderItems>().Where(ul => ul.OrderId == ulong.Parse(data["id"])).ToList();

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
                        // InsertOrUpdate picks insert or update from the primary key found in the
                        // body, and the saved entity is what gets serialized back.
                        var myEntity = JsonConvert.DeserializeObject<OrderItems>(input);
                        var myResult = MySqlORM.DB.GetGuidRepository<OrderItems>().InsertOrUpdate(myEntity);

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

            // Body handling matches POST. The {id} segment is never read, so the key inside the
            // JSON body alone decides which row is written.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream stream = myRequest.InputStream)
                    using (var reader = new StreamReader(stream, myRequest.ContentEncoding))
                    {
                        //把字符串转换为实体
                        string input = reader.ReadToEnd();
                        var myEntity = JsonConvert.DeserializeObject<OrderItems>(input);
                        var myResult = MySqlORM.DB.GetGuidRepository<OrderItems>().InsertOrUpdate(myEntity);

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
                        // An entity carrying only Id lets Where(entity) match by primary key. A
                        // negative or non-numeric id fails uint.Parse and yields a 400.
                        OrderItems myEntity = new OrderItems();
                        myEntity.Id = uint.Parse(data["id"]);
                        //RowAffects
                        var myResult = MySqlORM.DB.Delete<OrderItems>().Where(myEntity).ExecuteAffrows();

                        // The reply is the number of deleted rows, which is 0 when no row had that
                        // Id. The row is removed outright rather than having its Status set to -1.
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
