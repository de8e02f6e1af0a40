/*
 * Exposes menu-item endpoints: three GET routes answer from the in-memory MenuListCache, a POST
 * route upserts an item with its languages and its category, printer, modifier, section and
 * variant rows, and a DELETE route removes an item and its dependent rows. Reads never touch the
 * database; writes go through MySqlORM.DB inside a transaction and then rebuild the caches through
 * InitCacheList, so later GETs see the change. Every handler replies through GZipResponse with
 * CORS headers, and an exception inside a handler's try block becomes a 400 whose body is the
 * exception message. The POST route's database work runs under a per-instance lock, and each link
 * or variant collection is synced by upserting the incoming rows and then deleting stored rows
 * whose ids were not returned.
 */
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
    /// Registers its handlers in the constructor, so routes exist only after an instance is built;
    /// each lambda captures this instance, including route and postLock.
    /// </summary>
    public class Item : BaseRoute
    {
        /// <summary>
        /// Base path shared by all five handlers; sub-routes append "/bycagegory/{id}" or "/{id}"
        /// to it.
        /// </summary>
        private string route;
        /// <summary>
        /// Serializes the POST handler's transaction and cache reload within this instance so two
        /// saves cannot interleave their sync steps or cache rebuilds; the DELETE handler does not
        /// take it.
        /// </summary>
        private readonly object postLock = new object();

        /// <summary>
        /// Builds the route table: the bare path serves GET (list) and POST (save), and "/{id}"
        /// serves GET (single) and DELETE, with the method string passed to Route.Add telling them
        /// apart.
        /// </summary>
        public Item()
        {
            // Taken from GetRoutePath for this instance, so the path follows from the route class
            // rather than a literal here.
            route = GetRoutePath(this);

            //取得全部
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // Works only on the cached list, so the result reflects the state of the last
                    // InitMenus call, not the database at request time.
                    List<MenuItems> list = GetItems(MenuListCache.MenuItems);

                    var JsonData = SerializeData(list);

                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(JsonData, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    // Keeps the JSON content type even though the body written below is the raw
                    // exception message.
                    myResponse
                            .WithContentType("application/json")
                            .WithCORS()
                            .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            //取得全部 by Category
            Route.Add(route + "/bycagegory/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Resolves the category through the link cache: for id "5", links with
                    // CategoryId 5 and ItemIds 3 and 7 give [3, 7]. A non-numeric or out-of-range
                    // id makes ulong.Parse throw, which lands in the catch as a 400. The parse
                    // runs inside the predicate, once per link entry.
                    uint[] itemList = MenuListCache.MenuCategoriesToItems.FindAll((i) => i.CategoryId == ulong.Parse(data["id"])).Select(i => i.ItemId).ToArray();
                    // Keeps only items whose Id appears in the array, so an unknown category or
                    // one with no links yields an empty list rather than an error.
                    var list = MenuListCache.MenuItems.FindAll(i => itemList.Contains(i.Id));
                    list = GetItems(list);

                    var JsonData = SerializeData(list);

                    // Unlike the list route, no content type is set on this success path before
                    // the body is written.
                    myResponse.WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(JsonData, myRequest, myResponse);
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

            //取單一 By Id
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Find returns the first cached item with a matching Id, or null when there is
                    // none; the parse follows the same failure path as in the category route.
                    var list = MenuListCache.MenuItems.Find((i) => i.Id == ulong.Parse(data["id"]));

                    list = GetItems(list);

                    var JsonData = SerializeData(list);

                    myResponse.WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(JsonData, myRequest, myResponse);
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

            //新增 & 修改 Item
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                // Set by the inner catch inside the transaction callback; checked after the lock
                // so a recorded failure cannot reach the success response.
                string error = string.Empty;
                try
                {
                    // The body is read in full with the request's declared encoding before any
                    // database work starts.
                    using (var inputStream = myRequest.InputStream)
                    {
                        using (var readStream = new StreamReader(inputStream, myRequest.ContentEncoding))
                        {
                            var jsonStr = readStream.ReadToEnd();

                            // Malformed JSON throws here and is answered as a 400 with the
                            // parser's message.
                            var items = Newtonsoft.Json.JsonConvert.DeserializeObject<ItemModel>(jsonStr);

                            // Variants is deserialized loosely, so it is converted only when it
                            // arrived as a JToken; if it is missing or not a JToken the result is
                            // null, and the Variants section then deletes every stored variant of
                            // the item.
                            List<MenuItemVariants> Variants = (items.Variants as Newtonsoft.Json.Linq.JToken)?.ToObject<List<MenuItemVariants>>();

                            // Response model filled as each section completes; a section whose
                            // input was null leaves its property unset here.
                            var itemModel = new ItemModel();


                            lock (postLock)
                            {
                                // Every write for one save shares this transaction, so an
                                // exception in any section is meant to undo the item, language and
                                // link changes together.
                                MySqlORM.DB.Transaction(() =>
                                {
                                    try
                                    {
                                        // The returned entity supplies the Id used as ItemId or
                                        // RefId by every section below, so this upsert must come
                                        // first.
                                        var myItem = MySqlORM.DB.GetGuidRepository<MenuItems>().InsertOrUpdate(items.Item);

                                        //insert language
                                        List<LanguageList> LanguageList = new List<LanguageList>();
                                        if (items.Item.Language != null)
                                        {
                                            foreach (var lang in items.Item.Language)
                                            {

                                                // A RefId of 0 marks a language row not yet tied to
                                                // an item and attaches it to the saved item; a
                                                // nonzero RefId is kept as sent.
                                                if (lang.RefId == 0)
                                                {
                                                    lang.RefId = myItem.Id; // 設置 RefId
                                                }
                                                var LangList = MySqlORM.DB.GetGuidRepository<LanguageList>().InsertOrUpdate(lang);
                                                LanguageList.Add(LangList);
                                            }
                                            myItem.Language = LanguageList;
                                        }

                                        itemModel.Item = myItem;

                                        #region Category
                                        // A null Category leaves existing links untouched, while
                                        // an empty list removes them all because no ids survive
                                        // the sync below.
                                        if (items.Category != null)
                                        {
                                            // Snapshot of the stored link ids taken before the
                                            // upserts, so rows created in this request never
                                            // appear in the delete set.
                                            var beforeDelete = MySqlORM.DB.Select<MenuCategoriesToItems>().Where(m => m.ItemId == myItem.Id).ToList(e => e.Id);
                                            List<uint> deleteIds = new List<uint>();
                                            List<MenuCategoriesToItems> MenuListCategoriesToItems = new List<MenuCategoriesToItems>();
                                            foreach (var it in items.Category)
                                            {
                                                MenuCategoriesToItems myEntity = new MenuCategoriesToItems();
                                                // A zero Id is not copied, so the new entity keeps
                                                // its default Id and is stored as a new link; a
                                                // nonzero Id targets that existing row.
                                                if (it != null && it.Id != 0)
                                                {
                                                    myEntity.Id = it.Id;
                                                }
                                                myEntity.CategoryId = it.CategoryId;
                                                // ItemId always comes from the saved item, never
                                                // from the request, so incoming links cannot be
                                                // moved to another item.
                                                myEntity.ItemId = myItem.Id;


                                                var CategoryList = MySqlORM.DB.GetGuidRepository<MenuCategoriesToItems>().InsertOrUpdate(myEntity);
                                                MenuListCategoriesToItems.Add(CategoryList);
                                                deleteIds.Add(CategoryList.Id);
                                            }

                                            // Stored ids minus the ids just upserted: with stored
                                            // [10, 11, 12] and incoming rows with Ids 10 and 0,
                                            // the upserts return 10 and a new id, and 11 and 12
                                            // are deleted.
                                            var list = beforeDelete.Except(deleteIds).ToList();
                                            var count = MySqlORM.DB.Delete<MenuCategoriesToItems>(list).ExecuteAffrows();

                                            itemModel.Category = MenuListCategoriesToItems;
                                        }
                                        #endregion
                                        #region Printers
                                        // Same sync as the category links, applied to printer
                                        // links and keyed by PrinterId.
                                        if (items.Printers != null)
                                        {
                                            var beforeDelete = MySqlORM.DB.Select<MenuItemToPrinters>().Where(m => m.ItemId == myItem.Id).ToList(e => e.Id);
                                            List<uint> deleteIds = new List<uint>();
                                            List<MenuItemToPrinters> MenuListCategoriesToItems = new List<MenuItemToPrinters>();
                                            foreach (var it in items.Printers)
                                            {
                                                MenuItemToPrinters myEntity = new MenuItemToPrinters();
                                                if (it != null && it.Id != 0)
                                                {
                                                    myEntity.Id = it.Id;
                                                }
                                                myEntity.PrinterId = it.PrinterId;
                                                myEntity.ItemId = myItem.Id;


                                                var CategoryList = MySqlORM.DB.GetGuidRepository<MenuItemToPrinters>().InsertOrUpdate(myEntity);
                                                MenuListCategoriesToItems.Add(CategoryList);
                                                deleteIds.Add(CategoryList.Id);
                                            }

                                            var list = beforeDelete.Except(deleteIds).ToList();
                                            var count = MySqlORM.DB.Delete<MenuItemToPrinters>(list).ExecuteAffrows();

                                            itemModel.Printers = MenuListCategoriesToItems;
                                        }
                                        #endregion
                                        #region Modifies
                                        // Same sync for modifier links, which also carry Selected
                                        // and Sort from the request.
                                        if (items.ModifyItems != null)
                                        {
                                            var beforeDelete = MySqlORM.DB.Select<MenuItemToModifies>().Where(m => m.ItemId == myItem.Id).ToList(e => e.Id);
                                            List<uint> deleteIds = new List<uint>();
                                            List<MenuItemToModifies> MenuListModifiesToItems = new List<MenuItemToModifies>();
                                            foreach (var it in items.ModifyItems)
                                            {
                                                MenuItemToModifies myEntity = new MenuItemToModifies();
                                                if (it != null && it.Id != 0)
                                                {
                                                    myEntity.Id = it.Id;
                                                }
                                                myEntity.ModifyId = it.ModifyId;
                                                myEntity.ItemId = myItem.Id;
                                                myEntity.Selected = it.Selected;
                                                myEntity.Sort = it.Sort;

                                                var ModifyList = MySqlORM.DB.GetGuidRepository<MenuItemToModifies>().InsertOrUpdate(myEntity);
                                                MenuListModifiesToItems.Add(ModifyList);
                                                deleteIds.Add(ModifyList.Id);
                                            }

                                            var list = beforeDelete.Except(deleteIds).ToList();
                                            var count = MySqlORM.DB.Delete<MenuItemToModifies>(list).ExecuteAffrows();

                                            itemModel.ModifyItems = MenuListModifiesToItems;
                                        }
                                        #endregion
                                        #region Sections
                                        // Same sync for section links, copying Min, Max, Repeat
                                        // and Sort as sent.
                                        if (items.Sections != null)
                                        {
                                            var beforeDelete = MySqlORM.DB.Select<MenuItemToSections>().Where(m => m.ItemId == myItem.Id).ToList(e => e.Id);
                                            List<uint> deleteIds = new List<uint>();
                                            List<MenuItemToSections> MenuListSectionsToItems = new List<MenuItemToSections>();
                                            foreach (var it in items.Sections)
                                            {
                                                MenuItemToSections myEntity = new MenuItemToSections();
                                                if (it.Id != 0)
                                                {
                                                    myEntity.Id = it.Id;
                                                }
                                                myEntity.SectionId = it.SectionId;
                                                myEntity.ItemId = myItem.Id;
                                                myEntity.Min = it.Min;
                                                myEntity.Max = it.Max;
                                                myEntity.Repeat = it.Repeat;
                                                myEntity.Sort = it.Sort;


                                                var SectionList = MySqlORM.DB.GetGuidRepository<MenuItemToSections>().InsertOrUpdate(myEntity);
                                                MenuListSectionsToItems.Add(SectionList);
                                                deleteIds.Add(SectionList.Id);
                                            }

                                            var list = beforeDelete.Except(deleteIds).ToList();
                                            var count = MySqlORM.DB.Delete<MenuItemToSections>(list).ExecuteAffrows();

                                            itemModel.Sections = MenuListSectionsToItems;
                                        }
                                        #endregion
                                        #region Variants
                                        // Unlike the other sections, both a null and an empty
                                        // variant list fall to the else branch and clear all
                                        // variants of the item.
                                        if (Variants != null && Variants.Any())
                                        {
                                            var beforeDeleteRes = MySqlORM.DB.Select<MenuItemVariants>()
                                                .Where(m => m.ItemId == myItem.Id)
                                                .ToList(e => e.Id);

                                            List<uint> deleteIdsRes = new List<uint>();
                                            List<MenuItemVariants> MenuListVariantsToItems = new List<MenuItemVariants>();

                                            foreach (var it in Variants)
                                            {
                                                MenuItemVariants myEntityRes = new MenuItemVariants();
                                                if (it.Id != 0)
                                                {
                                                    myEntityRes.Id = it.Id;
                                                }
                                                myEntityRes.ItemId = myItem.Id;
                                                myEntityRes.Name = it.Name;
                                                myEntityRes.Price = it.Price;
                                                myEntityRes.Sort = it.Sort;

                                                //insert language
                                                var Result = MySqlORM.DB.GetGuidRepository<MenuItemVariants>().InsertOrUpdate(myEntityRes);
                                                List<LanguageList> LanguageLists = new List<LanguageList>();
                                                if (it.Language != null)
                                                {
                                                    foreach (var lang in it.Language)
                                                    {

                                                        if (lang.RefId == 0)
                                                        {
                                                            // New variant language rows are tied to the
                                                            // variant's id, not the item's, which is why the
                                                            // cleanup below matches RefId against variant ids.
                                                            lang.RefId = Result.Id; // 設置 RefId
                                                        }

                                                        var LangList = MySqlORM.DB.GetGuidRepository<LanguageList>().InsertOrUpdate(lang);
                                                        LanguageLists.Add(LangList);
                                                    }
                                                    Result.Language = LanguageLists;
                                                }

                                                MenuListVariantsToItems.Add(Result);
                                                deleteIdsRes.Add(Result.Id);
                                            }

                                            // Variants stored before this request but missing from
                                            // the returned ids, computed the same way as for the
                                            // link tables.
                                            var listRes = beforeDeleteRes.Except(deleteIdsRes).ToList();
                                            var countRes = MySqlORM.DB.Delete<MenuItemVariants>(listRes).ExecuteAffrows();

                                            // Removes the language rows of the deleted variants,
                                            // restricted to FormSlug 4 so rows of other kinds that
                                            // share a RefId value are kept.
                                            MySqlORM.DB.Delete<LanguageList>().Where(a => listRes.Contains(a.RefId)).Where(l => l.FormSlug == 4).ExecuteAffrows();
                                            itemModel.Variants = MenuListVariantsToItems;
                                        }
                                        else
                                        {
                                            // Clearing path: every stored variant of the item and
                                            // its FormSlug 4 language rows are deleted.
                                            var listRes = MySqlORM.DB.Select<MenuItemVariants>().Where(m => m.ItemId == myItem.Id).ToList(e => e.Id);
                                            var countRes = MySqlORM.DB.Delete<MenuItemVariants>(listRes).ExecuteAffrows();
                                            MySqlORM.DB.Delete<LanguageList>().Where(a => listRes.Contains(a.RefId)).Where(l => l.FormSlug == 4).ExecuteAffrows();
                                        }
                                        #endregion

                                        // The caches are rebuilt inside the transaction callback,
                                        // before Transaction returns, so the reload happens within
                                        // the same locked save.
                                        InitCacheList.InitMenus();
                                        InitCacheList.InitSetting();
                                        InitCacheList.InitCommon();

                                    }
                                    catch (Exception ex)
                                    {
                                        // The message is recorded and the exception rethrown, so
                                        // the transaction sees the failure and the outer code can
                                        // refuse the save.
                                        error = ex.Message;
                                        throw;
                                    }
                                });
                            }


                            // Reached with a non-empty error only when the Transaction call
                            // returned despite a failure in the callback; the client then gets a
                            // 400 with "Input Error!" instead of a partial itemModel.
                            if (!string.IsNullOrEmpty(error))
                            {
                                throw new InvalidOperationException("Input Error!");
                            }


                            // The response echoes what the upserts returned, including ids
                            // assigned to new rows, so a client can reuse them in its next save.
                            var JsonData = SerializeData(itemModel);
                            myResponse
                                .WithContentType("application/json")
                                .WithCORS()
                                .WithCode(HttpStatusCode.OK);

                            GZipResponse(JsonData, myRequest, myResponse);
                        }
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
            }, ApiMethods.Method.POST.ToString());

            //刪除 Item By Id
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var inputStream = myRequest.InputStream)
                    {
                        using (var readStream = new StreamReader(inputStream, myRequest.ContentEncoding))
                        {
                            MenuItems myEntityItem = new MenuItems();
                            // Parsed as uint here, unlike the ulong parse in the GET routes, so a
                            // value above 4294967295 or a non-numeric id throws and is answered as
                            // a 400.
                            myEntityItem.Id = uint.Parse(data["id"]);

                            // Holds the affected-row count of the item delete; an unknown id gives
                            // 0 and still returns 200 with that count.
                            int myEntity = 0;
                            MySqlORM.DB.Transaction(() =>
                            {
                                // The filter comes from the entity instance, whose only field set
                                // here is Id; the dependent deletes below use the same id.
                                myEntity = MySqlORM.DB.Delete<MenuItems>().Where(myEntityItem).ExecuteAffrows();
                                //language
                                MySqlORM.DB.Delete<LanguageList>().Where(l => l.RefId == myEntityItem.Id).Where(l => l.FormSlug == 3).ExecuteAffrows();
                                //items
                                MySqlORM.DB.Delete<MenuSectionItems>().Where(s => s.ItemId == myEntityItem.Id).ExecuteAffrows();
                                // Section, variant, modifier and printer rows keyed by ItemId go
                                // in the same transaction, so a failure keeps the item and its
                                // dependents together.
                                MySqlORM.DB.Delete<MenuItemToSections>().Where(s => s.ItemId == myEntityItem.Id).ExecuteAffrows();
                                MySqlORM.DB.Delete<MenuItemVariants>().Where(s => s.ItemId == myEntityItem.Id).ExecuteAffrows();
                                MySqlORM.DB.Delete<MenuItemToModifies>().Where(s => s.ItemId == myEntityItem.Id).ExecuteAffrows();
                                MySqlORM.DB.Delete<MenuItemToPrinters>().Where(s => s.ItemId == myEntityItem.Id).ExecuteAffrows();
                                MySqlORM.DB.Delete<MenuItemToSections>().Where(s => s.ItemId == myEntityItem.Id).ExecuteAffrows();
                                MySqlORM.DB.Delete<MenuSectionItems>().Where(s => s.ItemId == myEntityItem.Id).ExecuteAffrows();

                                //cate2itme
                                MySqlORM.DB.Delete<MenuCategoriesToItems>().Where(s => s.ItemId == myEntityItem.Id).ExecuteAffrows();
                            });

                            // Unlike the POST route, the caches are rebuilt after the transaction
                            // returns and outside postLock.
                            InitCacheList.InitMenus();
                            InitCacheList.InitSetting();
                            InitCacheList.InitCommon();

                            {
                                // The body is just the affected-row count, 1 when the item existed
                                // and 0 otherwise.
                                var JsonData = SerializeData(myEntity);
                                myResponse
                                    .WithContentType("application/json")
                                    .WithCORS()
                                    .WithCode(HttpStatusCode.OK);

                                GZipResponse(JsonData, myRequest, myResponse);
                            }
                        }
                    }


                }
                catch (Exception ex)
                {
                    // A parse or database failure reaches here, and the client gets a 400 whose
                    // body is the exception message.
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
