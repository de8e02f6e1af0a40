/*
 * Replaces the modifier links of one menu category from a PUT body such as {"CategoryId": 3,
 * "Value": [7, 9]}. In one database transaction, the category's MenuCategoryToModifies rows are
 * deleted and one row is inserted for each id in Value. The menu, setting and common caches are
 * then reloaded. Success answers 200 with body "1"; any parse, cast or database exception answers
 * 400 with the exception message.
 */
using Newtonsoft.Json.Linq;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Linq;
using ralnoTia.Common;
using ralnoTia.Entity.Menus;
using ralnoTia.Enum;
using ralnoTia.Models;

namespace ralnoTia.Routes.V1.Batch
{
    public class BCategoryToModify : BaseRoute
    {
        /// <summary>
        /// Path worked out from this route class by GetRoutePath; the handler below is registered
        /// under this string.
        /// </summary>
        private string route;

        public BCategoryToModify()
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
                            var    json      = reader.ReadToEnd();
                            JObject jLists    = JObject.Parse(json);
                            // The cast throws when CategoryId is missing, negative or not an
                            // integer. That sends the request to the 400 branch before any row is
                            // touched.
                            var    CategoryId = (UInt32)jLists["CategoryId"];

                            //直接转数组，从0开始
                            MySqlORM.DB.Transaction(() =>
                            {
                                // The body runs once per top-level property of the object, not
                                // once per category. Each pass first deletes every row for
                                // CategoryId, so the end state is still the Value list. Example:
                                // the two properties CategoryId and Value give two
                                // delete-and-insert passes, ending with rows (3,7) and (3,9).
                                foreach (KeyValuePair<string, JToken> pair in jLists)
                                {
                                    MySqlORM.DB.Delete<MenuCategoryToModifies>().Where(i => i.CategoryId == CategoryId).ExecuteAffrows();

                                    // An empty Value array leaves the category with no modifier
                                    // rows, because the delete above has already run.
                                    if (jLists["Value"].Any())
                                    {
                                        foreach (var myObj in jLists["Value"])
                                        {
                                            var lists = new MenuCategoryToModifies();
                                            lists.CategoryId = CategoryId;
                                            lists.ModifyId   = (UInt32)myObj;
                                            MySqlORM.DB.GetRepository<MenuCategoryToModifies>().InsertOrUpdate(lists);
                                        }
                                    }
                                }
                            });

                            // Runs after the transaction has returned, so the caches reload from
                            // the rows just written.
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
