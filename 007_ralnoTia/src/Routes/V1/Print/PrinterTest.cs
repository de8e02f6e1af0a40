/*
 * Sends a test print to a queue named in the URL. The {printer} segment is URL-decoded, so
 * "Front%20Desk" becomes "Front Desk", and is handed to PrinterTestTemplate on a task that is not
 * waited on.
 */
using System;
using Printer;
using SimpleHttp;
using System.Net;
using System.Net.Sockets;
using ralnoTia.Common;
using ralnoTia.Enum;
using ralnoTia.GlobalCache;
using ralnoTia.Entity.Order;
using Newtonsoft.Json;
using ralnoTia.Entity.Setting;
using System.Threading.Tasks;
using ralnoTia.Entity.Common;
using ralnoTia.PrintTemplate;
using ralnoTia.Models;
using ralnoTia.BLL;
using System.Web;

namespace ralnoTia.Routes.V1.Print
{
    public class PrinterTest : BaseRoute
    {
        private string route;
        public PrinterTest()
        {
            this.route = GetRoutePath(this);
            Route.Add(this.route + "/{printer}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Because nothing waits on this task, the caller receives 200 even when the
                    // name matches no queue or the template throws. The catch below covers only
                    // starting the task and writing the response.
                    Task.Run(() =>
                    {
                        new PrinterTestTemplate(HttpUtility.UrlDecode(data["printer"]));
                    });

                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK).AsText("", "text/html");
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());
        }
    }
}
