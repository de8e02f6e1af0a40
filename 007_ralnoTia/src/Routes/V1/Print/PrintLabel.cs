/*
 * Registers a POST endpoint that loads an order with its active items, checks the calling station
 * from a request header, and starts a label print job on a background task. Exceptions raised
 * before that task starts become a 400 reply carrying the exception message. Otherwise the reply
 * is a 200 with an empty body.
 */
using FreeSql;
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Printing;
using System.Threading.Tasks;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using ralnoTia.PrintTemplate;

namespace ralnoTia.Routes.V1.Print
{
    public class PrintLabel : BaseRoute
    {
        private string route;
        public PrintLabel()
        {
            route = GetRoutePath(this);


            // The path is the class's route plus an id segment, and the handler reads the order id
            // from data["id"].
            Route.Add(route + "/{id}", (HandlePrintLabel), ApiMethods.Method.POST.ToString());
        }

        private void HandlePrintLabel(HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string,string> data)
        {
            try
            {
                OrderListModel order = new OrderListModel();

                // ulong.Parse throws on a missing or non-numeric id, and the catch below turns
                // that into a 400.
                OrderLists myOrder = MySqlORM.DB.Select<OrderLists>()
              .Where(ul => ul.Id == ulong.Parse(data["id"]))
              .ToOne();

                order.Order = myOrder;

                // Only items with Status 0 are kept, in Sort order, each with the Additionals
                // whose ParentId equals that item's Id.
                List<OrderItems> items =
                                MySqlORM.DB
                                .Select<OrderItems>()
                                .Where(item => item.OrderId == myOrder.Id)
                                .Where(item => item.Status == 0)
                                .OrderBy(s => s.Sort)
                                .IncludeMany(item => item.Additionals.Where(additonal => additonal.ParentId == item.Id))
 .ToList();

                order.Items = items;




                // The StationID header is required, but it is checked only after the order and
                // items have already been read.
                string stationID = myRequest.Headers.Get("StationID");
                SettingStationLists Station = null;
                if (stationID == null)
                {
                    throw new InvalidOperationException("No Station Selected!");
                }
                else
                    Station = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();

                if (Station == null)
                {
                    throw new InvalidOperationException("No Station!");
                    
                }
                else
                {
                    // The printer is the first cached entry with Type 3. The station found above
                    // is only checked for existence and plays no part in choosing it.
                    SettingPrinterLists kitchenPrinter = SettingListCache.SettingPrinterLists.Find(p => p.Type == 3);
                    if (kitchenPrinter != null)
                    {
                        // The task is not awaited, so the 200 reply goes out before printing
                        // finishes, and exceptions inside the task never reach the catch below.
                        Task.Run(()=>
                        {
                            LocalPrintServer localPrintServer = new LocalPrintServer();
                            PrintQueueCollection printQueuesOnLocalMachine = localPrintServer.GetPrintQueues(new EnumeratedPrintQueueTypes[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });
                            foreach (PrintQueue printer in printQueuesOnLocalMachine)
                            {
                                // The configured name is trimmed before comparing. A LabelTemplate
                                // is built for each queue with that name, and if no queue matches,
                                // nothing happens and no error is reported.
                                if (printer.Name == kitchenPrinter.PrinterName.Trim())
                                {
                                    new LabelTemplate(order, kitchenPrinter);
                                }  
                            }

                        });
                    }
                    else
                    {

                        throw new InvalidOperationException("No Printer!");
                    }


                }
                myResponse
                    .WithContentType("application/json")
                    .WithCORS()
                .WithCode(HttpStatusCode.OK).AsText("", "text/html");

            }
            catch (Exception e)
            {
                myResponse
.WithContentType("application/json")
.WithCORS()
.WithCode(HttpStatusCode.BadRequest);
                GZipResponse(e.Message, myRequest, myResponse);
            }
        }
    }
}
