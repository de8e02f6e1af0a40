/*
 * Exposes menu items over HTTP: two paged or filtered read routes and a single-item read, a POST
 * that creates or updates an item with all its link rows, and a DELETE that removes an item and
 * its dependent rows. Reads come mostly from the in-memory MenuListCache and CommonCache. Writes
 * go to the database through MySqlORM.DB inside a transaction and then rebuild the caches through
 * InitCacheList, so later reads see the change. Every handler answers 400 with the exception
 * message as its body when anything throws, including a bad number in the URL.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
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
    /// Registers its routes from the constructor; the class holds no per-request state apart from
    /// the route prefix and the lock used by the POST handler.
    /// </summary>
    public class ItemList : BaseRoute
    {
        /// <summary>
        /// Base path returned by GetRoutePath for this class; each route below is this prefix plus
        /// an optional suffix.
        /// </summary>
        private string route;
        /// <summary>
        /// Serializes POST handlers on this instance so that two saves cannot interleave their
        /// read-compare-delete steps on the same link tables.
        /// </summary>
        private readonly object postLock = new object();
        public ItemList()
        {
            // Setup route
            route = GetRoutePath(this);

            // Paged list: reads one page of item ids from the database, then takes each item's
            // data from the cache.
            SimpleHttp.Route.Add(route + "/{page}/{perpage}", (myRequest, myResponse, data) =>
            {

                try
                {
                    // Count(out pageTotal) gets the row count before paging, so pageTotal is the
                    // total across all pages, not the size of this page. A non-numeric page or
                    // perpage makes int.Parse throw, and the request ends in the 400 branch.
                    var MenuItems = MySqlORM.DB.Select<MenuItems>().Count(out long pageTotal).Page(int.Parse(data["page"]), int.Parse(data["perpage"])).ToList();


                    List<MenuItems> menuItems = new List<MenuItems>();

                    foreach (var _item in MenuItems)
                    {
                        // Items on this page that are missing from the cache are skipped, so the
                        // returned list can be shorter than perpage while PageTotal still counts
                        // them.
                        var Item = MenuListCache.MenuItems.Find(i => i.Id == _item.Id);
                        if (Item == null) continue;

                        // Attaches the language rows whose FormSlug is 3, the value this file uses
                        // for item-level language rows; variant language rows use 4. Find returns
                        // the cached object itself, so this assignment also replaces Language on
                        // the cache entry.
                        Item.Language = CommonCache.LanguageList.Where(c => c.RefId == Item.Id).Where(c => c.FormSlug == 3).ToList();
                        menuItems.Add(Item);

                    }

                    // Wraps the page in a model that carries both the items and the overall total,
                    // so a client can work out the page count from PageTotal and perpage.
                    var MenuItemResult = new ItemPaginationModel();
                    MenuItemResult.MenuItems = menuItems;
                    MenuItemResult.PageTotal = pageTotal;

                    string json = SerializeData(MenuItemResult);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);

                }
                catch (Exception ex)
                {
                    // Error responses keep the JSON content type, but the body is the bare
                    // exception message rather than serialized JSON.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, ApiMethods.Method.GET.ToString());

            // Lists the items linked to one category, using only the cached link table and the
            // cached items.
            SimpleHttp.Route.Add(route + "/bycagegory/{id}", (myRequest, myResponse, data) =>
            {

                try
                {
                    // The id is parsed inside the predicate, so a non-numeric id only throws if
                    // the cache holds at least one link. With an empty link list, FindAll never
                    // runs the predicate and the route returns an empty list with 200.
                    var itemList = MenuListCache.MenuCategoriesToItems.FindAll(i => i.CategoryId == ulong.Parse(data["id"])).Select(i => i.ItemId).ToArray();
                    // Keeps the order of MenuListCache.MenuItems, not the order of the links; an
                    // item id found in the links but not in the cached items is dropped.
                    var result = MenuListCache.MenuItems.FindAll(i => itemList.Contains(i.Id));
                    List<MenuItems> menuItems = GetItems(result);
                    string json = SerializeData(menuItems);
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);

                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, ApiMethods.Method.GET.ToString());


            // Returns one cached item by id; Find yields null when no cached item matches, and
            // that null is passed on to GetItems as is.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {

                try
                {
                    var result = MenuListCache.MenuItems.Find(i => i.Id == ulong.Parse(data["id"]));
                    MenuItems menuItem = GetItems(result);
                    string json = SerializeData(menuItem);
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);

                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, ApiMethods.Method.GET.ToString());

            // Save route: accepts an ItemModel JSON body and upserts the item, its language rows
            // and each link collection, returning what was stored.
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                // Filled inside the transaction callback when a step fails, so the code after the
                // transaction can tell that the save did not complete.
                string error = string.Empty;
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            string myContent = reader.ReadToEnd();
                            var items = JsonConvert.DeserializeObject<ItemModel>(myContent);
                            // Variants arrive as a JSON token and are converted here. If the field
                            // is missing or is not a token, the result is null, which sends the
                            // save into the branch below that deletes all existing variants.
                            List<MenuItemVariants> Variants = (items.Variants as Newtonsoft.Json.Linq.JToken)?.ToObject<List<MenuItemVariants>>();

                            ItemModel itemModel = new ItemModel();
                            // Everything from the first insert to the cache rebuild runs under the
                            // lock and inside one transaction, so a failed step leaves no partial
                            // save once the exception reaches the transaction.
                            lock (postLock)
                            {

                                MySqlORM.DB.Transaction(() =>
                                {
                                    try
                                    {
                                        // InsertOrUpdate returns the stored entity; its Id is then
                                        // used as the foreign key for every link row, so this must
                                        // run before the loops below.
                                        var myItem = MySqlORM.DB.GetGuidRepository<MenuItems>().InsertOrUpdate(items.Item);
                                        List<LanguageList> languages = new List<LanguageList>();
                                        if (items.Item.Language != null)
                                        {
                                            foreach (var language in items.Item.Language)
                                            {
                                                // A language row with RefId 0 is treated as new and
                                                // is tied to the item just saved; a non-zero RefId
                                                // is stored unchanged.
                                                if (language.RefId == 0)
                                                {
                                                    language.RefId = myItem.Id;
                                                }
                                                var itemsLanguage = MySqlORM.DB.GetGuidRepository<LanguageList>().InsertOrUpdate(language);
                                                languages.Add(itemsLanguage);
                                            }
                                            // Language on the returned item is replaced only when
                                            // the request sent a language list; otherwise it stays
                                            // as InsertOrUpdate returned it.
                                            myItem.Language = languages;
                                        }
                                        itemModel.Item = myItem;

                                        if (items.Category != null)
                                        {
                                            // Each link collection is synced the same way: load
                                            // the ids stored for this item, upsert each posted
                                            // row, collect the resulting ids, then delete the
                                            // stored ids that were not posted. Example: stored
                                            // {5,6,7}, posted Ids 5 and 0 (the new row gets 9),
                                            // kept {5,9}, deleted {6,7}. A null collection leaves
                                            // that table untouched, and an empty array deletes
                                            // every link.
                                            var allcategory = MySqlORM.DB.Select<MenuCategoriesToItems>().Where(m => m.ItemId == myItem.Id).ToList(e => e.Id);
                                            var itemCategory = new List<uint>();
                                            var menuItemcategory = new List<MenuCategoriesToItems>();
                                            foreach (var Category in items.Category)
                                            {
                                                var temp = new MenuCategoriesToItems();
                                                // The Id is copied only when it is non-zero, so a
                                                // posted Id of 0 becomes an insert and a non-zero Id
                                                // updates that row.
                                                if (Category != null && Category.Id != 0)
                                                {
                                                    temp.Id = Category.Id;
                                                }
                                                temp.CategoryId = Category.CategoryId;
                                                temp.ItemId = myItem.Id;
                                                var itemModify = MySqlORM.DB.GetGuidRepository<MenuCategoriesToItems>().InsertOrUpdate(temp);
                                                menuItemcategory.Add(itemModify);
                                                itemCategory.Add(itemModify.Id);
                                            }
                                            // Except compares the stored ids with the ids returned
                                            // by the upserts, so a posted Id that did not match a
                                            // stored row is never counted as kept.
                                            var removelist = allcategory.Except(itemCategory).ToList();
                                            MySqlORM.DB.Delete<MenuCategoriesToItems>(removelist).ExecuteAffrows();
                                            itemModel.Category = menuItemcategory;
                                        }


                                        // Same sync as categories, applied to printer links; the
                                        // variable names are reused from the category block.
                                        if (items.Printers != null)
                                        {
                                            var allcategory = MySqlORM.DB.Select<MenuItemToPrinters>().Where(m => m.ItemId == myItem.Id).ToList(e => e.Id);
                                            var itemCategory = new List<uint>();
                                            var menuItemcategory = new List<MenuItemToPrinters>();
                                            foreach (var Category in items.Printers)
                                            {
                                                var temp = new MenuItemToPrinters();
                                                if (Category != null && Category.Id != 0)
                                                {
                                                    temp.Id = Category.Id;
                                                }
                                                temp.PrinterId = Category.PrinterId;
                                                temp.ItemId = myItem.Id;
                                                var itemModify = MySqlORM.DB.GetGuidRepository<MenuItemToPrinters>().InsertOrUpdate(temp);
                                                menuItemcategory.Add(itemModify);
                                                itemCategory.Add(itemModify.Id);
                                            }
                                            var removelist = allcategory.Except(itemCategory).ToList();
                                            MySqlORM.DB.Delete<MenuItemToPrinters>(removelist).ExecuteAffrows();
                                            itemModel.Printers = menuItemcategory;
                                        }
                                        // Same sync for modifier links, which also store the
                                        // Selected flag and the Sort order from each posted entry.
                                        if (items.ModifyItems != null)
                                        {
                                            var allModify = MySqlORM.DB.Select<MenuItemToModifies>().Where(m => m.ItemId == myItem.Id).ToList(e => e.Id);
                                            var itemModify = new List<uint>();
                                            var menuItemModify = new List<MenuItemToModifies>();
                                            foreach (var Modify in items.ModifyItems)
                                            {
                                                var temp = new MenuItemToModifies();
                                                if (Modify != null && Modify.Id != 0)
                                                {
                                                    temp.Id = Modify.Id;
                                                }
                                                temp.ModifyId = Modify.ModifyId;
                                                temp.ItemId = myItem.Id;
                                                temp.Selected = Modify.Selected;
                                                temp.Sort = Modify.Sort;
                                                var menuItemModifies = MySqlORM.DB.GetGuidRepository<MenuItemToModifies>().InsertOrUpdate(temp);
                                                menuItemModify.Add(menuItemModifies);
                                                itemModify.Add(menuItemModifies.Id);
                                            }
                                            var removelist = allModify.Except(itemModify).ToList();
                                            MySqlORM.DB.Delete<MenuItemToModifies>(removelist).ExecuteAffrows();
                                            itemModel.ModifyItems = menuItemModify;
                                        }

                                        // Same sync for section links, carrying Min, Max, Repeat
                                        // and Sort for each section.
                                        if (items.Sections != null)
                                        {
                                            var allSection = MySqlORM.DB.Select<MenuItemToSections>().Where(m => m.ItemId == myItem.Id).ToList(e => e.Id);
                                            var sectionItems = new List<uint>();
                                            var menuSections = new List<MenuItemToSections>();
                                            foreach (var Section in items.Sections)
                                            {
                                                var temp = new MenuItemToSections();
                                                if (Section.Id != 0)
                                                {
                                                    temp.Id = Section.Id;
                                                }
                                                temp.SectionId = Section.SectionId;
                                                temp.ItemId = myItem.Id;
                                                temp.Min = Section.Min;
                                                temp.Max = Section.Max;
                                                temp.Repeat = Section.Repeat;
                                                temp.Sort = Section.Sort;
                                                var menuItemSections = MySqlORM.DB.GetGuidRepository<MenuItemToSections>().InsertOrUpdate(temp);
                                                menuSections.Add(menuItemSections);
                                                sectionItems.Add(menuItemSections.Id);
                                            }
                                            var removelist = allSection.Except(sectionItems).ToList();
                                            MySqlORM.DB.Delete<MenuItemToSections>(removelist).ExecuteAffrows();
                                            itemModel.Sections = menuSections;
                                        }

                                        // Variants are synced only when the posted list has at
                                        // least one entry; an empty or missing list goes to the
                                        // else branch instead.
                                        if (Variants != null && Variants.Any())
                                        {
                                            var allVariants = MySqlORM.DB.Select<MenuItemVariants>().Where(m => m.ItemId == myItem.Id).ToList(e => e.Id);
                                            var itemVariants = new List<uint>();
                                            var variants = new List<MenuItemVariants>();
                                            foreach (var item in Variants)
                                            {
                                                var temp = new MenuItemVariants();
                                                if (item.Id != 0)
                                                {
                                                    temp.Id = item.Id;
                                                }
                                                temp.ItemId = myItem.Id;
                                                temp.Name = item.Name;
                                                temp.Price = item.Price;
                                                temp.Sort = item.Sort;
                                                // The variant is stored first so that its Id exists
                                                // before its language rows are tied to it below.
                                                var menuItemVariants = MySqlORM.DB.GetGuidRepository<MenuItemVariants>().InsertOrUpdate(temp);
                                                var variantsLanguages = new List<LanguageList>();
                                                if (item.Language != null)
                                                {
                                                    foreach (var language in item.Language)
                                                    {
                                                        // New variant language rows with RefId 0 get the
                                                        // variant's Id, not the item's, which is why they
                                                        // are told apart from item rows by FormSlug 4.
                                                        if (language.RefId == 0)
                                                        {
                                                            language.RefId = menuItemVariants.Id;
                                                        }
                                                        var variantLanguage = MySqlORM.DB.GetGuidRepository<LanguageList>().InsertOrUpdate(language);
                                                        variantsLanguages.Add(variantLanguage);
                                                    }
                                                    menuItemVariants.Language = variantsLanguages;
                                                }
                                                variants.Add(menuItemVariants);
                                                itemVariants.Add(menuItemVariants.Id);
                                            }
                                            var removelist = allVariants.Except(itemVariants).ToList();
                                            MySqlORM.DB.Delete<MenuItemVariants>(removelist).ExecuteAffrows();
                                            // Removes the language rows of the variants deleted
                                            // above, matched by RefId and FormSlug 4; language
                                            // rows of kept variants are left as they are.
                                            MySqlORM.DB
                                                .Delete<LanguageList>()
                                                .Where(a => removelist.Contains(a.RefId))
                                                .Where(l => l.FormSlug == 4)
                                                .ExecuteAffrows();
                                            itemModel.Variants = variants;
                                        }
                                        else
                                        {
                                            // No variants posted: every stored variant of this
                                            // item is deleted, together with its FormSlug 4
                                            // language rows.
                                            var allVariants = MySqlORM.DB.Select<MenuItemVariants>().Where(m => m.ItemId == myItem.Id).ToList(e => e.Id);
                                            MySqlORM.DB.Delete<MenuItemVariants>(allVariants).ExecuteAffrows();
                                            MySqlORM.DB
                                        .Delete<LanguageList>()
                                        .Where(a => allVariants.Contains(a.RefId))
                                        .Where(l => l.FormSlug == 4)
                                        .ExecuteAffrows();
                                        }



                                        // The caches are rebuilt inside the transaction callback,
                                        // so an exception here also lands in the catch below and
                                        // fails the save.
                                        InitCacheList.InitMenus();
                                        InitCacheList.InitSetting();
                                        InitCacheList.InitCommon();

                                    }
                                    catch (Exception ex)
                                    {
                                        // Records the message and rethrows, so the transaction
                                        // call sees the failure instead of completing normally.
                                        error = ex.Message;
                                        throw;
                                    }
                                });
                            }
                            // Covers the case where the transaction call returns instead of
                            // propagating the error; the request then still ends as a 400, with a
                            // fixed message in place of the original one.
                            if (!string.IsNullOrEmpty(error))
                                throw new InvalidOperationException("Input Error!");
                            // The response holds the rows as stored, with the Ids assigned by the
                            // upserts, not an echo of the request body.
                            string json = SerializeData(itemModel);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(json, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached for bad JSON, a null Item or a failed save; the client gets the
                    // exception message with status 400.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, ApiMethods.Method.POST.ToString());

            // Delete route: removes the item by id together with its language rows and every link
            // table that references it.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            var menuItem = new MenuItems();
                            // uint.Parse throws on a non-numeric or negative id, which ends in the
                            // 400 branch before any database call.
                            menuItem.Id = uint.Parse(data["id"]);

                            // Holds the number of MenuItems rows deleted: 1 when the item existed,
                            // 0 when it did not. Both cases still return 200.
                            int myEntity = 0;
                            MySqlORM.DB.Transaction(() =>
                            {
                                // Cascade delete
                                myEntity = MySqlORM.DB.Delete<MenuItems>().Where(menuItem).ExecuteAffrows();
                                // Only language rows with FormSlug 3 are removed, matching the
                                // item-level rows written by the save route.
                                MySqlORM.DB
                                      .Delete<LanguageList>()
                                      .Where(l => l.RefId == menuItem.Id)
                                      .Where(l => l.FormSlug == 3)
                                      .ExecuteAffrows();
                                MySqlORM.DB.Delete<MenuSectionItems>().Where(s => s.ItemId == menuItem.Id).ExecuteAffrows();
                                MySqlORM.DB.Delete<MenuItemToSections>().Where(s => s.ItemId == menuItem.Id).ExecuteAffrows();
                                MySqlORM.DB.Delete<MenuItemVariants>().Where(s => s.ItemId == menuItem.Id).ExecuteAffrows();
                                MySqlORM.DB.Delete<MenuItemToModifies>().Where(s => s.ItemId == menuItem.Id).ExecuteAffrows();
                                MySqlORM.DB.Delete<MenuItemToPrinters>().Where(s => s.ItemId == menuItem.Id).ExecuteAffrows();
                                MySqlORM.DB.Delete<MenuItemToSections>().Where(s => s.ItemId == menuItem.Id).ExecuteAffrows();
                                MySqlORM.DB.Delete<MenuSectionItems>().Where(s => s.ItemId == menuItem.Id).ExecuteAffrows();
                            });

                            // Unlike the save route, the caches are rebuilt here after the
                            // transaction has returned.
                            InitCacheList.InitMenus();
                            InitCacheList.InitSetting();
                            InitCacheList.InitCommon();
                            // The response body is just the deleted-row count serialized as JSON,
                            // for example 1 or 0.
                            string json = SerializeData(myEntity);

                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(json, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any parse or database failure is reported as 400 with the exception message
                    // as the body.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, ApiMethods.Method.DELETE.ToString());
        }
    }
}
