/*
 * Reorders UserList rows from a PUT body that is a JSON array of objects, each giving an Id and a
 * SortOrder, with one Sort update per element inside DB.Transaction. After the loop,
 * InitCacheList.InitMenus is called and the text "1" is returned. An exception that reaches the
 * catch becomes a 400 whose body is the exception message.
 */
using Newtonsoft.Json.Linq;
using SimpleHttp;
using System;
using System.IO;
using System.Net;
using static ralnoTia.Common.MySqlORM;

namespace ralnoTia.Routes.V1.Sort
{
    public class SUser : BaseRoute
    {
        readonly string route = string.Empty;
        public SUser()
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
                            // A non-array body throws here before any update; an empty array
                            // updates nothing and still answers "1".
                            var jLists = JArray.Parse(reader.ReadToEnd());

                            DB.Transaction(() =>
                            {
                                foreach (JObject jList in jLists)
                                {
                                    // SortOrder converts through Convert.ToUInt32, so a missing
                                    // key writes 0 and a negative number throws. Id goes through
                                    // ToString and ulong.Parse, so text that is not a whole number
                                    // throws.
                                    DB.Update<Entity.User.UserList>()
                                        .Set(page => page.Sort, Convert.ToUInt32(jList.GetValue("SortOrder")))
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
