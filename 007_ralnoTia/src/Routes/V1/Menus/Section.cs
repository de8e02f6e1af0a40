/*
 * Exposes a REST resource for menu sections, registering five handlers on one base path when a
 * Section is constructed: list, fetch one, create, update and delete. The two GET handlers answer
 * from the in-memory MenuListCache rather than the database. The POST, PUT and DELETE handlers
 * write through MySqlORM and then rebuild the menu, setting and common caches, so later reads see
 * the change. Every handler sends a gzipped reply with CORS headers, and any exception becomes a
 * 400 whose body is the exception message.
 */
using FreeSql;
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Linq;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Menus;
using ralnoTia.Enum;
using ralnoTia.GlobalCache;

namespace ralnoTia.Routes.V1.Menus
{
    public class Section : BaseRoute
    {
        /// <summary>
        /// Base path from GetRoutePath, computed once in the constructor and shared by all five
        /// registrations; the single-item routes append "/{id}" to it.
        /// </summary>
        private string route;
        public Section()
        {
            route = GetRoutePath(this);

            // The collection route is registered twice, for GET and for POST; the HTTP method
            // string passed last selects which handler runs.
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // Reads from the cache, so it reflects the last InitMenus call, not the live
                    // table; a section with Status -1 is left out, while 0 and above pass.
                    var activeSections = MenuListCache.MenuSections.FindAll(s => s.Status >= 0);
                    List<MenuSections> menuSections = GetSections(activeSections);
                    string strData = SerializeData(menuSections);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(strData, myRequest, myResponse);
                }
                catch (Exception ex)
                {

                    // Any failure in the list handler, including one raised while building or
                    // serializing sections, ends here as a 400 with the bare exception text.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }


            }, ApiMethods.Method.GET.ToString());

            //查询-单挑
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {

                try
                {

                    // ulong.Parse throws on a non-numeric or negative id such as "abc" or "-1",
                    // which lands in the catch as a 400; Find yields the first cached match, or
                    // null when none has that id.
                    var section = MenuListCache.MenuSections.Find(s => s.Id == ulong.Parse(data["id"]));
                    string strData = SerializeData(section);
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(strData, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, ApiMethods.Method.GET.ToString());


            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var stream = myRequest.InputStream)
                    {
                        using (var reader = new System.IO.StreamReader(stream, myRequest.ContentEncoding))
                        {
                            string strData = reader.ReadToEnd();

                            // The whole body is taken as a section; InsertOrUpdate then inserts or
                            // updates depending on whether the key already exists.
                            var section = JsonConvert.DeserializeObject<MenuSections>(strData);
                            var savedSection = MySqlORM.DB.GetGuidRepository<MenuSections>().InsertOrUpdate(section);
                            List<LanguageList> languageLists = new List<LanguageList>();

                            if (section.Language != null)
                            {
                                foreach (var lan in section.Language)
                                {
                                    // A RefId of 0 marks a translation not yet tied to a section,
                                    // so it is pointed at the row just saved; a nonzero RefId sent
                                    // by the client is kept as given.
                                    if (lan.RefId == 0)
                                    {
                                        lan.RefId = savedSection.Id;
                                    }
                                    var lanItem = MySqlORM.DB.GetGuidRepository<LanguageList>().InsertOrUpdate(lan);
                                    languageLists.Add(lanItem);
                                }

                                // The response carries the stored language rows rather than the
                                // ones from the request body.
                                savedSection.Language = languageLists;
                            }

                            // Cache rebuild must follow the writes above; without it the GET
                            // routes, which serve MenuListCache, would keep returning the old
                            // sections.
                            InitCacheList.InitMenus();
                            InitCacheList.InitSetting();
                            InitCacheList.InitCommon();
                            string returnData = SerializeData(savedSection);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(System.Net.HttpStatusCode.OK);
                            GZipResponse(returnData, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, ApiMethods.Method.POST.ToString());


            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var stream = myRequest.InputStream)
                    {
                        using (var reader = new System.IO.StreamReader(stream, myRequest.ContentEncoding))
                        {
                            string strData = reader.ReadToEnd();

                            var section = JsonConvert.DeserializeObject<MenuSections>(strData);
                            // Only Name and Status are copied from the body onto the stored row,
                            // so other section fields in the request are ignored; when no row has
                            // this id a blank entity is saved instead. uint.Parse rejects ids
                            // above 4294967295, giving a 400.
                            var curentSelction = MySqlORM.DB.Select<MenuSections>().Where(m => m.Id == uint.Parse(data["id"])).ToOne() ?? new MenuSections();
                            curentSelction.Name = section.Name;
                            curentSelction.Status = section.Status;
                            var savedSection = MySqlORM.DB.GetGuidRepository<MenuSections>().InsertOrUpdate(curentSelction);
                            List<LanguageList> languageLists = new List<LanguageList>();

                            if (section.Language != null)
                            {
                                foreach (var lan in section.Language)
                                {
                                    if (lan.RefId == 0)
                                    {
                                        // Same linking rule as in POST: translations with RefId 0
                                        // are attached to the updated section's id.
                                        lan.RefId = savedSection.Id;
                                    }
                                    var lanItem = MySqlORM.DB.GetGuidRepository<LanguageList>().InsertOrUpdate(lan);
                                    languageLists.Add(lanItem);
                                }

                                // As in POST, the reply lists the language rows as saved.
                                savedSection.Language = languageLists;
                            }

                            // Refresh after the update so cached reads match the database.
                            InitCacheList.InitMenus();
                            InitCacheList.InitSetting();
                            InitCacheList.InitCommon();
                            string returnData = SerializeData(savedSection);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(System.Net.HttpStatusCode.OK);
                            GZipResponse(returnData, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, ApiMethods.Method.PUT.ToString());

            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {

                    using (var stream = myRequest.InputStream)
                    {
                        using (var reader = new System.IO.StreamReader(stream, myRequest.ContentEncoding))
                        {
                            var mySecion = new MenuSections();
                            // Only Id is filled, so the section delete below filters on that
                            // value; a non-numeric id throws here and nothing is deleted.
                            mySecion.Id = uint.Parse(data["id"]);

                            int myEntity = 0;

                            // Running the five deletes in one transaction means they commit
                            // together; if any throws, all are rolled back, the cache rebuild is
                            // skipped and the catch replies 400.
                            MySqlORM.DB.Transaction(() =>
                            {
                                // myEntity holds how many section rows were removed, 0 when the id
                                // did not exist, and that count is the response body.
                                myEntity = MySqlORM.DB.Delete<MenuSections>().Where(mySecion).ExecuteAffrows();
                                // Limited to rows whose FormSlug is the section type, so
                                // translations belonging to other forms that happen to share this
                                // RefId survive.
                                MySqlORM.DB.Delete<LanguageList>()
                                    .Where(l => l.RefId == mySecion.Id)
                                    .Where(l => l.FormSlug == (int)FormSlug.Types.Section).ExecuteAffrows();
                                //删除关联菜品选项
                                MySqlORM.DB.Delete<MenuItemToSections>()
                                    .Where(s => s.SectionId == mySecion.Id)
                                    .ExecuteAffrows();
                                //删除关联子菜品
                                MySqlORM.DB.Delete<MenuSectionItems>()
                                    .Where(s => s.SectionId == mySecion.Id)
                                    .ExecuteAffrows();
                                // Modifier links for the section go too, so nothing is left
                                // pointing at the removed id.
                                MySqlORM.DB.Delete<MenuSectionModifies>().Where(s => s.SectionId == mySecion.Id).ExecuteAffrows();
                            });
                            // Caches are rebuilt only after the transaction has finished, so the
                            // deleted section drops out of the list route.
                            InitCacheList.InitMenus();
                            InitCacheList.InitSetting();
                            InitCacheList.InitCommon();
                            // The reply is just the serialized row count, not the deleted entity.
                            string returnData = SerializeData(myEntity);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(System.Net.HttpStatusCode.OK);
                            GZipResponse(returnData, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed delete reports the exception message with status 400, like every
                    // other handler here.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, ApiMethods.Method.DELETE.ToString());


        }
    }
}
