/*
 * Installs a before-request hook that serves static files and the /dual page, answers CORS
 * preflight and lets listed paths through. Any other request must carry a bearer token that
 * matches a stored personal access token. Derived route classes use the protected helpers to gzip
 * replies, push order notifications over a socket and assemble menu trees. The menu builders come
 * in two parallel families: one reads GlobalCache.MenuListCache and one queries MySqlORM.DB. Both
 * take language rows from GlobalCache.CommonCache. Several cache-based builders write Language,
 * HappyHour or child lists onto the cached objects themselves rather than only onto copies.
 */
using SimpleHttp;
using SocketLibrary;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Menus;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.User;
using ralnoTia.Enum;
using ralnoTia.Models;
using ralnoTia.Service;
using Retail.Entity;
using Newtonsoft.Json;

namespace ralnoTia.Routes.V1
{
    /// <summary>
    /// Has no fields of its own. The state it works with is Route.Before, GlobalCache, the app
    /// settings and MySqlORM.DB. The protected helpers are reachable only from derived classes.
    /// </summary>
    public class BaseRoute
    {
        /// <summary>
        /// Assigns Route.Before instead of adding to it, so each construction replaces the hook
        /// with a fresh copy of the same lambda. The hook's return value decides routing: true
        /// means the response was written here and the handler is skipped, and false lets the
        /// request go on to the API handlers. The checks run in a fixed order: static files,
        /// OPTIONS, /dual, the open GET and PUT prefixes, the exact open paths, then the token. A
        /// path matched early never reaches the token check.
        /// </summary>
        public BaseRoute()
        {
            //GET文件
            //设置请求钩子，每次请求前触发，返回true则不再执行接口
            Route.Before = (HttpListenerRequest myRequest, HttpListenerResponse myResponse) =>
            {
                //返回图片从static文件夹
                if (myRequest.HttpMethod == ApiMethods.Method.GET.ToString())
                {
                    // Any exception while resolving or sending a static file is swallowed. A GET
                    // that is not a file then falls through to the API checks below instead of
                    // failing.
                    try
                    {
                        // FilesResponse.SendResponse maps the request to a file path, and a null
                        // or empty result is treated as no static file.
                        string filepath = FilesResponse.SendResponse(myRequest);
                        if (!string.IsNullOrEmpty(filepath))
                        {
                            // Headers have to be on the HttpListenerResponse before AsFile writes
                            // the body, which is why CORS comes first here and in every other
                            // branch.
                            myResponse.WithCORS();
                            myResponse.AsFile(myRequest, filepath);
                            return true;
                        }
                    }
                    catch { }
                }
                //返回图片从static文件夹

                //OPTIONS
                if (myRequest.HttpMethod == ApiMethods.Method.OPTIONS.ToString())
                {
                    // Preflight requests get CORS headers and an empty body and never reach the
                    // token check. A browser can therefore probe any path without an Authorization
                    // header.
                    myResponse.WithCORS();
                    myResponse.AsText("", "text/html");
                    return true;
                }
                //OPTIONS

                //匹配get,post api
                string route = myRequest.RawUrl.ToLower();

                //返回DualSreen页面
                List<String> DualScreenRotes = new List<String>();
                // route is the lowercased RawUrl including any query string, so this list and the
                // exact-match list further down only match bare paths. For example, /dual matches
                // but /dual?x=1 does not.
                string[] dualsreen_routes = new string[] { "/dual" };
                DualScreenRotes.AddRange(dualsreen_routes);
                // The page is tried for any HTTP method. If SendPages finds nothing or throws, the
                // request continues, and since /dual is in no open list it then needs a token.
                if (DualScreenRotes.Contains(route))
                {
                    try
                    {
                        string filepath = FilesResponse.SendPages(myRequest);
                        if (!string.IsNullOrEmpty(filepath))
                        {
                            myResponse.WithCORS();
                            myResponse.AsFile(myRequest, filepath);
                            return true;
                        }
                    }
                    catch { }
                }
                //返回DualSreen页面

                List<String> getkeys = new List<string>();
                // Prefixes for GET endpoints that skip token validation. Each entry is lowercased
                // before comparing, so the mixed-case OrderQueues entry still matches. The user
                // filter entry ends in '?', so /v1/user/user/filter?name=a passes while
                // /v1/user/user/filter without a query does not.
                string[] getlists = new string[] { "/v1/user/user/filter?", "/v1/orders/orderlocker/", "/v1/orders/OrderQueues", "/v1/cache/", "/v1/setting/", "/v1/systemsetting/", "/v1/common/", "/v1/menus/", "/v1/promotions/", "/v1/common/batchnotification/" };
                getkeys.AddRange(getlists);
                // StartsWith opens every path below an entry too, such as /v1/setting/anything.
                // The method test leaves other methods on those paths to the checks that follow.
                if (getkeys.Any(r => route.StartsWith(r.ToLower())) && myRequest.HttpMethod == ApiMethods.Method.GET.ToString())
                {
                    // false hands the request to its route handler without any token check.
                    return false;
                }

                List<String> putkeys = new List<string>();
                // Prefixes for PUT endpoints that skip the token check. Other methods on these
                // paths are judged by the remaining lists.
                string[] putlists = new string[] { "/v1/orders/orderkdsdisplay", "/v1/orders/orderkdsitemdisplay", "/v1/orders/orderkdsitemadditionaldisplay", "/v1/orders/ordersync", "/v1/common/batchnotification" };
                putkeys.AddRange(putlists);
                // Same prefix rule as the GET list, so /v1/orders/ordersync/5 is open for PUT.
                if (putkeys.Any(r => route.StartsWith(r.ToLower())) && myRequest.HttpMethod == ApiMethods.Method.PUT.ToString())
                {
                    return false;
                }

                //特殊路由过滤
                List<String> keys = new List<string>();
                // Exact paths open for every HTTP method. Because route keeps its query string,
                // /v1/user/login matches but /v1/user/login?x=1 falls through to the token check.
                // The entry "/" opens only the root itself.
                string[] lists = new string[] { "/", "/v1/user/login", "/v1/user/driver", "/v1/common/clockinout", "/v1/common/iconlist", "/v1/orders/orderqueues", "/v1/common/batchnotification" };
                keys.AddRange(lists);
                if (keys.Contains(route.ToLower()))
                {
                    return false;
                }
                //特殊路由过滤

                //api验证
                try
                {
                    // The header value keeps its scheme. It is passed whole to JWT_Token.GetToken
                    // and stripped of "Bearer " only for the database comparison.
                    string bearer_token = myRequest.Headers.Get("Authorization");
                    // A missing or empty Authorization header gets a 400 with the text "No Token",
                    // and the handler is skipped.
                    if (string.IsNullOrEmpty(bearer_token))
                    {
                        myResponse.WithContentType("application/json");
                        myResponse.WithCORS();
                        myResponse.WithCode(HttpStatusCode.BadRequest);
                        myResponse.AsText("No Token", "text/html");
                        return true;
                    }


                    // GetToken yields the user id as a string. ulong.Parse below throws on
                    // anything non-numeric, and that exception, like any from GetToken or the
                    // query, goes to the catch and becomes a gzipped 400.
                    string userid = JWT_Token.GetToken(bearer_token);
                    // The request passes only if a PersonalAccessToken row exists for this user id
                    // whose Token equals the header with "Bearer " removed and trimmed. A
                    // well-formed token with no stored row is refused. Replace is case-sensitive,
                    // so a header starting with lowercase "bearer " keeps its prefix and cannot
                    // match.
                    if (MySqlORM.DB.Queryable<PersonalAccessToken>().Where(tk => tk.TokenableId == ulong.Parse(userid) && tk.Token == bearer_token.Replace("Bearer ", "").Trim()).Any())
                    {
                        return false;
                    }
                    else
                    {
                        // A token that decodes but has no matching stored row is answered with a
                        // 400 and "User Not Found".
                        myResponse.WithContentType("application/json");
                        myResponse.WithCORS();
                        myResponse.WithCode(HttpStatusCode.BadRequest);
                        myResponse.AsText("User Not Found", "text/html");
                        return true;
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    // The message goes through GZipResponse, so unlike the two text replies above,
                    // this body is gzip-compressed, carries Content-Encoding gzip and is logged
                    // when the logs setting is on.
                    GZipResponse(e.Message, myRequest, myResponse);
                    return true;
                }
                //api验证
            };
        }

        /// <summary>
        /// Fire-and-forget: the caller returns at once and never learns whether the message
        /// arrived. Each call opens its own socket to server_address:socket_port from app settings,
        /// sends one JSON SocketMessage whose Data is a WebSocketOrder built from the arguments,
        /// then closes it. With every default taken, the message carries order 0, no table,
        /// operator 0 and code 1.
        /// </summary>
        protected void NotifyClient(ulong OrderId = 0, uint? TableId = null, uint operatorID = 0, int code = 1)
        {
            Task.Run(() =>
            {
                string ip = ConfigurationManager.AppSettings["server_address"];
                int port = int.Parse(ConfigurationManager.AppSettings["socket_port"]);
                SocketMessage socketMessage = new SocketMessage();
                WebSocketOrder order = new WebSocketOrder();
                order.OrderId = OrderId;
                order.TableId = TableId;
                order.OperatorId = operatorID;
                socketMessage.Code = code;
                socketMessage.Message = "Ok";
                socketMessage.Data = order;
                
                // Serialized through SerializeData, which uses Newtonsoft's default settings.
                string json = SerializeData(socketMessage);
                try
                {
                    // using disposes the socket right after the single Send, so no connection is
                    // shared between notifications.
                    using (ConnectedSocket sock = new ConnectedSocket(ip, port))
                    {
                        sock.Send(json);
                    }
                }
                catch (Exception ex)
                {
                    // Connection or send failures are only written to the console; nothing is
                    // retried or reported to the caller.
                    Console.WriteLine(ex.Message);
                }
            });
        }
     
        /// <summary>
        /// Builds a slash-separated lowercase path from the runtime type of obj, which must not be
        /// null. Example: ralnoTia.Routes.V1.Orders.OrderQueues becomes
        /// ralnoTia/Routes/V1/Orders/OrderQueues, then /V1/Orders/OrderQueues, then
        /// /v1/orders/orderqueues. The removal runs before ToLower and is case-sensitive, so a type
        /// outside that exact namespace keeps its whole name. A nested type keeps the '+' from its
        /// full name.
        /// </summary>
        public string GetRoutePath(object obj)
        {
            return obj.GetType().FullName.Replace(".", "/").Replace("ralnoTia/Routes", "").ToLower();
        }
        protected System.Collections.Specialized.NameValueCollection GetQueryString(HttpListenerRequest myRequest)
        {
            // Url.Query includes the leading '?', which ParseQueryString skips. Values come back
            // URL-decoded, a missing key reads as null, and a repeated key is joined with commas
            // by the collection's indexer.
            return System.Web.HttpUtility.ParseQueryString(myRequest.Url.Query);
        }
        /// <summary>
        /// Writes json as a gzip-compressed byte body with Content-Encoding set to gzip, so clients
        /// that honour the header see the original text. Status and other headers must be set
        /// before calling, because the body is written here. Logging runs on a separate task and
        /// does not hold up the reply.
        /// </summary>
        protected void GZipResponse(string json, HttpListenerRequest myRequest, HttpListenerResponse myResponse)
        {
            Task.Run(() =>
            {
                // The setting is read with bool.Parse, so it must be "true" or "false" in any
                // case. The log line is the raw URL and the payload joined by '|'.
                bool logging = bool.Parse(ConfigurationManager.AppSettings["logs"].ToString());
                if (logging)
                {
                    LogRecorder.WriteLog(myRequest.RawUrl+"|"+json);
                }
            });
            
            byte[] data = System.Text.Encoding.UTF8.GetBytes(json);
            using (MemoryStream ms = new MemoryStream())
            {
                // leaveOpen true keeps ms usable after the GZipStream is disposed. Disposing it is
                // what writes the final block and trailer, so ToArray has to come after this inner
                // using ends or the output would be cut short.
                using (GZipStream gzip = new GZipStream(ms, CompressionMode.Compress, true))
                {
                    gzip.Write(data, 0, data.Length);
                }
                data = ms.ToArray();
            }

            // This header must go with the compressed bytes, since the body is not readable text
            // until it is decompressed.
            myResponse.WithHeader("Content-Encoding", "gzip");
            myResponse.AsBytes(myRequest, data, "octet/stream");
        }

        /// <summary>
        /// Newtonsoft.Json with default settings: null properties are written and no indentation is
        /// added.
        /// </summary>
        protected string SerializeData(object Value)
        {
            return JsonConvert.SerializeObject(Value);
        }

        /// <summary>
        /// Builds the category tree of one menu group from GlobalCache.MenuListCache. Each enabled
        /// category is copied and given its language rows, its course, its items through GetItems
        /// over the category-to-item links, and its category-level modifiers through GetModifies.
        /// The list itself is new, but the modifier objects under it are the cached ones, as
        /// GetModifies returns them.
        /// </summary>
        protected List<MenuCategories> GetCategory(uint groupId)
        {
            List<MenuCategories> CategoryLists = new List<MenuCategories>();

            MenuCategories _category;
            List<MenuCategoriesToItems> CTIs;
            List<MenuCategoryToModifies> CTMs;

            List<MenuItems> MyItem;
            List<ModifyItems> ModifyItem;

            // FindAll returns a new list, and an empty one yields an empty result.
            List<MenuCategories> Categories = GlobalCache.MenuListCache.MenuCategories.FindAll(c => c.GroupId == groupId);
            foreach (MenuCategories category in Categories)
            {
                // Status 0 marks a category to leave out; any other value is included.
                if (category == null || category.Status == 0) continue;
                // Language is written onto the cached category before MapperCopy runs, so the
                // cache holds the latest rows and the copy can start with them.
                category.Language = GlobalCache.CommonCache.LanguageList.Where(c => c.RefId == category.Id).Where(c => c.FormSlug == (int)FormSlug.Types.Category).ToList();

                _category = HelperFunctions.MapperCopy(category);
                CTIs = GlobalCache.MenuListCache.MenuCategoriesToItems.FindAll(cti => cti.CategoryId == _category.Id);
                // Find returns the first course row for the category or null, so a category with
                // several course rows shows only one.
                _category.MenuCourses = GlobalCache.MenuListCache.MenuCourse.Find(m => m.CategoryId == category.Id);
                
                CTMs = GlobalCache.MenuListCache.MenuCategoryToModifies.FindAll(ctm => ctm.CategoryId == _category.Id);
                // Items and Modifies are assigned only when something resolved. Otherwise the copy
                // keeps whatever MapperCopy carried over from the cached category.
                if (CTIs.Any())
                {
                    MyItem = GetItems(CTIs);
                    if (MyItem.Any())
                    {
                        _category.Items = MyItem;
                    }
                }
                if (CTMs.Any())
                {
                    ModifyItem = GetModifies(CTMs);
                    if (ModifyItem.Any())
                    {
                        _category.Modifies = ModifyItem;
                    }
                }
                // Categories with no items and no modifiers are still returned.
                CategoryLists.Add(_category);
            }

            return CategoryLists;
        }

        /// <summary>
        /// Resolves category-to-modifier links to the cached ModifyItems objects themselves, not
        /// copies, so a later change to an entry also changes the cache. Links whose ModifyId is
        /// not cached are skipped, and duplicate links yield the same object twice. Language is
        /// loaded only while it is still null, then reused, so rows added afterwards are not read
        /// again here.
        /// </summary>
        private List<ModifyItems> GetModifies(List<MenuCategoryToModifies> mctm)
        {
            List<ModifyItems> ModifyLists = new List<ModifyItems>();
            foreach (MenuCategoryToModifies m in mctm)
            {
                ModifyItems modify = GlobalCache.MenuListCache.ModifyItems.Find(mi => mi.Id == m.ModifyId);
                if (modify != null)
                {
                    
                    if (modify.Language == null)
                    {
                        modify.Language = GlobalCache.CommonCache.LanguageList.Where(l => l.RefId == modify.Id).Where(l => l.FormSlug == (int)FormSlug.Types.Modify).ToList();
                    }
                    ModifyLists.Add(modify);
                }
            }

            return ModifyLists;
        }
        /// <summary>
        /// Returns the group's categories with their language rows and category-level modifiers but
        /// no items. Unlike GetCategory, it works on the cached category objects directly and keeps
        /// categories with Status 0. The Modifies, Items and Language assignments below therefore
        /// change the shared cache entries.
        /// </summary>
        protected List<MenuCategories> GetCategoryOnly(uint groupId)
        {
            List<MenuCategories> CategoryLists = new List<MenuCategories>();
            List<MenuCategories> Categories = GlobalCache.MenuListCache.MenuCategories.FindAll(c => c.GroupId == groupId);
            List<MenuCategoryToModifies> CTMs;
            List<ModifyItems> ModifyItem;
            foreach (MenuCategories category in Categories)
            {

                CTMs = GlobalCache.MenuListCache.MenuCategoryToModifies.FindAll(ctm => ctm.CategoryId == category.Id);
                if (CTMs.Any())
                {
                    ModifyItem = GetModifies(CTMs);
                    if (ModifyItem.Any())
                    {
                        category.Modifies = ModifyItem;
                    }
                }
                // Items is cleared on the cached object itself, so later code that reads Items
                // from this cached category sees null.
                category.Items = null;
                category.Language = GlobalCache.CommonCache.LanguageList.Where(c => c.RefId == category.Id).Where(c => c.FormSlug == (int)FormSlug.Types.Category).ToList();
                CategoryLists.Add(category);
            }

            return CategoryLists;
        }
        /// <summary>
        /// Builds one fully populated item from the cache, using only the Id of the argument, and
        /// returns null if that Id is not cached. Unlike the list overloads, it sets no category
        /// links (ITC) and writes Language only onto the copy.
        /// </summary>
        protected MenuItems GetItems(MenuItems items)
        {
            MenuItems _Item = GlobalCache.MenuListCache.MenuItems.Find(i => i.Id == items.Id);
            if (_Item == null) return null;
            // GetHappHour writes HappyHour onto the cached item and returns it, so the copy taken
            // next includes the current happy-hour links.
            _Item = GetHappHour(_Item);
            MenuItems MyItem = HelperFunctions.MapperCopy(_Item);

            // Each child list is attached only when non-empty; otherwise the property keeps what
            // the copy already held.
            List<MenuItemToPrinters> printers = GetItemPrinter(MyItem);
            if (printers.Any())
            {
                MyItem.ITP = printers;
            }

            List<ModifyItems> modifies = GetItemModifies(MyItem);
            if (modifies.Any())
            {
                MyItem.Modifies = modifies;
            }

            List<MenuSections> sections = GetItemSections(MyItem);
            if (sections.Any())
            {
                MyItem.Sections = sections;
            }
            
            List<MenuItemVariants> variants = GetItemVariants(MyItem);
            if (variants.Any())
            {
                MyItem.VariantLists = variants;
            }
            MyItem.Language = GlobalCache.CommonCache.LanguageList.Where(c => c.RefId == MyItem.Id).Where(c => c.FormSlug == (int)FormSlug.Types.Item).ToList();
            return MyItem;
        }

        /// <summary>
        /// Rebuilds each given item from the cache by Id, skipping Ids that are not cached. It adds
        /// category links, printers, modifiers, sections and variants. The input objects contribute
        /// only their Id. Language is written onto the cached item before copying and again onto
        /// the copy.
        /// </summary>
        protected List<MenuItems> GetItems(List<MenuItems> items)
        {
            List<MenuItems> MenuItems = new List<MenuItems>();
            foreach (MenuItems _item in items)
            {
                MenuItems _Item = GlobalCache.MenuListCache.MenuItems.Find(i => i.Id == _item.Id);
                if (_Item == null) continue;
                _Item = GetHappHour(_Item);
                _Item.Language = GlobalCache.CommonCache.LanguageList.Where(c => c.RefId == _Item.Id).Where(c => c.FormSlug == (int)FormSlug.Types.Item).ToList();
                MenuItems MyItem = HelperFunctions.MapperCopy(_Item);
                // Category links are matched by item Id, so an item placed in three categories
                // gets three links in ITC.
                List<MenuCategoriesToItems> cti = GetItemCategory(MyItem);
                if (cti.Any())
                {
                    MyItem.ITC = cti;
                }
                List<MenuItemToPrinters> printers = GetItemPrinter(MyItem);
                if (printers.Any())
                {
                    MyItem.ITP = printers;
                }

                List<ModifyItems> modifies = GetItemModifies(MyItem);
                if (modifies.Any())
                {
                    MyItem.Modifies = modifies;
                }

                List<MenuSections> sections = GetItemSections(MyItem);
                if (sections.Any())
                {
                    MyItem.Sections = sections;
                }

                List<MenuItemVariants> variants = GetItemVariants(MyItem);
                if (variants.Any())
                {
                    MyItem.VariantLists = variants;
                }
                MyItem.Language = GlobalCache.CommonCache.LanguageList.Where(c => c.RefId == MyItem.Id).Where(c => c.FormSlug == (int)FormSlug.Types.Item).ToList();
                MenuItems.Add(MyItem);
            }
            return MenuItems;
        }

        /// <summary>
        /// Builds items for category-to-item links in link order. Links to items that are not
        /// cached are skipped, an item linked twice appears twice, and no ITC is attached.
        /// </summary>
        protected List<MenuItems> GetItems(List<MenuCategoriesToItems> ctis)
        {
            List<MenuItems> MenuItems = new List<MenuItems>();
            foreach (MenuCategoriesToItems cti in ctis)
            {
                MenuItems Item = GlobalCache.MenuListCache.MenuItems.Find(i => i.Id == cti.ItemId);
                if (Item == null) continue;
                Item = GetHappHour(Item);
                Item.Language = GlobalCache.CommonCache.LanguageList.Where(c => c.RefId == Item.Id).Where(c => c.FormSlug == (int)FormSlug.Types.Item).ToList();
                MenuItems MyItem = HelperFunctions.MapperCopy(Item);
                List<MenuItemToPrinters> printers = GetItemPrinter(MyItem);
                if (printers.Any())
                {
                    MyItem.ITP = printers;
                }
                List<ModifyItems> modifies = GetItemModifies(MyItem);
                if (modifies.Any())
                {
                    MyItem.Modifies = modifies;
                }
                List<MenuSections> sections = GetItemSections(MyItem);
                if (sections.Any())
                {
                    MyItem.Sections = sections;
                }

                List<MenuItemVariants> variants = GetItemVariants(MyItem);
                if (variants.Any())
                {
                    MyItem.VariantLists = variants;
                }
                MyItem.Language = GlobalCache.CommonCache.LanguageList.Where(c => c.RefId == MyItem.Id).Where(c => c.FormSlug == (int)FormSlug.Types.Item).ToList();
                MenuItems.Add(MyItem);
            }

            return MenuItems;
        }

        /// <summary>
        /// Returns the cached variant objects for the item, not copies, after writing their
        /// Language. An item without variants gives an empty list.
        /// </summary>
        protected List<MenuItemVariants> GetItemVariants(MenuItems Item)
        {
            List<MenuItemVariants> variantList = GlobalCache.MenuListCache.MenuItemVariants.FindAll(v => v.ItemId == Item.Id);
            var v_item = new List<MenuItemVariants>();
            foreach (MenuItemVariants item in variantList)
            {
                item.Language = GlobalCache.CommonCache.LanguageList.Where(c => c.RefId == item.Id).Where(c => c.FormSlug == (int)FormSlug.Types.Variants).ToList();
                v_item.Add(item);
            }

            return v_item;
        }

        /// <summary>
        /// Returns a fresh list from FindAll whose elements are the cached link rows; it is empty,
        /// never null, when nothing matches.
        /// </summary>
        protected List<MenuCategoriesToItems> GetItemCategory(MenuItems Item)
        {
            List<MenuCategoriesToItems> CTIs = GlobalCache.MenuListCache.MenuCategoriesToItems.FindAll(c => c.ItemId == Item.Id);
            return CTIs;
        }

        /// <summary>
        /// Same shape as GetItemCategory: a new list of cached printer link rows, empty when the
        /// item has none.
        /// </summary>
        protected List<MenuItemToPrinters> GetItemPrinter(MenuItems Item)
        {
            List<MenuItemToPrinters> PrinterLists = GlobalCache.MenuListCache.MenuItemToPrinters.FindAll(p => p.ItemId == Item.Id);

            return PrinterLists;
        }

        /// <summary>
        /// Resolves the item's modifier links to copies of the cached modifiers. Selected and MSort
        /// come from the link row, so one modifier can be preselected or ordered differently per
        /// item. Setting them on the copy keeps those per-item values off the shared cache entry.
        /// For printers, ModifyItemToPrinters stores the modifier id in its ItemId column, and each
        /// PrinterId is looked up in the settings cache, with unknown ones skipped.
        /// </summary>
        protected List<ModifyItems> GetItemModifies(MenuItems Item)
        {
            List<MenuItemToModifies> IToM = GlobalCache.MenuListCache.MenuItemToModifies.FindAll(m => m.ItemId == Item.Id);
            List<ModifyItems> MyModifies = new List<ModifyItems>();
            foreach (MenuItemToModifies itm in IToM)
            {
                ModifyItems modify = GlobalCache.MenuListCache.ModifyItems.Find(m => m.Id == itm.ModifyId);
                if (modify == null) continue;
                modify.Language = GlobalCache.CommonCache.LanguageList.Where(c => c.RefId == modify.Id).Where(c => c.FormSlug == (int)FormSlug.Types.Modify).ToList();
                ModifyItems MyModify = new ModifyItems();
                MyModify = HelperFunctions.MapperCopy(modify);
                MyModify.Selected = itm.Selected;
                MyModify.MSort = itm.Sort;
                List<ModifyItemToPrinters> modprinter = GlobalCache.MenuListCache.ModifyItemToPrinters.FindAll(p => p.ItemId == MyModify.Id);
                if (modprinter.Any())
                {
                    List<SettingPrinterLists> printerList = new List<SettingPrinterLists>();
                    foreach (ModifyItemToPrinters printer in modprinter)
                    {
                        SettingPrinterLists sp = GlobalCache.SettingListCache.SettingPrinterLists.Find(p => p.Id == printer.PrinterId);
                        if (sp == null) continue;
                        printerList.Add(sp);
                    }
                    // Printers is set whenever link rows exist, even if none of their printers
                    // resolved, in which case it is an empty list.
                    MyModify.Printers = printerList;
                }
                MyModifies.Add(MyModify);
            }
            return MyModifies;
        }

        /// <summary>
        /// Same resolution as GetItemModifies, but starting from modifier objects instead of item
        /// links, so Selected and MSort are not set. Entries whose Id is not cached are dropped.
        /// </summary>
        protected List<ModifyItems> GetModifyItems(List<ModifyItems> modifies)
        {
            List<ModifyItems> MyModifies = new List<ModifyItems>();
            foreach (ModifyItems itm in modifies)
            {
                ModifyItems modify = GlobalCache.MenuListCache.ModifyItems.Find(m => m.Id == itm.Id);
                if (modify == null) continue;
                modify.Language = GlobalCache.CommonCache.LanguageList.Where(c => c.RefId == modify.Id).Where(c => c.FormSlug == (int)FormSlug.Types.Modify).ToList();
                ModifyItems MyModify = new ModifyItems();
                MyModify = HelperFunctions.MapperCopy(modify);
                List<ModifyItemToPrinters> modprinter = GlobalCache.MenuListCache.ModifyItemToPrinters.FindAll(p => p.ItemId == MyModify.Id);
                if (modprinter.Any())
                {
                    List<SettingPrinterLists> printerList = new List<SettingPrinterLists>();
                    foreach (ModifyItemToPrinters printer in modprinter)
                    {
                        SettingPrinterLists sp = GlobalCache.SettingListCache.SettingPrinterLists.Find(p => p.Id == printer.PrinterId);
                        if (sp == null) continue;
                        printerList.Add(sp);
                    }
                    MyModify.Printers = printerList;
                }
                MyModifies.Add(MyModify);
            }

            return MyModifies;
        }

        /// <summary>
        /// Gives each modifier category its language rows and the cached modifiers whose CategoryId
        /// matches, resolved through GetModifyItems. The input category objects themselves are
        /// changed and placed in the new list; null entries are skipped.
        /// </summary>
        protected List<ModifyCategories> GetModifyItems(List<ModifyCategories> categories)
        {
            List<ModifyCategories> MyCategories = new List<ModifyCategories>();
            foreach (ModifyCategories category in categories)
            {
                ModifyCategories MyCategory = new ModifyCategories();
                if (category == null) continue;
                category.Language = GlobalCache.CommonCache.LanguageList.Where(c => c.RefId == category.Id).Where(c => c.FormSlug == (int)FormSlug.Types.ModifyCategory).ToList();
                // From here on, MyCategory is the caller's own object, so ModifyItemLists below is
                // written onto the input.
                MyCategory = category;
                List<ModifyItems> MyModify = GlobalCache.MenuListCache.ModifyItems.FindAll(m => m.CategoryId == MyCategory.Id);
                List<ModifyItems> MyModifies = GetModifyItems(MyModify);
                if (MyModifies.Any())
                {
                    MyCategory.ModifyItemLists = MyModifies;
                }
                MyCategories.Add(MyCategory);
            }

            return MyCategories;
        }

        /// <summary>
        /// Fills each requested section with its priced item and modifier entries from the cache.
        /// The sections returned are the cached MenuSections objects, so Language, SectionItemLists
        /// and SectionModifyLists end up stored on the cache entries. The entries inside those
        /// lists are copies. Sections whose Id is not cached are skipped.
        /// </summary>
        protected List<MenuSections> GetSections(List<MenuSections> sectionList)
        {
            List<MenuSections> sections = new List<MenuSections>();

            foreach (MenuSections mySection in sectionList)
            {
                MenuSections section = GlobalCache.MenuListCache.MenuSections.Find(m => m.Id == mySection.Id);
                if (section == null) continue;

                MenuSections MySection = new MenuSections();
                section.Language = GlobalCache.CommonCache.LanguageList.Where(c => c.RefId == section.Id).Where(c => c.FormSlug == (int)FormSlug.Types.Section).ToList();
                if (section != null)
                {
                    MySection = section;

                    List<MenuSectionItems> item_sections = GlobalCache.MenuListCache.MenuSectionItems.FindAll(si => si.SectionId == section.Id);
                    List<MenuSectionModifies> modify_sections = GlobalCache.MenuListCache.MenuSectionModifies.FindAll(sm => sm.SectionId == section.Id);
                    List<MenuSectionItems> items = new List<MenuSectionItems>();
                    if (item_sections.Any())
                    {
                        foreach (MenuSectionItems item in item_sections)
                        {
                            // MenuSectionItems.ItemId points at a menu item. Entries whose item is
                            // not cached are left out of the section.
                            MenuItems _myItem = GlobalCache.MenuListCache.MenuItems.Find(si => si.Id == item.ItemId);
                            if (_myItem == null) continue;
                            _myItem.Language = GlobalCache.CommonCache.LanguageList.Where(c => c.RefId == _myItem.Id).Where(c => c.FormSlug == (int)FormSlug.Types.Item).ToList();
                            MenuItems myItem = HelperFunctions.MapperCopy(_myItem);

                            MenuSectionItems MyItemSection = new MenuSectionItems();
                            MyItemSection = HelperFunctions.MapperCopy(item);
                            // PriceActive 0 means the entry shows the item's regular price: if the
                            // item's Price is 4.50, the entry's Price becomes 4.50 whatever it
                            // held. Any other PriceActive keeps the entry's own Price.
                            if (myItem != null && item.PriceActive == 0)
                            {
                                MyItemSection.Price = myItem.Price;
                            }

                            // Printers are attached to the item copy, not to the section entry.
                            // Printer ids missing from the settings cache are skipped.
                            List<MenuItemToPrinters> printers = GlobalCache.MenuListCache.MenuItemToPrinters.FindAll(p => p.ItemId == myItem.Id);
                            if (printers.Any())
                            {
                                List<SettingPrinterLists> printerList = new List<SettingPrinterLists>();
                                foreach (MenuItemToPrinters printer in printers)
                                {
                                    SettingPrinterLists sp = GlobalCache.SettingListCache.SettingPrinterLists.Find(p => p.Id == printer.PrinterId);
                                    if (sp == null) continue;
                                    printerList.Add(sp);
                                }
                                myItem.Printers = printerList;
                            }

                            MyItemSection.Item = myItem;
                            items.Add(MyItemSection);
                        }
                        MySection.SectionItemLists = items;
                    }

                    List<MenuSectionModifies> modifies = new List<MenuSectionModifies>();
                    if (modify_sections.Any())
                    {
                        foreach (MenuSectionModifies modify in modify_sections)
                        {
                            // For section modifiers, ItemId holds a modifier id, so it is looked
                            // up in ModifyItems.
                            ModifyItems _myModify = GlobalCache.MenuListCache.ModifyItems.Find(sm => sm.Id == modify.ItemId);
                            if (_myModify == null) continue;
                            _myModify.Language = GlobalCache.CommonCache.LanguageList.Where(c => c.RefId == _myModify.Id).Where(c => c.FormSlug == (int)FormSlug.Types.Modify).ToList();
                            ModifyItems myModify = HelperFunctions.MapperCopy(_myModify);


                            MenuSectionModifies MyModifySection = new MenuSectionModifies();
                            MyModifySection = HelperFunctions.MapperCopy(modify);
                            // Same price rule as for items: PriceActive 0 takes the modifier's own
                            // Price.
                            if (myModify != null && modify.PriceActive == 0)
                            {
                                MyModifySection.Price = myModify.Price;
                            }
                            List<ModifyItemToPrinters> printers = GlobalCache.MenuListCache.ModifyItemToPrinters.FindAll(p => p.ItemId == myModify.Id);
                            if (printers.Any())
                            {
                                List<SettingPrinterLists> printerList = new List<SettingPrinterLists>();
                                foreach (ModifyItemToPrinters printer in printers)
                                {
                                    SettingPrinterLists sp = GlobalCache.SettingListCache.SettingPrinterLists.Find(p => p.Id == printer.PrinterId);
                                    if (sp == null) continue;
                                    printerList.Add(sp);
                                }
                                myModify.Printers = printerList;
                            }
                            MyModifySection.Modify = myModify;
                            modifies.Add(MyModifySection);
                        }
                        MySection.SectionModifyLists = modifies;
                    }
                    sections.Add(MySection);
                }
            }
            return sections;
        }

        /// <summary>
        /// Builds the sections attached to one item through its item-to-section links. Unlike
        /// GetSections, each section is a copy, and it carries its link row in ITS. Items and
        /// modifiers inside are resolved, priced and given printers as in GetSections. Links to
        /// sections that are not cached are skipped, and a section linked twice appears twice.
        /// </summary>
        protected List<MenuSections> GetItemSections(MenuItems Item)
        {
            List<MenuItemToSections> ITS = GlobalCache.MenuListCache.MenuItemToSections.FindAll(m => m.ItemId == Item.Id);
            List<MenuSections> sections = new List<MenuSections>();

            foreach (MenuItemToSections f in ITS)
            {
                if (f == null) continue;
                MenuItemToSections its = HelperFunctions.MapperCopy(f);
                MenuSections _section = GlobalCache.MenuListCache.MenuSections.Find(m => m.Id == its.SectionId);

                if (_section == null) continue;
                _section.Language = GlobalCache.CommonCache.LanguageList.Where(c => c.RefId == _section.Id).Where(c => c.FormSlug == (int)FormSlug.Types.Section).ToList();

                MenuSections section = HelperFunctions.MapperCopy(_section);
                section.ITS = its;
                List<MenuSectionItems> item_sections = GlobalCache.MenuListCache.MenuSectionItems.FindAll(si => si.SectionId == its.SectionId);
                List<MenuSectionItems> items = new List<MenuSectionItems>();
                if (item_sections.Any())
                {
                    foreach (MenuSectionItems item in item_sections)
                    {
                        if (item == null) continue;
                        MenuItems _myItem = GlobalCache.MenuListCache.MenuItems.Find(si => si.Id == item.ItemId);
                        if (_myItem == null) continue;
                        _myItem.Language = GlobalCache.CommonCache.LanguageList.Where(c => c.RefId == _myItem.Id).Where(c => c.FormSlug == (int)FormSlug.Types.Item).ToList();
                        MenuItems MyItem = HelperFunctions.MapperCopy(_myItem);
                        MenuSectionItems MyItemSection = new MenuSectionItems();
                        MyItemSection = HelperFunctions.MapperCopy(item);
                        if (MyItemSection.PriceActive == 0)
                        {
                            MyItemSection.Price = MyItem.Price;
                        }
                        List<MenuItemToPrinters> printers = GlobalCache.MenuListCache.MenuItemToPrinters.FindAll(p => p.ItemId == MyItem.Id);
                        if (printers.Any())
                        {
                            List<SettingPrinterLists> printerList = new List<SettingPrinterLists>();
                            foreach (MenuItemToPrinters printer in printers)
                            {
                                SettingPrinterLists sp = GlobalCache.SettingListCache.SettingPrinterLists.Find(p => p.Id == printer.PrinterId);
                                if (sp == null) continue;
                                printerList.Add(sp);
                            }
                            MyItem.Printers = printerList;
                        }
                        MyItemSection.Item = MyItem;
                        items.Add(MyItemSection);
                    }
                    section.SectionItemLists = items;
                }

                // Modifier entries are found by the link's SectionId, which equals the resolved
                // section's Id.
                List<MenuSectionModifies> modify_sections = GlobalCache.MenuListCache.MenuSectionModifies.FindAll(sm => sm.SectionId == its.SectionId);
                List<MenuSectionModifies> modifies = new List<MenuSectionModifies>();
                if (modify_sections.Any())
                {
                    foreach (MenuSectionModifies modify in modify_sections)
                    {
                        if (modify == null) continue;
                        ModifyItems _myModify = GlobalCache.MenuListCache.ModifyItems.Find(sm => sm.Id == modify.ItemId);
                        if (_myModify == null) continue;
                        _myModify.Language = GlobalCache.CommonCache.LanguageList.Where(c => c.RefId == _myModify.Id).Where(c => c.FormSlug == (int)FormSlug.Types.Modify).ToList();
                        ModifyItems MyModify = HelperFunctions.MapperCopy(_myModify);
                        MenuSectionModifies MyModifySection = HelperFunctions.MapperCopy(modify);
                        if (modify.PriceActive == 0)
                        {
                            MyModifySection.Price = MyModify.Price;
                        }
                        // MyModifyItems ends up as the same object as MyModify, so Printers lands
                        // on the modifier copy attached below.
                        ModifyItems MyModifyItems = new ModifyItems();
                        MyModifyItems = MyModify;
                        List<ModifyItemToPrinters> printers = GlobalCache.MenuListCache.ModifyItemToPrinters.FindAll(p => p.ItemId == MyModifyItems.Id);
                        if (printers.Any())
                        {
                            List<SettingPrinterLists> printerList = new List<SettingPrinterLists>();
                            foreach (ModifyItemToPrinters printer in printers)
                            {
                                SettingPrinterLists sp = GlobalCache.SettingListCache.SettingPrinterLists.Find(p => p.Id == printer.PrinterId);
                                if (sp == null) continue;
                                printerList.Add(sp);
                            }
                            MyModifyItems.Printers = printerList;
                        }
                        MyModifySection.Modify = MyModifyItems;
                        modifies.Add(MyModifySection);
                    }
                    section.SectionModifyLists = modifies;
                }
                sections.Add(section);
            }

            return sections;
        }

        /// <summary>
        /// Database counterpart of GetItems over items. Item, link and printer rows are read
        /// through MySqlORM.DB, while language rows and happy-hour links still come from
        /// GlobalCache. It also loads the supplier when SupplierId has a value. Each item costs
        /// several queries: the item, its supplier, category links, printer links, modifiers with
        /// their printers, sections with their entries and variants.
        /// </summary>
        protected List<MenuItems> GetDBItems(List<MenuItems> items)
        {
            List<MenuItems> MenuItems = new List<MenuItems>();
            foreach (MenuItems _item in items)
            {
                // ToOne yields null when no row matches, and such items are skipped.
                MenuItems Item = MySqlORM.DB.Select<MenuItems>().Where(i => i.Id == _item.Id).ToOne();
                if (Item == null) continue;
                // With no SupplierId, Supplier is left untouched; otherwise the BoardSuppliers row
                // with that key is read.
                if (Item.SupplierId.HasValue)
                    Item.Supplier=MySqlORM.DB.Select<BoardSuppliers>(Item.SupplierId.Value).ToOne();
                Item.Language = GlobalCache.CommonCache.LanguageList.Where(c => c.RefId == Item.Id).Where(c => c.FormSlug == (int)FormSlug.Types.Item).ToList();


                // Here GetHappHour writes onto the freshly queried object rather than onto a cache
                // entry.
                Item = GetHappHour(Item);
                MenuItems MyItem = HelperFunctions.MapperCopy(Item);
                List<MenuCategoriesToItems> cti = GetDBItemCategory(MyItem);
                if (cti.Any())
                {
                    MyItem.ITC = cti;
                }
                List<MenuItemToPrinters> printers = GetDBItemPrinter(MyItem);
                if (printers.Any())
                {
                    MyItem.ITP = printers;
                }

                List<ModifyItems> modifies = GetDBItemModifies(MyItem);
                if (modifies.Any())
                {
                    MyItem.Modifies = modifies;
                }

                List<MenuSections> sections = GetDBItemSections(MyItem);
                if (sections.Any())
                {
                    MyItem.Sections = sections;
                }

                List<MenuItemVariants> variants = GetDBItemVariants(MyItem);
                if (variants.Any())
                {
                    MyItem.VariantLists = variants;
                }
                MenuItems.Add(MyItem);
            }

            return MenuItems;
        }

        /// <summary>
        /// Database counterpart of GetItems over category links. No supplier and no ITC are loaded,
        /// and links to missing rows are skipped.
        /// </summary>
        protected List<MenuItems> GetDBItems(List<MenuCategoriesToItems> ctis)
        {
            List<MenuItems> MenuItems = new List<MenuItems>();
            foreach (MenuCategoriesToItems cti in ctis)
            {
                MenuItems Item = MySqlORM.DB.Select<MenuItems>().Where(i => i.Id == cti.ItemId).ToOne();
                if (Item == null) continue;
                Item.Language = GlobalCache.CommonCache.LanguageList.Where(c => c.RefId == Item.Id).Where(c => c.FormSlug == (int)FormSlug.Types.Item).ToList();

                Item = GetHappHour(Item);
                MenuItems MyItem = HelperFunctions.MapperCopy(Item);
                List<MenuItemToPrinters> printers = GetDBItemPrinter(MyItem);
                if (printers.Any())
                {
                    MyItem.ITP = printers;
                }
                List<ModifyItems> modifies = GetDBItemModifies(MyItem);
                if (modifies.Any())
                {
                    MyItem.Modifies = modifies;
                }
                List<MenuSections> sections = GetDBItemSections(MyItem);
                if (sections.Any())
                {
                    MyItem.Sections = sections;
                }
                List<MenuItemVariants> variants = GetDBItemVariants(MyItem);
                if (variants.Any())
                {
                    MyItem.VariantLists = variants;
                }
                MenuItems.Add(MyItem);
            }

            return MenuItems;
        }
        /// <summary>
        /// Reads the item's variants from the database and fills each one's Language from the
        /// cache. It returns an empty list when there are none.
        /// </summary>
        protected List<MenuItemVariants> GetDBItemVariants(MenuItems Item)
        {
            List<MenuItemVariants> variantList = MySqlORM.DB.Select<MenuItemVariants>().Where(v => v.ItemId == Item.Id).ToList();
            var v_item = new List<MenuItemVariants>();           
            foreach (MenuItemVariants variant in variantList)
            {
                variant.Language = GlobalCache.CommonCache.LanguageList.Where(c => c.RefId == variant.Id).Where(c => c.FormSlug == (int)FormSlug.Types.Variants).ToList();
                v_item.Add(variant);
            }
            return v_item;
        }
        /// <summary>
        /// Database version of GetItemCategory: one query, and an empty list when nothing matches.
        /// </summary>
        protected List<MenuCategoriesToItems> GetDBItemCategory(MenuItems Item)
        {
            List<MenuCategoriesToItems> CTIs = MySqlORM.DB.Select<MenuCategoriesToItems>().Where(c => c.ItemId == Item.Id).ToList();
            return CTIs;
        }

        /// <summary>
        /// Database version of GetItemPrinter: one query, and an empty list when nothing matches.
        /// </summary>
        protected List<MenuItemToPrinters> GetDBItemPrinter(MenuItems Item)
        {
            List<MenuItemToPrinters> PrinterLists = MySqlORM.DB.Select<MenuItemToPrinters>().Where(p => p.ItemId == Item.Id).ToList();
            return PrinterLists;
        }

        /// <summary>
        /// Database version of GetItemModifies, with the same per-item Selected and MSort on the
        /// copy and the same printer resolution. It takes one query for the links, then one for
        /// each modifier, each modifier's printer links and each printer.
        /// </summary>
        protected List<ModifyItems> GetDBItemModifies(MenuItems Item)
        {
            List<MenuItemToModifies> IToM = MySqlORM.DB.Select<MenuItemToModifies>().Where(m => m.ItemId == Item.Id).ToList();
            List<ModifyItems> MyModifies = new List<ModifyItems>();
            foreach (MenuItemToModifies itm in IToM)
            {
                ModifyItems modify = MySqlORM.DB.Select<ModifyItems>().Where(m => m.Id == itm.ModifyId).ToOne();
                if (modify == null) continue;

                modify.Language = GlobalCache.CommonCache.LanguageList.Where(c => c.RefId == modify.Id).Where(c => c.FormSlug == (int)FormSlug.Types.Modify).ToList();
                ModifyItems MyModify = new ModifyItems();
                MyModify = HelperFunctions.MapperCopy(modify);
                MyModify.Selected = itm.Selected;
                MyModify.MSort = itm.Sort;

                List<ModifyItemToPrinters> modprinter = MySqlORM.DB.Select<ModifyItemToPrinters>().Where(p => p.ItemId == MyModify.Id).ToList();
                if (modprinter.Any())
                {
                    List<SettingPrinterLists> printerList = new List<SettingPrinterLists>();
                    foreach (ModifyItemToPrinters printer in modprinter)
                    {
                        SettingPrinterLists sp = MySqlORM.DB.Select<SettingPrinterLists>().Where(p => p.Id == printer.PrinterId).ToOne();
                        if (sp == null) continue;
                        printerList.Add(sp);
                    }
                    MyModify.Printers = printerList;
                }
                MyModifies.Add(MyModify);
            }

            return MyModifies;
        }

        /// <summary>
        /// Database version of GetModifyItems over modifiers. Each Id is read again from the
        /// database, missing ones are skipped, and printers are resolved by query.
        /// </summary>
        protected List<ModifyItems> GetDBModifyItems(List<ModifyItems> modifies)
        {
            List<ModifyItems> MyModifies = new List<ModifyItems>();
            foreach (ModifyItems itm in modifies)
            {
                ModifyItems modify = MySqlORM.DB.Select<ModifyItems>().Where(m => m.Id == itm.Id).ToOne();
                if (modify == null) continue;

                modify.Language = GlobalCache.CommonCache.LanguageList.Where(c => c.RefId == modify.Id).Where(c => c.FormSlug == (int)FormSlug.Types.Modify).ToList();
                ModifyItems MyModify = new ModifyItems();
                MyModify = HelperFunctions.MapperCopy(modify);

                List<ModifyItemToPrinters> modprinter = MySqlORM.DB.Select<ModifyItemToPrinters>().Where(p => p.ItemId == MyModify.Id).ToList();
                if (modprinter.Any())
                {
                    List<SettingPrinterLists> printerList = new List<SettingPrinterLists>();
                    foreach (ModifyItemToPrinters printer in modprinter)
                    {
                        SettingPrinterLists sp = MySqlORM.DB.Select<SettingPrinterLists>().Where(p => p.Id == printer.PrinterId).ToOne();
                        if (sp == null) continue;
                        printerList.Add(sp);
                    }
                    MyModify.Printers = printerList;
                }
                MyModifies.Add(MyModify);
            }

            return MyModifies;
        }

        /// <summary>
        /// Gives each modifier category its language rows and modifier list. The modifiers are
        /// selected from the database by CategoryId and then passed to GetModifyItems, which looks
        /// each one up by Id in GlobalCache and takes printers from the settings cache. As in the
        /// cache version, the input category objects are changed and returned.
        /// </summary>
        protected List<ModifyCategories> GetDBModifyItems(List<ModifyCategories> categories)
        {
            List<ModifyCategories> MyCategories = new List<ModifyCategories>();
            foreach (ModifyCategories category in categories)
            {
                ModifyCategories MyCategory = new ModifyCategories();                
                if (category == null) continue;

                category.Language = GlobalCache.CommonCache.LanguageList.Where(c => c.RefId == category.Id).Where(c => c.FormSlug == (int)FormSlug.Types.ModifyCategory).ToList();
                MyCategory = category;
                List<ModifyItems> MyModify = MySqlORM.DB.Select<ModifyItems>().Where(m => m.CategoryId == MyCategory.Id).ToList();
                List<ModifyItems> MyModifies = GetModifyItems(MyModify);
                
                if (MyModifies.Any())
                {
                    MyCategory.ModifyItemLists = MyModifies;
                }
                MyCategories.Add(MyCategory);
            }
            
            return MyCategories;
        }

        /// <summary>
        /// Database version of GetSections. The returned sections are the queried rows with their
        /// item and modifier entries attached, priced by the PriceActive rule and given printers by
        /// query. Language is set on the entries' items and modifiers, not on the sections
        /// themselves.
        /// </summary>
        protected List<MenuSections> GetDBSections(List<MenuSections> sectionList)
        {
            List<MenuSections> sections = new List<MenuSections>();
            
            foreach (MenuSections mySection in sectionList)
            {
                MenuSections section = MySqlORM.DB.Select<MenuSections>().Where(m => m.Id == mySection.Id).ToOne();
                if (section == null) continue;

                MenuSections MySection = new MenuSections();
                if (section != null)
                {
                    MySection = section;

                    List<MenuSectionItems> item_sections = MySqlORM.DB.Select<MenuSectionItems>().Where(si => si.SectionId == section.Id).ToList();
                    List<MenuSectionModifies> modify_sections = MySqlORM.DB.Select<MenuSectionModifies>().Where(sm => sm.SectionId == section.Id).ToList();
                    List<MenuSectionItems> items = new List<MenuSectionItems>();
                    if (item_sections.Any())
                    {
                        foreach (MenuSectionItems item in item_sections)
                        {
                            MenuItems _myItem = MySqlORM.DB.Select<MenuItems>().Where(si => si.Id == item.ItemId).ToOne();
                            if (_myItem == null) continue;

                            _myItem.Language = GlobalCache.CommonCache.LanguageList.Where(c => c.RefId == _myItem.Id).Where(c => c.FormSlug == (int)FormSlug.Types.Item).ToList();
                            MenuItems myItem = HelperFunctions.MapperCopy(_myItem);

                            MenuSectionItems MyItemSection = new MenuSectionItems();
                            MyItemSection = HelperFunctions.MapperCopy(item);
                            // PriceActive 0: the entry takes the item's Price.
                            if (myItem != null && item.PriceActive == 0)
                            {
                                MyItemSection.Price = myItem.Price;
                            }
                            List<MenuItemToPrinters> printers = MySqlORM.DB.Select<MenuItemToPrinters>().Where(p => p.ItemId == myItem.Id).ToList();
                            if (printers.Any())
                            {
                                List<SettingPrinterLists> printerList = new List<SettingPrinterLists>();
                                foreach (MenuItemToPrinters printer in printers)
                                {
                                    SettingPrinterLists sp = MySqlORM.DB.Select<SettingPrinterLists>().Where(p => p.Id == printer.PrinterId).ToOne();
                                    if (sp == null) continue;
                                    printerList.Add(sp);
                                }
                                myItem.Printers = printerList;
                            }
                            MyItemSection.Item = myItem;
                            items.Add(MyItemSection);
                        }
                        MySection.SectionItemLists = items;
                    }

                    List<MenuSectionModifies> modifies = new List<MenuSectionModifies>();
                    if (modify_sections.Any())
                    {
                        foreach (MenuSectionModifies modify in modify_sections)
                        {
                            ModifyItems _myModify = MySqlORM.DB.Select<ModifyItems>().Where(sm => sm.Id == modify.ItemId).ToOne();  
                            if (_myModify == null) continue;

                            _myModify.Language = GlobalCache.CommonCache.LanguageList.Where(c => c.RefId == _myModify.Id).Where(c => c.FormSlug == (int)FormSlug.Types.Modify).ToList();
                            ModifyItems myModify = HelperFunctions.MapperCopy(_myModify);
                            MenuSectionModifies MyModifySection = new MenuSectionModifies();
                            MyModifySection = HelperFunctions.MapperCopy(modify);
                            if (myModify != null && modify.PriceActive == 0)
                            {
                                MyModifySection.Price = myModify.Price;
                            }
                            List<ModifyItemToPrinters> printers = MySqlORM.DB.Select<ModifyItemToPrinters>().Where(p => p.ItemId == myModify.Id).ToList();
                            if (printers.Any())
                            {
                                List<SettingPrinterLists> printerList = new List<SettingPrinterLists>();
                                foreach (ModifyItemToPrinters printer in printers)
                                {
                                    SettingPrinterLists sp = MySqlORM.DB.Select<SettingPrinterLists>().Where(p => p.Id == printer.PrinterId).ToOne();
                                    if (sp == null) continue;
                                    printerList.Add(sp);
                                }
                                myModify.Printers = printerList;
                            }
                            MyModifySection.Modify = myModify;
                            modifies.Add(MyModifySection);
                        }
                        MySection.SectionModifyLists = modifies;
                    }
                    sections.Add(MySection);
                }
            }
            return sections;
        }

        /// <summary>
        /// Database version of GetItemSections. Each linked section is queried, copied, and given
        /// Language and its link row in ITS, then filled with priced item and modifier entries.
        /// Every lookup is a separate query.
        /// </summary>
        protected List<MenuSections> GetDBItemSections(MenuItems Item)
        {
            List<MenuItemToSections> ITS = MySqlORM.DB.Select<MenuItemToSections>().Where(m => m.ItemId == Item.Id).ToList();
            List<MenuSections> sections = new List<MenuSections>();

            foreach (MenuItemToSections f in ITS)
            {
                if (f == null) continue;
                MenuItemToSections its = HelperFunctions.MapperCopy(f);
                MenuSections _section = MySqlORM.DB.Select<MenuSections>().Where(m => m.Id == its.SectionId).ToOne();

                if (_section == null) continue;
                _section.Language = GlobalCache.CommonCache.LanguageList.Where(c => c.RefId == _section.Id).Where(c => c.FormSlug == (int)FormSlug.Types.Section).ToList();

                MenuSections section = HelperFunctions.MapperCopy(_section);
                section.ITS = its;
                List<MenuSectionItems> item_sections = MySqlORM.DB.Select<MenuSectionItems>().Where(si => si.SectionId == its.SectionId).ToList();
                List<MenuSectionItems> items = new List<MenuSectionItems>();
                if (item_sections.Any())
                {
                    foreach (MenuSectionItems item in item_sections)
                    {
                        if (item == null) continue;
                        MenuItems _myItem = MySqlORM.DB.Select<MenuItems>().Where(si => si.Id == item.ItemId).ToOne();
                        if (_myItem == null) continue;
                        
                        _myItem.Language = GlobalCache.CommonCache.LanguageList.Where(c => c.RefId == _myItem.Id).Where(c => c.FormSlug == (int)FormSlug.Types.Item).ToList();
                        MenuItems MyItem = HelperFunctions.MapperCopy(_myItem);

                        MenuSectionItems MyItemSection = new MenuSectionItems();
                        MyItemSection = HelperFunctions.MapperCopy(item);
                        // PriceActive is read from the copy here; it equals the source row because
                        // it was just copied.
                        if (MyItemSection.PriceActive == 0)
                        {
                            MyItemSection.Price = MyItem.Price;
                        }

                        List<MenuItemToPrinters> printers = MySqlORM.DB.Select<MenuItemToPrinters>().Where(p => p.ItemId == MyItem.Id).ToList();
                        if (printers.Any())
                        {
                            List<SettingPrinterLists> printerList = new List<SettingPrinterLists>();
                            foreach (MenuItemToPrinters printer in printers)
                            {
                                SettingPrinterLists sp = MySqlORM.DB.Select<SettingPrinterLists>().Where(p => p.Id == printer.PrinterId).ToOne();
                                if (sp == null) continue;
                                printerList.Add(sp);
                            }
                            MyItem.Printers = printerList;
                        }
                        MyItemSection.Item = MyItem;
                        items.Add(MyItemSection);
                    }
                    section.SectionItemLists = items;
                }

                List<MenuSectionModifies> modify_sections = MySqlORM.DB.Select<MenuSectionModifies>().Where(sm => sm.SectionId == its.SectionId).ToList();
                List<MenuSectionModifies> modifies = new List<MenuSectionModifies>();
                if (modify_sections.Any())
                {
                    foreach (MenuSectionModifies modify in modify_sections)
                    {
                        if (modify == null) continue;
                        ModifyItems _myModify = MySqlORM.DB.Select<ModifyItems>().Where(sm => sm.Id == modify.ItemId).ToOne();
                        if (_myModify == null) continue;

                        _myModify.Language = GlobalCache.CommonCache.LanguageList.Where(c => c.RefId == _myModify.Id).Where(c => c.FormSlug == (int)FormSlug.Types.Modify).ToList();
                        ModifyItems MyModify = HelperFunctions.MapperCopy(_myModify);
                        MenuSectionModifies MyModifySection = HelperFunctions.MapperCopy(modify);
                        if (modify.PriceActive == 0)
                        {
                            MyModifySection.Price = MyModify.Price;
                        }
                        ModifyItems MyModifyItems = new ModifyItems();
                        MyModifyItems = MyModify;
                        List<ModifyItemToPrinters> printers = MySqlORM.DB.Select<ModifyItemToPrinters>().Where(p => p.ItemId == MyModifyItems.Id).ToList();
                        if (printers.Any())
                        {
                            List<SettingPrinterLists> printerList = new List<SettingPrinterLists>();
                            foreach (ModifyItemToPrinters printer in printers)
                            {
                                SettingPrinterLists sp = MySqlORM.DB.Select<SettingPrinterLists>().Where(p => p.Id == printer.PrinterId).ToOne();
                                if (sp == null) continue;
                                printerList.Add(sp);
                            }
                            MyModifyItems.Printers = printerList;
                        }
                        MyModifySection.Modify = MyModifyItems;
                        modifies.Add(MyModifySection);
                    }
                    section.SectionModifyLists = modifies;
                }
                sections.Add(section);
            }

            return sections;
        }
        /// <summary>
        /// Attaches every cached happy-hour link whose ItemId matches and returns the same
        /// instance. A caller that passes a cached item therefore changes the cache entry. Item
        /// must not be null.
        /// </summary>
        protected MenuItems GetHappHour(MenuItems Item)
        {
            SettingConfigOptions happHour = GlobalCache.SettingListCache.SettingConfigOptions.Find(o => o.Title.ToLower() == "happyHour".ToLower());
            // HappyHour is replaced with a new list on each call, so repeated calls do not pile up
            // entries. An item with no links gets an empty list.
            Item.HappyHour = GlobalCache.MenuListCache.MenuItemToHappyHour.Where(i => i.ItemId == Item.Id).ToList();
            return Item;
        }
    }
}
