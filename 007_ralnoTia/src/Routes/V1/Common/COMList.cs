/*
 * Registers a GET handler that returns the names of the serial ports the machine reports as a JSON
 * array. Any exception becomes a 400 response whose body is the exception message.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.User;
using ralnoTia.Enum;
using ralnoTia.Models;
using static ralnoTia.Common.MySqlORM;
using static SimpleHttp.ResponseExtensions;
using ralnoTia.Entity.Common;
using System.Web;
using ralnoTia.Helper;

namespace ralnoTia.Routes.V1.Common
{
    public class COMList : BaseRoute

    {
        string route;
 
        public COMList()
        {
            route = GetRoutePath(this);

            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // GetPortNames can return an empty array when no ports exist, and that yields
                    // an empty JSON list rather than an error.
                    string[] coms = System.IO.Ports.SerialPort.GetPortNames();
                    List<string> cOMLists = new List<string>();
                    foreach (string com in coms)
                    {
                        cOMLists.Add(com);
                    }
                    string json = SerializeData(cOMLists);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    // The error path keeps the JSON content type but sends the raw message text.
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

        }
    }
}
