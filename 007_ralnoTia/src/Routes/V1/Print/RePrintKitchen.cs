/*
 * Reprints an order's active items on every kitchen and label printer listed in the settings
 * cache, through a POST route carrying the order id. The handler loads the order, its items with
 * Status 1 in Sort order together with their additionals, and the station named by the StationID
 * header, all into one OrderListModel that both templates read. Printers are matched by
 * case-insensitive name against the local and connected print queues. Kitchen printers (type 2)
 * get a KitchenTemplate and label printers (type 3) get a LabelTemplate. The handler waits for
 * this work, so the OK response is sent only after every template has been built without error.
 */
using FreeSql;
using MySqlX.XDevAPI.Relational;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Printing;
using System.Threading.Tasks;
using SimpleHttp;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using ralnoTia.PrintTemplate;

namespace ralnoTia.Routes.V1.Print
{
    /// <summary>
    /// Registration happens in the constructor, so the route exists once an instance is created.
    /// </summary>
    public class RePrintKitchen : BaseRoute
    {
        private string route;

        public RePrintKitchen()
        {
            route = GetRoutePath(this);
            SimpleHttp.Route.Add($"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream receiveStream = myRequest.InputStream)
                    {
                        using (StreamReader readStream = new StreamReader(receiveStream, myRequest.ContentEncoding))
                        {
                            // All loading, validation and printing runs in this background task,
                            // which is waited on, so the "No Item", "No Station" and parse
                            // exceptions thrown inside reach the catch below as a 400
                            // response.
                            Task.Run(() =>
                           {
                               OrderListModel order = new OrderListModel();
                               // A missing order leaves myOrder null, so myOrder.Id in the item
                               // filter throws and the request ends as a 400.
                               var myOrder = MySqlORM.DB.Select<OrderLists>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();
                               order.Order = myOrder;
                               // The filters are added to mySqlQuery one by one, so only this
                               // order's items with Status 1 are loaded, sorted by Sort, each with
                               // the additionals whose ParentId is that item's id.
                               var mySqlQuery = MySqlORM.DB.Select<OrderItems>();
                               mySqlQuery.Where(item => item.OrderId == myOrder.Id);
                               mySqlQuery.Where(item => item.Status == 1);
                               mySqlQuery.OrderBy(s => s.Sort);
                               mySqlQuery.IncludeMany(item => item.Additionals.Where(additonal => additonal.ParentId == item.Id));
                               var myItems = mySqlQuery.ToList();
                               order.Items = myItems;

                               // The item check comes before the station check, so an order with
                               // nothing to send reports "No Item need Send Now!" even when the
                               // station header is also missing.
                               if (myItems.Count == 0)
                               {
                                   throw new InvalidOperationException("No Item need Send Now!");
                               }

                               string stationID = null;
                               SettingStationLists myStation = null;
                               stationID = myRequest.Headers.Get("StationID");
                               if (stationID == null)
                               {
                                   throw new InvalidOperationException("No Station Selected!");
                               }
                               myStation = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();
                               if (myStation == null)
                               {
                                   throw new InvalidOperationException("No Station!");
                               }
                               // The station is stored on the model so the templates receive it
                               // together with the order and its items.
                               order.Station = myStation;


                               // The queue list is fetched once and reused for both the kitchen
                               // and the label printers.
                               LocalPrintServer printServer = new LocalPrintServer();
                               PrintQueueCollection printQueuesOnLocalServer = printServer.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });
                               // FindAll returns an empty list, not null, when no printer has the
                               // type, so in that case the loops build nothing.
                               List<SettingPrinterLists> kitchenPrinterList = SettingListCache.SettingPrinterLists.FindAll(p => p.Type == 2);
                               if (kitchenPrinterList != null)
                               {
                                   foreach (PrintQueue printer in printQueuesOnLocalServer)
                                   {
                                       // Every queue is compared with every configured printer,
                                       // e.g. 3 queues and 2 kitchen printers give 6 comparisons;
                                       // two configured entries with the same name would each get
                                       // a template.
                                       foreach (SettingPrinterLists kitchenPrinter in kitchenPrinterList)
                                       {
                                           // Only the configured name is trimmed; the queue name
                                           // is compared as the print server reports it.
                                           if (printer.Name.ToLower() == kitchenPrinter.PrinterName.ToLower().Trim())
                                           {
                                               KitchenTemplate kitchenTemplate = new KitchenTemplate(order, kitchenPrinter, true);
                                           }
                                       }
                                   }
                               }

                               List<SettingPrinterLists> labelPrinterList = SettingListCache.SettingPrinterLists.FindAll(p => p.Type == 3);
                               if (labelPrinterList != null)
                               {
                                   foreach (PrintQueue printer in printQueuesOnLocalServer)
                                   {
                                       foreach (SettingPrinterLists labelPrinter in labelPrinterList)
                                       {
                                           if (printer.Name.ToLower() == labelPrinter.PrinterName.ToLower().Trim())
                                           {
                                               LabelTemplate labelTemplate = new LabelTemplate(order, labelPrinter);
                                           }
                                       }
                                   }
                               }
                           }).GetAwaiter().GetResult();
                            // Reached only when the task finishes without throwing; the body is
                            // empty.
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK).AsText("", "text/html");
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ralnoTia.Enum.ApiMethods.Method.POST.ToString());
        }
    }
}
