/*
 * Registers a GET endpoint that runs server initialisation and reports the outcome. The
 * constructor only registers the handler, and the handler runs on every request. Each request
 * calls ServiceSetup.InitServer again and answers 200 with the text true. Any thrown exception
 * becomes a 400 whose body is the exception message.
 */
using System;
using System.Net;
using SimpleHttp;
using ralnoTia.Enum;

namespace ralnoTia.Routes.V1.Common
{
    public class ActiveThread : BaseRoute
    {
        string route;
        public ActiveThread()
        {
            route = GetRoutePath(this);
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    ServiceSetup.InitServer();
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse("true", myRequest, myResponse);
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
