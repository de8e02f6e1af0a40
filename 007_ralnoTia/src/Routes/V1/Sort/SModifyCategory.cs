/*
 * Reorders ModifyCategories rows. The PUT body is a JSON array whose objects each give an Id and a
 * SortOrder, and each object yields one Sort update inside DB.Transaction. InitCacheList.InitMenus
 * runs after the loop, and then the text "1" is sent. An exception that reaches the catch becomes
 * a 400 with the exception message as body.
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
    public class SModifyCategory : BaseRoute
    {
        readonly string route = string.Empty;
        public SModifyCategory()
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
                            var jLists = JArray.Parse(reader.ReadToEnd());

                            DB.Transaction(() =>
                            {
                                // The foreach casts each element to JObject, so every array item
                                // must be an object or the cast throws.
                                foreach (JObject jList in jLists)
                                {
                                    var modifierCategory = Activator.CreateInstance<ModifyCategories>();
                                    // Converting through uint first rejects negatives with an
                                    // exception before the int cast; an absent SortOrder becomes
                                    // 0.
                                    modifierCategory.Sort = (int)Convert.ToUInt32(jList.GetValue("SortOrder"));
                                    // Only Sort is set, and both Language and ModifyItemLists are
                                    // listed in IgnoreColumns. Duplicate Ids are applied in array
                                    // order, so the last SortOrder given for an Id is the one left
                                    // in place.
                                    DB.Update<ModifyCategories>()
                                        .Set(page => page.Sort, modifierCategory.Sort)
                                        .IgnoreColumns(page => page.Language)
                                        .IgnoreColumns(page => page.ModifyItemLists)
                                        .Where(page => page.Id == ulong.Parse(jList.GetValue("Id").ToString()))
                                        .ExecuteAffrows();
                                }
                            });
                            ralnoTia.Common.InitCacheList.InitMenus();
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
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
