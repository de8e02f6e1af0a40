/*
 * Serves create, read, update and delete over HTTP for tax settings, using the same handler shapes
 * as the printer routes. These are a list GET, a single-item GET, insert-or-update for both POST
 * and PUT, and a DELETE by id, each serialized and handed to GZipResponse. The delete handler
 * differs from the printer one. Tax ids are also stored on menu items as a comma-separated text
 * list, so before removing a tax row it rewrites every menu item that references it, running the
 * rewrites and the delete inside one MySqlORM.DB.Transaction call. Successful writes rebuild the
 * settings cache, and exceptions become a 400 carrying the message.
 */
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity;
using ralnoTia.Entity.Menus;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum;

namespace ralnoTia.Routes.V1.Setting
{
    public class Tax : BaseRoute
    {
        /// <summary>
        /// Route path from GetRoutePath(this); the item routes add "/{id}" to it.
        /// </summary>
        private string route;
        public Tax()
        {
            route = GetRoutePath(this);

            // Returns all tax rows as a list; an empty table serializes to an empty list with
            // status 200.
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    var result = MySqlORM.DB.Select<SettingTaxLists>().ToList();
                    var response = SerializeData(result);

                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.OK);
                    GZipResponse(response, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    // Errors answer 400 with the plain exception message as the body.
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);

                    var response = ex.Message;
                    GZipResponse(response, myRequest, myResponse);
                }
                finally
                {
                }
            }, ApiMethods.Method.GET.ToString());

            // This handler shares its "/{id}" path with PUT and DELETE below; the method string
            // passed last selects it for GET.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // ulong.Parse runs inside the query expression and throws on text like "x",
                    // which gives a 400.
                    var result = MySqlORM.DB.Select<SettingTaxLists>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();
                    var response = SerializeData(result);

                    myResponse
                        .WithCORS()
                        .WithCode(HttpStatusCode.OK);
                    GZipResponse(response, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);

                    var response = ex.Message;
                    GZipResponse(response, myRequest, myResponse);
                }
                finally
                {
                }
            }, ApiMethods.Method.GET.ToString());

            //POST INSERT
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var inputStream = myRequest.InputStream)
                    using (var streamReader = new StreamReader(inputStream, myRequest.ContentEncoding))
                    {
                        string jsonBody = streamReader.ReadToEnd();
                        var items = JsonConvert.DeserializeObject<SettingTaxLists>(jsonBody);

                        // InsertOrUpdate lets the entity's own key decide between insert and
                        // update, so POST and PUT share this code.
                        var result = MySqlORM.DB.GetGuidRepository<SettingTaxLists>().InsertOrUpdate(items);
                        var response = SerializeData(result);

                        // The cache is rebuilt only after a successful write; a write that throws
                        // skips this call.
                        InitCacheList.InitSetting();
                        myResponse.WithContentType("application/json")
                            .WithCORS()
                            .WithCode(HttpStatusCode.OK);
                        GZipResponse(response, myRequest, myResponse);
                    }

                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);

                    var response = ex.Message;
                    GZipResponse(response, myRequest, myResponse);
                }
                finally
                {
                }
            }, ApiMethods.Method.POST.ToString());

            //PUT UPDATE
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var inputStream = myRequest.InputStream)
                    using (var streamReader = new StreamReader(inputStream, myRequest.ContentEncoding))
                    {
                        string jsonBody = streamReader.ReadToEnd();
                        var items = JsonConvert.DeserializeObject<SettingTaxLists>(jsonBody);

                        // The {id} in the path is ignored; the Id in the body picks the row.
                        var result = MySqlORM.DB.GetGuidRepository<SettingTaxLists>().InsertOrUpdate(items);
                        var response = SerializeData(result);

                        InitCacheList.InitSetting();
                        myResponse.WithContentType("application/json")
                            .WithCORS()
                            .WithCode(HttpStatusCode.OK);
                        GZipResponse(response, myRequest, myResponse);
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);

                    var response = ex.Message;
                    GZipResponse(response, myRequest, myResponse);
                }
                finally
                {
                }

            }, ApiMethods.Method.PUT.ToString());

            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var inputStream = myRequest.InputStream)
                    using (var streamReader = new StreamReader(inputStream, myRequest.ContentEncoding))
                    {
                        // Only Id is filled; it serves both as the tax id to strip from menus and
                        // as the key for the final delete.
                        var items = new SettingTaxLists { Id = uint.Parse(data["id"]) };

                        int result = 0;
                        // All menu items are loaded before the transaction starts, so the rewrites
                        // below work from this snapshot.
                        var menus = MySqlORM.DB.Select<MenuItems>().ToList();

                        // The rewrites and the delete run in one transaction delegate; result is
                        // assigned inside it through the captured local.
                        MySqlORM.DB.Transaction(() =>
                        {
                            foreach (var menu in menus)
                            {
                                // Items with no taxes are skipped rather than split, since
                                // splitting an empty string gives one empty entry that uint.Parse
                                // would reject.
                                if (string.IsNullOrEmpty(menu.Tax))
                                {
                                    continue;
                                }
                                // An empty or non-numeric entry, as in "3,,5", makes uint.Parse
                                // throw; that stops the loop before the delete below is reached
                                // and ends in a 400.
                                List<uint> tempTax = menu.Tax.Split(',').Select(uint.Parse).ToList();
                                if (tempTax.Contains(items.Id))
                                {
                                    // Remove drops only the first match: deleting 5 turns "3,5,7"
                                    // into "3,7", but "5,5" becomes "5".
                                    tempTax.Remove(items.Id);
                                    var tax = string.Join<uint>(",", tempTax);
                                    // Only items that actually held the id are updated, with the
                                    // rejoined list; removing the sole id writes an empty string.
                                    MySqlORM.DB.Update<MenuItems>(menu.Id)
                                    .Set(a => a.Tax, tax)
                                    .ExecuteAffrows();
                                }
                            }
                            // The tax row is deleted last, after every reference has been
                            // stripped; result is the affected-row count, which is 0 if no tax had
                            // that id.
                            result = MySqlORM.DB.Delete<SettingTaxLists>().Where(items).ExecuteAffrows();
                        });
                        
                        var response = SerializeData(result);

                        // The cache is rebuilt after the transaction returns, so it sees both the
                        // menu rewrites and the delete.
                        InitCacheList.InitSetting();
                        myResponse.WithContentType("application/json")
                            .WithCORS()
                            .WithCode(HttpStatusCode.OK);
                        GZipResponse(response, myRequest, myResponse);
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);

                    var response = ex.Message;
                    GZipResponse(response, myRequest, myResponse);
                }
                finally
                {

                }
            }, ApiMethods.Method.DELETE.ToString());
        }
    }
}
