/*
 * Serves terminal records through five handlers on one route path: list all, fetch one by id,
 * upsert from a JSON body on POST or PUT, and delete by id. Reads and writes go through FreeSql's
 * MySqlORM.DB, and every write is followed by InitCacheList.InitSetting. Each reply is serialized
 * with SerializeData and sent through GZipResponse with CORS set. Any exception, from a bad id to
 * a database error, becomes status 400 with the exception message as the body.
 */
using SimpleHttp;
using System;
using System.Net;
using Newtonsoft.Json;
using ralnoTia.Common;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum;
using FreeSql;

namespace ralnoTia.Routes.V1.Setting
{
    public class Terminal : BaseRoute
    {
        /// <summary>
        /// Path returned by GetRoutePath for this class. Collection handlers use it directly and
        /// item handlers append "/{id}", with the HTTP method string separating handlers that share
        /// a path.
        /// </summary>
        private string route;
        public Terminal()
        {
            route = GetRoutePath(this);
            Route.Add(route, (myRequest, myResponse, data) => {
                try
                {
                    // Returns all terminal rows, with no filter or paging.
                    var ResultData = MySqlORM.DB.Select<SettingTerminalLists>().ToList();
                    var jsonString = SerializeData(ResultData);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    this.GZipResponse(jsonString, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    // Errors keep the success path's shape: CORS and a JSON content type are still
                    // set, only the code changes to 400, and the body is the message.
                    this.GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
            Route.Add(route+"/{id}", (myRequest, myResponse, data) => {
                try
                {
                    // Terminal ids are signed 32-bit here, so "-3" parses and simply matches
                    // nothing, while "abc" or a value above 2147483647 throws and yields 400.
                    // ToOne gives the matching terminal, or null.
                    var ResultData = MySqlORM.DB.Select<SettingTerminalLists>().Where(ul => ul.Id == Int32.Parse(data["id"])).ToOne(); ;

                    var jsonString = SerializeData(ResultData);
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    this.GZipResponse(jsonString, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    this.GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            Route.Add(route, (myRequest, myResponse, data) => {
                try
                {
                    // The body stream is read to the end in the request's content encoding before
                    // Json.NET turns it into a terminal.
                    using (System.IO.Stream body = myRequest.InputStream)
                    {
                        System.Text.Encoding encoding = myRequest.ContentEncoding;
                        using (System.IO.StreamReader reader = new System.IO.StreamReader(body, encoding))
                        {
                            string s = reader.ReadToEnd();

                            SettingTerminalLists requestTerminal = JsonConvert.DeserializeObject<SettingTerminalLists>(s);
                            // Upsert by primary key: a terminal whose key exists is updated, any
                            // other is inserted, and the stored entity is echoed back as JSON.
                            var ResultData = MySqlORM.DB.GetGuidRepository<SettingTerminalLists>().InsertOrUpdate(requestTerminal);
                            var jsonString = SerializeData(ResultData);
                            // This runs after the save but inside the try, so an exception from it
                            // still produces 400 even though the terminal was written.
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            this.GZipResponse(jsonString, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    this.GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());
            Route.Add(route+"/{id}", (myRequest, myResponse, data) => {
                try
                {
                    using (System.IO.Stream body = myRequest.InputStream)
                    {
                        System.Text.Encoding encoding = myRequest.ContentEncoding;
                        using (System.IO.StreamReader reader = new System.IO.StreamReader(body, encoding))
                        {
                            string s = reader.ReadToEnd();

                            // Same upsert as POST. The {id} in the path is not read, so the key
                            // carried in the JSON chooses the row.
                            SettingTerminalLists requestTerminal = JsonConvert.DeserializeObject<SettingTerminalLists>(s);
                            var ResultData = MySqlORM.DB.GetGuidRepository<SettingTerminalLists>().InsertOrUpdate(requestTerminal);
                            var jsonString = SerializeData(ResultData);
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            this.GZipResponse(jsonString, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    this.GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.PUT.ToString());
            Route.Add(route+"/{id}", (myRequest, myResponse, data) => {
                try
                {
                    using (System.IO.Stream body = myRequest.InputStream)
                    {
                        System.Text.Encoding encoding = myRequest.ContentEncoding;
                        using (System.IO.StreamReader reader = new System.IO.StreamReader(body, encoding))
                        {
                            SettingTerminalLists temp = new SettingTerminalLists();
                            // Only the key is set on the placeholder because
                            // Delete().Where(entity) matches by that entity's primary key.
                            temp.Id = Int32.Parse(data["id"]);
                            // The affected-row count is the reply: 1 when the terminal existed and
                            // was removed, 0 when none had that id.
                            int ResultData = MySqlORM.DB.Delete<SettingTerminalLists>().Where(temp).ExecuteAffrows();
                            var jsonString = SerializeData(ResultData);
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            this.GZipResponse(jsonString, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    this.GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.DELETE.ToString());
        }
    }
}
