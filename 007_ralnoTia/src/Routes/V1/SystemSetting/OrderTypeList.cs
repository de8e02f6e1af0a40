/*
 * Exposes the system order types as a REST-style resource. The constructor registers five handlers
 * on one path: a list GET, a single-item GET, a POST and a PUT that both upsert from a JSON body,
 * and a DELETE by id. Each handler reads or writes through MySqlORM.DB, serializes the result with
 * SerializeData and writes it through GZipResponse. Every write calls InitCacheList.InitSetting
 * once the database call has returned. Any exception in a handler, including a malformed id or
 * body, becomes a 400 response whose body is the exception message.
 */
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Enum;
using ralnoTia.Models;
using Method = ralnoTia.Enum.ApiMethods.Method;

namespace ralnoTia.Routes.V1.SystemSetting
{
    public class OrderTypeList : BaseRoute
    {

        /// <summary>
        /// Base path for every handler here, computed once from this instance; the single-item
        /// routes append "/{id}" to it.
        /// </summary>
        private string route;
        public OrderTypeList()
        {
            route = GetRoutePath(this);
            // Handlers are added with both a path and an HTTP method string, so this GET and the
            // POST below share the bare path.
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // IncludeMany loads each order type's OrderTypeToMenuCategory collection along
                    // with it, so the list carries its menu category links in one response.
                    List<SystemOrderType> orderTypes = MySqlORM.DB.Select<SystemOrderType>()
                        .IncludeMany(t => t.OrderTypeToMenuCategory)
                        .ToList();

                    string Result = SerializeData(orderTypes);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(Result, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, Method.GET.ToString());
            // The {id} path segment arrives in the data dictionary under the key "id".
            Route.Add(route + @"/{id}", (myRequest, myResponse, data) =>
            {
                try
                {

                    // ulong.Parse throws on a non-numeric or negative id such as "abc" or "-1", so
                    // the query never runs and the catch below answers 400.
                    var orderType = MySqlORM.DB.Select<SystemOrderType>()
                        .Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();

                    string Result = SerializeData(orderType);
                    myResponse.WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(Result, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, Method.GET.ToString());
            //新增&&更新
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream requestBody = myRequest.InputStream)
                    {
                        using (StreamReader readStream = new StreamReader(requestBody, myRequest.ContentEncoding))
                        {
                            var tt = readStream.ReadToEnd();
                            SystemOrderType request = JsonConvert.DeserializeObject<SystemOrderType>(tt);
                            // InsertOrUpdate chooses insert or update by the entity's key, and the
                            // entity it returns is what gets echoed back.
                            var saved = MySqlORM.DB.GetGuidRepository<SystemOrderType>().InsertOrUpdate(request);
                            // Runs after the save and before the response; if the save throws, the
                            // catch skips it, so the refresh only follows a write that returned.
                            InitCacheList.InitSetting();
                            string Result = SerializeData(saved);
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(Result, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, Method.POST.ToString());
            //新增&&更新
            Route.Add(route + @"/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream requestBody = myRequest.InputStream)
                    {
                        using (StreamReader readStream = new StreamReader(requestBody, myRequest.ContentEncoding))
                        {
                            var tt = readStream.ReadToEnd();
                            SystemOrderType request = JsonConvert.DeserializeObject<SystemOrderType>(tt);
                            // The body is handled as in the POST handler; the entity comes
                            // entirely from the JSON body, and data["id"] is not read here.
                            var saved = MySqlORM.DB.GetGuidRepository<SystemOrderType>().InsertOrUpdate(request);
                            InitCacheList.InitSetting();
                            string Result = SerializeData(saved);
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(Result, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, Method.PUT.ToString());

            Route.Add(route + @"/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream requestBody = myRequest.InputStream)
                    {
                        using (StreamReader readStream = new StreamReader(requestBody, myRequest.ContentEncoding))
                        {
                            SystemOrderType cat = new SystemOrderType();
                            // The id is parsed as uint here, so a value such as "4294967296"
                            // overflows and yields 400; the fresh entity only carries the key used
                            // to match the row.
                            cat.Id = uint.Parse(data["id"]);
                            // ExecuteAffrows returns the number of rows removed, so the response
                            // body is 0 when no order type had this id.
                            int deletedCount = MySqlORM.DB.Delete<SystemOrderType>().Where(cat).ExecuteAffrows();
                            string Result = SerializeData(deletedCount);
                            // The refresh runs whether or not any row was deleted.
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(Result, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, Method.DELETE.ToString());
        }
    }
}
