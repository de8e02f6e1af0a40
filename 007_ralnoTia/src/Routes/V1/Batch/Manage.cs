/*
 * Registers HTTP handlers that batch-write menu data to MySQL. Recommendations, spicy levels and
 * taxes arrive as JSON arrays on PUT; sections and zones arrive as one JSON object with child
 * lists on POST, and zones also on PUT. Each class's constructor computes its path with
 * GetRoutePath and registers its handlers, so a route exists only once its class is instantiated.
 * Every handler reads the whole body, does all writes inside one MySqlORM.DB.Transaction delegate,
 * reloads the InitCacheList caches (except the zone PUT) and answers either "1" or the saved
 * entity; any exception becomes a 400 carrying the exception message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using ralnoTia.Entity.Menus;
using ralnoTia.Entity.Common;
using ralnoTia.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ralnoTia.Entity.Tables;
using MySql.Data.MySqlClient;
using SimpleHttp;

namespace ralnoTia.Routes.V1.Batch
{
    /// <summary>
    /// PUT handler that inserts or updates a JSON array of MenuRecommends rows, adding language
    /// rows only for newly inserted rows.
    /// </summary>
    public class BRecommend : BaseRoute
    {
        /// <summary>
        /// Path derived from this instance in the constructor; it is the key under which the
        /// handler below is registered.
        /// </summary>
        string route;
        public BRecommend() : base()
        {
            route = GetRoutePath(this);

            // The lambda runs per request; the third parameter is not used.
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream receiveStream = myRequest.InputStream)
                    {
                        using (StreamReader readStream = new StreamReader(receiveStream, myRequest.ContentEncoding))
                        {
                            string responseString = readStream.ReadToEnd();

                            // The body must be a top-level JSON array; an object or malformed text
                            // throws here and the catch answers 400 before any database work.
                            JArray jLists = JArray.Parse(responseString);

                            // All rows of the batch are written inside this one delegate; if it
                            // throws and the exception propagates, the cache reload and the "1"
                            // reply below are skipped and the catch answers instead.
                            MySqlORM.DB.Transaction(() =>
                            {
                                for (int i = 0; i < jLists.Count; i++)
                                {
                                    MenuRecommends mRecommends = new MenuRecommends();
                                    // A property missing from the element keeps the value of a
                                    // fresh MenuRecommends. For {"name":"A","categoryId":3}, Name
                                    // becomes "A", CategoryId 3, and ItemId and Status keep their
                                    // defaults. A present but non-numeric value makes Parse throw,
                                    // which fails the request.
                                    mRecommends.Name = jLists[i]["name"] == null ? mRecommends.Name : jLists[i]["name"].ToString();
                                    mRecommends.CategoryId = uint.Parse(jLists[i]["categoryId"] == null ? mRecommends.CategoryId.ToString() : jLists[i]["categoryId"].ToString());
                                    mRecommends.ItemId = uint.Parse(jLists[i]["itemId"] == null ? mRecommends.ItemId.ToString() : jLists[i]["itemId"].ToString());
                                    mRecommends.Status = int.Parse(jLists[i]["status"] == null ? mRecommends.Status.ToString() : jLists[i]["status"].ToString());
                                    // Looks for the text "id" anywhere in the element's JSON, then
                                    // parses its "id" property; a value above 0 selects update,
                                    // while 0 or an element without the text falls through to
                                    // insert.
                                    if (jLists[i].ToString().Contains("id") && uint.Parse(jLists[i]["id"].ToString()) > 0)
                                    {
                                        mRecommends.Id = uint.Parse(jLists[i]["id"].ToString());
                                        // The update path writes only the scalar fields; any
                                        // "language" array on the element is not read here.
                                        MySqlORM.DB.Update<MenuRecommends>(mRecommends).ExecuteAffrows();
                                    }
                                    else
                                    {
                                        // ExecuteIdentity returns the generated key, cast to uint;
                                        // the language rows below need it as their RefId.
                                        mRecommends.Id = (uint)MySqlORM.DB.Insert<MenuRecommends>(mRecommends).ExecuteIdentity();

                                        //处理多语言
                                        if (jLists[i]["language"] != null)
                                        {
                                            // Each entry supplies refId, language and value;
                                            // missing ones keep the defaults of a fresh
                                            // LanguageList.
                                            JArray jLangs = jLists[i]["language"] as JArray;
                                            for (int k = 0; k < jLangs.Count; k++)
                                            {
                                                LanguageList lan = new LanguageList();
                                                lan.RefId = uint.Parse(jLangs[k]["refId"] == null ? lan.RefId.ToString() : jLangs[k]["refId"].ToString());
                                                lan.Language = jLangs[k]["language"] == null ? lan.Language : jLangs[k]["language"].ToString();
                                                lan.Value = jLangs[k]["value"] == null ? lan.Value : jLangs[k]["value"].ToString();
                                                // A RefId of 0 links the entry to the row just
                                                // inserted. With new id 12 and entry
                                                // {"language":"en","value":"Hot"}, the inserted
                                                // language row gets RefId 12.
                                                if (lan.RefId == 0) { lan.RefId = mRecommends.Id; }

                                                MySqlORM.DB.Insert<LanguageList>(lan).ExecuteIdentity();
                                            }
                                        }
                                    }
                                }
                            } );
                            // The caches are rebuilt only after the transaction delegate returns,
                            // so they read the rows just written.
                            InitCacheList.InitMenus();
                            InitCacheList.InitSetting();
                            InitCacheList.InitCommon();
                            // Success body is the literal "1" with status 200.
                            myResponse.WithContentType("application/json").WithCORS()
                            .WithCode(HttpStatusCode.OK).AsText("1", "text/html");
                        }
                    }
                }
                catch (Exception e)
                {
                    // Failure path: status 400 with the exception message, sent through
                    // GZipResponse like the other replies.
                    myResponse.WithContentType("application/json").WithCORS()
                    .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, Enum.ApiMethods.Method.PUT.ToString());
        }
    }

    /// <summary>
    /// POST handler that upserts one MenuSections object with its languages, section items and
    /// section modifies, and prunes items and modifies no longer in the request.
    /// </summary>
    public class BSection : BaseRoute
    {
        /// <summary>
        /// Path derived from this instance; the handler below is registered under it.
        /// </summary>
        string route;
        public BSection() : base()
        {
            route = GetRoutePath(this);

            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream receiveStream = myRequest.InputStream)
                    {
                        using (StreamReader readStream = new StreamReader(receiveStream, myRequest.ContentEncoding))
                        {
                            string responseString = readStream.ReadToEnd();

                            // The body is one JSON object mapped onto MenuSections; its
                            // SectionItemLists and SectionModifyLists are walked below.
                            MenuSections items = JsonConvert.DeserializeObject<MenuSections>(responseString);
                            // Collect the rows as saved so the response shows database ids rather
                            // than the request's.
                            List<MenuSectionItems> sectionItems = new List<MenuSectionItems> { };
                            List<MenuSectionModifies> sectionModifies = new List<MenuSectionModifies> { };
                            // Placeholder that the transaction delegate replaces with the saved
                            // section; the delegate captures this variable, so the serialization
                            // after the transaction sees the replacement.
                            MenuSections myEntity = new MenuSections();
                            MySqlORM.DB.Transaction(() =>
                            {
                                // InsertOrUpdate returns the saved section, whose Id is the parent
                                // key for languages, items and modifies below.
                                myEntity = MySqlORM.DB.GetGuidRepository<MenuSections>().InsertOrUpdate(items);

                                List<LanguageList> langs = new List<LanguageList> { };
                                // Section languages are optional; when present, each is upserted
                                // and the saved copies replace the list on the returned entity.
                                if (items.Language != null)
                                {
                                    foreach (LanguageList lan in items.Language)
                                    {
                                        // An entry with RefId 0 belongs to this section, so it
                                        // takes the section's Id, which is new on insert.
                                        if (lan.RefId == 0) { lan.RefId = myEntity.Id; }
                                        LanguageList item = MySqlORM.DB.GetGuidRepository<LanguageList>().InsertOrUpdate(lan);
                                        langs.Add(item);
                                    }
                                    myEntity.Language = langs;
                                }

                                // 处理 SectionItemLists 更新及多语言
                                var oldItemIds = MySqlORM.DB.Select<MenuSectionItems>().Where(m => m.SectionId == myEntity.Id).ToList(e => e.Id);
                                // The existing item ids were read before any upsert, so newly
                                // inserted items cannot be mistaken for stale ones.
                                var newItemIds = new List<uint>();
                                // SectionItemLists must be present (it may be empty); a missing
                                // list throws and the request fails with 400.
                                foreach (var item in items.SectionItemLists)
                                {
                                    var newItem = item;
                                    // An item without a SectionId (null or 0) is attached to this
                                    // section; an item that already has one keeps it.
                                    if (item.SectionId == null || item.SectionId == 0) newItem.SectionId = myEntity.Id;

                                    // Upserts the item; its returned Id is recorded below to
                                    // decide which old items survive.
                                    var updateItem = MySqlORM.DB.GetGuidRepository<MenuSectionItems>().InsertOrUpdate(newItem);

                                    List<LanguageList> itemLangs = new List<LanguageList> { };
                                    // Languages are read from the object InsertOrUpdate returned,
                                    // and a RefId of 0 ties them to that item's Id.
                                    if (updateItem.Language != null)
                                    {
                                        foreach (LanguageList lan in updateItem.Language)
                                        {
                                            LanguageList newLang = lan;
                                            if (lan.RefId == 0) { newLang.RefId = updateItem.Id; }
                                            LanguageList lanItem = MySqlORM.DB.GetGuidRepository<LanguageList>().InsertOrUpdate(newLang);
                                            itemLangs.Add(lanItem);
                                        }
                                        updateItem.Language = itemLangs;
                                    }
                                    // Every saved id, new or existing, counts as kept.
                                    newItemIds.Add(updateItem.Id);
                                    sectionItems.Add(updateItem);
                                }
                                myEntity.SectionItemLists = sectionItems;
                                // Stale ids are the old ones not sent again: old {1,2,3} with
                                // request ids 2 and 3 plus one new item saved as 7 gives {1}. An
                                // empty SectionItemLists removes every existing item of the
                                // section.
                                var removeItemIds = oldItemIds.Except(newItemIds).ToList();
                                // Only MenuSectionItems rows are deleted; language rows are only
                                // inserted or updated, never removed, in this handler.
                                MySqlORM.DB.Delete<MenuSectionItems>(removeItemIds).ExecuteAffrows();

                                // 处理 SectionModifyLists 更新及多语言
                                var oldModifyIds = MySqlORM.DB.Select<MenuSectionModifies>().Where(m => m.SectionId == myEntity.Id).ToList(e => e.Id);
                                // Modifies follow the same read-old, upsert, delete-rest sequence
                                // as items; the old ids come from the query just above.
                                var newModifyIds = new List<uint>();
                                // SectionModifyLists must also be present; an empty list deletes
                                // all of the section's modifies.
                                foreach (var modify in items.SectionModifyLists)
                                {
                                    var newModify = modify;
                                    // A modify without a SectionId is attached to this section.
                                    if (modify.SectionId == null || modify.SectionId == 0) newModify.SectionId = myEntity.Id;

                                    var updateModify = MySqlORM.DB.GetGuidRepository<MenuSectionModifies>().InsertOrUpdate(newModify);

                                    List<LanguageList> modifyLangs = new List<LanguageList> { };
                                    if (updateModify.Language != null)
                                    {
                                        foreach (LanguageList lan in updateModify.Language)
                                        {
                                            LanguageList newLang = lan;
                                            // A RefId of 0 ties the language row to the saved
                                            // modify's Id.
                                            if (lan.RefId == 0) { newLang.RefId = updateModify.Id; }
                                            LanguageList modifyItem = MySqlORM.DB.GetGuidRepository<LanguageList>().InsertOrUpdate(newLang);
                                            modifyLangs.Add(modifyItem);
                                        }
                                        updateModify.Language = modifyLangs;
                                    }
                                    newModifyIds.Add(updateModify.Id);
                                    sectionModifies.Add(updateModify);
                                }
                                myEntity.SectionModifyLists = sectionModifies;
                                // Old modify ids missing from this request are removed, as with
                                // items.
                                var removeModifyIds = oldModifyIds.Except(newModifyIds).ToList();
                                MySqlORM.DB.Delete<MenuSectionModifies>(removeModifyIds).ExecuteAffrows();
                            });
                            // Caches reload only after the transaction has finished without an
                            // exception.
                            InitCacheList.InitMenus();
                            InitCacheList.InitSetting();
                            InitCacheList.InitCommon();

                            // The reply is the saved section with its saved child lists, not the
                            // raw request.
                            string strResult = SerializeData(myEntity);
                            myResponse.WithContentType("application/json").WithCORS()
                            .WithCode(HttpStatusCode.OK);
                            GZipResponse(strResult, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS()
                    .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, Enum.ApiMethods.Method.POST.ToString());
        }
    }

    /// <summary>
    /// PUT handler that inserts or updates a JSON array of MenuSpicyLevels rows; unlike the other
    /// batches it has no language handling.
    /// </summary>
    public class BSpicy : BaseRoute
    {
        /// <summary>
        /// Path derived from this instance for registration.
        /// </summary>
        string route;
        public BSpicy() : base()
        {
            route = GetRoutePath(this);

            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream receiveStream = myRequest.InputStream)
                    {
                        using (StreamReader readStream = new StreamReader(receiveStream, myRequest.ContentEncoding))
                        {
                            string responseString = readStream.ReadToEnd();

                            // The body must be a JSON array, otherwise the request fails with 400.
                            JArray jLists = JArray.Parse(responseString);

                            MySqlORM.DB.Transaction(() =>
                            {
                                for (int i = 0; i < jLists.Count; i++)
                                {
                                    MenuSpicyLevels mSpicy = new MenuSpicyLevels();
                                    // Missing level or status keep a fresh MenuSpicyLevels'
                                    // defaults; each must parse as a number when present.
                                    mSpicy.Level = uint.Parse(jLists[i]["level"] == null ? mSpicy.Level.ToString() : jLists[i]["level"].ToString());
                                    mSpicy.Status = int.Parse(jLists[i]["status"] == null ? mSpicy.Status.ToString() : jLists[i]["status"].ToString());
                                    // The same "id" text test and positive-id rule as
                                    // recommendations choose between update and insert.
                                    if (jLists[i].ToString().Contains("id") && uint.Parse(jLists[i]["id"].ToString()) > 0)
                                    {
                                        mSpicy.Id = uint.Parse(jLists[i]["id"].ToString());
                                        MySqlORM.DB.Update<MenuSpicyLevels>(mSpicy).ExecuteAffrows();
                                    }
                                    else
                                    {
                                        // The generated key is not kept, since nothing else in
                                        // this batch refers to it.
                                        MySqlORM.DB.Insert<MenuSpicyLevels>(mSpicy).ExecuteIdentity();
                                    }
                                }
                            }
            );
                            // Caches reload after the transaction delegate has returned.
                            InitCacheList.InitMenus();
                            InitCacheList.InitSetting();
                            InitCacheList.InitCommon();
                            // Success body is "1".
                            myResponse.WithContentType("application/json").WithCORS()
                            .WithCode(HttpStatusCode.OK).AsText("1", "text/html");
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS()
                    .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, Enum.ApiMethods.Method.PUT.ToString());
        }
    }

    /// <summary>
    /// PUT handler that inserts or updates a JSON array of MenuTaxes rows, adding language rows
    /// only for inserted taxes.
    /// </summary>
    public class BTax : BaseRoute
    {
        /// <summary>
        /// Path derived from this instance for registration.
        /// </summary>
        string route;
        public BTax() : base()
        {
            route = GetRoutePath(this);

            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream receiveStream = myRequest.InputStream)
                    {
                        using (StreamReader readStream = new StreamReader(receiveStream, myRequest.ContentEncoding))
                        {
                            string responseString = readStream.ReadToEnd();

                            // The body must be a JSON array of tax objects.
                            JArray jLists = JArray.Parse(responseString);

                            MySqlORM.DB.Transaction(() =>
                            {
                                for (int i = 0; i < jLists.Count; i++)
                                {
                                    MenuTaxes mTax = new MenuTaxes();
                                    mTax.Name = jLists[i]["name"] == null ? mTax.Name : jLists[i]["name"].ToString();
                                    // type, method, value and sort parse as uint, so a negative or
                                    // fractional number such as 7.5 throws and the batch fails
                                    // with 400; isGlobal and status parse as int.
                                    mTax.Type = uint.Parse(jLists[i]["type"] == null ? mTax.Type.ToString() : jLists[i]["type"].ToString());
                                    mTax.Method = uint.Parse(jLists[i]["method"] == null ? mTax.Method.ToString() : jLists[i]["method"].ToString());
                                    mTax.Value = uint.Parse(jLists[i]["value"] == null ? mTax.Value.ToString() : jLists[i]["value"].ToString());
                                    mTax.IsGlobal = int.Parse(jLists[i]["isGlobal"] == null ? mTax.IsGlobal.ToString() : jLists[i]["isGlobal"].ToString());
                                    mTax.Description = jLists[i]["description"] == null ? mTax.Description : jLists[i]["description"].ToString();
                                    mTax.Sort = uint.Parse(jLists[i]["sort"] == null ? mTax.Sort.ToString() : jLists[i]["sort"].ToString());
                                    mTax.Status = int.Parse(jLists[i]["status"] == null ? mTax.Status.ToString() : jLists[i]["status"].ToString());
                                    // A positive "id" selects update; otherwise the tax is
                                    // inserted.
                                    if (jLists[i].ToString().Contains("id") && uint.Parse(jLists[i]["id"].ToString()) > 0)
                                    {
                                        mTax.Id = uint.Parse(jLists[i]["id"].ToString());
                                        MySqlORM.DB.Update<MenuTaxes>(mTax).ExecuteAffrows();
                                    }
                                    else
                                    {
                                        // The generated tax id becomes the default RefId of the
                                        // language rows below.
                                        mTax.Id = (uint)MySqlORM.DB.Insert<MenuTaxes>(mTax).ExecuteIdentity();

                                        //处理多语言
                                        if (jLists[i]["language"] != null)
                                        {
                                            // Language entries are read only on the insert path,
                                            // as in recommendations.
                                            JArray jLangs = jLists[i]["language"] as JArray;
                                            for (int k = 0; k < jLangs.Count; k++)
                                            {
                                                LanguageList lan = new LanguageList();
                                                lan.RefId = uint.Parse(jLangs[k]["refId"] == null ? lan.RefId.ToString() : jLangs[k]["refId"].ToString());
                                                lan.Language = jLangs[k]["language"] == null ? lan.Language : jLangs[k]["language"].ToString();
                                                lan.Value = jLangs[k]["value"] == null ? lan.Value : jLangs[k]["value"].ToString();
                                                // A RefId of 0 points the language row at the tax
                                                // just inserted.
                                                if (lan.RefId == 0) { lan.RefId = mTax.Id; }

                                                MySqlORM.DB.Insert<LanguageList>(lan).ExecuteIdentity();
                                            }
                                        }
                                    }
                                }
                            });
                            // Caches reload after the transaction delegate has returned.
                            InitCacheList.InitMenus();
                            InitCacheList.InitSetting();
                            InitCacheList.InitCommon();
                            myResponse.WithContentType("application/json").WithCORS()
                            .WithCode(HttpStatusCode.OK).AsText("1", "text/html");
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS()
                    .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, Enum.ApiMethods.Method.PUT.ToString());
        }
    }

    /// <summary>
    /// Zones handler registered twice on the same path, for POST and for PUT, each upserting a zone
    /// and replacing its set of ZoneTables.
    /// </summary>
    public class BZone : BaseRoute
    {
        /// <summary>
        /// Path derived from this instance; both handlers below share it.
        /// </summary>
        string route;
        public BZone() : base()
        {
            route = GetRoutePath(this);

            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream receiveStream = myRequest.InputStream)
                    {
                        using (StreamReader readStream = new StreamReader(receiveStream, myRequest.ContentEncoding))
                        {
                            string responseString = readStream.ReadToEnd();

                            // The body is one Zones object whose ZoneTableLists are synced to the
                            // database.
                            Zones items = JsonConvert.DeserializeObject<Zones>(responseString);
                            List<ZoneTables> tables = new List<ZoneTables> { };
                            // Placeholder replaced inside the transaction by the saved zone, which
                            // is then serialized.
                            Zones myEntity = new Zones();
                            MySqlORM.DB.Transaction(() =>
                            {
                                // The saved zone's Id becomes the parent key for its tables.
                                myEntity = MySqlORM.DB.GetGuidRepository<Zones>().InsertOrUpdate(items);
                                // 处理 ZoneTableLists 更新
                                var oldTableIds = MySqlORM.DB.Select<ZoneTables>().Where(m => m.ZoneId == myEntity.Id).ToList(e => e.Id);
                                // The existing table ids were read before the upserts, so tables
                                // inserted now are never pruned.
                                var newTableIds = new List<uint>();
                                // ZoneTableLists must be present; an empty list removes all of the
                                // zone's tables.
                                foreach (var tbl in items.ZoneTableLists)
                                {
                                    var newTbl = tbl;
                                    // A table without a ZoneId (null or 0) is attached to this
                                    // zone.
                                    if (tbl.ZoneId == null || tbl.ZoneId == 0) newTbl.ZoneId = myEntity.Id;

                                    var tblItem = MySqlORM.DB.GetGuidRepository<ZoneTables>().InsertOrUpdate(newTbl);
                                    newTableIds.Add(tblItem.Id);
                                    tables.Add(tblItem);
                                }
                                myEntity.ZoneTableLists = tables;
                                // Stale tables are old ids not returned by this request: old {4,5}
                                // with request ids {5} plus a new table saved as 9 deletes {4}.
                                var removeTableIds = oldTableIds.Except(newTableIds).ToList();
                                MySqlORM.DB.Delete<ZoneTables>(removeTableIds).ExecuteAffrows();
                            });
                            // The POST handler rebuilds the caches before replying with the saved
                            // zone.
                            InitCacheList.InitMenus();
                            InitCacheList.InitSetting();
                            InitCacheList.InitCommon();
                            string strResult = SerializeData(myEntity);
                            myResponse.WithContentType("application/json").WithCORS()
                            .WithCode(HttpStatusCode.OK);
                            GZipResponse(strResult, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS()
                    .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, Enum.ApiMethods.Method.POST.ToString());

            // PUT handler with the same transaction steps as the POST one.
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream receiveStream = myRequest.InputStream)
                    {
                        using (StreamReader readStream = new StreamReader(receiveStream, myRequest.ContentEncoding))
                        {
                            string responseString = readStream.ReadToEnd();

                            Zones items = JsonConvert.DeserializeObject<Zones>(responseString);
                            List<ZoneTables> tables = new List<ZoneTables> { };
                            Zones myEntity = new Zones();
                            MySqlORM.DB.Transaction(() =>
                            {
                                myEntity = MySqlORM.DB.GetGuidRepository<Zones>().InsertOrUpdate(items);
                                // 处理 ZoneTableLists 更新
                                var oldTableIds = MySqlORM.DB.Select<ZoneTables>().Where(m => m.ZoneId == myEntity.Id).ToList(e => e.Id);
                                var newTableIds = new List<uint>();
                                foreach (var tbl in items.ZoneTableLists)
                                {
                                    var newTbl = tbl;
                                    if (tbl.ZoneId == null || tbl.ZoneId == 0) newTbl.ZoneId = myEntity.Id;

                                    var tblItem = MySqlORM.DB.GetGuidRepository<ZoneTables>().InsertOrUpdate(newTbl);
                                    newTableIds.Add(tblItem.Id);
                                    tables.Add(tblItem);
                                }
                                myEntity.ZoneTableLists = tables;
                                var removeTableIds = oldTableIds.Except(newTableIds).ToList();
                                MySqlORM.DB.Delete<ZoneTables>(removeTableIds).ExecuteAffrows();
                            });
                            // Unlike POST, this handler replies without calling any InitCacheList
                            // reload.
                            string strResult = SerializeData(myEntity);
                            myResponse.WithContentType("application/json").WithCORS()
                            .WithCode(HttpStatusCode.OK);
                            GZipResponse(strResult, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Failures answer 400 with the exception message, as in the POST handler.
                    myResponse.WithContentType("application/json").WithCORS()
                    .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, Enum.ApiMethods.Method.PUT.ToString());
        }
    }
}
