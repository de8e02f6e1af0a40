/*
 * Registers the HTTP handlers for the ticket-rule settings on one route path taken from the base
 * class. GET returns the stored row with the highest Id, PUT overwrites a row from a JSON body and
 * returns a row read back, and DELETE removes a row by the id in the path. Every handler replies
 * through GZipResponse with CORS headers: 200 with serialized data on success, or 400 with the
 * exception text on any failure. Both writing handlers call InitCacheList.InitSetting after the
 * database change, so the cached settings are rebuilt from what was just stored.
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
    /// 获取支付单据规则信息
    /// </summary>
    public class TicketReset : BaseRoute
    {
        /// <summary>
        /// 路由路径
        /// </summary>
        private string route;

        /// <summary>
        /// 构造
        /// </summary>
        public TicketReset()
        {
            //绑定路由路径
            route = GetRoutePath(this);

            //GET: api/Setting/Ticket
            #region 获取支付单据规则信息
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                // Rows are sorted by Id descending and only the first is taken, so with Ids 1, 2
                // and 5 in the table the row with Id 5 is sent; query or serialization errors drop
                // to the 400 branch below.
                try
                {
                    //获取单据规则信息
                    var settingTickets = MySqlORM.DB.Select<SettingTickets>().OrderByDescending(t => t.Id).ToOne();
                    //returnData
                    string returnData = SerializeData(settingTickets);
                    //响应数据
                    myResponse
                        .WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.OK);

                    // Content type, CORS and status are set on the response before GZipResponse
                    // writes the body.
                    GZipResponse(returnData, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    // Every failure, database errors included, is answered with status 400, and
                    // the body is only the exception message, not serialized data.
                    myResponse.WithContentType("application/json")
                         .WithCORS()
                         .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
            #endregion

            //PUT: api/Setting/Ticket
            #region 更新支付单据规则信息
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                // PUT expects one complete SettingTickets object as JSON; a deserialization,
                // update or read-back error falls through to the 400 branch.
                try
                {
                    using (var _inputStream = myRequest.InputStream)
                    {
                        // The body is decoded with the encoding the request declares, then read in
                        // full before parsing.
                        using (var streamReader = new System.IO.StreamReader(_inputStream, myRequest.ContentEncoding))
                        {
                            var jsonString = streamReader.ReadToEnd();
                            // A body that is the literal JSON null, or empty, deserializes to
                            // null; the ResetTime access below then throws, and the client gets
                            // 400.
                            SettingTickets settingTickets = JsonConvert.DeserializeObject<SettingTickets>(jsonString);
                            // A ResetTime that has already passed is moved one day forward before
                            // saving, so a value sent as 2024-05-01 is stored as 2024-05-02; a later
                            // one, such as the value read back, is stored as sent.
                            if (DateTime.Compare(DateTime.Now, settingTickets.ResetTime) > 0)
                                settingTickets.ResetTime = settingTickets.ResetTime.AddDays(1);
                            // The update matches the row by the entity's primary key and writes
                            // every other column from the body except CurrentNumber, so the stored
                            // running number is kept through an edit; an Id that matches no row
                            // updates nothing and raises no error here.
                            MySqlORM.DB.Update<SettingTickets>().SetSource(settingTickets).IgnoreColumns(st => st.CurrentNumber).ExecuteAffrows();
                            // The reply is built from a fresh query rather than the posted object,
                            // so it carries stored values such as the CurrentNumber the update
                            // left untouched.
                            var ticket = MySqlORM.DB.Select<SettingTickets>().ToOne();
                            //returnData
                            string returnData = SerializeData(ticket);

                            //重新加载 单据规则        
                            InitCacheList.InitSetting();
                            //响应数据
                            myResponse
                                .WithContentType("application/json")
                                .WithCORS()
                                .WithCode(HttpStatusCode.OK);
                                
                            // The cache reload above runs after the update is written; if it
                            // throws, the update stays in the database while the client receives
                            // 400.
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

            //Delete: api/Setting/Ticket/{id}
            #region 删除支付单据规则信息
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                // The id comes only from the {id} path segment; the request body is not parsed.
                try
                {

                    using (var _inputStream = myRequest.InputStream)
                    {
                        using (var streamReader = new System.IO.StreamReader(_inputStream, myRequest.ContentEncoding))
                        {
                            // Only Id is set on this entity, because Where(del) below filters by
                            // the entity's primary key.
                            SettingTickets del = new SettingTickets();
                            // The path id must parse as uint: a value such as "abc" or "-1" throws
                            // here and the reply is 400.
                            del.Id = uint.Parse(data["id"].ToString());

                            // The affected-row count becomes the response data: 1 when a row with
                            // that Id existed, 0 when none did, and both cases still get 200.
                            var deletedCount = MySqlORM.DB.Delete<SettingTickets>().Where(del).ExecuteAffrows();

                            string returnData = SerializeData(deletedCount);

                            //重新加载 单据规则        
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
            }, ApiMethods.Method.DELETE.ToString());
            #endregion
        }
    }
}
