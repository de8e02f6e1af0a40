/*
 * Copies one modifier category named in a posted JSON body, along with its modify items and the
 * language rows attached to the category and to each item. The work runs in one database
 * transaction. The new category is inserted first, so its database-assigned Id can become the
 * CategoryId of the copied items and the RefId of the copied category languages. After the
 * transaction the cached lists are refreshed and the reply is the JSON value 1. Any exception
 * yields a 400 carrying its message.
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
    public class CloneModifier : BaseRoute
    {
        string route;
        public CloneModifier()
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
                            // The new category's fields come from this posted object, not from the
                            // stored row. Only its Id is used to locate the children.
                            var category = JsonConvert.DeserializeObject<ModifyCategories>(content);
                            // An Id of 0 returns before any database work. A body that
                            // deserializes to null throws on this read and reaches the 400 branch.
                            if (category.Id == 0)
                                return;
                            // If anything inside throws, the transaction is rolled back and no
                            // partial copy of the category or its items remains.
                            MySqlORM.DB.Transaction(() =>
                            {
                                // The old Id must be saved before zeroing, because the language
                                // and item queries below look up the source category's rows.
                                var categoryId = category.Id;
                                category.Id = 0;

                                List<LanguageList> languages = new List<LanguageList>();
                                // Languages are loaded before the insert, but they are found by
                                // the old Id, so their order relative to the insert does not
                                // change the result.
                                languages = MySqlORM.DB.Select<LanguageList>().Where(c => c.RefId == categoryId).Where(c => c.FormSlug == 5).ToList();
                                var insertedCategory = MySqlORM.DB.GetGuidRepository<ModifyCategories>().Insert(category);
                                if (languages.Any())
                                {
                                    foreach (var language in languages)
                                    {
                                        language.Id = 0;
                                        language.RefId = insertedCategory.Id;
                                        MySqlORM.DB.GetGuidRepository<LanguageList>().Insert(language);
                                    }
                                }


                                var existingModifyItems = MySqlORM.DB.Select<ModifyItems>().Where(g => g.CategoryId == categoryId).ToList();
                                foreach (var modifyItem in existingModifyItems)
                                {
                                    // The old item Id is kept for the item's language lookup,
                                    // because modifyItem.Id is zeroed next so the database assigns
                                    // a fresh key.
                                    var modifyItemId = modifyItem.Id;
                                    modifyItem.Id = 0;
                                    modifyItem.CategoryId = insertedCategory.Id;

                                    var insertedModifyItem = MySqlORM.DB.GetGuidRepository<ModifyItems>().Insert(modifyItem);

                                    languages = MySqlORM.DB.Select<LanguageList>().Where(c => c.RefId == modifyItemId).Where(c => c.FormSlug == 6).ToList();
                                    if (languages.Any())
                                    {
                                        foreach (var language in languages)
                                        {
                                            // Each copied language row gets a fresh key and points
                                            // at the new modify item instead of the source one.
                                            language.Id = 0;
                                            language.RefId = insertedModifyItem.Id;
                                            MySqlORM.DB.GetGuidRepository<LanguageList>().Insert(language);
                                        }
                                    }
                                }
                            });
                            // These refreshes run only when the transaction completed without
                            // throwing.
                            InitCacheList.InitMenus();
                            InitCacheList.InitSetting();
                            InitCacheList.InitCommon();
                            InitCacheList.InitCache();

                            // The reply body is the constant 1, whatever number of items was
                            // copied.
                            string content2 = SerializeData(1);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(content2, myRequest, myResponse);
                        }
                    }

                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());
        }
    }




}
