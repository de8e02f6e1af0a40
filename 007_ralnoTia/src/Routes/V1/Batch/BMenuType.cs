/*
 * Prunes menu types from a PUT body that lists the ids that should remain, for example [1, 2, 5].
 * Ids present in the cached SettingMenuType list but absent from the body are deleted in one
 * transaction. Ids in the body are never created or changed. Caches are then reloaded so later
 * requests see the shorter list, and the reply is "1", or 400 with the exception message.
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
    public class BMenuType : BaseRoute
    {
        private string route;

        public BMenuType()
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
                            var    json   = reader.ReadToEnd();
                            JArray jLists = JArray.Parse(json);
                            //直接转数组，从0开始
                            MySqlORM.DB.Transaction(() =>
                            {
                                    // The deletion sits inside a loop over the body's elements, so
                                    // an empty array deletes nothing rather than every type. Each
                                    // pass computes the same set from the cache, which is not
                                    // reloaded until after the transaction. Later passes therefore
                                    // delete rows that are already gone and affect zero rows.
                                    foreach (var jObject in jLists)
                                    {
                                        //得到少掉的id
                                        var Ids = GlobalCache.SettingListCache.SettingMenuType.Select(m => m.Id).Except(jLists.Select(p => (UInt32)p)).ToList();
                                        // Example: the cache holds 1, 2, 3 and 5 and the body is
                                        // [1, 2, 5], so Ids is [3] and only menu type 3 is
                                        // deleted.
                                        foreach (var id in Ids)
                                        {
                                            MySqlORM.DB.Delete<Entity.Setting.SettingMenuType>().Where(c => c.Id == id).ExecuteAffrows();
                                        }
                                    }
                            });

                            // Reloading here drops the deleted types from the cached settings used
                            // by the next request.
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
