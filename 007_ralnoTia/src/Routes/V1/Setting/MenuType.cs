/*
 * Serves list, single-item, create, update and delete requests for SettingMenuType rows. All five
 * handlers are registered in the constructor on one base path, with "/{id}" added for the item
 * routes, and the HTTP method string keeps the same path apart. Reads go straight to DB.Select,
 * writes go through the GUID repository or DB.Delete, and every successful write calls
 * InitCacheList.InitSetting before replying. Replies are serialized, marked CORS and sent through
 * GZipResponse; a thrown exception turns into a 400 carrying the exception's message text.
 */
using SimpleHttp;
using System;
using System.Net;
using static ralnoTia.Common.MySqlORM;
using ralnoTia.Entity.Setting;
using Newtonsoft.Json;
using System.IO;
using ralnoTia.Common;
using ralnoTia.Enum;

namespace ralnoTia.Routes.V1.Setting
{
    public class MenuType : BaseRoute
    {
        /// <summary>
        /// Holds the path from GetRoutePath(this); the item handlers append "/{id}" to it.
        /// </summary>
        string route;
        public MenuType()
        {
            // Assigned first because each Route.Add below builds its URL from it.
            route = GetRoutePath(this);
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // Returns every SettingMenuType row; with no rows the serialized list is empty
                    // and the status is still 200.
                    var result = DB.Select<SettingMenuType>().ToList();
                    string myEntity = SerializeData(result);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(myEntity, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // ulong.Parse runs within the query predicate, so a bad id throws a
                    // FormatException or an OverflowException, which the catch turns into a 400.
                    var result = DB.Select<SettingMenuType>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();
                    string myEntity = SerializeData(result);
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(myEntity, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
            // POST on the base path, with no id in the URL; the record arrives as JSON in the
            // body.
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream myStream = myRequest.InputStream)
                    using (var myReader = new StreamReader(myStream, myRequest.ContentEncoding))
                    {
                        string postData = myReader.ReadToEnd();
                        // If the body is not valid JSON for SettingMenuType, the deserializer
                        // throws and the reply is a 400 with its message.
                        SettingMenuType temp = JsonConvert.DeserializeObject<SettingMenuType>(postData);
                        // The same repository call serves both insert and update; the returned
                        // entity, not the raw request body, is what gets sent back.
                        var myEntity = DB.GetGuidRepository<SettingMenuType>().InsertOrUpdate(temp);
                        string json = SerializeData(myEntity);
                        // The call comes after the database write so that it runs only once the
                        // change has succeeded.
                        InitCacheList.InitSetting();
                        myResponse.WithContentType("application/json");
                        myResponse.WithCORS();
                        myResponse.WithCode(HttpStatusCode.OK);
                        GZipResponse(json, myRequest, myResponse);
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream myStream = myRequest.InputStream)
                    using (var myReader = new StreamReader(myStream, myRequest.ContentEncoding))
                    {
                        string postData = myReader.ReadToEnd();
                        // The body is handled exactly as in the POST; the {id} in the URL plays no
                        // part in which row is written.
                        SettingMenuType temp = JsonConvert.DeserializeObject<SettingMenuType>(postData);
                        var myEntity = DB.GetGuidRepository<SettingMenuType>().InsertOrUpdate(temp);
                        string json = SerializeData(myEntity);
                        InitCacheList.InitSetting();
                        myResponse.WithContentType("application/json");
                        myResponse.WithCORS();
                        myResponse.WithCode(HttpStatusCode.OK);
                        GZipResponse(json, myRequest, myResponse);
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.PUT.ToString());
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                string json;
                try
                {
                    using (Stream myStream = myRequest.InputStream)
                    using (var myReader = new StreamReader(myStream, myRequest.ContentEncoding))
                    {
                        SettingMenuType item = new SettingMenuType();
                        // A fresh entity with only Id filled is the condition passed to Where, so
                        // only the key decides which rows match.
                        item.Id = uint.Parse(data["id"]);
                        // ExecuteAffrows yields the count of deleted rows, for example 0 when no
                        // row had that Id, and the reply carries that number with 200.
                        var myEntity = DB.Delete<SettingMenuType>().Where(item).ExecuteAffrows();
                        json = SerializeData(myEntity);
                        // Runs after the delete whether or not any row matched, since a count of 0
                        // still reaches this line.
                        InitCacheList.InitSetting();
                        myResponse.WithContentType("application/json");
                        myResponse.WithCORS();
                        myResponse.WithCode(HttpStatusCode.OK);
                        GZipResponse(json, myRequest, myResponse);
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.DELETE.ToString());
        }
    }
}
