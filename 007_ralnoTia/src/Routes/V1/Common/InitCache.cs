/*
 * Offers a GET route that runs InitCacheList.InitCache and answers with the plain text "1" on
 * success, or a 400 carrying the exception message if the rebuild throws.
 */
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Enum;
using ralnoTia.GlobalCache;

namespace ralnoTia.Routes.V1.Common
{
    public class InitCache : BaseRoute
    {
        private string route;
        public InitCache()
        {
            route = GetRoutePath(this);
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    InitCacheList.InitCache();
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    // The success reply is written directly with AsText and is not passed through
                    // GZipResponse. Its body is just "1" with type text/html, replacing the JSON
                    // type set above.
                    myResponse.AsText("1", "text/html");
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
        }
    }
}
