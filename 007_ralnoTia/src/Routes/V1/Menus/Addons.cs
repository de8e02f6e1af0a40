/*
 * Exposes create, read, update and delete HTTP endpoints for menu addons on one route path. The
 * two GET handlers read from the in-memory MenuListCache and attach matching translations from
 * CommonCache. POST, PUT and DELETE write through the MySqlORM repositories, then rebuild the
 * menu, setting and common caches so later reads see the change. Translations are LanguageList
 * rows linked to an addon by RefId and tagged with FormSlug Addon. Every handler sends its body
 * through GZipResponse with CORS headers, and any exception becomes a 400 whose body is the
 * exception message.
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
using ralnoTia.Enum;
using ralnoTia.GlobalCache;

namespace ralnoTia.Routes.V1.Menus {
    public class Addons : BaseRoute {
        private string route;
        public Addons() {
            route = GetRoutePath(this);

            // Lists every cached addon whatever its Status. Each one gets its Language list
            // replaced by the LanguageList entries whose RefId equals the addon Id and whose
            // FormSlug is Addon, so an addon with no translations serializes with an empty list.
            Route.Add(route, (myRequest, myResponse, data) => {
                try {

                    var list = new List<MenuAddons>();
                    // ToList takes a snapshot of the cache list, so the loop walks that new list
                    // rather than the cached collection itself.
                    var menuAddons = MenuListCache.MenuAddons.ToList();
                    foreach (var item in menuAddons) {
                        item.Language = CommonCache.LanguageList.Where(c => c.RefId == item.Id).Where(c => c.FormSlug == (int)FormSlug.Types.Addon).ToList();
                        list.Add(item);
                    }
                    var json = SerializeData(list);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception e) {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            // Returns one addon by the numeric {id} segment, searched in the cache and only among
            // rows with Status Active. A non-numeric or out-of-range id makes ulong.Parse throw,
            // and the catch answers that with 400.
            Route.Add(route + "/{id}", (myRequest, myResponse, data) => {
                try {
                    var getOne = MenuListCache.MenuAddons.Find(s => s.Id == ulong.Parse(data["id"]) && s.Status == (int)GlobalEnums.Status.Active);

                    getOne.Language = CommonCache.LanguageList.Where(c => c.RefId == getOne.Id).Where(c => c.FormSlug == (int)FormSlug.Types.Addon).ToList();
                    var json = SerializeData(getOne);
                    myResponse.WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception e) {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            // Creates or updates an addon from the JSON body. InsertOrUpdate saves the addon first
            // because its stored Id is needed to link translations that arrive without a parent.
            Route.Add(route, (myRequest, myResponse, data) => {
                try {

                    using (var body = myRequest.InputStream) // here we have data
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding)) {

                            var json = reader.ReadToEnd();
                            var order = JsonConvert.DeserializeObject<MenuAddons>(json);
                            var myEntity = MySqlORM.DB.GetGuidRepository<MenuAddons>().InsertOrUpdate(order);

                            var translates = new List<LanguageList>();
                            if (order.Language != null) {


                                foreach (var language in order.Language) {
                                    // A RefId of 0 marks a translation for an addon that had no Id
                                    // yet, so it is tied to the saved addon's Id. For example, a
                                    // new addon saved as Id 12 gives those translations RefId 12,
                                    // while translations already carrying a RefId keep it.
                                    if (language.RefId == 0) {
                                        language.RefId = myEntity.Id;
                                    }

                                    LanguageList languageList = MySqlORM.DB.GetGuidRepository<LanguageList>().InsertOrUpdate(language);
                                    translates.Add(languageList);
                                }
                                // The response carries the translations as returned by the
                                // repository rather than those from the body. When the body has no
                                // Language list, the entity is returned as the addon repository
                                // produced it.
                                myEntity.Language = translates;
                            }
                            // Caches are rebuilt only after all database writes. The GET handlers
                            // read only from MenuListCache and CommonCache, so on their next call
                            // they return the new data.
                            InitCacheList.InitMenus();
                            InitCacheList.InitSetting();
                            InitCacheList.InitCommon();
                            var str = SerializeData(myEntity);
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(str, myRequest, myResponse);

                        }
                    }

                }
                catch (Exception e) {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());

            // Follows the same steps as the POST handler. The {id} segment is not read, so the row
            // that gets updated is chosen by the Id inside the body.
            Route.Add(route + "/{id}", (myRequest, myResponse, data) => {
                try {
                    using (var body = myRequest.InputStream) // here we have data
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding)) {

                            var json = reader.ReadToEnd();

                            var order = JsonConvert.DeserializeObject<MenuAddons>(json);

                            var myEntity = MySqlORM.DB.GetGuidRepository<MenuAddons>().InsertOrUpdate(order);

                            var translates = new List<LanguageList>();
                            if (order.Language != null) {


                                foreach (var language in order.Language) {
                                    if (language.RefId == 0) {
                                        language.RefId = myEntity.Id;
                                    }

                                    LanguageList languageList = MySqlORM.DB.GetGuidRepository<LanguageList>().InsertOrUpdate(language);
                                    translates.Add(languageList);
                                }
                                myEntity.Language = translates;
                            }
                            InitCacheList.InitMenus();
                            InitCacheList.InitSetting();
                            InitCacheList.InitCommon();
                            var str = SerializeData(myEntity);
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(str, myRequest, myResponse);

                        }
                    }
                }
                catch (Exception e) {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.PUT.ToString());

            // Deletes the addon whose Id is the {id} segment, then deletes its Addon translations.
            Route.Add(route + "/{id}", (myRequest, myResponse, data) => {
                try {
                    using (var body = myRequest.InputStream) // here we have data
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding)) {

                            var order = new MenuAddons();
                            order.Id = uint.Parse(data["id"]);
                            // Where(order) matches on the entity's key, so only Id needs setting.
                            // ExecuteAffrows returns the number of deleted addon rows, for example
                            // 1 for an existing Id and 0 for an unknown one, and that count
                            // becomes the response body.
                            var myEntity = MySqlORM.DB.Delete<MenuAddons>().Where(order).ExecuteAffrows();

                            // Translations are removed by RefId and FormSlug together, so rows
                            // with the same RefId that belong to other forms stay.
                            MySqlORM.DB.Delete<LanguageList>().Where(l => l.RefId == order.Id).Where(l => l.FormSlug == (int)FormSlug.Types.Addon).ExecuteAffrows();
                            var str = SerializeData(myEntity);

                            // The caches are rebuilt so the deleted addon and its translations
                            // drop out of the GET results.
                            InitCacheList.InitMenus();
                            InitCacheList.InitSetting();
                            InitCacheList.InitCommon();

                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(str, myRequest, myResponse);

                        }
                    }
                }
                catch (Exception e) {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.DELETE.ToString());

        }

    }
}
