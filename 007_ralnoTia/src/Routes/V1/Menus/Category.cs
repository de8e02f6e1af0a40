/*
 * Serves HTTP endpoints for menu categories on the path GetRoutePath derives from this class. The
 * two GET handlers build categories with their items from GlobalCache.MenuListCache. POST and PUT
 * upsert categories and their language rows in one DB.Transaction call, and DELETE removes a
 * category along with its FormSlug 2 language rows. Reads come only from the cache and writes go
 * to the database, so each write handler calls the three InitCacheList methods after its database
 * work. Every handler turns any exception into 400 Bad Request with the exception message as the
 * body; success answers 200 with the serialized result passed to GZipResponse.
 */
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ralnoTia.Entity.Menus;
using ralnoTia.Common;
using ralnoTia.Enum;
using ralnoTia.Models;

namespace ralnoTia.Routes.V1.Menus
{
    public class Category : BaseRoute
    {
        /// <summary>
        /// Holds the base path, set once in the constructor; the single-category routes append
        /// "/{id}" to it.
        /// </summary>
        private string route = "";

        public Category()
        {
            // The path is computed before any Route.Add so every handler registers under it. GET
            // and POST share the bare path and are told apart by the method string passed last.
            route = GetRoutePath(this);

            Route.Add(route, (myRequest, myResponse, data) => {
                try
                {
                    // Categories are taken from the cache with no Status filter, unlike the by-id
                    // route, which requires Status 1.
                    List<MenuCategories> menuCategories = GlobalCache.MenuListCache.MenuCategories;
                    List<MenuCategories> resMenuCategories = new List<MenuCategories>();
                    foreach (MenuCategories _category in menuCategories)
                    {
                        List<MenuItems> items = new List<MenuItems>();
                        // FindAll returns every link row for this category in the cache's order,
                        // and that order becomes the order of Items.
                        List<MenuCategoriesToItems> catgories =
                        GlobalCache.MenuListCache.MenuCategoriesToItems.FindAll(c => c.CategoryId == _category.Id);
                        if (catgories.Any())
                        {
                            foreach (MenuCategoriesToItems item in catgories)
                            {
                                // Find returns null when a link points to an item the cache lacks;
                                // such links are skipped rather than failing the request.
                                MenuItems menuItems = GlobalCache.MenuListCache.MenuItems.Find(i => i.Id == item.ItemId);
                                if (menuItems != null)
                                {
                                    items.Add(menuItems);
                                }
                            }
                            // Items is assigned only when at least one link exists, so a category
                            // with no links keeps whatever Items value it already had. Example:
                            // links (category 4, item 9) and (category 4, item 12), with only item
                            // 9 cached, give category 4 Items = [item 9].
                            _category.Items = items;
                        }
                        resMenuCategories.Add(_category);
                    }
                    string res = SerializeData(resMenuCategories);
                    myResponse
                      .WithContentType("application/json")
                      .WithCORS()
                      .WithCode(HttpStatusCode.OK);
                    GZipResponse(res, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json")
                       .WithCORS()
                       .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            Route.Add(route + "/{id}", (myRequest, myResponse, data) => {
                try
                {
                    // The id must parse and the category must have Status 1. A non-numeric id
                    // makes UInt64.Parse throw. An id with no active match leaves myCategory null,
                    // so the next line's member access throws. Both cases reach the catch and
                    // return 400 with the exception message.
                    MenuCategories myCategory = GlobalCache.MenuListCache.MenuCategories.Find(s => s.Id == UInt64.Parse(data["id"]) && s.Status == 1);
                    List<MenuItems> items = new List<MenuItems>();
                    List<MenuCategoriesToItems> catgories =
                        GlobalCache.MenuListCache.MenuCategoriesToItems.FindAll(c => c.CategoryId == myCategory.Id);
                    if (catgories.Any())
                    {
                        foreach (MenuCategoriesToItems item in catgories)
                        {
                            MenuItems menuItems = GlobalCache.MenuListCache.MenuItems.Find(i => i.Id == item.ItemId);
                            if (menuItems != null)
                            {
                                items.Add(menuItems);
                            }
                        }
                    }
                    // Unlike the list route, this route always replaces Items. It sets an empty
                    // list when the category has no links or none of its items are cached.
                    myCategory.Items = items;
                    var str = SerializeData(myCategory);
                    var res = str;
                    myResponse
                      .WithCORS()
                      .WithCode(HttpStatusCode.OK);
                    GZipResponse(res, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            Route.Add(route, (myRequest, myResponse, data) => {
                try
                {
                    // The whole body is read as text in the request's declared encoding, and the
                    // stream is disposed when the block ends.
                    using (var stream = myRequest.InputStream)
                    using (var reader = new System.IO.StreamReader(stream, myRequest.ContentEncoding)) {
                        var postdata = reader.ReadToEnd();
                        // The body must be an object whose lists member holds the categories.
                        // Without that member, models.lists is null, the loop throws, and the
                        // request takes the 400 path.
                        CategoryListsModel models = JsonConvert.DeserializeObject<CategoryListsModel>(postdata);
                        List<MenuCategories> list = new List<MenuCategories>();
                        // All upserts for this request, categories and language rows alike, run
                        // together inside one DB.Transaction call.
                        ralnoTia.Common.MySqlORM.DB.Transaction(() => {
                            foreach (var m in models.lists)
                            {
                                // InsertOrUpdate returns the stored entity, so r.Id holds the
                                // category key after the write, including a newly assigned one; r,
                                // not m, goes into the response.
                                var r = ralnoTia.Common.MySqlORM.DB.GetGuidRepository<MenuCategories>().InsertOrUpdate(m);
                                var langList = new List<ralnoTia.Entity.Common.LanguageList>();
                                if (r.Language != null) {
                                    foreach (var l in r.Language)
                                    {
                                        // A RefId of 0 marks a language row not yet tied to a
                                        // category, and it is pointed at the category just stored.
                                        // Example: a new category stored as Id 15 with two
                                        // language rows of RefId 0 gets both rows saved with RefId
                                        // 15. A row already carrying a nonzero RefId keeps it.
                                        if (l.RefId == 0)
                                        {
                                            l.RefId = r.Id;
                                        }
                                        var myData = ralnoTia.Common.MySqlORM.DB.GetGuidRepository<ralnoTia.Entity.Common.LanguageList>().InsertOrUpdate(l);
                                        langList.Add(myData);
                                    }
                                    // The stored language rows replace the submitted ones, so the
                                    // response carries their saved keys; a null Language stays
                                    // null.
                                    r.Language = langList;
                                }
                                list.Add(r);
                            }
                        });
                        // These refreshes run only after the transaction call returns; an
                        // exception skips them and goes to the 400 path.
                        ralnoTia.Common.InitCacheList.InitMenus();
                        ralnoTia.Common.InitCacheList.InitSetting();
                        ralnoTia.Common.InitCacheList.InitCommon();
                        var res = SerializeData(list);
                        myResponse
                            .WithContentType("application/json")
                            .WithCORS()
                            .WithCode(HttpStatusCode.OK);
                        GZipResponse(res, myRequest, myResponse);
                    }
                }
                catch (Exception e) {
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());

            // Uses the same body format and upsert steps as POST. The {id} path segment is not
            // read, so the keys inside each submitted category decide which rows are updated.
            Route.Add(route + "/{id}", (myRequest, myResponse, data) => {
                try
                {
                    using (var stream = myRequest.InputStream)
                    using (var reader = new System.IO.StreamReader(stream, myRequest.ContentEncoding))
                    {
                        var postdata = reader.ReadToEnd();
                        CategoryListsModel models = JsonConvert.DeserializeObject<CategoryListsModel>(postdata);
                        List<MenuCategories> list = new List<MenuCategories>();
                        ralnoTia.Common.MySqlORM.DB.Transaction(() => {
                            foreach (var m in models.lists)
                            {
                                var r = ralnoTia.Common.MySqlORM.DB.GetGuidRepository<MenuCategories>().InsertOrUpdate(m);
                                var langList = new List<ralnoTia.Entity.Common.LanguageList>();
                                if (r.Language != null) {
                                    foreach (var l in r.Language)
                                    {
                                        if (l.RefId == 0)
                                        {
                                            l.RefId = r.Id;
                                        }
                                        var myData = ralnoTia.Common.MySqlORM.DB.GetGuidRepository<ralnoTia.Entity.Common.LanguageList>().InsertOrUpdate(l);
                                        langList.Add(myData);
                                    }
                                    r.Language = langList;
                                }
                                list.Add(r);
                            }
                        });
                        ralnoTia.Common.InitCacheList.InitMenus();
                        ralnoTia.Common.InitCacheList.InitSetting();
                        ralnoTia.Common.InitCacheList.InitCommon();
                        var res = SerializeData(list);
                        myResponse
                            .WithContentType("application/json")
                            .WithCORS()
                            .WithCode(HttpStatusCode.OK);
                        GZipResponse(res, myRequest, myResponse);
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.PUT.ToString());

            Route.Add(route + "/{id}", (myRequest, myResponse, data) => {
                try
                {
                    using (var stream = myRequest.InputStream)
                    using (var reader = new System.IO.StreamReader(stream, myRequest.ContentEncoding))
                    {
                        // The id is parsed as uint before anything is deleted. A non-numeric
                        // value, or one above uint's range, throws and returns 400 with nothing
                        // removed.
                        MenuCategories category = new MenuCategories() { Id = uint.Parse(data["id"]) };
                        // affectrows counts only removed category rows and is 0 when no category
                        // has that id; this count is the whole response body.
                        int affectrows = ralnoTia.Common.MySqlORM.DB.Delete<MenuCategories>().Where(category).ExecuteAffrows();
                        // Language rows with RefId equal to the category id and FormSlug 2 are
                        // deleted by a separate statement, and their count is not reported.
                        ralnoTia.Common.MySqlORM.DB.Delete<ralnoTia.Entity.Common.LanguageList>()
                            .Where(l => l.RefId == category.Id)
                            .Where(l => l.FormSlug == 2).ExecuteAffrows();
                        ralnoTia.Common.InitCacheList.InitMenus();
                        ralnoTia.Common.InitCacheList.InitSetting();
                        ralnoTia.Common.InitCacheList.InitCommon();
                        var res = SerializeData(affectrows);
                        myResponse
                            .WithContentType("application/json")
                            .WithCORS()
                            .WithCode(HttpStatusCode.OK);
                        GZipResponse(res, myRequest, myResponse);
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.DELETE.ToString());
        }
    }
}
