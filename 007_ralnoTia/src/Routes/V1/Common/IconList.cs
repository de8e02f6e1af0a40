/*
 * Lists the icon image files kept under the configured file folder and returns their paths as
 * gzipped JSON on a single GET route.
 */
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.IO;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Enum;
using ralnoTia.GlobalCache;

namespace ralnoTia.Routes.V1.Common
{
    public class IconList : BaseRoute
    {
        private string route;
        public IconList()
        {
            route = GetRoutePath(this);
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // Built from the executable's base directory, the fileFolder app setting and a
                    // fixed icons subpath. If the setting is absent, its null adds nothing to the
                    // concatenated string.
                    var basedir = AppDomain.CurrentDomain.BaseDirectory + System.Configuration.ConfigurationManager.AppSettings["fileFolder"] + "/assets/images/icons/" ;
                    // GetFiles returns full paths of the files directly in that folder, not in its
                    // subfolders. A missing folder throws DirectoryNotFoundException, which is
                    // answered with 400.
                    var result = System.IO.Directory.GetFiles(basedir);
                    var Item = SerializeData(result);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(Item, myRequest, myResponse);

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
