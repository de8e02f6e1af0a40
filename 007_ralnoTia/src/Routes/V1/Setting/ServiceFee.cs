/*
 * Exposes create, read, update and delete endpoints for SettingServiceFee rows, with a full list,
 * a single row by id, insert-or-update through POST or PUT, and delete by id. The constructor
 * registers the handlers with Route, using the path from GetRoutePath, plain for the list and POST
 * and with {id} for the rest. Results go through SerializeData and then GZipResponse, and a thrown
 * exception becomes a 400 carrying its message. Each successful write is followed by
 * InitCacheList.InitSetting before the 200 reply.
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
    public class ServiceFee : BaseRoute
    {
        /// <summary>
        /// Path computed once from this instance and reused by every Route.Add call below.
        /// </summary>
        private string route;
        public ServiceFee()
        {
            route = GetRoutePath(this);

            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // Unfiltered and unordered, so rows come back in whatever order the database
                    // returns them.
                    List<SettingServiceFee> list = DB.Select<SettingServiceFee>().ToList();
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
                    // ToOne yields null when no fee has this Id, and that null is still serialized
                    // with a 200. A path id that ulong.Parse cannot read goes to the catch and
                    // returns 400.
                    SettingServiceFee item = DB.Select<SettingServiceFee>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne(); ;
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
                            var items = JsonConvert.DeserializeObject<SettingServiceFee>(RequestBody);

                            // The repository updates the row whose key matches the body, or
                            // inserts a new one if none does, and returns the saved entity that
                            // becomes the reply.
                            var add = DB.GetGuidRepository<SettingServiceFee>().InsertOrUpdate(items);
                            var jsonData = SerializeData(add);
                            // Skipped whenever the deserialize or the save throws, since control
                            // then goes straight to the catch.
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
                            string RequestBody = reader.ReadToEnd();
                            // The {id} path segment plays no part; the fee updated or inserted is
                            // chosen by the key inside the deserialized body, as in POST.
                            var items = JsonConvert.DeserializeObject<SettingServiceFee>(RequestBody);

                            var add = DB.GetGuidRepository<SettingServiceFee>().InsertOrUpdate(items);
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
                            // Only Id is set, and FreeSql's Where(entity) builds the delete
                            // condition from the primary key. Ids that are non-numeric or above
                            // 4294967295 make uint.Parse throw, giving a 400.
                            SettingServiceFee respones = new SettingServiceFee()
                            {
                                Id = uint.Parse(data["id"])
                            };

                            var count = DB.Delete<SettingServiceFee>().Where(respones).ExecuteAffrows();
                            // Serialized affected-row count: 0 when no fee had that id, 1 when one
                            // was removed, both with 200.
                            var jsonData = SerializeData(count);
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
