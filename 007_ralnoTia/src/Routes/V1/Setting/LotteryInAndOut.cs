/*
 * Exposes HTTP endpoints for the lottery history settings table: a paged list, a single-row
 * lookup, and POST, PUT and DELETE writes. The constructor registers every handler as a lambda
 * under the path returned by GetRoutePath. The /{id} path is shared by GET, PUT and DELETE, and
 * the method string passed as the last argument tells them apart. Each handler reads or writes
 * through MySqlORM.DB, serializes the result with SerializeData and sends it through GZipResponse.
 * Any exception, including a non-numeric path segment or unparsable JSON body, is caught and
 * answered with a 400 carrying the exception message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
    /// 彩票進出紀錄路由
    /// </summary>
    public class LotteryInAndOut : BaseRoute
    {
        /// <summary>
        /// API路由路徑
        /// </summary>
        private string route;

        /// <summary>
        /// 建構函式
        /// </summary>
        public LotteryInAndOut()
        {
            // Set once per instance before any registration, because every Route.Add below builds
            // its path by concatenating onto this value.
            route = GetRoutePath(this);

            #region GetPage
            // The two path segments keep this route apart from the one-segment /{id} GET below.
            // Both segments go through int.Parse, so a missing or non-numeric value throws and is
            // answered by the catch as a 400.
            SimpleHttp.Route.Add(route + "/{page}/{perpage}", (myRequest, myResponse, data) =>
            {
                try
                {
                    List<SettingLotteryHistory> items;
                    // Sorts newest first by Id, then takes the window of perpage rows selected by
                    // page. The total from Count is discarded, so the client gets only the rows of
                    // this page and no overall count.
                    items = MySqlORM.DB.Select<SettingLotteryHistory>()
                        .OrderByDescending(o => o.Id)
                        .Count(out _)
                        .Page(int.Parse(data["page"]), int.Parse(data["perpage"]))
                        .ToList();

                    string responseString = SerializeData(items);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(responseString, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    // The error body is the raw exception text handed straight to GZipResponse
                    // without going through SerializeData.
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
            #endregion

            #region GetDisplayer
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    SettingLotteryHistory item;
                    // Matches on Id, with the path segment parsed as ulong, so a negative or
                    // non-numeric id throws and produces a 400 instead of a lookup.
                    item = MySqlORM.DB.Select<SettingLotteryHistory>()
                        .Where(ul => ul.Id == ulong.Parse(data["id"]))
                        .OrderByDescending(o => o.Id)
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
            // POST on the bare route. The body is JSON for one history row, and InsertOrUpdate
            // writes it and returns the stored entity, which is what gets serialized back to the
            // client.
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            string source = reader.ReadToEnd();
                            // An empty body makes DeserializeObject return null, and that null is
                            // passed on unchanged to InsertOrUpdate.
                            SettingLotteryHistory item = JsonConvert.DeserializeObject<SettingLotteryHistory>(source);

                            SettingLotteryHistory operatingResult = MySqlORM.DB.GetGuidRepository<SettingLotteryHistory>().InsertOrUpdate(item);

                            // InitSetting runs after the write inside the same try, so a write
                            // that throws skips the refresh and the client receives the 400
                            // instead.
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

            // PUT performs the same steps as POST. The id segment from the path is never read, so
            // the row written is determined by the Id inside the JSON body.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            string source = reader.ReadToEnd();
                            SettingLotteryHistory item = JsonConvert.DeserializeObject<SettingLotteryHistory>(source);

                            SettingLotteryHistory operatingResult = MySqlORM.DB.GetGuidRepository<SettingLotteryHistory>().InsertOrUpdate(item);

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

            // DELETE works from the path id alone; the request body stream is opened but never
            // read.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            // Only Id is filled in, and the entity is then used as the match
                            // condition for the delete. The id is parsed as uint here but as ulong
                            // in the GET, so ids above uint.MaxValue fail only on this route.
                            SettingLotteryHistory item = new SettingLotteryHistory
                            {
                                Id = uint.Parse(data["id"])
                            };

                            int operatingResult = MySqlORM.DB.Delete<SettingLotteryHistory>().Where(item).ExecuteAffrows();

                            // The response body is the affected-row count from ExecuteAffrows, so
                            // for example 1 means a row with that id was removed and 0 means none
                            // matched.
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
