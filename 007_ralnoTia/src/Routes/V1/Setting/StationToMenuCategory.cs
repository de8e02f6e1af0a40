/*
 * Manages the mapping rows between stations and menu categories over HTTP. GET on the bare route
 * lists all rows, and GET /{id} lists the rows of one station. POST replaces a station's whole set
 * of categories, while PUT and DELETE act on single rows. Every handler is registered in the
 * constructor under the path from GetRoutePath and answers through SerializeData and GZipResponse.
 * Each write calls InitCacheList.InitSetting after its database work succeeds, and any exception
 * becomes a 400 carrying the exception message.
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
    /// 站點對應菜單類別
    /// </summary>
    public class StationToMenuCategory : BaseRoute
    {
        /// <summary>
        /// API路由路徑
        /// </summary>
        private string route;

        /// <summary>
        /// 建構函式
        /// </summary>
        public StationToMenuCategory()
        {
            // Computed once per instance before the registrations, each of which appends its own
            // suffix to this base path.
            route = GetRoutePath(this);

            #region GetPage
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    List<SettingStationListsToMenuCategory> items;
                    // Returns every mapping row for all stations, unpaged and unordered.
                    items = MySqlORM.DB.Select<SettingStationListsToMenuCategory>().ToList();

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
            // Here {id} means a station id and the result is a list, whereas DELETE /{id} below
            // treats the same segment as the Id of one mapping row.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    List<SettingStationListsToMenuCategory> items;
                    // The id is parsed with int.Parse inside the predicate; a non-numeric value
                    // throws and yields a 400, while an unknown station simply gives an empty
                    // list.
                    items = MySqlORM.DB.Select<SettingStationListsToMenuCategory>()
                        .Where(ul => ul.StationId == int.Parse(data["id"])).ToList();

                    string responseString = SerializeData(items);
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
            // POST replaces the full category set of one station: rows named in the body are
            // upserted, and that station's existing rows left out of the body are deleted.
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            string source = reader.ReadToEnd();
                            // The body is a StationToMenuCategoryModel holding one StationId and a
                            // Category list of mapping rows. If Category is null the foreach
                            // throws before anything is written, and the client receives a 400.
                            StationToMenuCategoryModel items = JsonConvert.DeserializeObject<StationToMenuCategoryModel>(source);
                            // Takes a snapshot of the station's current row Ids before any write,
                            // so rows inserted by the loop below can never be chosen for deletion.
                            List<uint> stationItemsId = MySqlORM.DB.Select<SettingStationListsToMenuCategory>()
                                .Where(m => m.StationId == items.StationId).ToList(e => e.Id);

                            List<SettingStationListsToMenuCategory> returnItems = new List<SettingStationListsToMenuCategory>();
                            List<uint> updateItemsId = new List<uint>();

                            // Each upsert runs on its own. If one throws partway through, the
                            // earlier upserts stay written, the deletion step is skipped, and the
                            // client receives a 400.
                            foreach (SettingStationListsToMenuCategory item in items.Category)
                            {
                                // The returned entity carries the Id the row has after the write,
                                // including one newly assigned on insert, and that Id is what
                                // keeps the row out of the deletion set.
                                SettingStationListsToMenuCategory operatingResult = MySqlORM.DB.GetGuidRepository<SettingStationListsToMenuCategory>().InsertOrUpdate(item);
                                returnItems.Add(operatingResult);
                                updateItemsId.Add(operatingResult.Id);
                            }

                            // Worked example: existing Ids {1, 2, 3}, with a body that updates 2
                            // and 3 and inserts a row that receives Id 7. updateItemsId is then
                            // {2, 3, 7}, and only 1 is deleted. An empty Category list deletes
                            // every existing row of the station.
                            List<uint> willDeleteItemsId = stationItemsId.Except(updateItemsId).ToList();

                            // 刪除不在本次更新中的項目
                            _ = MySqlORM.DB.Delete<SettingStationListsToMenuCategory>(willDeleteItemsId).ExecuteAffrows();

                            // The response lists only the upserted rows, not the deleted ones.
                            string responseString = SerializeData(returnItems);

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

            // PUT upserts one mapping row from the body. The path id is never read, so the row
            // written is determined by the body's own Id.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            string source = reader.ReadToEnd();
                            // An empty body deserializes to null, which is passed on to
                            // InsertOrUpdate unchanged.
                            SettingStationListsToMenuCategory item = JsonConvert.DeserializeObject<SettingStationListsToMenuCategory>(source);

                            SettingStationListsToMenuCategory operatingResult = MySqlORM.DB.GetGuidRepository<SettingStationListsToMenuCategory>().InsertOrUpdate(item);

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

            // DELETE removes one mapping row by its own Id, not by station, and the request body
            // is never read.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            // Only Id is set, and the entity serves as the match condition for the
                            // delete. It is parsed as uint, so a negative or non-numeric id throws
                            // and yields a 400.
                            SettingStationListsToMenuCategory item = new SettingStationListsToMenuCategory
                            {
                                Id = uint.Parse(data["id"])
                            };

                            int operatingResult = MySqlORM.DB.Delete<SettingStationListsToMenuCategory>().Where(item).ExecuteAffrows();

                            // The response is the affected-row count, for example 1 when the row
                            // existed and 0 when no row had that Id.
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
