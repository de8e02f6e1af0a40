/*
 * Serves the tip rules over HTTP. GET returns all SettingTipsLists rows in Id order or one row by
 * id, POST and PUT store a JSON body through an insert-or-update repository, and DELETE removes a
 * row by the path id. The three "/{id}" handlers share one path and are told apart only by the
 * method string passed to Route.Add. Each writing handler reloads the settings cache with
 * InitCacheList.InitSetting after its database change. Every handler replies through GZipResponse,
 * with 200 and serialized data, or 400 and the exception message.
 */
using FreeSql;
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum;

namespace ralnoTia.Routes.V1.Setting
{

    /// <summary>
    /// 获取小费规则信息
    /// </summary>
    public class Tips : BaseRoute
    {
        /// <summary>
        /// 路由路径
        /// </summary>
        private string route;

        /// <summary>
        /// 构造
        /// </summary>
        public Tips()
        {
            //绑定路由路径
            route = GetRoutePath(this);

            //GET: api/Setting/Tip
            #region 获取小费规则信息
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                // Sorting by ascending Id keeps the list order fixed between calls: rows stored as
                // 3, 1, 2 are sent as 1, 2, 3.
                try
                {
                    //获取小费规则信息
                    var settingTips = MySqlORM.DB.Select<SettingTipsLists>().OrderBy(t => t.Id).ToList();

                    //returnData
                    string returnData = SerializeData(settingTips);
                    //响应数据
                    myResponse
                        .WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.OK);

                    GZipResponse(returnData, myRequest, myResponse);


                }
                catch (Exception ex)
                {

                    // A query or serialization failure is reported as 400 with the exception
                    // message as the whole body.
                    myResponse.WithContentType("application/json")
                       .WithCORS()
                       .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            },
                ApiMethods.Method.GET.ToString());
            #endregion

            //GET: api/Setting/Tip/{id}
            #region 根据Id获取小费规则信息
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                // The id segment is parsed as ulong inside the filter, so a non-numeric value
                // throws and lands in the 400 branch, while a well-formed id with no matching row
                // leaves settingTips null, and that null is what gets serialized.
                try
                {
                    //获取小费规则信息
                    var settingTips = MySqlORM.DB.Select<SettingTipsLists>().Where(ul => ul.Id == ulong.Parse(data["id"])).OrderBy(t => t.Id).ToOne();

                    //returnData
                    string returnData = SerializeData(settingTips);
                    //响应数据
                    myResponse
                        .WithCORS()
                        .WithCode(HttpStatusCode.OK);

                    GZipResponse(returnData, myRequest, myResponse);

                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json")
                       .WithCORS()
                       .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(ex.Message, myRequest, myResponse);

                }

            },
                ApiMethods.Method.GET.ToString());
            #endregion

            //POST: api/Setting/Tip
            #region 更新小费规则信息
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                // POST reads one SettingTipsLists object from the body; its Id decides whether a
                // row is inserted or updated.
                try
                {
                    using (var _inputStream = myRequest.InputStream)
                    {
                        using (var streamReader = new System.IO.StreamReader(_inputStream, myRequest.ContentEncoding))
                        {
                            //get all data
                            var jsonString = streamReader.ReadToEnd();
                            // The body must be a single JSON object; a JSON array cannot
                            // deserialize into SettingTipsLists and throws, which becomes a 400.
                            SettingTipsLists settingTips = JsonConvert.DeserializeObject<SettingTipsLists>(jsonString);
                            // InsertOrUpdate checks the primary key: a row with this Id is
                            // updated, otherwise a new row is inserted, and the entity it returns
                            // replaces the parsed one so the reply shows what was stored.
                            settingTips = MySqlORM.DB.GetGuidRepository<SettingTipsLists>().InsertOrUpdate(settingTips);
                            //returnData
                            string returnData = SerializeData(settingTips);
                            //重新加载 设置信息        
                            InitCacheList.InitSetting();
                            //响应数据
                            myResponse
                                .WithContentType("application/json")
                                .WithCORS()
                                .WithCode(HttpStatusCode.OK);

                            GZipResponse(returnData, myRequest, myResponse);

                        }
                    }
                }
                catch (Exception ex)
                {
                    // The cache reload runs only after the write succeeds; if the reload throws,
                    // the row stays saved but the client still receives 400.
                    myResponse.WithContentType("application/json")
                         .WithCORS()
                         .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());
            #endregion

            //PUT: api/Setting/Tip/{id}
            #region 更新小费规则信息
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                // The {id} in the path is not read; only the Id inside the JSON body selects the
                // row, so this handler stores data the same way as the POST one.
                try
                {
                    using (var _inputStream = myRequest.InputStream)
                    {
                        using (var streamReader = new System.IO.StreamReader(_inputStream, myRequest.ContentEncoding))
                        {
                            //get all data
                            var jsonString = streamReader.ReadToEnd();

                            SettingTipsLists settingTips = JsonConvert.DeserializeObject<SettingTipsLists>(jsonString);
                            // With a body Id of 7 and row 7 present, row 7 is overwritten; with no
                            // row 7, a new row is inserted, and the request does not fail.
                            settingTips = MySqlORM.DB.GetGuidRepository<SettingTipsLists>().InsertOrUpdate(settingTips);
                            //returnData
                            string returnData = SerializeData(settingTips);


                            //重新加载 设置信息        
                            InitCacheList.InitSetting();
                            //响应数据
                            myResponse
                                .WithContentType("application/json")
                                .WithCORS()
                                .WithCode(HttpStatusCode.OK);

                            GZipResponse(returnData, myRequest, myResponse);

                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json")
                         .WithCORS()
                         .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.PUT.ToString());
            #endregion

            //Delete: api/Setting/Tip
            #region 删除小费规则信息
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                // DELETE shares route + "/{id}" with the GET-by-id and PUT handlers; the method
                // string given to Route.Add decides which of them runs.
                try
                {
                    using (var _inputStream = myRequest.InputStream)
                    {
                        using (var streamReader = new System.IO.StreamReader(_inputStream, myRequest.ContentEncoding))
                        {
                            SettingTipsLists del = new SettingTipsLists();
                            // The path id is parsed as uint, so "abc" or "4294967296" throws and
                            // gives 400; only Id is filled in because Where(del) filters by
                            // primary key.
                            del.Id = uint.Parse(data["id"].ToString());
                            // ExecuteAffrows returns how many rows were removed: 1 for an existing
                            // id, 0 for an unknown one, and both are answered with 200.
                            var deletedCount = MySqlORM.DB.Delete<SettingTipsLists>().Where(del).ExecuteAffrows();

                            string returnData = SerializeData(deletedCount);

                            //重新加载 设置信息        
                            InitCacheList.InitSetting();
                            //响应数据
                            myResponse
                                .WithContentType("application/json")
                                .WithCORS()
                                .WithCode(HttpStatusCode.OK);

                            GZipResponse(returnData, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures before or after the delete, a failing cache reload included, get
                    // the same 400 reply carrying only the exception message.
                    myResponse.WithContentType("application/json")
                         .WithCORS()
                         .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.DELETE.ToString());
            #endregion
        }
    }
}
