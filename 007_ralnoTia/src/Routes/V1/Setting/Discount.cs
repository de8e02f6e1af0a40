/*
 * Serves the SettingDiscountLists table over HTTP with five handlers registered in the
 * constructor: list all, fetch one by Id, create, update and delete. Every write goes through the
 * ORM and is followed by InitCacheList.InitSetting before the response is sent. Success answers
 * 200 with the serialized result through GZipResponse; any exception inside a handler's try block,
 * from id parsing to the query, becomes status 400 carrying only the exception message.
 */
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum;
using static ralnoTia.Common.MySqlORM;

namespace ralnoTia.Routes.V1.Setting
{
    public class Discount : BaseRoute
    {
        /// <summary>
        /// Prefix for every handler below; the "/{id}" variants are formed by appending to it.
        /// </summary>
        private string route;

        public Discount()
        {
            route = GetRoutePath(this);
            Route.Add(route, (myRequest, myResponse, data) => {
                try
                {
                    // Loads every discount row, unfiltered and unpaged.
                    var conifgs = DB.Select<SettingDiscountLists>().ToList();
                    var response = SerializeData(conifgs);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(response, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
             }, ApiMethods.Method.GET.ToString());

            Route.Add(route + "/{id}", (myRequest, myResponse, data) => {
                try
                {
                    // Unlike the list route, ToOne yields a single record matched by Id rather
                    // than a list, so GET route/5 answers with the discount whose Id is 5.
                    var conifgs = DB.Select<SettingDiscountLists>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();
                    var response = SerializeData(conifgs);
                    myResponse.WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(response, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            Route.Add(route, (myRequest, myResponse, data) => {
                try
                {
                    using (var body = myRequest.InputStream) // here we have data
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            var json = reader.ReadToEnd();
                            // POST accepts one object, not an array; whether InsertOrUpdate
                            // inserts or updates is decided by the ORM from that object.
                            var body_data = JsonConvert.DeserializeObject<SettingDiscountLists>(json);
                            var insertedrecord = DB.GetGuidRepository<SettingDiscountLists>().InsertOrUpdate(body_data);
                            var response = SerializeData(insertedrecord);
                            // Called only after the upsert succeeded; an exception here still
                            // leaves the row written while the client sees 400.
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(response, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());

            // Same body handling as the POST handler; the {id} from the path is not used, so the
            // key inside the JSON body selects the row.
            Route.Add(route + "/{id}", (myRequest, myResponse, data) => {

                try
                {
                    using (var body = myRequest.InputStream) // here we have data
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            var json = reader.ReadToEnd();
                            var body_data = JsonConvert.DeserializeObject<SettingDiscountLists>(json);
                            var insertedrecord = DB.GetGuidRepository<SettingDiscountLists>().InsertOrUpdate(body_data);
                            var response = SerializeData(insertedrecord);
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(response, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
                
            }, ApiMethods.Method.PUT.ToString());

            Route.Add(route + "/{id}", (myRequest, myResponse, data) => {
                try
                {
                    // The body stream is disposed unread; the delete needs only the path id.
                    using (var body = myRequest.InputStream) // here we have data
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            // A fresh entity carrying only the parsed Id acts as the filter for
                            // Delete; a non-numeric id like "x" makes UInt32.Parse throw before
                            // any database call, giving 400.
                            var where = new SettingDiscountLists();
                            where.Id = UInt32.Parse(data["id"]);
                            var deletedCount = DB.Delete<SettingDiscountLists>().Where(where).ExecuteAffrows();
                            // The body is the number of rows removed; 0 means the Id matched
                            // nothing.
                            var response = SerializeData(deletedCount);
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(response, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }

            }, ApiMethods.Method.DELETE.ToString());
        }
    }

}
