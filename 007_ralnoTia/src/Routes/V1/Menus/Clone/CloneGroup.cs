/*
 * Copies one menu group named in a posted JSON body, together with everything attached to it. That
 * covers its categories, the items linked to each category, and each item's happy-hour, modifier,
 * printer and section links and variants. It also covers the category modifier links and the
 * language rows of the group, categories, items and variants. All inserts run inside one database
 * transaction and walk the tree top-down, so each new parent's database-assigned Id is known
 * before its children are repointed at it. Source rows are found through their old Ids, which are
 * saved before the in-memory objects are reset. After the transaction returns, the cached lists
 * are rebuilt and the reply is the JSON value 1.
 */
using FreeSql;
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Menus;
using ralnoTia.Enum;

namespace ralnoTia.Routes.V1.Menus.Clone
{
    public class CloneGroup : BaseRoute
    {
        string route;
        public CloneGroup()
        {
            route = GetRoutePath(this);
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var inputStream = myRequest.InputStream)
                    {
                        using (var streamReader = new System.IO.StreamReader(inputStream, myRequest.ContentEncoding))
                        {
                            string content = streamReader.ReadToEnd();
                            // The new group's columns come from this posted object, not from the
                            // stored row. Its Id is only used to find the children to copy.
                            var items = JsonConvert.DeserializeObject<MenuGroups>(content);
                            // An Id of 0 returns before any database work or cache refresh. A body
                            // that deserializes to null throws on this read and ends in the 400
                            // branch.
                            if (items.Id == 0)
                                return;

                            // The source Id is saved because items.Id is set to 0 inside the
                            // transaction, and every child query below must still find the
                            // original group's rows.
                            var groupId = items.Id;
                            MenuGroups newGroup = null;
                            // FreeSql runs this lambda as one transaction and rolls it back if it
                            // throws. The exception then reaches the catch below, so a failure
                            // part-way leaves no partial copy and the request gets a 400.
                            MySqlORM.DB.Transaction(() =>
                            {
                                // Zeroing the Id lets the database assign a new key on insert. The
                                // returned entity's Id becomes the parent reference for every
                                // copied child below.
                                items.Id = 0;
                                newGroup = MySqlORM.DB.GetGuidRepository<MenuGroups>().Insert(items);

                                List<LanguageList> languages = new List<LanguageList>();
                                languages = MySqlORM.DB.Select<LanguageList>().Where(c => c.RefId == groupId).Where(c => c.FormSlug == 1).ToList();
                                if (languages.Any())
                                {
                                    foreach (var language in languages)
                                    {
                                        // Each language row is re-inserted with a fresh key and
                                        // its RefId pointed at the new group, leaving the source
                                        // group's rows in place.
                                        language.Id = 0;
                                        language.RefId = newGroup.Id;
                                        MySqlORM.DB.GetGuidRepository<LanguageList>().InsertOrUpdate(language);
                                    }
                                }

                                List<MenuCategories> insertMenuCategories = new List<MenuCategories>();

                                var categories = MySqlORM.DB.Select<MenuCategories>().Where(g => g.GroupId == groupId).ToList();
                                foreach (var itm in categories)
                                {
                                    // The old category Id is saved before the reset because the
                                    // category's languages, item links and modifier links are all
                                    // looked up by it.
                                    var categoryId = itm.Id;
                                    itm.Id = 0;
                                    itm.GroupId = newGroup.Id;
                                    languages = MySqlORM.DB.Select<LanguageList>().Where(c => c.RefId == categoryId).Where(c => c.FormSlug == 2).ToList();
                                    // The returned category's new Id is used as CategoryId for the
                                    // copied item links and modifier links, and as RefId for its
                                    // copied languages.
                                    var inserted = MySqlORM.DB.GetGuidRepository<MenuCategories>().Insert(itm);
                                    if (languages.Any())
                                    {
                                        foreach (var language in languages)
                                        {
                                            language.Id = 0;
                                            language.RefId = inserted.Id;
                                            MySqlORM.DB.GetGuidRepository<LanguageList>().Insert(language);
                                        }
                                    }
                                    insertMenuCategories.Add(inserted);

                                    // Each link row of the old category produces its own copy of
                                    // the linked item. For example, if categories A and B both
                                    // link item 7, the copies of A and B each get a separate new
                                    // item built from item 7's data.
                                    var existingMenuCategoriesToItems = MySqlORM.DB.Select<MenuCategoriesToItems>().Where(g => g.CategoryId == categoryId).ToList();

                                    foreach (var menuCategoriesToItem in existingMenuCategoriesToItems)
                                    {
                                        var existingMenuItem = MySqlORM.DB.Select<MenuItems>().Where(i => i.Id == menuCategoriesToItem.ItemId).ToOne();
                                        // A link whose item row no longer exists is skipped, so
                                        // neither the link nor any of that item's related rows are
                                        // copied.
                                        if (existingMenuItem == null)
                                            continue;
                                        existingMenuItem.Id = 0;
                                        // ItemCode is cleared, so an exact ItemCode lookup such as
                                        // the barcode search keeps returning only the source item
                                        // and not its copies.
                                        existingMenuItem.ItemCode = null;
                                        var insertedMenuItem = MySqlORM.DB.GetGuidRepository<MenuItems>().Insert(existingMenuItem);


                                        // menuCategoriesToItem.ItemId still holds the source
                                        // item's Id at this point. It is overwritten a few lines
                                        // further down.
                                        languages = MySqlORM.DB.Select<LanguageList>().Where(c => c.RefId == menuCategoriesToItem.ItemId).Where(c => c.FormSlug == 3).ToList();
                                        if (languages.Any())
                                        {
                                            foreach (var language in languages)
                                            {
                                                language.Id = 0;
                                                language.RefId = insertedMenuItem.Id;
                                                MySqlORM.DB.GetGuidRepository<LanguageList>().Insert(language);
                                            }
                                        }

                                        // This must be read before ItemId is repointed at the new
                                        // item, because the happy-hour, modifier, printer, section
                                        // and variant queries below look up the source item.
                                        var oldMenuItemId = menuCategoriesToItem.ItemId;
                                        menuCategoriesToItem.Id = 0;
                                        menuCategoriesToItem.CategoryId = inserted.Id;
                                        menuCategoriesToItem.ItemId = insertedMenuItem.Id;
                                        MySqlORM.DB.GetGuidRepository<MenuCategoriesToItems>().Insert(menuCategoriesToItem);

                                        // Each of these link tables is copied the same way. Rows
                                        // of the old item get Id 0 and the new item's Id, then are
                                        // inserted.
                                        var happyHours = MySqlORM.DB.Select<MenuItemToHappyHour>().Where(i => i.ItemId == oldMenuItemId).ToList();
                                        foreach (var happyHour in happyHours)
                                        {
                                            happyHour.Id = 0;
                                            happyHour.ItemId = insertedMenuItem.Id;
                                            MySqlORM.DB.GetGuidRepository<MenuItemToHappyHour>().Insert(happyHour);
                                        }
                                        var modifiers = MySqlORM.DB.Select<MenuItemToModifies>().Where(i => i.ItemId == oldMenuItemId).ToList();
                                        foreach (var modifier in modifiers)
                                        {
                                            modifier.Id = 0;
                                            modifier.ItemId = insertedMenuItem.Id;
                                            MySqlORM.DB.GetGuidRepository<MenuItemToModifies>().Insert(modifier);
                                        }
                                        var printers = MySqlORM.DB.Select<MenuItemToPrinters>().Where(i => i.ItemId == oldMenuItemId).ToList();
                                        foreach (var printer in printers)
                                        {
                                            printer.Id = 0;
                                            printer.ItemId = insertedMenuItem.Id;
                                            MySqlORM.DB.GetGuidRepository<MenuItemToPrinters>().Insert(printer);
                                        }

                                        var sections = MySqlORM.DB.Select<MenuItemToSections>().Where(i => i.ItemId == oldMenuItemId).ToList();
                                        foreach (var section in sections)
                                        {
                                            section.Id = 0;
                                            section.ItemId = insertedMenuItem.Id;
                                            MySqlORM.DB.GetGuidRepository<MenuItemToSections>().Insert(section);
                                        }
                                        var existingItemVariants = MySqlORM.DB.Select<MenuItemVariants>().Where(i => i.ItemId == oldMenuItemId).ToList();
                                        foreach (var existingItemVariant in existingItemVariants)
                                        {
                                            // The variant's old Id is saved before the reset
                                            // because its language rows reference it by that Id.
                                            var oldMenuItemVariantId = existingItemVariant.Id;
                                            existingItemVariant.Id = 0;
                                            existingItemVariant.ItemId = insertedMenuItem.Id;
                                            var newItemVariant = MySqlORM.DB.GetGuidRepository<MenuItemVariants>().Insert(existingItemVariant);

                                            languages = MySqlORM.DB.Select<LanguageList>().Where(c => c.RefId == oldMenuItemVariantId).Where(c => c.FormSlug == 4).ToList();
                                            if (languages.Any())
                                            {
                                                foreach (var language in languages)
                                                {
                                                    language.Id = 0;
                                                    language.RefId = newItemVariant.Id;
                                                    MySqlORM.DB.GetGuidRepository<LanguageList>().Insert(language);
                                                }
                                            }
                                        }


                                    }

                                    // Category modifier links are copied after all of the
                                    // category's items. They are still found by the old category
                                    // Id and are given the new one as CategoryId.
                                    var categoryModifiers = MySqlORM.DB.Select<MenuCategoryToModifies>().Where(g => g.CategoryId == categoryId).ToList();
                                    foreach (var categoryModifier in categoryModifiers)
                                    {
                                        categoryModifier.Id = 0;
                                        categoryModifier.CategoryId = inserted.Id;
                                        MySqlORM.DB.GetGuidRepository<MenuCategoryToModifies>().Insert(categoryModifier);
                                    }
                                }

                            });
                            // These refreshes run only when the transaction lambda returned
                            // normally. If it threw, control went straight to the catch and no
                            // refresh happens.
                            InitCacheList.InitMenus();
                            InitCacheList.InitSetting();
                            InitCacheList.InitCommon();
                            InitCacheList.InitCache();

                            // The body is the constant 1, not the new group's Id or a count of
                            // copied rows.
                            var content2 = SerializeData(1);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(content2, myRequest, myResponse);
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Any exception lands here with status 400 and the raw message as the body,
                    // whether it comes from deserialization, a null body or a rolled-back
                    // transaction.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());
        }
    }




}
