/*
 * Serves the language system list rows over HTTP through five handlers that the constructor
 * registers on one route path. Reads go to MySqlORM.DB, and the by-id read filters on KeyId and
 * fills each returned row's Sort from the matching language in GlobalCache.CommonCache.Languages.
 * POST and PUT both take a JSON array and write its elements one at a time, returning the stored
 * rows in input order; DELETE removes a single row by its own Id. Every handler answers 200 with
 * the serialized result through GZipResponse, or 400 with the exception message on any failure.
 */
using Fleck;
using Newtonsoft.Json;
using SimpleHttp;
using System.Collections.Generic;
using System.Data;
using ralnoTia.Common;
using ralnoTia.Entity.Common;


namespace ralnoTia.Routes.V1.Common
{
    public class LanguageSystemList : BaseRoute
    {
        /// <summary>
        /// Base path from GetRoutePath; the by-id, PUT and DELETE handlers append "/{id}".
        /// </summary>
        private string route;
        public LanguageSystemList()
        {
            route = GetRoutePath(this);

            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // Unfiltered GET: all list rows for every key in one array.
                    var langsystemlist = MySqlORM.DB.Select<LanguageSystemLists>().ToList();
                    var data1 = SerializeData(langsystemlist);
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

            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // The path id is compared with KeyId, not Id, so this returns every list row
                    // belonging to one key; when none match, an empty array is sent.
                    var langsystemlist = MySqlORM.DB.Select<LanguageSystemLists>().Where(ul => ul.KeyId == ulong.Parse(data["id"])).ToList();
                    var litems = new List<LanguageSystemLists>();

                    // Each row is copied before Sort is set, so the objects the query returned are
                    // left as read.
                    foreach (var list in langsystemlist)
                    {
                        var item = new LanguageSystemLists();

                        item = list.MapperCopy<LanguageSystemLists, LanguageSystemLists>();
                        // Language on a row holds a language Id; for example, a row with Language
                        // 3 takes Sort from the cached language whose Id is 3.
                        var lang = GlobalCache.CommonCache.Languages.Find((l) => l.Id == list.Language);
                        // When no cached language matches, the copy keeps the Sort value
                        // MapperCopy gave it.
                        if (lang != null)
                        {
                            item.Sort = lang.Sort;
                        }
                        litems.Add(item);
                    }

                    var data1 = SerializeData(litems);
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


            // POST on the base path: the body must be a JSON array, not a single object.
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {

                    using (System.IO.Stream body = myRequest.InputStream)
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            var codeData = reader.ReadToEnd();
                            // A body of "null" makes langsystem null, so the loop below throws and
                            // the request ends in a 400.
                            var langsystem = JsonConvert.DeserializeObject<List<LanguageSystemLists>>(codeData);

                            List<LanguageSystemLists> ItemsLang = new List<LanguageSystemLists>();
                            // Each element goes through its own InsertOrUpdate call, so when one
                            // throws, the elements before it have already been passed to
                            // InsertOrUpdate and the client receives only the 400 message.
                            foreach (var lang in langsystem)
                            {
                                var locationLang = MySqlORM.DB.GetRepository<LanguageSystemLists>().InsertOrUpdate(lang);
                                // Results are appended in input order, so position i in the
                                // response belongs to position i in the request array; an empty
                                // array yields an empty response array.
                                ItemsLang.Add(locationLang);
                            }
                            var data1 = SerializeData(ItemsLang);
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


            // PUT with an id segment runs the same array logic as POST; the rows written are those
            // in the body.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (System.IO.Stream body = myRequest.InputStream)
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            var codeData = reader.ReadToEnd();
                            var langsystem = JsonConvert.DeserializeObject<List<LanguageSystemLists>>(codeData);

                            List<LanguageSystemLists> ItemsLang = new List<LanguageSystemLists>();
                            foreach (var lang in langsystem)
                            {
                                var locationLang = MySqlORM.DB.GetRepository<LanguageSystemLists>().InsertOrUpdate(lang);
                                ItemsLang.Add(locationLang);
                            }
                            var data1 = SerializeData(ItemsLang);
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
                            // A blank entity holding only the parsed Id is the match condition for
                            // Delete.
                            var q = new LanguageSystemLists();
                            // Delete matches on Id, the row's own key, whereas the GET by id
                            // matches KeyId, so the same number selects different rows in the two
                            // handlers; "-1" or values above 4294967295 make uint.Parse throw and
                            // give a 400.
                            q.Id = uint.Parse(data["id"]);
                            // The affected-row count is returned, 0 when no row had that Id, still
                            // with status 200.
                            int langNumDelObj = MySqlORM.DB.Delete<LanguageSystemLists>().Where(q).ExecuteAffrows();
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
