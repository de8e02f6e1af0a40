/*
 * Serves warehouse movement records in SettingWarehouseLists: a filtered, paged listing, a single
 * record by id, a bulk insert-or-update, and a delete. The POST route keeps MenuItems.Quantity in
 * step. A Type 1 record adds its quantity to its item, a Type 2 record subtracts it, and an edited
 * record first has its stored effect undone. The four handlers share the path from GetRoutePath
 * and differ by suffix and HTTP method; each answers 400 with the exception message on failure.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using ralnoTia.Common;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum;
using ralnoTia.Models;

namespace ralnoTia.Routes.V1.Setting
{
    public class Warehouse : BaseRoute
    {
        private string route;

        public Warehouse()
        {
            route = GetRoutePath(this);

            // Listing: {page} and {perpage} come from the path, and the filters come from the
            // query string.
            SimpleHttp.Route.Add(route + "/{page}/{perpage}/filter?{query}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Strips the leading '?' and lowercases the whole query, so keys match
                    // case-insensitively and values also reach the filters in lower case. A
                    // request with no query string makes Remove throw on the empty string and gets
                    // the 400 reply.
                    var token = myRequest.Url.Query.Remove(0, 1).ToLower();

                    NameValueCollection dict    = HttpUtility.ParseQueryString(token);
                    // Turns the parsed collection into a key-to-value dictionary for the loop
                    // below.
                    var                 payload = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);

                    // The defaults cover today from 00:00:00 to 23:59:59. They only take effect
                    // when a startDate or endDate key sets isSearch; if only one is given, the
                    // other keeps its today default.
                    var myDate    = DateTime.Now;
                    var startDate = myDate.Date;
                    var endDate   = myDate.Date.AddDays(1).AddSeconds(-1);
                    var phone     = "";
                    var itemName  = "";
                    var itemCode  = "";

                    var isSearch = false;
                    // Keys not handled by the loop become equality conditions in a FreeSql dynamic
                    // filter, all joined with And.
                    var filter   = new JObject();
                    filter.Add("Logic", "And");
                    var jarr = new JArray();

                    foreach (var param in payload)
                    {
                        if (param.Key.ToLower() == "startDate".ToLower())
                        {
                            isSearch  = true;
                            startDate = DateTime.Parse(param.Value);
                        }
                        else if (param.Key.ToLower() == "endDate".ToLower())
                        {
                            isSearch = true;
                            // A value with no time part parses to midnight and is stretched to the
                            // last second of that day, so the whole day is included. A value with
                            // a time is used as given.
                            if (DateTime.Parse(param.Value).TimeOfDay == TimeSpan.Parse("00:00:00"))
                            {
                                endDate = DateTime.Parse(param.Value).AddDays(1).AddSeconds(-1);
                            }
                            else
                            {
                                endDate = DateTime.Parse(param.Value);
                            }
                        }
                        else if (param.Key.ToLower() == "phone".ToLower())
                        {
                            phone = param.Value;
                        }
                        else if (param.Key.ToLower() == "ItemName".ToLower())
                        {
                            itemName = param.Value;
                        }
                        else if (param.Key.ToLower() == "ItemCode".ToLower())
                        {
                            itemCode = param.Value;
                        }
                        else
                        {
                            // Any other key, for example type=1, becomes
                            // {"Field":"type","Operator":"EQ","Value":"1"}, with the field name
                            // taken from the lowercased key.
                            var jObj = new JObject
                            {
                                { "Field", param.Key },
                                { "Operator", "EQ" },
                                { "Value", param.Value }
                            };
                            jarr.Add(jObj);
                        }
                    }

                    filter.Add("Filters", jarr);
                    // Round-trips the JObject through JSON to get FreeSql's DynamicFilterInfo
                    // type.
                    var filters = JsonConvert.DeserializeObject<FreeSql.Internal.Model.DynamicFilterInfo>(filter.ToString());

                    // Each Where below changes this select builder in place, so their return
                    // values are not reassigned.
                    var lists = MySqlORM.DB.Select<SettingWarehouseLists>();

                    if (isSearch)
                    {
                        // Between includes both ends, which is why the end of day is 23:59:59 and
                        // not the next midnight.
                        lists.Where(d => d.CreatedAt.Between(startDate, endDate));
                    }

                    if (filters.Filters.Count > 0)
                    {
                        lists.WhereDynamicFilter(filters);
                    }

                    if (!string.IsNullOrEmpty(itemName))
                    {
                        // Prefix match, applied only when an itemname value was sent; itemcode
                        // below works the same way.
                        lists.Where(c => c.ItemName.StartsWith(itemName));
                    }

                    if (!string.IsNullOrEmpty(itemCode))
                    {
                        lists.Where(c => c.ItemCode.StartsWith(itemCode));
                    }

                    // Count runs before Page, so count holds the total number of matches across
                    // all pages, not the size of one page.
                    lists.Count(out long count);

                    // A perpage of 0 or below turns paging off and returns every match. A
                    // non-numeric page or perpage throws and gets the 400 reply. Example: page 2
                    // with perpage 20 returns rows 21 to 40 of the newest-first order.
                    if (int.Parse(data["perpage"]) > 0)
                    {
                        lists.Page(int.Parse(data["page"]), int.Parse(data["perpage"]));
                    }

                    // Highest Id first, so the newest records lead the list.
                    lists.OrderByDescending(c => c.Id);
                    var LISTS = lists.ToList();

                    // Pairs the rows of this page with the total from the Count call.
                    var listModel = new ListPageModel();
                    listModel.List  = LISTS;
                    listModel.Count = count;
                    var s = SerializeData(listModel);

                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(s, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            // Single record by id; the id must parse as ulong, or the request fails with 400.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    var lists = MySqlORM.DB.Select<SettingWarehouseLists>();
                    var LISTS = lists.Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();
                    var s     = SerializeData(LISTS);

                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(s, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            // Bulk save: the body is a JSON array of SettingWarehouseLists records, new or edited.
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var inputStream = myRequest.InputStream)
                    {
                        using (var reader = new System.IO.StreamReader(inputStream, myRequest.ContentEncoding))
                        {
                            var json = reader.ReadToEnd();

                            //直接转数组，从0开始
                            var jLists = JsonConvert.DeserializeObject<List<SettingWarehouseLists>>(json);
                            foreach (var items in jLists)
                            {
                                // Each record has its own transaction, so a failure rolls back
                                // only that record. Records before it stay saved, and because the
                                // exception skips to the catch, the caches are not reloaded.
                                MySqlORM.DB.Transaction(() =>
                                {
                                    // Loads the stored version of the record so its stock effect
                                    // can be undone before the new values apply.
                                    var old = MySqlORM.DB.Select<SettingWarehouseLists>().Where(ul => ul.Id == items.Id).ToOne();
                                    if (old != null)
                                    {
                                        // Undoing reverses the stored direction: a stored Type 1
                                        // quantity is subtracted and a stored Type 2 quantity is
                                        // added back. Example: a stored Type 1 of 5 edited to a
                                        // Type 1 of 8 moves the item by -5 and then +8, a net +3.
                                        // Any other type changes no quantity.
                                        if (old.Type == 1) //入库
                                            MySqlORM.DB.Update<Entity.Menus.MenuItems>().Set(item => item.Quantity - old.Quantity).Where(item => item.Id == old.ItemId).ExecuteAffrows();
                                        if (old.Type == 2) //出库
                                            MySqlORM.DB.Update<Entity.Menus.MenuItems>().Set(item => item.Quantity + old.Quantity).Where(item => item.Id == old.ItemId).ExecuteAffrows();
                                    }

                                    // Writes the incoming record, inserting it when no row has its
                                    // key and updating it otherwise.
                                    var LISTS = MySqlORM.DB.GetGuidRepository<SettingWarehouseLists>().InsertOrUpdate(items);

                                    // Filtered by the incoming ItemId. If an edit moves a record
                                    // to another item, the old item gets the undo above and the
                                    // new item gets this change.
                                    if (items.Type == 1) //入库
                                        MySqlORM.DB.Update<Entity.Menus.MenuItems>().Set(item => item.Quantity + items.Quantity).Where(item => item.Id == items.ItemId).ExecuteAffrows();
                                    if (items.Type == 2) //出库
                                        MySqlORM.DB.Update<Entity.Menus.MenuItems>().Set(item => item.Quantity - items.Quantity).Where(item => item.Id == items.ItemId).ExecuteAffrows();
                                });
                            }

                            // Reloaded once, after every record has been saved.
                            InitCacheList.InitMenus();
                            InitCacheList.InitSetting();
                            InitCacheList.InitCommon();

                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(System.Net.HttpStatusCode.OK);
                            GZipResponse("1", myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());

            // Delete by id: the id from the path fills an otherwise empty entity that serves as
            // the Where condition.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var inputStream = myRequest.InputStream)
                    {
                        using (var reader = new System.IO.StreamReader(inputStream, myRequest.ContentEncoding))
                        {
                            var jLists = new SettingWarehouseLists();
                            jLists.Id = uint.Parse(data["id"]);

                            var rows = MySqlORM.DB.Delete<SettingWarehouseLists>().Where(jLists).ExecuteAffrows();
                            // The reply is the number of rows deleted, which is 0 when no record
                            // had that id.
                            var s = SerializeData(rows);

                            // Only the setting cache is reloaded in this route.
                            InitCacheList.InitSetting();

                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(System.Net.HttpStatusCode.OK);
                            GZipResponse(s, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.DELETE.ToString());
        }
    }
}
