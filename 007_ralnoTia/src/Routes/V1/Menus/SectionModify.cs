/*
 * Registers five HTTP handlers on one route path for menu section modifier records. Reads are
 * served from the in-memory MenuListCache. POST and PUT upsert a batch of records, with their
 * language rows, inside one database transaction. DELETE removes a record by id. Every write goes
 * to the database through MySqlORM.DB and then rebuilds the menu, setting and common caches via
 * InitCacheList. Every handler replies through GZipResponse with CORS, and any thrown exception
 * becomes a 400 whose body is the exception message.
 */
using FreeSql;
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Linq;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Menus;
using ralnoTia.Enum;
using ralnoTia.GlobalCache;
using ralnoTia.Models;

namespace ralnoTia.Routes.V1.Menus
{
    /// <summary>
    /// The handlers exist only after an instance is constructed, because all registration happens
    /// in the constructor.
    /// </summary>
    public class SectionModify : BaseRoute
    {
        /// <summary>
        /// Holds the base path for this resource as returned by GetRoutePath, and all five
        /// registrations build on it.
        /// </summary>
        private string route;

        public SectionModify()
        {
            // The path is resolved once before registering. The "/{id}" variants append a segment
            // whose value reaches each handler as data["id"].
            route = GetRoutePath(this);
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // Reads the cached list rather than the database, and keeps only entries with
                    // Status 1, so inactive records never appear in this listing.
                    List<MenuSectionModifies> MenuSectionModifies = MenuListCache.MenuSectionModifies.Where(s => s.Status == 1).ToList();
                    string strData = SerializeData(MenuSectionModifies);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(strData, myRequest, myResponse);
                }
                catch (Exception ex)
                {

                    // Any failure in the block above lands here, whether from serialization or the
                    // cache. The reply still claims JSON but carries the raw exception message
                    // with status 400.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }


            }, ApiMethods.Method.GET.ToString());

            // GET, PUT and DELETE share this "/{id}" path, and SimpleHttp tells them apart by the
            // method string passed as the last argument.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {

                try
                {
                    // A non-numeric id such as "abc" makes ulong.Parse throw, which produces a
                    // 400. An id that exists only with a Status other than 1 is treated the same
                    // as a missing one.
                    var section = MenuListCache.MenuSectionModifies.Find(s => s.Id == ulong.Parse(data["id"]) && s.Status == 1);
                    string strData = SerializeData(section);
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(strData, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, ApiMethods.Method.GET.ToString());

            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // The whole body is read as text using the encoding the request declares, then
                    // parsed as a SectionItemListsModel.
                    using (var stream = myRequest.InputStream)
                    {
                        using (var reader = new System.IO.StreamReader(stream, myRequest.ContentEncoding))
                        {
                            string strData = reader.ReadToEnd();

                            // A body that deserializes to null, or has no Modifylists, throws
                            // inside the loop below and is reported as a 400.
                            var itemLists = JsonConvert.DeserializeObject<SectionItemListsModel>(strData);
                            List<MenuSectionModifies> sectionModifies = new List<MenuSectionModifies>();

                            // All upserts of the batch run inside one transaction, so an exception
                            // partway aborts the batch and skips the cache rebuild that follows.
                            MySqlORM.DB.Transaction(() =>
                            {
                                foreach (var mylist in itemLists.Modifylists)
                                {
                                    // InsertOrUpdate returns the stored entity, and its Id is what
                                    // the language rows are linked to below.
                                    var modify = MySqlORM.DB.GetGuidRepository<MenuSectionModifies>().InsertOrUpdate(mylist);
                                    List<LanguageList> languageLists = new List<LanguageList>();

                                    if (modify.Language != null)
                                    {
                                        foreach (var lan in modify.Language)
                                        {
                                            // A RefId of 0 marks a language row not yet tied to a
                                            // parent. For example, if the parent is stored with Id
                                            // 42, the row gets RefId 42. A nonzero RefId is kept
                                            // as sent.
                                            if (lan.RefId == 0)
                                            {
                                                lan.RefId = modify.Id;
                                            }
                                            var lanItem = MySqlORM.DB.GetGuidRepository<LanguageList>().InsertOrUpdate(lan);
                                            languageLists.Add(lanItem);
                                        }
                                        // The list is replaced with the stored language rows so
                                        // the response echoes what the database returned.
                                        modify.Language = languageLists;
                                    }
                                    sectionModifies.Add(modify);
                                }
                            });
                            // The caches are rebuilt only after the transaction has returned, so
                            // the GET handlers see the new data only from this point on.
                            InitCacheList.InitMenus();
                            InitCacheList.InitSetting();
                            InitCacheList.InitCommon();
                            string returnData = SerializeData(sectionModifies);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(System.Net.HttpStatusCode.OK);
                            GZipResponse(returnData, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, ApiMethods.Method.POST.ToString());

            // The {id} in the path is not read here. Which rows change is decided entirely by the
            // records in the body, exactly as in the POST handler.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var stream = myRequest.InputStream)
                    {
                        using (var reader = new System.IO.StreamReader(stream, myRequest.ContentEncoding))
                        {
                            string strData = reader.ReadToEnd();

                            var itemLists = JsonConvert.DeserializeObject<SectionItemListsModel>(strData);

                            List<MenuSectionModifies> sectionModifies = new List<MenuSectionModifies>();

                            MySqlORM.DB.Transaction(() =>
                            {
                                foreach (var mylist in itemLists.Modifylists)
                                {
                                    // Each body item is inserted or updated by its own key, so a
                                    // PUT can also create records.
                                    var modify = MySqlORM.DB.GetGuidRepository<MenuSectionModifies>().InsertOrUpdate(mylist);
                                    List<LanguageList> languageLists = new List<LanguageList>();

                                    if (modify.Language != null)
                                    {
                                        foreach (var lan in modify.Language)
                                        {
                                            // As in POST, unlinked language rows inherit the
                                            // parent Id returned by the upsert.
                                            if (lan.RefId == 0)
                                            {
                                                lan.RefId = modify.Id;
                                            }
                                            var lanItem = MySqlORM.DB.GetGuidRepository<LanguageList>().InsertOrUpdate(lan);
                                            languageLists.Add(lanItem);
                                        }
                                        modify.Language = languageLists;
                                    }
                                    sectionModifies.Add(modify);
                                }
                            });
                            // The rebuild runs only if the transaction completed without throwing.
                            InitCacheList.InitMenus();
                            InitCacheList.InitSetting();
                            InitCacheList.InitCommon();
                            string returnData = SerializeData(sectionModifies);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(System.Net.HttpStatusCode.OK);
                            GZipResponse(returnData, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, ApiMethods.Method.PUT.ToString());

            //DELETE
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var stream = myRequest.InputStream)
                    {
                        using (var reader = new System.IO.StreamReader(stream, myRequest.ContentEncoding))
                        {
                            var sectionModifies = new MenuSectionModifies();
                            // The id is parsed as uint. A value above 4294967295 or a non-numeric
                            // value throws here, and the request gets a 400.
                            sectionModifies.Id = uint.Parse(data["id"]);
                            // ExecuteAffrows returns how many rows matched. An unknown id yields 0
                            // and is still answered with 200. This statement deletes only
                            // MenuSectionModifies rows.
                            int myEntity = MySqlORM.DB.Delete<MenuSectionModifies>().Where(s => s.Id == sectionModifies.Id).ExecuteAffrows();
                            InitCacheList.InitMenus();
                            InitCacheList.InitSetting();
                            InitCacheList.InitCommon();
                            // The response body is just the affected-row count, for example 1 for
                            // a found record and 0 for none.
                            string returnData = SerializeData(myEntity);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(System.Net.HttpStatusCode.OK);
                            GZipResponse(returnData, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A parse failure or a database error during the delete ends here as a 400
                    // carrying the exception message.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, ApiMethods.Method.DELETE.ToString());
        }
    }
}
