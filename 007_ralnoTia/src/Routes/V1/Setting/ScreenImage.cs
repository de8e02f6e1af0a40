/*
 * Provides create, read, update and delete endpoints over SettingScreenImages rows: an ordered
 * list, a single row by id, insert-or-update by POST or PUT, and delete by id. The constructor
 * registers each lambda with Route under the class path from GetRoutePath, adding an {id} segment
 * for the single-row routes. Every handler serializes its result with SerializeData and sends it
 * through GZipResponse, and any exception becomes a 400 whose body is the exception message. After
 * each successful write, InitCacheList.InitSetting runs before the reply.
 */
using FreeSql;
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using ralnoTia.Common;
using static ralnoTia.Common.MySqlORM;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum;

namespace ralnoTia.Routes.V1.Setting
{
    public class ScreenImage : BaseRoute
    {
        /// <summary>
        /// Base path shared by all handlers, filled in by GetRoutePath before the first Route.Add.
        /// </summary>
        private string route;
        public ScreenImage()
        {
            route = GetRoutePath(this);

            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // FreeSql appends each OrderBy to the ORDER BY clause, so rows sort by Sort
                    // and Id breaks ties: Sort 1/Id 7, then Sort 1/Id 9, then Sort 2/Id 3.
                    List<SettingScreenImages> list = DB.Select<SettingScreenImages>().OrderBy(s => s.Sort).OrderBy(t => t.Id).ToList();
                    string jsonData = SerializeData(list);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    //送出壓縮後资料
                    GZipResponse(jsonData, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // ToOne gives null when no row has this Id, and that null is serialized and
                    // returned with 200. An id that ulong.Parse rejects ends in a 400.
                    SettingScreenImages item = DB.Select<SettingScreenImages>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();
                    string jsonData = SerializeData(item);
                    myResponse.WithCORS().WithCode(HttpStatusCode.OK);
                    //送出壓縮後资料
                    GZipResponse(jsonData, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());


            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream) // here we have data
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            string RequestBody = reader.ReadToEnd();
                            var items = JsonConvert.DeserializeObject<SettingScreenImages>(RequestBody);
                            // InsertOrUpdate goes by the key in the body: a matching row is
                            // updated, otherwise a new row is inserted. The saved entity the
                            // repository returns is what the client receives.
                            var add = DB.GetGuidRepository<SettingScreenImages>().InsertOrUpdate(items);
                            var jsonData = SerializeData(add);
                            // Called only when the save succeeded; a failed save jumps to the
                            // catch and skips it.
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(jsonData, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());

            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream) // here we have data
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            // Same handling as POST: the {id} path value is never read, so the key
                            // in the body alone picks the row.
                            string RequestBody = reader.ReadToEnd();
                            var items = JsonConvert.DeserializeObject<SettingScreenImages>(RequestBody);
                            var add = DB.GetGuidRepository<SettingScreenImages>().InsertOrUpdate(items);
                            var jsonData = SerializeData(add);
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(jsonData, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.PUT.ToString());

            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream) // here we have data
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            // A stub entity carrying only the id, so FreeSql's Where(entity)
                            // deletes by primary key. uint.Parse fails for non-numeric ids or
                            // values above 4294967295, which ends in a 400.
                            SettingScreenImages respones = new SettingScreenImages()
                            {
                                Id = uint.Parse(data["id"])
                            };

                            var count = DB.Delete<SettingScreenImages>().Where(respones).ExecuteAffrows();
                            // The reply is the affected-row count: 1 when the image existed, 0
                            // when it did not, both with 200.
                            var jsonData = SerializeData(count);
                            // Runs even when nothing was deleted, as long as the delete itself did
                            // not throw.
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(jsonData, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.DELETE.ToString());
        }

    }
}
