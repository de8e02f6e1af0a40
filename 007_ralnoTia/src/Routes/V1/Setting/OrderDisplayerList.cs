/*
 * Serves the order displayer settings table over HTTP: an unpaged full list, a lookup by id, and
 * POST, PUT and DELETE writes. The constructor registers every handler under the path from
 * GetRoutePath, and the handlers on the shared /{id} path are told apart by their method string.
 * Reads and writes go through MySqlORM.DB, results are serialized with SerializeData and sent
 * through GZipResponse. Each write handler calls InitCacheList.InitSetting after a successful
 * database call, and any exception yields a 400 whose body is the exception message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using SimpleHttp;
using ralnoTia.Common;
using ralnoTia.Entity;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum;
using ralnoTia.Models;

namespace ralnoTia.Routes.V1.Setting
{
    /// <summary>
    /// 訂單顯示器列表路由
    /// </summary>
    public class OrderDisplayerList : BaseRoute
    {
        /// <summary>
        /// API路由路徑
        /// </summary>
        private readonly string route;

        /// <summary>
        /// 建構函式
        /// </summary>
        public OrderDisplayerList()
        {
            // Assigned once in the constructor and used by every registration below; the readonly
            // field cannot change after that.
            route = GetRoutePath(this);

            #region GetPage
            // GET on the bare route, while POST below registers the same path, so only the method
            // string separates the two.
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    List<SettingOrderDisplayers> items;
                    // Loads every row with no paging, filter or ordering, so the response grows
                    // with the size of the table.
                    items = MySqlORM.DB.Select<SettingOrderDisplayers>().ToList();

                    string responseString = SerializeData(items);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(responseString, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
            #endregion

            #region GetDisplayer
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    SettingOrderDisplayers item;
                    // The id segment is parsed as ulong inside the predicate, so a non-numeric or
                    // negative id throws and the catch returns a 400.
                    item = MySqlORM.DB.Select<SettingOrderDisplayers>()
                        .Where(ul => ul.Id == ulong.Parse(data["id"]))
                        .ToOne();

                    string responseString = SerializeData(item);
                    myResponse.WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(responseString, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            #endregion

            #region Update
            // POST deserializes one displayer from the JSON body and passes it to InsertOrUpdate,
            // which returns the stored entity that is echoed back.
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            string source = reader.ReadToEnd();
                            // An empty body deserializes to null, and that null is handed to
                            // InsertOrUpdate as it is.
                            SettingOrderDisplayers item = JsonConvert.DeserializeObject<SettingOrderDisplayers>(source);

                            SettingOrderDisplayers operatingResult = MySqlORM.DB.GetGuidRepository<SettingOrderDisplayers>().InsertOrUpdate(item);

                            // The cache refresh that follows sits after the write inside the try,
                            // so it runs only when InsertOrUpdate returned without throwing.
                            string responseString = SerializeData(operatingResult);

                            #region 操作ini設定檔
                            //數據入ini設定檔
                            InitCacheList.InitSetting();
                            #endregion

                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(responseString, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());

            // PUT repeats the POST steps. The path id is never read, so the row written follows
            // the Id in the JSON body rather than the URL.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            string source = reader.ReadToEnd();
                            SettingOrderDisplayers item = JsonConvert.DeserializeObject<SettingOrderDisplayers>(source);

                            SettingOrderDisplayers operatingResult = MySqlORM.DB.GetGuidRepository<SettingOrderDisplayers>().InsertOrUpdate(item);

                            string responseString = SerializeData(operatingResult);

                            #region 操作ini設定檔
                            //數據入ini設定檔
                            InitCacheList.InitSetting();
                            #endregion

                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(responseString, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.PUT.ToString());

            // DELETE uses only the path id; the body reader is created but never read from.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            // The entity carries only Id and serves as the match condition. It is
                            // parsed as uint, unlike the ulong used in the GET, so ids beyond
                            // uint.MaxValue throw only here.
                            SettingOrderDisplayers item = new SettingOrderDisplayers
                            {
                                Id = uint.Parse(data["id"])
                            };

                            int operatingResult = MySqlORM.DB.Delete<SettingOrderDisplayers>().Where(item).ExecuteAffrows();

                            // Returns the affected-row count, for example 0 when no row had the
                            // given id.
                            string responseString = SerializeData(operatingResult);

                            #region 操作ini設定檔
                            //數據入ini設定檔
                            InitCacheList.InitSetting();
                            #endregion

                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(responseString, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.DELETE.ToString());
            #endregion
        }
    }
}
