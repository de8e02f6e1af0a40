/*
 * Registers a GET endpoint on the class's route that returns the names of local and connected
 * print queues as a JSON array of strings. Any exception while listing them becomes a 400 reply
 * carrying the exception message.
 */
using System;
using System.Net;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using ralnoTia.Enum;
using System.Printing;

namespace ralnoTia.Routes.V1.Print
{
    public class PrinterList : BaseRoute
    {
        private string route;
        public PrinterList()
        {
            route = GetRoutePath(this);


            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    JArray ja = new JArray();
                    LocalPrintServer localPrintServer = new LocalPrintServer();
                    // These are the same queue types that the label route searches when it matches
                    // the kitchen printer name, so any name listed here can be matched there.
                    PrintQueueCollection printQueuesOnLocalMachine = localPrintServer.GetPrintQueues(new EnumeratedPrintQueueTypes[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });
                    foreach (PrintQueue printer in printQueuesOnLocalMachine)
                    {
                        ja.Add(printer.Name);
                    }
                    // With no queues, the reply is an empty JSON array rather than an error.
                    var result = ja.ToString();
                    myResponse
                   .WithContentType("application/json")
                   .WithCORS()
               .WithCode(HttpStatusCode.OK);
                    GZipResponse(result, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse
.WithContentType("application/json")
.WithCORS()
.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message,myRequest, myResponse);
                }

            }, ApiMethods.Method.GET.ToString());
        }

    }
}
