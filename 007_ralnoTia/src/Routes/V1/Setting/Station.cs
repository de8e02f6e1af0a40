/*
 * Exposes station records over HTTP. The constructor registers five handlers on the class's route
 * path: two GETs that read through FreeSql, POST and PUT that upsert a JSON body, and DELETE that
 * removes a station by id. Each handler serializes its result with SerializeData, sets CORS and
 * the status code, and passes the text to GZipResponse. Every write calls
 * InitCacheList.InitSetting before replying. Any exception from parsing, deserializing or the
 * database is caught and answered with status 400, with the exception message as the body.
 */
using FreeSql;
using Newtonsoft.Json;
using SimpleHttp;
using System.Linq;
using System.Net;
using System.IO;
using System;
using ralnoTia.Common;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum;
using System.Text;


namespace ralnoTia.Routes.V1.Setting
{
    public class Station: BaseRoute
    {
        /// <summary>
        /// Base path from GetRoutePath. The collection handlers use it as-is and the item handlers
        /// append "/{id}". Handlers registered on the same path are told apart by the method name
        /// passed last to Route.Add.
        /// </summary>
        private string route;
        public Station()
        {
            route = GetRoutePath(this);
            Route.Add(route, (myRequest, myResponse, data) => {
                try
                {
                    // IncludeMany also loads each station's StationListsToMenuCategory collection,
                    // so the JSON carries those related rows nested under every station.
                    var ResultData =  MySqlORM.DB.Select<SettingStationLists>()
                        .IncludeMany(t => t.StationListsToMenuCategory)
                        .ToList();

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
                    // The error body is the exception's Message, so the caller sees the raw text
                    // of whatever failed rather than a structured object.
                    this.GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
            Route.Add(route+"/{id}", (myRequest, myResponse, data) => {
                try
                {
                    // data["id"] is the {id} path segment. UInt64.Parse rejects non-numeric or
                    // negative text such as "abc" or "-1", which lands in the catch and yields
                    // 400. ToOne returns the single matching station, or null when no row has that
                    // id.
                    var ResultData = MySqlORM.DB.Select<SettingStationLists>().Where(ul => ul.Id == UInt64.Parse(data["id"])).ToOne(); ;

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
                    // The whole request body is read as text in the request's declared encoding,
                    // then Json.NET parses it into a station.
                    using (System.IO.Stream body = myRequest.InputStream)
                    {
                        System.Text.Encoding encoding = myRequest.ContentEncoding;
                        using (System.IO.StreamReader reader = new System.IO.StreamReader(body, encoding))
                        {
                            string s = reader.ReadToEnd();

                            SettingStationLists requestStation = JsonConvert.DeserializeObject<SettingStationLists>(s);
                            // InsertOrUpdate decides by primary key: a station whose key matches
                            // an existing row is updated, and any other is inserted. The saved
                            // entity is what gets serialized back.
                            var ResultData = MySqlORM.DB.GetGuidRepository<SettingStationLists>().InsertOrUpdate(requestStation);
                            var jsonString = SerializeData(ResultData);
                            // This runs after the database write but inside the try, so if it
                            // throws, the station is already saved yet the caller receives 400.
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

                            SettingStationLists requestStation = JsonConvert.DeserializeObject<SettingStationLists>(s);
                            // The PUT body is handled exactly like POST. The {id} in the path is
                            // not read here, so the key inside the JSON decides which row is
                            // updated or whether a new one is inserted.
                            var ResultData = MySqlORM.DB.GetGuidRepository<SettingStationLists>().InsertOrUpdate(requestStation);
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
                            SettingStationLists temp = new SettingStationLists();
                            // The id must parse as an unsigned 32-bit value (0 to 4294967295);
                            // other text throws and ends in 400. Only the key is set because
                            // Delete().Where(entity) matches the row by that entity's primary key.
                            temp.Id = UInt32.Parse(data["id"]);
                            // ExecuteAffrows returns how many rows were removed, so the reply body
                            // is 1 for a deleted station and 0 when no station had that id.
                            int ResultData = MySqlORM.DB.Delete<SettingStationLists>().Where(temp).ExecuteAffrows();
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
