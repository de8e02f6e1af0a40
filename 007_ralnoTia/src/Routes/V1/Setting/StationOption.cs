/*
 * Manages station options through FreeSql, using the same five-handler layout as the other setting
 * routes. The collection GET returns every option, while GET on an id returns the options that
 * belong to that station rather than a single option. POST takes a whole station JSON and upserts
 * each entry of its OptionList, PUT upserts one option, and DELETE removes one option by its key.
 * Each write then calls InitCacheList.InitSetting. Failures anywhere are reported as status 400
 * carrying the exception message.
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
using System.Collections.Generic;


namespace ralnoTia.Routes.V1.Setting
{
    public class StationOption: BaseRoute
    {
        /// <summary>
        /// Route root for this class. Both the collection path and the "/{id}" path are built from
        /// it, and the verb string given to Route.Add selects among handlers on the same path.
        /// </summary>
        private string route;
        public StationOption()
        {
            route = GetRoutePath(this);
            Route.Add(route, (myRequest, myResponse, data) => {
                try
                {
                    var ResultData = MySqlORM.DB.Select<SettingStationOptions>().ToList();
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
                    this.GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
            Route.Add(route+"/{id}", (myRequest, myResponse, data) => {
                try
                {
                    // This filters on StationId, so {id} here is a station's key and the result is
                    // a list. For example, station 5 with three options gives a three-element
                    // array, and a station with no options gives an empty array, not 404.
                    var ResultData = MySqlORM.DB.Select<SettingStationOptions>().Where(ul => ul.StationId == UInt64.Parse(data["id"])).ToList();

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
                    using (System.IO.Stream body = myRequest.InputStream)
                    {
                        System.Text.Encoding encoding = myRequest.ContentEncoding;
                        using (System.IO.StreamReader reader = new System.IO.StreamReader(body, encoding))
                        {
                            string s = reader.ReadToEnd();

                            // The POST body is a station object, not an option. Only its
                            // OptionList is used; the station's own fields are not stored by this
                            // handler.
                            SettingStationLists requestStation = JsonConvert.DeserializeObject<SettingStationLists>(s);
                            var ResultData = new List<SettingStationOptions>();
                            // If the body has no OptionList, the list is null and the foreach
                            // throws, giving 400. An empty list succeeds and returns an empty
                            // array. Each option is upserted separately, so if the third of five
                            // fails, the first two stay saved while the caller gets 400.
                            foreach (SettingStationOptions option in requestStation.OptionList)
                            {
                                SettingStationOptions insertedOption = MySqlORM.DB.GetGuidRepository<SettingStationOptions>().InsertOrUpdate(option);
                                // Results keep the request order, with one saved option per input
                                // option.
                                ResultData.Add(insertedOption);
                            }
                            var jsonString = SerializeData(ResultData);
                            // Called once after all options are written, still inside the try, so
                            // a failure here reports 400 for data that is already stored.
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

                            // Here the body is a single option. The {id} in the path is not
                            // consulted, so the key in the JSON decides whether an existing option
                            // is updated or a new one is inserted.
                            SettingStationOptions requestItem = JsonConvert.DeserializeObject<SettingStationOptions>(s);
                            var ResultData = MySqlORM.DB.GetGuidRepository<SettingStationOptions>().InsertOrUpdate(requestItem);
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
                            SettingStationOptions temp = new SettingStationOptions();
                            // Only the key is filled in because Delete().Where(entity) builds its
                            // condition from the entity's primary key. The id must fit 0 to
                            // 4294967295, or parsing throws and the reply is 400.
                            temp.Id = UInt32.Parse(data["id"]);
                            // The affected-row count becomes the reply body: 1 when the option
                            // existed, 0 when it did not.
                            int ResultData = MySqlORM.DB.Delete<SettingStationOptions>().Where(temp).ExecuteAffrows();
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
