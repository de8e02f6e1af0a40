/*
 * Registers a POST handler that reads a JSON menu group from the request body and saves it
 * together with its language rows and categories, including each category's language rows. All the
 * saving happens in one database transaction. Within it, categories that belonged to the group
 * before the request but are missing from it are deleted, along with their category language rows.
 * The menu, setting and common caches are then reloaded, and the saved group is returned as
 * gzipped JSON. Any exception produces a 400 response whose body is the exception message.
 */
using FreeSql;
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using static ralnoTia.Common.MySqlORM;
using ralnoTia.Entity;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Menus;
using ralnoTia.Enum;
using ApiMethods = ralnoTia.Enum.ApiMethods;

namespace ralnoTia.Routes.V1.Batch
{
    /// <summary>
    /// Batch Menu Group ralnoTia
    /// </summary>
    public class BGroup : BaseRoute
    {
        private string route;
        public BGroup()
        {
            // The path comes from this instance, and the handler is registered when the
            // constructor runs.
            route = GetRoutePath(this);

            SimpleHttp.Route.Add(
                route,
                (myRequest, myResponse, data) =>
                {
                    try
                    {
                        using (var body = myRequest.InputStream) // here we have data
                        {
                            using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                            {
                                var value = reader.ReadToEnd();
                                var items = JsonConvert.DeserializeObject<MenuGroups>(value);

                                List<MenuCategories> lstCate = new List<MenuCategories>();

                                MenuGroups menuGroups = null;

                                // An exception thrown inside this block skips the cache reload
                                // below and goes to the catch, which sends a 400.
                                DB.Transaction(() =>
                                {
                                    menuGroups = DB.GetGuidRepository<MenuGroups>().InsertOrUpdate(items);

                                    List<LanguageList> lstLa = new List<LanguageList>();

                                    if (items.Language != null)
                                    {
                                        foreach (var itemLa in items.Language)
                                        {
                                            // A RefId of 0 is replaced with the group's Id, which
                                            // is known only after the upsert above.
                                            if (itemLa.RefId == 0)
                                            {
                                                itemLa.RefId = menuGroups.Id;
                                            }
                                            LanguageList languageList = DB.GetGuidRepository<LanguageList>().InsertOrUpdate(itemLa);
                                            lstLa.Add(languageList);
                                        }
                                        menuGroups.Language = lstLa;
                                    }


                                    // This is read before the categories below are upserted, so it
                                    // holds the group's previous category ids. For example, with
                                    // stored {1,2,3} and a request carrying 2, 3 and a category
                                    // saved as 4, lstIds becomes {2,3,4} and resultId becomes {1}.
                                    var idsOfCat = DB.Select<MenuCategories>().Where(m => m.GroupId == menuGroups.Id).ToList(e => e.Id);

                                    List<uint> lstIds = new List<uint>();

                                    foreach (var item in items.CategoryLists)
                                    {
                                        // A null GroupId and a GroupId of 0 are both treated as
                                        // unset and take the saved group's Id.
                                        if (item.GroupId == null || item.GroupId == 0)
                                        {
                                            item.GroupId = menuGroups.Id;
                                        }
                                        var menuCategory = DB.GetGuidRepository<MenuCategories>().InsertOrUpdate(item);
                                        List<LanguageList> lstChi = new List<LanguageList>();
                                        if (menuCategory.Language != null)
                                        {
                                            foreach (var itemLa in menuCategory.Language)
                                            {
                                                if (itemLa.RefId == 0)
                                                {
                                                    itemLa.RefId = menuCategory.Id;
                                                }
                                                LanguageList languageList = DB.GetGuidRepository<LanguageList>().InsertOrUpdate(itemLa);
                                                lstChi.Add(languageList);
                                            }
                                            menuCategory.Language = lstChi;
                                        }
                                        // This is the id returned by the upsert, so a newly
                                        // inserted category also counts as kept.
                                        lstIds.Add(menuCategory.Id);
                                        lstCate.Add(menuCategory);
                                    }
                                    menuGroups.CategoryLists = lstCate;

                                    var resultId = idsOfCat.Except(lstIds).ToList();

                                    DB.Delete<MenuCategories>(resultId).ExecuteAffrows();
                                    // The FormSlug filter limits the delete to category language
                                    // rows, so rows of other forms with the same RefId stay.
                                    DB.Delete<LanguageList>().Where(a => resultId.Contains(a.RefId)).Where(l => l.FormSlug == (byte)FormSlug.Types.Category).ExecuteAffrows();
                                });

                                // The caches are reloaded only after the transaction returns, so
                                // they read the saved state.
                                InitCacheList.InitMenus();
                                InitCacheList.InitSetting();
                                InitCacheList.InitCommon();

                                // At this point Language and CategoryLists hold the objects
                                // returned by the upserts, not the request's.
                                string responseMain = SerializeData(menuGroups);

                                myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                                GZipResponse(responseMain, myRequest, myResponse);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                        GZipResponse(ex.Message, myRequest, myResponse);
                    }
                },
                ApiMethods.Method.POST.ToString());
        }
    }
}
