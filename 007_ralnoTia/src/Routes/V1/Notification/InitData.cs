/*
 * Registers a GET endpoint that builds a SocketMessage with code InitAll and an empty Data field,
 * and sends it as JSON through WSCache.WS so that listeners are told to reload everything.
 */
using System;
using System.Net;
using System.Net.Http;
using SimpleHttp;
using ralnoTia.Enum;
using System.Threading.Tasks;
using FreeSql;
using FreeSql.Internal.Model;
using ralnoTia.Entity.Common;
using ralnoTia.GlobalCache;
using ralnoTia.Common;
using ralnoTia.Models;

namespace ralnoTia.Routes.V1.Notification {
    public class InitData : BaseRoute {
        private string route;
        public InitData() {
            route = GetRoutePath(this);

            Route.Add(route, (myRequest, myResponse, data) => {
                try {

                    // The send runs on Task.Run and is not awaited, so the response "1" goes out
                    // at once. An exception thrown while sending is not caught by this try block.
                    Task.Run(() => {

                        var myMessage = new SocketMessage();
                        myMessage.Code = (int)SocketMessage.SocketEvent.InitAll;
                        myMessage.Message = "Initial All";
                        myMessage.Data = "";
                        var json = SerializeData(myMessage);
                        WSCache.WS.SendMessage(json);
                    });

                    myResponse.WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse("1", myRequest, myResponse);


                }
                catch (Exception e) {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
        }
    }
}
