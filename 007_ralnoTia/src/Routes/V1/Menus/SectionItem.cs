/*
 * Exposes create, read, update and delete over menu section items on one base path, split by HTTP
 * method. The two GET handlers read only from MenuListCache and return active records. POST, PUT
 * and DELETE write to the database and then rebuild the menus, setting and common caches so later
 * GETs see the change. POST and PUT run the same batch upsert: each item is inserted or updated,
 * its language rows are linked to the item's id and upserted, and the saved entities are returned.
 * Every handler answers 400 with the exception message on failure.
 */
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Menus;
using ralnoTia.Enum;
using ralnoTia.GlobalCache;
using ralnoTia.Models;


namespace ralnoTia.Routes.V1.Menus
{
    /// <summary>
    /// SectionItem 
    /// Manage the option buttons of the 3rd section. (ex: edit, delete buttons)
    /// </summary>
    /// <example>
    /// GET: /v1/menu/section-item - List all section item
    /// GET: /v1/menu/section-item/{id} - Get section item
    /// POST: /v1/menu/section-item - Create a new section item
    /// PUT: /v1/menu/section-item/{id} - Update a section item by Id
    /// DELETE: /v1/menu/section-item/{id} - Delete a Item by Id
    /// </example>
    public class SectionItem : BaseRoute
    {
        private string route;
        public SectionItem()
        {
            // All five handlers register on this base path, the detail, PUT and DELETE ones with
            // an extra {id} segment, and each is bound to one HTTP method.
            route = GetRoutePath(this);
            /**
                * /v1/menu/section-item
                * GET: Get all active section-items
                */
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {

                    // Get lasted memory data.
                    List<MenuSectionItems> result = GlobalCache.MenuListCache.MenuSectionItems.Where(s => s.Status == (int)DataStatus.Active).ToList();

                    var json = SerializeData(result);

                    myResponse
                        .WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);

                }
                catch (Exception ex)
                {
                    myResponse
                        .WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());


            /**
            * /v1/menu/section-item/{ID}
            * GET: Get an active section-item detail
            */
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Find returns null when no active item has that id, and that null is
                    // serialized and sent with 200 rather than an error status; a non-numeric id
                    // makes ulong.Parse throw and yields 400.
                    MenuSectionItems result = GlobalCache.MenuListCache.MenuSectionItems.Find(s => s.Id == ulong.Parse(data["id"]) && s.Status == (int)DataStatus.Active);
                    var json = SerializeData(result);

                    myResponse.WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);


                }
                catch (Exception e)
                {
                    myResponse
                        .WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());


            /**
            * POST /v1/menu/section-item
            * Creates a new section-item
            */
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {

                    using (var inputStream = myRequest.InputStream)
                    using (var read = new StreamReader(inputStream, myRequest.ContentEncoding))
                    {
                        var body = read.ReadToEnd();
                        // The body is a SectionItemListsModel whose Itemlists holds every item to
                        // save, so one request can create several section items.
                        var items = JsonConvert.DeserializeObject<SectionItemListsModel>(body);

                        /**
                            * Process the upsert data
                            */
                        var sectionItems = new List<MenuSectionItems>();
                        // All upserts run inside one database transaction, so an exception from
                        // any item or language row leaves the batch uncommitted and surfaces in
                        // the catch below as 400.
                        MySqlORM.DB.Transaction(() =>
                        {
                            foreach (var item in items.Itemlists)
                            {
                                // The returned entity supplies the Id assigned on insert and the
                                // Language list that the loop below saves.
                                var result = MySqlORM.DB.GetGuidRepository<MenuSectionItems>().InsertOrUpdate(item);

                                if (result.Language != null)
                                {
                                    var languages = new List<LanguageList>();
                                    foreach (var lan in result.Language)
                                    {
                                        // Language rows sent with a new item carry RefId 0 because
                                        // the item has no id until the upsert above; an item saved
                                        // as Id 12 gets those rows set to RefId 12, while rows
                                        // that already have a RefId keep it.
                                        if (lan.RefId == 0)
                                        {
                                            lan.RefId = result.Id;
                                        }
                                        LanguageList language = MySqlORM.DB.GetGuidRepository<LanguageList>().InsertOrUpdate(lan);
                                        languages.Add(language);
                                    }

                                    // Swapping in the upserted language rows lets the response
                                    // carry their stored ids.
                                    result.Language = languages;
                                }

                                sectionItems.Add(result);

                            }
                        });

                        //update cache for response
                        InitCacheList.InitMenus();
                        // These reloads run after the transaction has finished, so the caches read
                        // committed data; InitCommon refreshes CommonCache, whose LanguageList the
                        // categories-from-item route reads.
                        InitCacheList.InitSetting();
                        InitCacheList.InitCommon();


                        // The response lists the saved section items in the same order as
                        // Itemlists in the request.
                        var json = SerializeData(sectionItems);

                        myResponse
                            .WithContentType("application/json")
                            .WithCORS()
                            .WithCode(HttpStatusCode.OK);
                        GZipResponse(json, myRequest, myResponse);

                    }


                }
                catch (Exception e)
                {
                    myResponse
                        .WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(e.Message, myRequest, myResponse);
                }

            }, ApiMethods.Method.POST.ToString());

            /**
            * PUT /v1/menu/section-item/{ID}
            * Update data of the section-item model
            */
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var inputStream = myRequest.InputStream)
                    using (var read = new StreamReader(inputStream, myRequest.ContentEncoding))
                    {
                        var body = read.ReadToEnd();
                        // PUT expects the same SectionItemListsModel body as POST and applies the
                        // same upsert to every entry in Itemlists.
                        var items = JsonConvert.DeserializeObject<SectionItemListsModel>(body);

                        /**
                            * Process the upsert data
                            */
                        var sectionItems = new List<MenuSectionItems>();

                        MySqlORM.DB.Transaction(() =>
                        {
                            foreach (var item in items.Itemlists)
                            {
                                var result = MySqlORM.DB.GetGuidRepository<MenuSectionItems>().InsertOrUpdate(item);

                                if (result.Language != null)
                                {
                                    var languages = new List<LanguageList>();
                                    foreach (var lan in result.Language)
                                    {
                                        if (lan.RefId == 0)
                                        {
                                            // As in POST, unlinked language rows (RefId 0) are
                                            // pointed at the item's id before they are saved.
                                            lan.RefId = result.Id;
                                        }
                                        LanguageList language = MySqlORM.DB.GetGuidRepository<LanguageList>().InsertOrUpdate(lan);
                                        languages.Add(language);
                                    }

                                    result.Language = languages;
                                }

                                sectionItems.Add(result);

                            }
                        });
                        
                        //update cache for response
                        InitCacheList.InitMenus();
                        // Caches are rebuilt only after the transaction, so the response and later
                        // GETs agree with the database.
                        InitCacheList.InitSetting();
                        InitCacheList.InitCommon();

                        var json = SerializeData(sectionItems);

                        myResponse
                            .WithContentType("application/json")
                            .WithCORS()
                            .WithCode(HttpStatusCode.OK);
                        GZipResponse(json, myRequest, myResponse);

                    }



                }
                catch (Exception ex)
                {
                    myResponse
                        .WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, ApiMethods.Method.PUT.ToString());


            /**
            * DELETE /v1/menu/section-item/{ID}
            * Deletes one section-item model
            */
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {

                try
                {
                    using (var inputStream = myRequest.InputStream)
                    using (var read = new StreamReader(inputStream, myRequest.ContentEncoding))
                    {
                        MenuSectionItems sectionItems = new MenuSectionItems();
                        // The id goes through UInt32.Parse, so a non-numeric value or one above
                        // 4294967295 throws and is answered with 400.
                        sectionItems.Id = UInt32.Parse(data["id"]);
                        // ExecuteAffrows returns how many rows were deleted, so an id with no
                        // matching row still gets 200 with 0.
                        var result = MySqlORM.DB.Delete<MenuSectionItems>()
                            .Where(s => s.Id == sectionItems.Id)
                            .ExecuteAffrows();

                        // Rebuilding the caches drops the deleted item from what the list and
                        // detail GETs serve.
                        InitCacheList.InitMenus();
                        InitCacheList.InitSetting();
                        InitCacheList.InitCommon();

                        // The body is only the deleted-row count, for example 1 when the id
                        // existed.
                        var json = SerializeData(result);

                        myResponse
                            .WithContentType("application/json")
                            .WithCORS()
                            .WithCode(HttpStatusCode.OK);
                        GZipResponse(json, myRequest, myResponse);

                    }
                }
                catch (Exception ex)
                {
                    myResponse
                        .WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.DELETE.ToString());
        }


    }
}
