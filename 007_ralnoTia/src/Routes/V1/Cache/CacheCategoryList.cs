/*
 * Serves the cached menu category collection as JSON on a GET to the path that GetRoutePath gives
 * for this class. MenuListCache.MenuCategories is read when each request arrives, so the response
 * holds whatever the cache contains at that moment. Any exception, including one from
 * serialization, becomes a 400 whose body is the exception message.
 */
using SimpleHttp;
using System;
using ralnoTia.Common;
using ralnoTia.Enum;
using ralnoTia.Entity.Common;
using ralnoTia.GlobalCache;

namespace ralnoTia.Routes.V1.Cache
{
    public class CacheCategoryList : BaseRoute
    {
        private string route = "";

        public CacheCategoryList()
        {
            route = GetRoutePath(this);
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    var modelList = SerializeData(MenuListCache.MenuCategories);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(modelList, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
        }
    }
}
