/*
 * Replaces the set of out-of-stock menu attributes from a PUT body that is a JSON array of
 * attribute values, for example [10, 11]. One transaction first clears outOfStock on every
 * attribute that has it. It then sets the flag on the attribute whose value matches each number,
 * so the body is the complete new list. Afterwards the caches reload and the reply is "1", or 400
 * with the message.
 */
using Newtonsoft.Json.Linq;
using SimpleHttp;
using System;
using ralnoTia.Common;
using ralnoTia.Entity.Menus;
using ralnoTia.Enum;
using ralnoTia.Models;

namespace ralnoTia.Routes.V1.Batch
{
    public class BOutOfStock : BaseRoute
    {
        private string route;

        public BOutOfStock()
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
                                // Clearing first is what takes items off the list; an empty array
                                // therefore leaves nothing marked out of stock.
                                MySqlORM.DB.Update<MenuAttributes>().Set(m => m.outOfStock, false).Where(m => m.outOfStock == true).ExecuteAffrows();
                                foreach (var items in jLists)
                                {
                                    // Matches on the value column, not the id. When several
                                    // attributes share a value, only the one ToOne returns is
                                    // marked, and unknown values are skipped.
                                    var mobj = MySqlORM.DB.Select<MenuAttributes>().Where(m => m.value == (UInt32)items).ToOne();
                                    if (mobj != null)
                                    {
                                        // Updates by the found row's id, so only that attribute is
                                        // flagged.
                                        MySqlORM.DB.Update<MenuAttributes>().Set(m => m.outOfStock, true).Where(m => m.id == mobj.id).ExecuteAffrows();
                                    }
                                }
                            });

                            // Runs after the transaction, so cached menus show the new stock
                            // state.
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
