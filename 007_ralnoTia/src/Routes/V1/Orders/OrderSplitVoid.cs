using FreeSql;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using SimpleHTTP;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using ralnoTia.Common;
using ralnoTia.Common.MySqlORM;
using ralnoTia.Entity.App;
using ralnoTia.Entity.Menu;
using ralnoTia.Entity.Notification;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Table;
using ralnoTia.Entity.WebSocket;
using ralnoTia.Services.POSLink;
using ralnoTia.Services.POSLink.Entity;
using ralnoTia.Services.POSLink.Enum;
using ralnoTia.Services.POSLink.POSLink;
using ralnoTia.Services.POSLink.POSLink.BIN;
using ralnoTia.Services.POSLink.POSLink.Beeper;
using ralnoTia.Services.POSLink.POSLink.Device;
using ralnoTia.Services.POSLink.POSLink.DeviceController;
using ralnoTia.Services.POSLink.POSLink.EMV;
using ralnoTia.Services.POSLink.POSLink.Enums;
using ralnoTia.Services.POSLink.POSLink.File;
using ralnoTia.Services.POSLink.POSLink.LineDisplay;
using ralnoTia.Services.POSLink.POSLink.PIN;
using ralnoTia.Services.POSLink.POSLink.Port_Control;
using ralnoTia.Services.POSLink.POSLink.Printer;
using ralnoTia.Services.POSLink.POSLink.SerialPort;
using ralnoTia.Services.POSLink.POSLink.Setting;
using ralnoTia.Services.POSLink.POSLink.Signature;
using ralnoTia.Services.POSLink.POSLink.SPInProcControl;
using ralnoTia.Services.POSLink.POSLink.Util;
using ralnoTia.Services.POSLink.POSLink.Version;
using System.Linq;
using ralnoTia.Services.POSLink.Entity.Payment;
using System.Data;
using ralnoTia.Enum;

namespace ralnoTia.Routes.V1.Orders
{
    public class OrderSplitVoid : BaseRoute
    {
        string route;

        public OrderSplitVoid()
        {
            route = GetRoutePath(this);

            SimpleHttp.Route.Add(route + "/{orderId}", (myRequest, myResponse, data) =>
            {
                {
                    try
                    {
                        using (Stream receiveStream = myRequest.InputStream)
                        {
                            using (StreamReader readStream = new StreamReader(receiveStream, myRequest.ContentEncoding))
                            {
                                uint orderId = uint.Parse(data["orderId"]);

                                int myEntity = 0;
                                DB.Transaction(() =>
                                {
                                    DB.Update<OrderLists>(orderId).Set(o => o.IsSplit, 0).ExecuteAffrows();
                                    DB.Delete<OrderSplitLists>().Where(o => o.OrderId == orderId).ExecuteAffrows();
                                    DB.Delete<OrderSplitItemLists>().Where(o => o.OrderId == orderId).ExecuteAffrows();
                                    myEntity = 1;
                                });

                                var output = SerializeData(myEntity);
                                myResponse.WithContentType("application/json");
                                myResponse.WithCORS();
                                myResponse.WithCode(HttpStatusCode.OK);
                                GZipResponse(output, myRequest, myResponse);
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
                }
            }, Enum.ApiMethods.Method.PUT.ToString());
        }
    }
}
