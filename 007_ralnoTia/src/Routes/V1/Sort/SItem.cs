/*
 * Sets the Sort value of MenuSectionItems rows from a PUT body that is a JSON array of {Id,
 * SortOrder} objects, with one update per element inside DB.Transaction. After the loop it calls
 * InitCacheList.InitMenus and replies with the text "1". Any exception that reaches the catch is
 * answered with a 400 and the exception message.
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
    public class SItem : BaseRoute
    {
        readonly string route = string.Empty;
        public SItem()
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
                            // A body that is not a JSON array throws here, before any update, and
                            // ends in the 400 branch.
                            var jLists = JArray.Parse(reader.ReadToEnd());

                            DB.Transaction(() =>
                            {
                                foreach (JObject jList in jLists)
                                {
                                    // The MenuSectionItems instance only holds the converted
                                    // number. A negative SortOrder throws in Convert.ToUInt32, and
                                    // an absent one becomes 0.
                                    var modifierItems = Activator.CreateInstance<MenuSectionItems>();
                                    modifierItems.Sort = (int)Convert.ToUInt32(jList.GetValue("SortOrder"));
                                    // Language is named in IgnoreColumns next to the single Set of
                                    // Sort. The row is chosen by the parsed Id, and an Id with no
                                    // row matches nothing.
                                    DB.Update<MenuSectionItems>()
                                        .Set(page => page.Sort, modifierItems.Sort)
                                        .IgnoreColumns(page => page.Language)
                                        .Where(page => page.Id == ulong.Parse(jList.GetValue("Id").ToString()))
                                        .ExecuteAffrows();
                                }
                            });
                            ralnoTia.Common.InitCacheList.InitMenus();
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            // The reply is the fixed text "1", whatever number of rows the updates
                            // touched.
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
