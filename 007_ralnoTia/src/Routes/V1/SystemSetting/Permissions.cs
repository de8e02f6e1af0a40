/*
 * Serves the system permission records as a resource with five handlers on one path: list, single
 * item by id, POST and PUT that upsert from a JSON body, and DELETE by id. Each handler queries
 * MySqlORM.DB, serializes with SerializeData and writes through GZipResponse. Any exception is
 * returned as a 400 carrying its message. None of the writes here calls InitCacheList.InitSetting,
 * so saving or deleting a permission triggers no cache refresh from this class.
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
using Method = ralnoTia.Enum.ApiMethods.Method;

namespace ralnoTia.Routes.V1.SystemSetting
{
    public class Permissions : BaseRoute
    {
        private string route;
        public Permissions()
        {
            // Path computed once per instance; the handlers below register under it or under it
            // plus "/{id}".
            route = GetRoutePath(this);

            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // Rows come back in ascending Sort order; this query sets no further order for
                    // rows that share a Sort value.
                    List<SystemPermissions> permissions = MySqlORM.DB.Select<SystemPermissions>()
                        .OrderBy(s => s.Sort).ToList();

                    string Result = SerializeData(permissions);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(Result, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, Method.GET.ToString());
            Route.Add(route + @"/{id}", (myRequest, myResponse, data) =>
            {
                try
                {

                    // The id is parsed as Int32 here, so a negative id such as "-5" parses and
                    // reaches the query, while a non-numeric or too-large one throws and returns
                    // 400.
                    var permission = MySqlORM.DB.Select<SystemPermissions>()
                        .Where(ul => ul.Id == (Int32.Parse(data["id"]))).ToOne();

                    string Result = SerializeData(permission);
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
                            // The whole permission, including its Id, comes from the JSON body;
                            // malformed JSON makes DeserializeObject throw and yields 400.
                            SystemPermissions request = JsonConvert.DeserializeObject<SystemPermissions>(tt);
                            // InsertOrUpdate uses the entity's key to choose insert or update, and
                            // the saved entity is echoed back.
                            var saved = MySqlORM.DB.GetGuidRepository<SystemPermissions>().InsertOrUpdate(request);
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
                            // The body is handled as in the POST handler; the path's {id} is not
                            // read, so the body's Id decides which record is written.
                            SystemPermissions request = JsonConvert.DeserializeObject<SystemPermissions>(tt);
                            var saved = MySqlORM.DB.GetGuidRepository<SystemPermissions>().InsertOrUpdate(request);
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
                            SystemPermissions cat = new SystemPermissions();
                            // Only the key is set on this fresh entity, so the delete matches by
                            // Id alone.
                            cat.Id = Int32.Parse(data["id"]);
                            // deletedCount is the number of removed rows, 0 when no permission had
                            // this id, and it is returned with status 200 either way.
                            int deletedCount = MySqlORM.DB.Delete<SystemPermissions>().Where(cat).ExecuteAffrows();
                            string Result = SerializeData(deletedCount);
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
