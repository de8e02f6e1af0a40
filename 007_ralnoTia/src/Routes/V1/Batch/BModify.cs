/*
 * Saves a posted modifier category, with its items, their language rows and their printer links,
 * inside one database transaction, then reloads the menu, setting and common caches and returns
 * the saved category. The JSON body is deserialized and the category is upserted first, because
 * its Id becomes the RefId and CategoryId of the new rows that follow. Each item, with its
 * language rows and printer links, is then upserted. Items and printer links that exist in the
 * database but are absent from the request are deleted. Any exception ends in a 400 response.
 */
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Menus;
using static ralnoTia.Enum.ApiMethods;

namespace ralnoTia.Routes.V1.Batch
{
    public class BModify : BaseRoute
    {
        private string route;

        public BModify()
        {
            // The handler is registered under the path GetRoutePath derives for this instance, and
            // only for POST, as the last argument of Route.Add says.
            route = GetRoutePath(this);
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var stream = myRequest.InputStream)
                    using (var reader = new System.IO.StreamReader(stream, myRequest.ContentEncoding))
                    {
                        string result = reader.ReadToEnd();
                        ModifyCategories categoryModify = JsonConvert.DeserializeObject<ModifyCategories>(result);
                        var ItemList = new List<ModifyItems>();
                        // Reassigned inside the transaction; the response serializes whatever that
                        // assignment produced.
                        ModifyCategories category = new ModifyCategories();

                        MySqlORM.DB.Transaction(() =>
                        {
                            // The returned entity, not the request object, carries the Id used for
                            // linking below, so this must run before the language and item loops.
                            category = MySqlORM.DB.GetGuidRepository<ModifyCategories>().InsertOrUpdate(categoryModify);
                            List<LanguageList> l = new List<LanguageList>();
                            if (categoryModify.Language != null)
                            {
                                foreach (LanguageList lang in categoryModify.Language)
                                {
                                    // A RefId of 0 marks a language row not yet linked, so it is
                                    // pointed at the saved category; nonzero RefIds are kept as
                                    // sent.
                                    if (lang.RefId == 0)
                                    {
                                        lang.RefId = category.Id;
                                    }
                                    LanguageList LanguageList = MySqlORM.DB.GetGuidRepository<LanguageList>().InsertOrUpdate(lang);
                                    l.Add(LanguageList);
                                }
                                category.Language = l;
                            }
                            // Ids of this category's items are read before any item is upserted;
                            // the list is compared with the posted Ids later to find removed
                            // items.
                            var itemID = MySqlORM.DB.Select<ModifyItems>().Where(m => m.CategoryId == category.Id).ToList(e => e.Id);
                            var itemListId = new List<uint>();
                            foreach (var item in categoryModify.ModifyItemLists)
                            {
                                // An item with no category (null or 0) is attached to the category
                                // just saved; other values are kept.
                                if (item.CategoryId == null || item.CategoryId == 0)
                                {
                                    item.CategoryId = category.Id;
                                }
                                var myItem = MySqlORM.DB.GetGuidRepository<ModifyItems>().InsertOrUpdate(item);
                                List<LanguageList> ll = new List<LanguageList>();
                                // Language rows are read from the returned entity myItem, and new
                                // ones are linked to its Id in the same way as the category rows.
                                if (myItem.Language != null)
                                {
                                    foreach (LanguageList lang in myItem.Language)
                                    {
                                        if (lang.RefId == 0)
                                        {
                                            lang.RefId = myItem.Id;
                                        }
                                        LanguageList LanguageList = MySqlORM.DB.GetGuidRepository<LanguageList>().InsertOrUpdate(lang);
                                        ll.Add(LanguageList);
                                    }
                                    myItem.Language = ll;
                                }
                                if (myItem.ItemToPrinter != null)
                                {
                                    var printerId = MySqlORM.DB.Select<ModifyItemToPrinters>().Where(m => m.ItemId == myItem.Id).ToList(e => e.Id);
                                    var printerIdNew = new List<uint>();
                                    var modifyItemLists = new List<ModifyItemToPrinters>();
                                    // Entries are read dynamically by the keys "Id" and
                                    // "PrinterId". An Id that is missing or 0 leaves the link's Id
                                    // unset, so the upsert creates a new link.
                                    foreach (dynamic printer in (dynamic)myItem.ItemToPrinter)
                                    {
                                        var printerToModifyItem = new ModifyItemToPrinters();
                                        if (printer["Id"] != null && (uint)printer["Id"] != 0)
                                        {
                                            printerToModifyItem.Id = (uint)printer["Id"];
                                        }
                                        printerToModifyItem.PrinterId = (uint)printer["PrinterId"];
                                        printerToModifyItem.ItemId = myItem.Id;
                                        ModifyItemToPrinters printerToModifyItems = MySqlORM.DB.GetGuidRepository<ModifyItemToPrinters>().InsertOrUpdate(printerToModifyItem);
                                        modifyItemLists.Add(printerToModifyItems);
                                        printerIdNew.Add(printerToModifyItems.Id);
                                    }
                                    // Example: the stored links are {5, 7} and the request sends
                                    // link 5 plus a new one saved as 9, so printerIdNew is {5, 9}
                                    // and link 7 is deleted.
                                    var printerIdDel = printerId.Except(printerIdNew).ToList();
                                    MySqlORM.DB.Delete<ModifyItemToPrinters>(printerIdDel).ExecuteAffrows();
                                    myItem.ItemToPrinter = modifyItemLists;
                                }

                                itemListId.Add(myItem.Id);
                                ItemList.Add(myItem);
                            }
                            category.ModifyItemLists = ItemList;
                            // Example: the stored items are {1, 2, 3} and the request sends 1, 3
                            // and a new item, so only 2 is removed.
                            var DelItemList = itemID.Except(itemListId).ToList();
                            if (DelItemList.Any())
                            {
                                // Removing an item also removes its section links, its menu item
                                // links and its language rows with FormSlug 6 whose RefId is in
                                // the list.
                                MySqlORM.DB.Delete<ModifyItems>(DelItemList).ExecuteAffrows();
                                MySqlORM.DB.Delete<MenuSectionModifies>().Where(s => DelItemList.Contains(s.ItemId)).ExecuteAffrows();
                                MySqlORM.DB.Delete<MenuItemToModifies>().Where(s => DelItemList.Contains(s.ModifyId)).ExecuteAffrows();
                                MySqlORM.DB.Delete<LanguageList>().Where(a => DelItemList.Contains(a.RefId)).Where(l => l.FormSlug == 6).ExecuteAffrows();
                            }
                        });
                        // The caches are reloaded only after the transaction block returns without
                        // throwing.
                        InitCacheList.InitMenus();
                        InitCacheList.InitSetting();
                        InitCacheList.InitCommon();

                        // The saved category is returned with its items, languages and printer
                        // links replaced by the saved rows.
                        string outputJson = SerializeData(category);
                        myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                        GZipResponse(outputJson, myRequest, myResponse);
                    }
                }
                catch (Exception e)
                {
                    // Failures in parsing, the transaction or the cache reload all land here. The
                    // raw exception message is sent as the body.
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, Method.POST.ToString());
        }
    }
}
