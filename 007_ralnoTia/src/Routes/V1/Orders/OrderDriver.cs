/*
 * Assigns a driver to an order. A PUT on /{id} reads a DriverList JSON body and writes its Id into
 * the Driver column of the OrderLists row whose Id is {id}. Of the body, only the driver's Id is
 * used.
 */
using FreeSql;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using System;
using System.IO;
using System.Net;
using System.Web;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.User;
using ralnoTia.Models;
using static ralnoTia.Enum.ApiMethods;

namespace ralnoTia.Routes.V1.Orders
{
    public class OrderDriver : BaseRoute
    {
        private string route;

        public OrderDriver()
        {
            route = GetRoutePath(this);

            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream receiveStream = myRequest.InputStream)
                    {
                        using (StreamReader readStream = new StreamReader(receiveStream, myRequest.ContentEncoding))
                        {
                            // Pares Json
                            var jsonData = readStream.ReadToEnd();
                            var driver = JsonConvert.DeserializeObject<DriverList>(jsonData);

                            // Only the Driver column is updated. uint.Parse throws on a
                            // non-numeric {id}, and a body that deserializes to null throws at
                            // driver.Id; both end in the 400 reply.
                            var result = MySqlORM.DB
                                .Update<OrderLists>()
                                .Where(o => o.Id == uint.Parse(data["id"]))
                                .Set(o => o.Driver, driver.Id).ExecuteAffrows();
                               
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            // The reply is the text 1 whenever no exception occurred, even when no
                            // order matched and result is 0.
                            myResponse.AsText("1", "text/html");
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Method.PUT.ToString());
        }
    }
}
