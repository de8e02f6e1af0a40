/*
 * Exposes the language system key table over HTTP through five handlers that the constructor
 * registers under one route path: list all, fetch one by id, create or update from a JSON body,
 * write a JSON body under an id path, and delete by id. Each handler works through MySqlORM.DB,
 * serializes its result with SerializeData and sends it through GZipResponse with CORS headers and
 * status 200. Any exception in a handler, whether a bad id, malformed JSON or a database error,
 * becomes a 400 response whose body is the exception message. The routes exist only once an
 * instance has been constructed.
 */
using Fleck;
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.Data;
using System.Linq;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Enum;
using ralnoTia.GlobalCache;
using ralnoTia.Interface;

namespace ralnoTia.Routes.V1.Common
{
    public class LanguageSystemKey : BaseRoute
    {
        /// <summary>
        /// Base path from GetRoutePath for this instance; the list and create handlers use it as
        /// is, the other three append "/{id}".
        /// </summary>
        private string route;
        public LanguageSystemKey()
        {
            route = GetRoutePath(this);

            // Unfiltered GET: every row of the table is returned in one array, so the response
            // grows with the table.
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    var langkeys = MySqlORM.DB.Select<LanguageSystemKeys>().ToList();
                    var data1 = SerializeData(langkeys);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(data1, myRequest, myResponse);
                }
                catch (System.Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ralnoTia.Enum.ApiMethods.Method.GET.ToString());

            // GET with an id segment; data["id"] carries the text matched by the "{id}"
            // placeholder.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // ulong.Parse throws on text such as "abc" or "-1", which the catch turns into
                    // a 400; a numeric id that matches no row still reaches SerializeData with
                    // whatever ToOne yields.
                    var langkeys = MySqlORM.DB.Select<LanguageSystemKeys>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();
                    var data1 = SerializeData(langkeys);
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(data1, myRequest, myResponse);
                }
                catch (System.Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ralnoTia.Enum.ApiMethods.Method.GET.ToString());


            // POST on the base path: the body must hold a single JSON object shaped like
            // LanguageSystemKeys.
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {

                    using (System.IO.Stream body = myRequest.InputStream)
                    {
                        // The body is decoded with the encoding the request declares, not a fixed
                        // one.
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            var codeData = reader.ReadToEnd();
                            var lang = JsonConvert.DeserializeObject<LanguageSystemKeys>(codeData);
                            // InsertOrUpdate decides between insert and update itself; the entity
                            // it returns, not the raw request body, is what the client gets back.
                            var locationLang = MySqlORM.DB.GetRepository<LanguageSystemKeys>().InsertOrUpdate(lang);
                            var data1 = SerializeData(locationLang);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(System.Net.HttpStatusCode.OK);
                            GZipResponse(data1, myRequest, myResponse);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ralnoTia.Enum.ApiMethods.Method.POST.ToString());


            // PUT with an id segment: the row written is the one described by the deserialized
            // body, passed through GetGuidRepository rather than the GetRepository used by POST.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (System.IO.Stream body = myRequest.InputStream)
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            var codeData = reader.ReadToEnd();
                            var lang = JsonConvert.DeserializeObject<LanguageSystemKeys>(codeData);
                            var locationLang = MySqlORM.DB.GetGuidRepository<LanguageSystemKeys>().InsertOrUpdate(lang);
                            var data1 = SerializeData(locationLang);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(System.Net.HttpStatusCode.OK);
                            GZipResponse(data1, myRequest, myResponse);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ralnoTia.Enum.ApiMethods.Method.PUT.ToString());

            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (System.IO.Stream body = myRequest.InputStream)
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            // A fresh entity carrying only the parsed id serves as the match
                            // condition for Delete.
                            var q = new LanguageSystemKeys();
                            // uint.Parse throws on "-1" or on anything above 4294967295, so such
                            // ids give a 400 and nothing is deleted.
                            q.Id = uint.Parse(data["id"]);
                            // ExecuteAffrows returns the number of rows removed, so an id that
                            // matches nothing answers 200 with 0.
                            int langNumDelObj = MySqlORM.DB.Delete<LanguageSystemKeys>().Where(q).ExecuteAffrows();
                            var data1 = SerializeData(langNumDelObj);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(System.Net.HttpStatusCode.OK);
                            GZipResponse(data1, myRequest, myResponse);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ralnoTia.Enum.ApiMethods.Method.DELETE.ToString());

        }
    }
}
