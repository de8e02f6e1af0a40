/*
 * Applies a new order to ModifyItems rows from a PUT body that is a JSON array of objects, each
 * with an Id and a SortOrder, issuing one update per element inside DB.Transaction. After the
 * loop, InitCacheList.InitMenus is called and the reply is "1". An exception that reaches the
 * catch becomes a 400 holding the exception message.
 */
using Newtonsoft.Json.Linq;
using SimpleHttp;
using System;
using System.IO;
using System.Net;
using ralnoTia.Entity.Menus;
using static ralnoTia.Common.MySqlORM;

namespace ralnoTia.Routes.V1.Sort
{
    public class SModifyItem : BaseRoute
    {
        readonly string route = string.Empty;
        public SModifyItem()
        {
            route = GetRoutePath(this);
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream stream = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(stream, myRequest.ContentEncoding))
                        {
                            // JArray.Parse throws on any body that is not a JSON array; [] is
                            // accepted and updates nothing.
                            var jLists = JArray.Parse(reader.ReadToEnd());

                            DB.Transaction(() =>
                            {
                                foreach (JObject jList in jLists)
                                {
                                    // Unlike the other sort routes, Sort here takes the uint
                                    // result directly with no int cast. A negative SortOrder still
                                    // throws in the conversion, and a missing key gives 0.
                                    var modifierItem = Activator.CreateInstance<ModifyItems>();
                                    modifierItem.Sort = Convert.ToUInt32(jList.GetValue("SortOrder"));
                                    // Only SortOrder is written, and the printer, printer link and
                                    // language collections are excluded from the update. An Id
                                    // that matches no row updates nothing.
                                    DB.Update<ModifyItems>()
                                        .Set(page => page.Sort, modifierItem.Sort)
                                        .IgnoreColumns(page => page.Printers)
                                        .IgnoreColumns(page => page.ITP)
                                        .IgnoreColumns(page => page.Language)
                                        .Where(page => page.Id == ulong.Parse(jList.GetValue("Id").ToString()))
                                        .ExecuteAffrows();
                                }
                            });
                            // The cache call follows the transaction call, so it is reached only
                            // after every update call has returned without an exception.
                            ralnoTia.Common.InitCacheList.InitMenus();
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            // The body is the fixed text "1", whatever number of rows were
                            // matched.
                            myResponse.AsText("1");
                        }
                    }
                }
                catch (Exception x)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(x.Message, myRequest, myResponse);
                }
            },
            Enum.ApiMethods.Method.PUT.ToString());
        }
    }
}
