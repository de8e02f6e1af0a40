/*
 * Serves the menu to an online ordering side and takes its edited menu back, both on one route
 * path. The GET handler reads the menu tables, restricting groups, categories and items to rows
 * with IsOnline == 1, and returns them as one named JSON object. The PUT handler walks the posted
 * lists in a fixed order, upserting each record into the matching local table and building, for
 * every list, a map from the posted id to the local Id. Later lists resolve their foreign keys
 * through the maps built before them, so the order of the loops is what makes the linking work.
 * The reply is the list of those maps, and any exception turns the reply into a 400 carrying the
 * exception message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Enum;
using ralnoTia.Models;
using ralnoTia.Models.JsonObject;
using Newtonsoft.Json;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Menus;
using ralnoTia.Models.JsonObject.MenuList;
using ralnoTia.Entity.Setting;
using SimpleHttp;

namespace ralnoTia.Routes.V1.SyncOnlineOrder
{
    class SyncMenu : BaseRoute
    {
        /// <summary>
        /// Path computed once from this instance; the GET and PUT handlers below are both
        /// registered under it and differ only by the method string passed as the last argument.
        /// </summary>
        private string route;
        public SyncMenu()
        {
            route = GetRoutePath(this);

            // GET: the handler takes no input from the request and answers with the whole menu
            // snapshot in one response.
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    Dictionary<string, object> keyValuePairs = new Dictionary<string, object>();
                    // Groups, categories and items are filtered to IsOnline == 1; every other
                    // table, link tables included, is returned whole, so links can point at
                    // groups, categories or items that are absent from this reply.
                    List<MenuGroups> menuGroups = MySqlORM.DB.Select<MenuGroups>().Where(g => g.IsOnline == 1).ToList();
                    List<MenuCategories> menuCategories = MySqlORM.DB.Select<MenuCategories>().Where(g => g.IsOnline == 1).ToList();
                    List<MenuCategoriesToItems> menuCategoriesToItems = MySqlORM.DB.Select<MenuCategoriesToItems>().ToList();
                    List<MenuCategoryToModifies> menuCategoryToModifies = MySqlORM.DB.Select<MenuCategoryToModifies>().ToList();
                    List<MenuItems> menuItems = MySqlORM.DB.Select<MenuItems>().Where(g => g.IsOnline == 1).ToList();
                    List<MenuItemToModifies> menuItemToModifies = MySqlORM.DB.Select<MenuItemToModifies>().ToList();
                    List<MenuItemToSections> menuItemToSections = MySqlORM.DB.Select<MenuItemToSections>().ToList();
                    List<MenuItemVariants> menuItemVariants = MySqlORM.DB.Select<MenuItemVariants>().ToList();
                    List<MenuItemToPrinters> menuItemToPrinters = MySqlORM.DB.Select<MenuItemToPrinters>().ToList();
                    List<MenuSections> menuSections = MySqlORM.DB.Select<MenuSections>().ToList();
                    List<MenuSectionItems> menuSectionItems = MySqlORM.DB.Select<MenuSectionItems>().ToList();
                    List<MenuSectionModifies> menuSectionModifies = MySqlORM.DB.Select<MenuSectionModifies>().ToList();
                    List<ModifyCategories> modifyCategories = MySqlORM.DB.Select<ModifyCategories>().ToList();
                    List<ModifyItems> modifyItems = MySqlORM.DB.Select<ModifyItems>().ToList();
                    List<SettingTaxLists> settingTaxLists = MySqlORM.DB.Select<SettingTaxLists>().ToList();
                    List<SettingPrinterLists> settingPrinterLists = MySqlORM.DB.Select<SettingPrinterLists>().ToList();


                    // These keys are the property names the caller reads from the JSON object;
                    // renaming any of them changes the response contract.
                    keyValuePairs.Add("menuGroups", menuGroups);
                    keyValuePairs.Add("menuCategories", menuCategories);
                    keyValuePairs.Add("menuCategoriesToItems", menuCategoriesToItems);
                    keyValuePairs.Add("menuCategoryToModifies", menuCategoryToModifies);
                    keyValuePairs.Add("menuItems", menuItems);
                    keyValuePairs.Add("menuItemToModifies", menuItemToModifies);
                    keyValuePairs.Add("menuItemToSections", menuItemToSections);
                    keyValuePairs.Add("menuItemVariants", menuItemVariants);
                    keyValuePairs.Add("menuItemToPrinters", menuItemToPrinters);
                    keyValuePairs.Add("menuSections", menuSections);
                    keyValuePairs.Add("menuSectionItems", menuSectionItems);
                    keyValuePairs.Add("menuSectionModifies", menuSectionModifies);
                    keyValuePairs.Add("modifyCategories", modifyCategories);
                    keyValuePairs.Add("modifyItems", modifyItems);
                    keyValuePairs.Add("settingTaxLists", settingTaxLists);
                    keyValuePairs.Add("settingPrinterLists", settingPrinterLists);
                    // The dictionary is serialized as a single JSON object whose members are
                    // arrays of rows.
                    var json = SerializeData(keyValuePairs);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    // Any failure while reading or serializing lands here and is answered with
                    // status 400 and the exception message as the body, under the same JSON
                    // content type and CORS headers as a success.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, Enum.ApiMethods.Method.GET.ToString());

            // PUT: the body is an OnlineMenuModel; each posted record carries its own id, an
            // optional ref_id naming a local row, and foreign ids that refer to other posted
            // records.
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // Both using blocks dispose the reader and the request stream once the body
                    // has been read and the reply has been written.
                    using (Stream body = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            string jsonData = reader.ReadToEnd();
                            // If the body is not valid JSON for OnlineMenuModel, the deserializer
                            // throws and the catch block answers 400.
                            OnlineMenuModel onlineMenuModel = JsonConvert.DeserializeObject<OnlineMenuModel>(jsonData);
                            // Maps are appended in this order: tax, group, category, item,
                            // section, variant, modify category, modify item, section again, then
                            // the six link tables; the caller must read the reply by position, so
                            // inserting or moving an Add shifts every later index.
                            List<Dictionary<uint, uint>> dictionaryList = new List<Dictionary<uint, uint>>();

                            // Tax rows are handled first and their map is returned, but nothing
                            // further down reads it; menuItem.Tax below is copied straight from
                            // the posted value.
                            Dictionary<uint, uint> MenuTax = new Dictionary<uint, uint>();
                            foreach (StoreTaxList item in onlineMenuModel.data.storeTaxList)
                            {
                                SettingTaxLists TaxLists = null;
                                // A ref_id that is null or 0 means the record has no local
                                // counterpart yet, so a fresh row is inserted.
                                if (item.ref_id == null || item.ref_id == 0)
                                {
                                    TaxLists = new SettingTaxLists();
                                }
                                else
                                {
                                    // A ref_id that matches no local row also falls back to a new
                                    // row, so a stale ref_id creates a duplicate rather than
                                    // failing.
                                    TaxLists = MySqlORM.DB.Select<SettingTaxLists>().Where(m => m.Id == item.ref_id).ToOne() ?? new SettingTaxLists();
                                }
                                TaxLists.Name = item.name;
                                TaxLists.Rate = item.tax;
                                // InsertOrUpdate returns the stored entity, and its Id is the
                                // local key recorded in the map.
                                var model = MySqlORM.DB.GetGuidRepository<SettingTaxLists>().InsertOrUpdate(TaxLists);
                                // Dictionary.Add throws on a repeated posted id, which aborts the
                                // whole request into the 400 path; rows written by earlier
                                // iterations are not rolled back by anything in this handler.
                                MenuTax.Add((uint)item.id, model.Id);
                            }
                            dictionaryList.Add(MenuTax);

                            // Groups must be saved before categories, because a category's
                            // group_id is resolved through this map.
                            Dictionary<uint, uint> MenuGroup = new Dictionary<uint, uint>();
                            foreach (Models.JsonObject.MenuList.MenuGroup item in onlineMenuModel.data.MenuGroup)
                            {
                                MenuGroups menuGroupModel = new MenuGroups();
                                // Same lookup rule as for taxes: a nonzero ref_id reuses the local
                                // row when it exists, otherwise the new instance is kept.
                                if (item.ref_id != null && item.ref_id != 0)
                                {
                                    var group_model = MySqlORM.DB.Select<MenuGroups>().Where(m => m.Id == item.ref_id).ToOne();
                                    if (group_model != null)
                                        menuGroupModel = group_model;
                                }
                                menuGroupModel.Name = item.name;
                                menuGroupModel.Sort = item.sort;
                                menuGroupModel.Status = item.status;

                                // Example: posted group id 7 with ref_id 0 is inserted; if the
                                // database assigns Id 42, the map gains 7 → 42.
                                var m_model = MySqlORM.DB.GetGuidRepository<MenuGroups>().InsertOrUpdate(menuGroupModel);
                                MenuGroup.Add((uint)item.id, m_model.Id);
                            }
                            dictionaryList.Add(MenuGroup);

                            Dictionary<uint, uint> MenuCategory = new Dictionary<uint, uint>();
                            foreach (Models.JsonObject.MenuList.MenuCategory item in onlineMenuModel.data.MenuCategory)
                            {
                                MenuCategories menuCategory = new MenuCategories();

                                // Only the zero case is checked here, unlike the other loops,
                                // which also test ref_id for null.
                                if (item.ref_id != 0)
                                {
                                    var category_model = MySqlORM.DB.Select<MenuCategories>().Where(m => m.Id == item.ref_id).ToOne();
                                    if (category_model != null)
                                        menuCategory = category_model;
                                }
                                // group_id.Value throws when group_id is null, which sends the
                                // request to the 400 path; with the example above, a category
                                // posted with group_id 7 gets GroupId 42.
                                if (MenuGroup.ContainsKey(item.group_id.Value))
                                    menuCategory.GroupId = (uint)MenuGroup[item.group_id.Value];
                                menuCategory.Name = item.name;
                                menuCategory.Sort = item.sort;
                                // Categories saved through this path are always marked online, so
                                // they appear in the filtered GET result.
                                menuCategory.IsOnline = 1;
                                menuCategory.Status = item.status;
                                var mc_model = MySqlORM.DB.GetGuidRepository<MenuCategories>().InsertOrUpdate(menuCategory);
                                MenuCategory.Add((uint)item.id, mc_model.Id);
                            }
                            dictionaryList.Add(MenuCategory);
                            Dictionary<uint, uint> MenuItem = new Dictionary<uint, uint>();
                            // Items are saved before variants, link tables and section rows,
                            // because all of those translate item ids through this map.
                            foreach (Models.JsonObject.MenuList.MenuItem item in onlineMenuModel.data.MenuItem)
                            {
                                MenuItems menuItem = new MenuItems();

                                if (item.ref_id != null && item.ref_id != 0)
                                {
                                    var item_model = MySqlORM.DB.Select<MenuItems>().Where(m => m.Id == item.ref_id).ToOne();
                                    if (item_model != null)
                                        menuItem = item_model;
                                }
                                menuItem.Name = item.name;
                                menuItem.Price = item.price;
                                menuItem.ItemType = item.item_type;
                                menuItem.Sort = item.sort;
                                menuItem.Tax = item.tax;
                                menuItem.Taxable = item.is_taxable;
                                menuItem.HasVariants = item.has_variants;
                                menuItem.Status = item.status;
                                // Colors are filled in only when empty, so an existing local item
                                // keeps its own colors; the posted record supplies none.
                                if (string.IsNullOrEmpty(menuItem.FontColor)) menuItem.FontColor = "#FFFFFF";
                                if (string.IsNullOrEmpty(menuItem.BgColor)) menuItem.BgColor = "#2f3a91";
                                var mi_model = MySqlORM.DB.GetGuidRepository<MenuItems>().InsertOrUpdate(menuItem);
                                MenuItem.Add((uint)item.id, mi_model.Id);
                            }
                            dictionaryList.Add(MenuItem);
                            Dictionary<uint, uint> MenuSection = new Dictionary<uint, uint>();
                            // Sections carry only a name here; the map built by this loop is
                            // reused below for both section-item and section-modify links.
                            foreach (Models.JsonObject.MenuList.MenuSection item in onlineMenuModel.data.MenuSection)
                            {
                                MenuSections menuSection = new MenuSections();

                                if (item.ref_id != null && item.ref_id != 0)
                                {
                                    var section_model = MySqlORM.DB.Select<MenuSections>().Where(m => m.Id == item.ref_id).ToOne();
                                    if (section_model != null)
                                        menuSection = section_model;
                                }
                                menuSection.Name = item.name;
                                var ms_model = MySqlORM.DB.GetGuidRepository<MenuSections>().InsertOrUpdate(menuSection);
                                MenuSection.Add((uint)item.id, ms_model.Id);
                            }
                            dictionaryList.Add(MenuSection);
                            Dictionary<uint, uint> MenuItemVariant = new Dictionary<uint, uint>();
                            foreach (Models.JsonObject.MenuList.MenuItemVariant item in onlineMenuModel.data.MenuItemVariants)
                            {
                                MenuItemVariants menuItemVariant = new MenuItemVariants();

                                if (item.ref_id != null && item.ref_id != 0)
                                {
                                    var variant_model = MySqlORM.DB.Select<MenuItemVariants>().Where(m => m.Id == item.ref_id).ToOne();
                                    if (variant_model != null)
                                        menuItemVariant = variant_model;
                                }
                                // A variant whose posted item_id was not in this request keeps its
                                // previous ItemId, or the default on a new row.
                                if (MenuItem.ContainsKey((uint)item.item_id))
                                    menuItemVariant.ItemId = MenuItem[(uint)item.item_id];
                                menuItemVariant.Name = item.name;
                                menuItemVariant.Price = item.price;
                                // The casts here assume non-negative values; a negative sort or id
                                // wraps to a large uint in unchecked context instead of failing.
                                menuItemVariant.Sort = (uint)item.sort;
                                var miv_model = MySqlORM.DB.GetGuidRepository<MenuItemVariants>().InsertOrUpdate(menuItemVariant);
                                MenuItemVariant.Add((uint)item.id, miv_model.Id);
                            }
                            dictionaryList.Add(MenuItemVariant);


                            Dictionary<uint, uint> MenuModifyCategory = new Dictionary<uint, uint>();

                            // Modify categories must precede modify items, since an item's
                            // category_id is resolved through this map.
                            foreach (MenuModifyCategory item in onlineMenuModel.data.MenuModifyCategory)
                            {
                                ModifyCategories menuModifyCategory = new ModifyCategories();

                                if (item.ref_id != null && item.ref_id != 0)
                                {
                                    var modify_model = MySqlORM.DB.Select<ModifyCategories>().Where(m => m.Id == item.ref_id).ToOne();
                                    if (modify_model != null)
                                        menuModifyCategory = modify_model;
                                }
                                menuModifyCategory.Name = item.name;
                                // Convert.ToInt32 throws on values that cannot be converted or are
                                // out of range, aborting the request; the sbyte cast on the next
                                // line silently wraps out-of-range status values.
                                menuModifyCategory.Sort = Convert.ToInt32(item.sort);
                                menuModifyCategory.Status = (sbyte)item.status;
                                var m_m_model = MySqlORM.DB.GetGuidRepository<ModifyCategories>().InsertOrUpdate(menuModifyCategory);
                                MenuModifyCategory.Add((uint)item.id, m_m_model.Id);
                            }

                            dictionaryList.Add(MenuModifyCategory);
                            Dictionary<uint, uint> MenuModifyItem = new Dictionary<uint, uint>();
                            foreach (MenuModifyItem item in onlineMenuModel.data.MenuModifyItem)
                            {
                                ModifyItems menuModifyItem = new ModifyItems();

                                if (item.ref_id != null && item.ref_id != 0)
                                {
                                    var modify_model = MySqlORM.DB.Select<ModifyItems>().Where(m => m.Id == item.ref_id).ToOne();
                                    if (modify_model != null)
                                        menuModifyItem = modify_model;
                                }
                                menuModifyItem.Name = item.name;
                                // category_id is used as the key without a cast, unlike the other
                                // lookups in this handler.
                                if (MenuModifyCategory.ContainsKey(item.category_id))
                                    menuModifyItem.CategoryId = (uint)MenuModifyCategory[item.category_id];
                                menuModifyItem.Price = item.price;
                                var modifyItem_model = MySqlORM.DB.GetGuidRepository<ModifyItems>().InsertOrUpdate(menuModifyItem);
                                MenuModifyItem.Add((uint)item.id, modifyItem_model.Id);
                            }
                            dictionaryList.Add(MenuModifyItem);
                            // SectionMenu is the same dictionary instance as MenuSection, not a
                            // copy, so the section map appears twice in the reply, at positions 4
                            // and 8 counting from zero.
                            Dictionary<uint, uint> SectionMenu = MenuSection;
                            dictionaryList.Add(SectionMenu);

                            // Link tables have no ref_id; each link is identified locally by the
                            // pair of ids it joins, and every such loop follows the same pattern.
                            Dictionary<uint, uint> CategoryItem = new Dictionary<uint, uint>();
                            foreach (Models.JsonObject.MenuList.MenuCategoryToItem item in onlineMenuModel.data.MenuCategoryToItem)
                            {
                                MenuCategoriesToItems myItem = new MenuCategoriesToItems();
                                // Both ends are translated from posted ids to local ids; an end
                                // that is not in its map keeps the default value of the new
                                // instance.
                                if (MenuCategory.ContainsKey((uint)item.category_id))
                                    myItem.CategoryId = MenuCategory[(uint)item.category_id];
                                if (MenuItem.ContainsKey((uint)item.item_id))
                                    myItem.ItemId = MenuItem[(uint)item.item_id];
                                // Searching by the translated pair finds a link that already
                                // exists locally, so reposting the same menu does not duplicate
                                // links.
                                var exist_model = MySqlORM.DB.Select<MenuCategoriesToItems>().Where(m => m.CategoryId == myItem.CategoryId).Where(m => m.ItemId == myItem.ItemId).ToOne();
                                // When a match is found the new instance is discarded, and the
                                // upsert on the next step rewrites the existing row with its own
                                // values.
                                if (exist_model != null)
                                    myItem = exist_model;
                                var myItem_model = MySqlORM.DB.GetGuidRepository<MenuCategoriesToItems>().InsertOrUpdate(myItem);
                                // The map records posted link id → local link id, which is the
                                // only way the caller learns which local row each link became.
                                CategoryItem.Add((uint)item.id, myItem_model.Id);
                            }
                            dictionaryList.Add(CategoryItem);
                            Dictionary<uint, uint> CategoryModify = new Dictionary<uint, uint>();
                            foreach (Models.JsonObject.MenuList.MenuCategoryToModify item in onlineMenuModel.data.MenuCategoryToModify)
                            {
                                MenuCategoryToModifies myItem = new MenuCategoryToModifies();
                                if (MenuCategory.ContainsKey((uint)item.category_id))
                                    myItem.CategoryId = MenuCategory[(uint)item.category_id];
                                // modify_id is resolved against modify items, not modify
                                // categories, so a category is linked to individual modifiers.
                                if (MenuModifyItem.ContainsKey((uint)item.modify_id))
                                    myItem.ModifyId = MenuModifyItem[(uint)item.modify_id];
                                var exist_model = MySqlORM.DB.Select<MenuCategoryToModifies>().Where(m => m.CategoryId == myItem.CategoryId).Where(m => m.ModifyId == myItem.ModifyId).ToOne();
                                if (exist_model != null)
                                    myItem = exist_model;
                                var myItem_model = MySqlORM.DB.GetGuidRepository<MenuCategoryToModifies>().InsertOrUpdate(myItem);
                                CategoryModify.Add((uint)item.id, myItem_model.Id);
                            }
                            dictionaryList.Add(CategoryModify);
                            Dictionary<uint, uint> ItemModify = new Dictionary<uint, uint>();
                            foreach (Models.JsonObject.MenuList.MenuItemToModify item in onlineMenuModel.data.MenuItemToModify)
                            {
                                MenuItemToModifies myItem = new MenuItemToModifies();
                                if (MenuItem.ContainsKey((uint)item.item_id))
                                    myItem.ItemId = MenuItem[(uint)item.item_id];
                                if (MenuModifyItem.ContainsKey((uint)item.modify_id))
                                    myItem.ModifyId = MenuModifyItem[(uint)item.modify_id];
                                // Same pair lookup as above, keyed on item and modifier, so one
                                // item–modifier pair maps to at most the single row ToOne returns.
                                var exist_model = MySqlORM.DB.Select<MenuItemToModifies>().Where(m => m.ItemId == myItem.ItemId).Where(m => m.ModifyId == myItem.ModifyId).ToOne();
                                if (exist_model != null)
                                    myItem = exist_model;
                                var myItem_model = MySqlORM.DB.GetGuidRepository<MenuItemToModifies>().InsertOrUpdate(myItem);
                                ItemModify.Add((uint)item.id, myItem_model.Id);
                            }
                            dictionaryList.Add(ItemModify);
                            Dictionary<uint, uint> MenuItemSection = new Dictionary<uint, uint>();
                            foreach (Models.JsonObject.MenuList.MenuItemToSection item in onlineMenuModel.data.MenuItemToSection)
                            {
                                MenuItemToSections myItem = new MenuItemToSections();
                                if (MenuItem.ContainsKey((uint)item.item_id))
                                    myItem.ItemId = MenuItem[(uint)item.item_id];
                                // The section end is resolved through MenuSection; the next two
                                // loops reach the same map through its alias SectionMenu.
                                if (MenuSection.ContainsKey((uint)item.section_id))
                                    myItem.SectionId = MenuSection[(uint)item.section_id];
                                var exist_model = MySqlORM.DB.Select<MenuItemToSections>().Where(m => m.ItemId == myItem.ItemId).Where(m => m.SectionId == myItem.SectionId).ToOne();
                                if (exist_model != null)
                                    myItem = exist_model;
                                var myItem_model = MySqlORM.DB.GetGuidRepository<MenuItemToSections>().InsertOrUpdate(myItem);
                                MenuItemSection.Add((uint)item.id, myItem_model.Id);
                            }
                            dictionaryList.Add(MenuItemSection);
                            Dictionary<uint, uint> SectionItem = new Dictionary<uint, uint>();
                            foreach (Models.JsonObject.MenuList.MenuSectionItem item in onlineMenuModel.data.MenuSectionItem)
                            {
                                MenuSectionItems myItem = new MenuSectionItems();
                                // Section items link a regular menu item, translated through the
                                // item map, to a section.
                                if (MenuItem.ContainsKey((uint)item.item_id))
                                    myItem.ItemId = MenuItem[(uint)item.item_id];
                                if (SectionMenu.ContainsKey((uint)item.section_id))
                                    myItem.SectionId = SectionMenu[(uint)item.section_id];
                                var exist_model = MySqlORM.DB.Select<MenuSectionItems>().Where(m => m.ItemId == myItem.ItemId).Where(m => m.SectionId == myItem.SectionId).ToOne();
                                if (exist_model != null)
                                    myItem = exist_model;
                                var myItem_model = MySqlORM.DB.GetGuidRepository<MenuSectionItems>().InsertOrUpdate(myItem);
                                SectionItem.Add((uint)item.id, myItem_model.Id);
                            }
                            dictionaryList.Add(SectionItem);
                            Dictionary<uint, uint> SectionModify = new Dictionary<uint, uint>();
                            foreach (Models.JsonObject.MenuList.MenuSectionModify item in onlineMenuModel.data.MenuSectionModify)
                            {
                                MenuSectionModifies myItem = new MenuSectionModifies();
                                // Here item_id is translated through the modify item map, not the
                                // menu item map, so this table links modifiers to sections.
                                if (MenuModifyItem.ContainsKey((uint)item.item_id))
                                    myItem.ItemId = MenuModifyItem[(uint)item.item_id];
                                if (SectionMenu.ContainsKey((uint)item.section_id))
                                    myItem.SectionId = SectionMenu[(uint)item.section_id];
                                // Matching again uses the translated pair, so an unmapped modifier
                                // and an unmapped section both search with default ids and can
                                // reuse one existing row.
                                var exist_model = MySqlORM.DB.Select<MenuSectionModifies>().Where(m => m.ItemId == myItem.ItemId).Where(m => m.SectionId == myItem.SectionId).ToOne();
                                if (exist_model != null)
                                    myItem = exist_model;
                                var myItem_model = MySqlORM.DB.GetGuidRepository<MenuSectionModifies>().InsertOrUpdate(myItem);
                                SectionModify.Add((uint)item.id, myItem_model.Id);
                            }
                            dictionaryList.Add(SectionModify);
                            // The reply is the JSON array of the fifteen maps in the order they
                            // were added, each serialized as an object from posted id to local id.
                            var json = SerializeData(dictionaryList);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(json, myRequest, myResponse);
                        }

                    }
                }
                catch (Exception e)
                {
                    // Exceptions from deserialization, null Value access, conversions, duplicate
                    // keys or database calls all end here with status 400 and only the exception
                    // message as the body.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, Enum.ApiMethods.Method.PUT.ToString());
        }
    }
}
