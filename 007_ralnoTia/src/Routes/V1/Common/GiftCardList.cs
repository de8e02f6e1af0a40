/*
 * Exposes the GiftCardLists table over HTTP as list, fetch-by-id, create-or-update and delete
 * handlers, all registered in the constructor against the path from GetRoutePath. Each handler
 * queries the database through MySqlORM.DB, passes the result to SerializeData and sends it with
 * GZipResponse with CORS enabled. An exception from a bad id, malformed JSON or a database error
 * lands in that handler's catch. It is returned as a 400 whose body is only the exception message.
 */
using FreeSql;
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Enum;

namespace ralnoTia.Routes.V1.Common
{
    public class GiftCardList : BaseRoute
    {
        /// <summary>
        /// Base path computed once per instance. The collection routes use it as is, and the
        /// single-item routes append "/{id}".
        /// </summary>
        private string route;
        public GiftCardList()
        {
            route = GetRoutePath(this);
            // This path is registered again for POST below, and "/{id}" is registered for GET, PUT
            // and DELETE. The method string passed as the last argument is what tells same-path
            // routes apart.
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // Loads every row with no filter or paging, so the response grows with the
                    // table.
                    List<GiftCardLists> ItemList = MySqlORM.DB.Select<GiftCardLists>().ToList();
                    var Item = SerializeData(ItemList);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(Item, myRequest, myResponse);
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
                    // data["id"] is the text captured by {id}. "42" selects Id == 42, while "abc"
                    // or "-1" makes ulong.Parse throw and yields a 400. ToOne gives null when no
                    // row matches, so a missing id still returns 200.
                    GiftCardLists currentItem = MySqlORM.DB.Select<GiftCardLists>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();
                    var Item = SerializeData(currentItem);
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(Item, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream input = myRequest.InputStream)
                    using (StreamReader reader = new StreamReader(input, myRequest.ContentEncoding))
                    {
                        string requestBody = reader.ReadToEnd();
                        GiftCardLists entity = JsonConvert.DeserializeObject<GiftCardLists>(requestBody);
                        // FreeSql's repository InsertOrUpdate inserts when the entity's key finds
                        // no existing row and updates otherwise, then returns the stored entity.
                        // So POST also updates when the body carries a known Id.
                        GiftCardLists NewMessage = MySqlORM.DB.GetRepository<GiftCardLists>().InsertOrUpdate(entity);
                        var Item = SerializeData(NewMessage);
                        myResponse.WithContentType("application/json");
                        myResponse.WithCORS();
                        myResponse.WithCode(HttpStatusCode.OK);
                        GZipResponse(Item, myRequest, myResponse);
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
                    using (Stream input = myRequest.InputStream)
                    using (StreamReader reader = new StreamReader(input, myRequest.ContentEncoding))
                    {
                        string requestBody = reader.ReadToEnd();
                        GiftCardLists entity = JsonConvert.DeserializeObject<GiftCardLists>(requestBody);
                        // The GetGuidRepository result is cast to IBaseRepository to reach the
                        // same InsertOrUpdate used by POST. Which row is written is decided by the
                        // Id inside the JSON body.
                        GiftCardLists NewMessage = (MySqlORM.DB.GetGuidRepository<GiftCardLists>() as IBaseRepository<GiftCardLists>).InsertOrUpdate(entity);
                        var Item = SerializeData(NewMessage);
                        myResponse.WithContentType("application/json");
                        myResponse.WithCORS();
                        myResponse.WithCode(HttpStatusCode.OK);
                        GZipResponse(Item, myRequest, myResponse);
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
                try
                {
                    using (Stream input = myRequest.InputStream)
                    using (StreamReader reader = new StreamReader(input, myRequest.ContentEncoding))
                    {
                        GiftCardLists parameter = new GiftCardLists();
                        // The id is parsed as uint here, so a value such as "4294967296" throws
                        // OverflowException and returns 400.
                        parameter.Id = uint.Parse(data["id"]);
                        // FreeSql builds the WHERE clause from the primary key set on parameter.
                        // ExecuteAffrows returns the number of rows removed, 0 when the id does
                        // not exist, and that count becomes the response body.
                        int deletedCount = MySqlORM.DB.Delete<GiftCardLists>().Where(parameter).ExecuteAffrows();
                        var Item = SerializeData(deletedCount);
                        myResponse.WithContentType("application/json");
                        myResponse.WithCORS();
                        myResponse.WithCode(HttpStatusCode.OK);
                        GZipResponse(Item, myRequest, myResponse);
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
