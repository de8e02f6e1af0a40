/*
 * Serves the virtual-credit rules over HTTP on a route path taken from the base class. GET returns
 * every SettingVirtualCredit row or one row by id, POST and PUT save a JSON body through an
 * insert-or-update repository, and DELETE removes a row by the path id. The GET-by-id, PUT and
 * DELETE handlers share the "/{id}" path and are told apart only by the HTTP method passed to
 * Route.Add. Each writing handler calls InitCacheList.InitSetting after the database write, and
 * every handler answers through GZipResponse with 200 and data, or 400 and the exception text.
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
    /// 获取虚拟信用规则信息
    /// </summary>
    public class VirtualCredit : BaseRoute
    {
        /// <summary>
        /// 路由路径
        /// </summary>
        private string route;

        /// <summary>
        /// 构造
        /// </summary>
        public VirtualCredit()
        {
            //绑定路由路径
            route = GetRoutePath(this);

            //GET: api/Setting/VirtualCredit
            #region 获取虚拟信用规则信息
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                // No ordering is applied to this query, so the list comes back in whatever order
                // the database returns the rows.
                try
                {

                    var settingTipsLists = MySqlORM.DB.Select<SettingVirtualCredit>().ToList();

                    //returnData
                    string returnData = SerializeData(settingTipsLists);
                    //响应数据
                    myResponse
                        .WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.OK);

                    GZipResponse(returnData, myRequest, myResponse);


                }
                catch (Exception ex)
                {

                    // Any failure while querying or serializing is answered with 400, and the body
                    // holds only the exception message.
                    myResponse.WithContentType("application/json")
                       .WithCORS()
                       .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            },
                ApiMethods.Method.GET.ToString());
            #endregion

            //GET: api/Setting/VirtualCredit/{id}
            #region 根据Id获取虚拟信用规则信息
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                // The id is parsed as ulong inside the filter; a value like "x1" throws and
                // produces 400, while an id with no row makes ToOne give null, which is serialized
                // as the reply.
                try
                {

                    var settingTipsLists = MySqlORM.DB.Select<SettingVirtualCredit>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();

                    //returnData
                    string returnData = SerializeData(settingTipsLists);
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

            //POST: api/Setting/VirtualCredit
            #region 更新虚拟信用规则信息
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                // POST takes one SettingVirtualCredit object as JSON; a malformed body makes
                // deserialization throw, which is reported as 400.
                try
                {
                    using (var _inputStream = myRequest.InputStream)
                    {
                        using (var streamReader = new System.IO.StreamReader(_inputStream, myRequest.ContentEncoding))
                        {
                            //get all data
                            var jsonString = streamReader.ReadToEnd();
                            // The body is read to its end with the request's declared encoding
                            // before it is parsed, so it must hold exactly one object, not an
                            // array.
                            SettingVirtualCredit settingTipsLists = JsonConvert.DeserializeObject<SettingVirtualCredit>(jsonString);
                            // The repository looks at the primary key: an existing Id means
                            // update, an unknown Id means insert; the returned entity, including
                            // any key set on insert, is what the client gets back.
                            settingTipsLists = MySqlORM.DB.GetGuidRepository<SettingVirtualCredit>().InsertOrUpdate(settingTipsLists);
                            //returnData
                            string returnData = SerializeData(settingTipsLists);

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
                    // Reaching this branch after the write, for example when the cache reload
                    // throws, still leaves the saved row in place while the client sees 400.
                    myResponse.WithContentType("application/json")
                         .WithCORS()
                         .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());
            #endregion

            //PUT: api/Setting/VirtualCredit/{id}
            #region 更新虚拟信用规则信息
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                // The {id} path segment is ignored here; the Id in the JSON body alone chooses the
                // row, so PUT and POST store data the same way.
                try
                {
                    using (var _inputStream = myRequest.InputStream)
                    {
                        using (var streamReader = new System.IO.StreamReader(_inputStream, myRequest.ContentEncoding))
                        {
                            //get all data
                            var jsonString = streamReader.ReadToEnd();

                            SettingVirtualCredit settingTipsLists = JsonConvert.DeserializeObject<SettingVirtualCredit>(jsonString);
                            // A body with Id 12 overwrites row 12 when it exists and creates a new
                            // row when it does not, rather than failing.
                            settingTipsLists = MySqlORM.DB.GetGuidRepository<SettingVirtualCredit>().InsertOrUpdate(settingTipsLists);

                            //returnData
                            string returnData = SerializeData(settingTipsLists);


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
                    // Errors in parsing, saving or reloading the cache all give the same 400 reply
                    // with the exception message.
                    myResponse.WithContentType("application/json")
                         .WithCORS()
                         .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.PUT.ToString());
            #endregion

            //Delete: api/Setting/VirtualCredit
            #region 删除虚拟信用规则信息
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                // DELETE uses the same route + "/{id}" path as the GET-by-id and PUT handlers; the
                // DELETE method string selects this one, and the id comes only from the path.
                try
                {
                    using (var _inputStream = myRequest.InputStream)
                    {
                        using (var streamReader = new System.IO.StreamReader(_inputStream, myRequest.ContentEncoding))
                        {
                            SettingVirtualCredit del = new SettingVirtualCredit();
                            // The id must parse as uint; "-3" or "abc" throws here and the reply
                            // is 400, before any delete is attempted.
                            del.Id = uint.Parse(data["id"].ToString());
                            // Only Id is set on the filter entity, because Where(del) matches by
                            // primary key; the affected count is 1 for an existing row and 0 for
                            // an unknown id.
                            var deletedCount = MySqlORM.DB.Delete<SettingVirtualCredit>().Where(del).ExecuteAffrows();

                            // The count is returned with status 200 even when it is 0, so a client
                            // can tell whether a row was removed.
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
                    myResponse.WithContentType("application/json")
                         .WithCORS()
                         .WithCode(HttpStatusCode.BadRequest);

                    // Status 400 and the exception message are sent for every failure, whether it
                    // came from the id parse, the delete or the cache reload.
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.DELETE.ToString());
            #endregion
        }
    }
}
