/*
 * Marks market-category goods as discountable from a PUT body that is a JSON array of index
 * numbers, for example [4, 12]. In one transaction each number is looked up as
 * MarketCategoryGoods.index, and the matching row gets discountable set to true; numbers with no
 * match are skipped. Rows not listed keep their current flag, so this route only turns the flag
 * on. Caches are reloaded afterwards and the reply is "1", or 400 with the error message.
 */
using Newtonsoft.Json.Linq;
using SimpleHttp;
using System;
using System.Linq;
using ralnoTia.Common;
using ralnoTia.Entity.MarketCategories;
using ralnoTia.Enum;
using ralnoTia.Models;

namespace ralnoTia.Routes.V1.Batch
{
    public class BDiscountable : BaseRoute
    {
        private string route;

        public BDiscountable()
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
                                foreach (var items in jLists)
                                {
                                    // ToOne takes a single row, so when several goods share one
                                    // index only that row is flagged. A non-integer or negative
                                    // element makes the cast throw, and the whole batch ends in
                                    // the catch.
                                    var mobj = MySqlORM.DB.Select<MarketCategoryGoods>().Where(m => m.index == (UInt32)items).ToOne();
                                    if (mobj != null)
                                    {
                                        // The update is filtered by the id of the row found above,
                                        // not by the index, so exactly that row changes.
                                        MySqlORM.DB.Update<MarketCategoryGoods>().Set(m => m.discountable, true).Where(m => m.id == mobj.id).ExecuteAffrows();
                                    }
                                }
                            });

                            // Reloaded only after the transaction, so the cached goods show the
                            // new flags.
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
