/*
 * Registers a POST route that deep-copies a menu category. The request body is read as a
 * MenuCategories row and inserted again under a new id, along with its language rows and every
 * linked menu item. Each item is copied with its language rows, happy hours, modifiers, printers,
 * sections and variants, and each variant's language rows come too. Last, the category's modifier
 * links are copied. All inserts run inside one DB.Transaction. After it, the cached lists are
 * rebuilt and SerializeData(1) is sent gzipped; any exception becomes a 400 carrying the exception
 * message.
 */
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.IO;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using static ralnoTia.Common.MySqlORM;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Menus;

namespace ralnoTia.Routes.V1.Menus.Clone
{
    public class CloneCategory : BaseRoute
    {
        string route;
        /// <summary>
        /// The route path comes from GetRoutePath(this), so each instance registers its handler
        /// under the path derived from this class.
        /// </summary>
        public CloneCategory()
        {
            route = GetRoutePath(this);
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {

                    using (Stream body = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            string incomingData = reader.ReadToEnd();

                            var category = JsonConvert.DeserializeObject<MenuCategories>(incomingData);
                            // An Id of 0 means there is no source category to copy, so the handler
                            // returns before setting any response code or body. A JSON body of
                            // "null" gives a null category, which throws here and ends up as a 400
                            // in the catch below.
                            if (category.Id == 0)
                                return;
                            DB.Transaction(() =>
                            { 
                                // The source id is kept because category.Id is reset to 0 so the
                                // insert creates a new row. Child rows are still looked up by the
                                // old id, for example language rows with RefId 12 are copied with
                                // RefId set to the new category's id.
                                var tempId = category.Id;
                                category.Id = 0;

                                var languageList = new System.Collections.Generic.List<LanguageList>();

                                // FormSlug separates language rows by owner kind. This query uses
                                // 2 for category rows, later queries use 3 for item rows and 4 for
                                // variant rows.
                                languageList = DB.Select<LanguageList>()
                                                .Where(c => c.RefId == tempId)
                                                .Where(c => c.FormSlug == 2)
                                                .ToList();

                                // The copy is written from the fields sent in the request body,
                                // not from the stored source row. The returned entity's Id becomes
                                // the parent id for everything copied below.
                                var defaultCategory = DB.GetGuidRepository<MenuCategories>().Insert(category);

                                if (languageList.Any())
                                {
                                    foreach (var lang in languageList)
                                    {
                                        // Zeroing Id makes the insert add a new language row
                                        // instead of reusing the source row's id. RefId is then
                                        // pointed at the copy.
                                        lang.Id = 0;
                                        lang.RefId = defaultCategory.Id;
                                        DB.GetGuidRepository<LanguageList>().Insert(lang);
                                    }
                                }


                                // Links are found by the source category id, and each linked item
                                // is itself duplicated. The new category therefore gets its own
                                // items rather than sharing the originals.
                                var menuCategoriesToItems = DB.Select<MenuCategoriesToItems>().Where(g => g.CategoryId == tempId).ToList();
                                foreach (var menuCategoriesToItem in menuCategoriesToItems)
                                {
                                    // The source item id is saved here because
                                    // menuCategoriesToItem.ItemId is overwritten with the copy's
                                    // id further down. The happy hour, modifier, printer, section
                                    // and variant queries still need the source id.
                                    var tempItemId = menuCategoriesToItem.ItemId;

                                    var menuItemsData = DB.Select<MenuItems>().Where(i => i.Id == menuCategoriesToItem.ItemId).ToOne();
                                    menuItemsData.Id = 0;
                                    // ItemCode is not carried over to the copied item; it is
                                    // inserted with a null code.
                                    menuItemsData.ItemCode = null;
                                    var defaultMenuItem = DB.GetGuidRepository<MenuItems>().Insert(menuItemsData);

                                    // menuCategoriesToItem.ItemId still holds the source item id
                                    // at this point. Moving this query below the reassignment
                                    // would look up language rows of the copy instead.
                                    languageList = DB.Select<LanguageList>()
                                                .Where(c => c.RefId == menuCategoriesToItem.ItemId)
                                                .Where(c => c.FormSlug == 3)
                                                .ToList();

                                    if (languageList.Any())
                                    {
                                        foreach (var lang in languageList)
                                        {
                                            lang.Id = 0;
                                            lang.RefId = defaultMenuItem.Id;
                                            DB.GetGuidRepository<LanguageList>().Insert(lang);
                                        }
                                    }




                                    // The existing link object is reused as the new link, joining
                                    // the copied category to the copied item.
                                    menuCategoriesToItem.Id = 0;
                                    menuCategoriesToItem.CategoryId = defaultCategory.Id;
                                    menuCategoriesToItem.ItemId = defaultMenuItem.Id;
                                    DB.GetGuidRepository<MenuCategoriesToItems>().Insert(menuCategoriesToItem);


                                    // From here tempItemId must be used, since
                                    // menuCategoriesToItem.ItemId now holds the copy's id.
                                    var menuItemHappyHours = DB.Select<MenuItemToHappyHour>().Where(i => i.ItemId == tempItemId).ToList();
                                    foreach (var item in menuItemHappyHours)
                                    {
                                        item.Id = 0;
                                        item.ItemId = defaultMenuItem.Id;
                                        DB.GetGuidRepository<MenuItemToHappyHour>().Insert(item);
                                    }

                                    var menuItemToModifiers = DB.Select<MenuItemToModifies>().Where(i => i.ItemId == tempItemId).ToList();
                                    foreach (var item in menuItemToModifiers)
                                    {
                                        item.Id = 0;
                                        item.ItemId = defaultMenuItem.Id;
                                        DB.GetGuidRepository<MenuItemToModifies>().Insert(item);
                                    }

                                    var menuItemToPrinters = DB.Select<MenuItemToPrinters>().Where(i => i.ItemId == tempItemId).ToList();
                                    foreach (var item in menuItemToPrinters)
                                    {
                                        item.Id = 0;
                                        item.ItemId = defaultMenuItem.Id;
                                        DB.GetGuidRepository<MenuItemToPrinters>().Insert(item);
                                    }

                                    var menuItemToSections = DB.Select<MenuItemToSections>().Where(i => i.ItemId == tempItemId).ToList();
                                    foreach (var item in menuItemToSections)
                                    {
                                        item.Id = 0;
                                        item.ItemId = defaultMenuItem.Id;
                                        DB.GetGuidRepository<MenuItemToSections>().Insert(item);
                                    }

                                    var menuItemVariants = DB.Select<MenuItemVariants>().Where(i => i.ItemId == tempItemId).ToList();
                                    foreach (var item in menuItemVariants)
                                    {
                                        // The variant's source id is kept so its FormSlug 4
                                        // language rows can be found after item.Id is zeroed for
                                        // the insert.
                                        var tempVariantId = item.Id;
                                        item.Id = 0;
                                        item.ItemId = defaultMenuItem.Id;
                                        var defaultVariant = DB.GetGuidRepository<MenuItemVariants>().Insert(item);

                                        languageList = DB.Select<LanguageList>().Where(c => c.RefId == tempVariantId).Where(c => c.FormSlug == 4).ToList();
                                        foreach (var lang in languageList)
                                        {
                                            lang.Id = 0;
                                            lang.RefId = defaultVariant.Id;
                                            DB.GetGuidRepository<LanguageList>().Insert(lang);
                                        }
                                    }
                                }


                                // Category-level modifier links are copied once, after all items,
                                // and re-pointed at the new category.
                                var menuCategoryToModifies = DB.Select<MenuCategoryToModifies>().Where(g => g.CategoryId == tempId).ToList();
                                foreach (var item in menuCategoryToModifies)
                                {
                                    item.Id = 0;
                                    item.CategoryId = defaultCategory.Id;
                                    DB.GetGuidRepository<MenuCategoryToModifies>().Insert(item);
                                }
                            });

                            // The caches are rebuilt only after the transaction returns, so they
                            // are loaded with the copied rows in place.
                            InitCacheList.InitMenus();
                            InitCacheList.InitSetting();
                            InitCacheList.InitCommon();
                            InitCacheList.InitCache();

                            string my_response = SerializeData(1);

                            myResponse.WithContentType("application/json")
                                      .WithCORS()
                                      .WithCode(HttpStatusCode.OK);
                           
                            GZipResponse(my_response, myRequest, myResponse);
                        }
                    }
                }
                catch(Exception ex)
                {
                    // Failures from reading, deserializing or any insert land here. The client
                    // gets 400 with the raw exception message as the gzipped body.
                    myResponse.WithContentType("application/json")
                                     .WithCORS()
                                     .WithCode(HttpStatusCode.BadRequest);
                  
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ralnoTia.Enum.ApiMethods.Method.POST.ToString());
        }
    }
}
