/*
 * Reports, as a single JSON number, how many entries WSCache.WS.allSockets holds when the request
 * arrives.
 */
using System;
using Newtonsoft.Json;
using System.Linq;
using SimpleHttp;
using ralnoTia.Common;
using Fleck;
using ralnoTia.GlobalCache;

namespace ralnoTia.Routes.V1.Common
{
    public class StationConnectedList : BaseRoute
    {
        private string route;
        public StationConnectedList()
        {
            route = GetRoutePath(this);

            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // Count() is taken once per request, so the number is a snapshot that can
                    // change as soon as entries are added or removed.
                    var sockconndata = WSCache.WS.allSockets.Count();
                    var data1 = SerializeData(sockconndata);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(data1, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ralnoTia.Enum.ApiMethods.Method.GET.ToString());
        }
    }
}
