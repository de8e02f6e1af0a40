/*
 * Serves the LanguageList records: reads come from the in-memory CommonCache.LanguageList, while
 * create, update and delete go to the database through MySqlORM.DB. After each successful write
 * the handler calls CommonCache.Rest(), and these handlers touch the cache in no other way. As in
 * the sibling route classes, results are serialized, gzipped and sent with CORS. Any exception
 * becomes a 400 carrying its message.
 */
using FreeSql;
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Enum;
using ralnoTia.GlobalCache;

namespace ralnoTia.Routes.V1.Common
{
    public class LanguageItem : BaseRoute
    {
        private string route;
        public LanguageItem()
        {
            route = GetRoutePath(this);
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // ToList copies the cached collection into a new list, so serialization works
                    // on the entries present at this moment.
                    List<LanguageList> ItemList = CommonCache.LanguageList.ToList();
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
                    // Searches the cache, not the database. Find returns null when no entry has
                    // the id, which still yields 200. ulong.Parse runs inside the predicate, so a
                    // non-numeric id gives 400 only when the cache has at least one entry; with an
                    // empty cache the predicate never runs and the reply is null.
                    LanguageList currentItem = CommonCache.LanguageList.Find(ul => ul.Id == ulong.Parse(data["id"]));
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
                        LanguageList entity = JsonConvert.DeserializeObject<LanguageList>(requestBody);
                        // InsertOrUpdate inserts when the key matches no row and updates
                        // otherwise, returning the saved entity that is serialized next.
                        LanguageList NewMessage = MySqlORM.DB.GetRepository<LanguageList>().InsertOrUpdate(entity);
                        var Item = SerializeData(NewMessage);
                        // Reached only after the database write succeeded. If InsertOrUpdate
                        // throws, control jumps to the catch and the cache is left as it was.
                        CommonCache.Rest();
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
                        LanguageList entity = JsonConvert.DeserializeObject<LanguageList>(requestBody);
                        // Same insert-or-update as POST, reached through the GetGuidRepository
                        // result cast to IBaseRepository. The Id in the body picks the row.
                        LanguageList NewMessage = (MySqlORM.DB.GetGuidRepository<LanguageList>() as IBaseRepository<LanguageList>).InsertOrUpdate(entity);
                        var Item = SerializeData(NewMessage);
                        // Runs after serialization of the saved entity, so the response reflects
                        // the database result, not the refreshed cache.
                        CommonCache.Rest();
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
                        LanguageList parameter = new LanguageList();
                        // Parsed as uint, so a value such as "4294967296" fails with
                        // OverflowException and returns 400.
                        parameter.Id = uint.Parse(data["id"]);
                        // Deletes by the primary key set on parameter. The affected-row count, 0
                        // for an unknown id, is the response body, and Rest below is still called
                        // when it is 0.
                        int deletedCount = MySqlORM.DB.Delete<LanguageList>().Where(parameter).ExecuteAffrows();
                        var Item = SerializeData(deletedCount);
                        CommonCache.Rest();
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
