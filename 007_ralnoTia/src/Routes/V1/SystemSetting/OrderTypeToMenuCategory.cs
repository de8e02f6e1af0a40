/*
 * Manages the links between order types and menu categories through five handlers. A list GET
 * returns all links, and a GET by id returns every link of one order type. A POST replaces an
 * order type's whole link set, a PUT upserts a single link, and a DELETE removes a link by its id.
 * The POST reads the existing link ids for the posted OrderTypeId, upserts every posted link, then
 * deletes the old ids that were not among the saved ones. Each write calls
 * InitCacheList.InitSetting after the database work, and any exception becomes a 400 response
 * carrying its message.
 */
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Enum;
using ralnoTia.Models;
using Method = ralnoTia.Enum.ApiMethods.Method;

namespace ralnoTia.Routes.V1.SystemSetting
{
    public class OrderTypeToMenuCategory : BaseRoute
    {
        private string route;
        public OrderTypeToMenuCategory()
        {
            // Base path shared by all five handlers; "/{id}" is appended for the per-id ones.
            route = GetRoutePath(this);
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    List<SystemOrderTypeToMenuCategory> links = MySqlORM.DB.Select<SystemOrderTypeToMenuCategory>().ToList();
                    string Result = SerializeData(links);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(Result, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, Method.GET.ToString());
            // Here {id} is an order type id, not a link id, unlike in the PUT and DELETE handlers
            // on the same path pattern.
            Route.Add(route + @"/{id}", (myRequest, myResponse, data) =>
            {
                try
                {

                    // A non-numeric id makes int.Parse throw and yields 400; an order type with no
                    // links yields an empty list, not an error.
                    List<SystemOrderTypeToMenuCategory> orderTypeLinks = MySqlORM.DB.Select<SystemOrderTypeToMenuCategory>()
                        .Where(ul => ul.OrderTypeId == int.Parse(data["id"])).ToList();

                    string Result = SerializeData(orderTypeLinks);
                    myResponse.WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(Result, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, Method.GET.ToString());
            //新增&&更新
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream requestBody = myRequest.InputStream)
                    {
                        using (StreamReader readStream = new StreamReader(requestBody, myRequest.ContentEncoding))
                        {

                            var tt = readStream.ReadToEnd();

                            // The body carries one OrderTypeId plus a Category collection of link
                            // entities, which together stand for the full wanted link set of that
                            // order type.
                            OrderTypeToMenuCategoryModel items = JsonConvert.DeserializeObject<OrderTypeToMenuCategoryModel>(tt);

                            // Captures only the Ids of links stored before any change, so the
                            // comparison below is made against the old state.
                            var Exist = MySqlORM.DB.Select<SystemOrderTypeToMenuCategory>().Where(m => m.OrderTypeId == items.OrderTypeId).ToList(e => e.Id);
                            List<SystemOrderTypeToMenuCategory> savedLinks = new List<SystemOrderTypeToMenuCategory>();
                            List<uint> itemlist = new List<uint>();
                            // Each link is saved on its own; if one throws, the links before it
                            // stay saved, no deletion runs, and the caller gets 400.
                            foreach (var item in items.Category)
                            {
                                var saved = MySqlORM.DB.GetGuidRepository<SystemOrderTypeToMenuCategory>().InsertOrUpdate(item);
                                savedLinks.Add(saved);
                                // saved.Id is the key after the upsert, so newly inserted links
                                // add their new Ids and are never treated as stale.
                                itemlist.Add(saved.Id);
                            }
                            // Stale ids are old ones absent from the saved set: with old Ids {1,
                            // 2, 3} and saved Ids {2, 3, 7}, Exist2 is {1}, so link 1 is removed.
                            // An empty Category makes every old link stale.
                            var Exist2 = Exist.Except(itemlist).ToList();
                            // This must follow the loop because the stale set depends on the Ids
                            // the upserts return.
                            MySqlORM.DB.Delete<SystemOrderTypeToMenuCategory>(Exist2).ExecuteAffrows();

                            // The response lists only the saved links, not the ones just deleted.
                            string Result = SerializeData(savedLinks);
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(Result, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, Method.POST.ToString());
            //新增&&更新
            Route.Add(route + @"/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream requestBody = myRequest.InputStream)
                    {
                        using (StreamReader readStream = new StreamReader(requestBody, myRequest.ContentEncoding))
                        {
                            var tt = readStream.ReadToEnd();
                            // Upserts the single link from the body; unlike the POST, it removes
                            // no other links of the order type, and the path's {id} is not read.
                            SystemOrderTypeToMenuCategory request = JsonConvert.DeserializeObject<SystemOrderTypeToMenuCategory>(tt);
                            var saved = MySqlORM.DB.GetGuidRepository<SystemOrderTypeToMenuCategory>().InsertOrUpdate(request);
                            string Result = SerializeData(saved);
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(Result, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, Method.PUT.ToString());
            Route.Add(route + @"/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream requestBody = myRequest.InputStream)
                    {
                        using (StreamReader readStream = new StreamReader(requestBody, myRequest.ContentEncoding))
                        {
                            SystemOrderTypeToMenuCategory cat = new SystemOrderTypeToMenuCategory();
                            // Here {id} is the link's own Id, parsed as uint; a non-numeric or
                            // out-of-range value yields 400.
                            cat.Id = uint.Parse(data["id"]);
                            int deletedCount = MySqlORM.DB.Delete<SystemOrderTypeToMenuCategory>().Where(cat).ExecuteAffrows();
                            // deletedCount is 0 when no link had that Id, and the cache refresh
                            // still runs.
                            string Result = SerializeData(deletedCount);
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(Result, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, Method.DELETE.ToString());
        }
    }
}
