/*
 * Assigns menu items to printers in bulk from a PUT body shaped as [{"ItemId": 2, "Value": [1,
 * 3]}, ...]. A single repository for MenuItemToPrinters is taken inside one transaction and used
 * for both deletes and inserts. For each entry with printer ids, the item's old rows are removed
 * and one row per printer is written. The caches are then reloaded and the reply is "1", or 400
 * with the exception message.
 */
using Newtonsoft.Json.Linq;
using SimpleHttp;
using System;
using System.Linq;
using ralnoTia.Common;
using ralnoTia.Entity.Menus;
using ralnoTia.Enum;
using ralnoTia.Models;

namespace ralnoTia.Routes.V1.Batch
{
    public class BItemToPrinter : BaseRoute
    {
        private string route;

        public BItemToPrinter()
        {
            route = GetRoutePath(this);

            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var inputStream = myRequest.InputStream)
                    {
                        using (var reader = new System.IO.StreamReader(inputStream, myRequest.ContentEncoding))
                        {
                            var    json    = reader.ReadToEnd();
                            JArray jLists  = JArray.Parse(json);
                            //直接转数组，从0开始

                            MySqlORM.DB.Transaction(() =>
                            {
                                // Taken inside the transaction lambda and shared by every entry,
                                // so all deletes and inserts go through the same repository.
                                FreeSql.IBaseRepository<MenuItemToPrinters> mobj = MySqlORM.DB.GetRepository<MenuItemToPrinters>();
                                foreach (var jObject in jLists)
                                {
                                    // An entry with an empty Value keeps its current printers, and
                                    // one lacking the Value key throws here.
                                    if (jObject["Value"].Any())
                                    {
                                        // Removes every printer row for the item, so after the
                                        // loop below Value is the item's complete printer list.
                                        // Example: item 2 on printers 1 and 5, sent [1, 3], ends
                                        // on 1 and 3.
                                        mobj.Delete(p => p.ItemId == (uint)jObject["ItemId"]);
                                        foreach (var items in jObject["Value"])
                                        {
                                            MenuItemToPrinters lists = new MenuItemToPrinters();
                                            lists.ItemId    = (uint)jObject["ItemId"];
                                            // A negative or non-integer printer id makes this cast
                                            // throw and sends the request to the 400 branch.
                                            lists.PrinterId = (uint)items;
                                            mobj.InsertOrUpdate(lists);
                                        }
                                    }
                                }
                            });

                            // Reloaded after the transaction so cached menus show the new printer
                            // routing.
                            InitCacheList.InitMenus();
                            InitCacheList.InitSetting();
                            InitCacheList.InitCommon();

                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(System.Net.HttpStatusCode.OK);
                            myResponse.AsText("1", "text/html");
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
            }, ApiMethods.Method.PUT.ToString());
        }
    }
}
