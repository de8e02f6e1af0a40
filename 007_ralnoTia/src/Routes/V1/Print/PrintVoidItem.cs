/*
 * Handles a POST that voids selected items of an order and prints slips for them. The JSON body
 * lists order item ids, each with a voided quantity and a note, and these are matched against the
 * order's stored items. After the StationID header is checked, a background task prints the voided
 * items to each configured kitchen printer found among the local print queues. The same task
 * prints a package slip of the order's items to packer printers whose package list includes the
 * order's type. The 200 reply with an empty body does not wait for that task, and any failure
 * before the task starts answers 400 with the exception message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Printing;
using Newtonsoft.Json;
using SimpleHttp;
using ralnoTia.Entity.Order;
using ralnoTia.Enum;
using ralnoTia.Models;
using ralnoTia.PrintTemplate;
using ralnoTia.Common;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;

namespace ralnoTia.Routes.V1.Print
{
    public class PrintVoidItem : BaseRoute
    {
        /// <summary>
        /// RESTFUL Resource
        /// </summary>
        private string route;

        public PrintVoidItem()
        {
            this.route = base.GetRoutePath(this);
            // The order id is the last path segment and is read back as data["id"]; only POST is
            // bound.
            Route.Add($"{this.route}/{{id}}", HandleVoidItems, nameof(ralnoTia.Enum.ApiMethods.Method.POST));
        }

        private void HandleVoidItems(HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data)
        {
            try
            {
                using (Stream body = myRequest.InputStream)
                {
                    using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                    {
                        // The whole body is read at once and must be a JSON array of void entries
                        // carrying OrderItemId, Quantity and Notes.
                        string postData = reader.ReadToEnd();

                        //解析voids数组
                        List<OrderVoidLists> void_array =
                            JsonConvert.DeserializeObject<List<OrderVoidLists>>(postData);
                        uint[] voidItems = void_array.Select(t => t.OrderItemId).ToArray();
                        // Only the first entry's Notes becomes the order's void note; an empty
                        // array makes First throw, which ends in a 400.
                        string voidNotes = void_array.Select(t => t.Notes).Take(1).First();

                        OrderListModel order = new OrderListModel();
                        // A non-numeric id throws while parsing, and an unknown id leaves myOrder
                        // null so the next query's myOrder.Id throws; both reach the catch.
                        OrderLists myOrder = MySqlORM.DB.Select<OrderLists>()
                            .Where(ul=>ul.Id == ulong.Parse(data["id"]))
                            .ToOne();
                        order.Order = myOrder;
                        order.VoidNote = voidNotes;
                        // Only items of this order whose ids appear in the request are loaded, so
                        // ids from other orders are dropped here.
                        List<OrderItems> myItems = MySqlORM.DB.Select<OrderItems>()
                            .Where(item => item.OrderId == myOrder.Id)
                            .Where(a=>voidItems.Contains(a.Id))
                            .OrderBy(s=>s.Sort)
                            .IncludeMany(item => item.Additionals.Where(additonal => additonal.ParentId == item.Id))
                            .ToList();
                        List<OrderItems> myVoidItems = new List<OrderItems>();
                        //匹配销毁的item和它的数量
                        foreach (var item in myItems)
                        {
                            // Each loaded item is added once per matching entry and takes that
                            // entry's quantity, so the slip shows the voided count. Example:
                            // entries for item 7 with quantities 1 and 2 add item 7 twice, and
                            // both references show 2 because they are the same object.
                            foreach (var @void in void_array)
                            {
                                if (item.Id == @void.OrderItemId)
                                {                                    
                                    item.Quantity = @void.Quantity;
                                    myVoidItems.Add(item);
                                }
                            }
                        }
                        //包装机
                        var items = MySqlORM.DB.Select<OrderItems>()
                                    .Where(item => item.OrderId == myOrder.Id)
                                    .OrderBy(s => s.Course)
                                    .OrderBy(s => s.Sort)
                                    .IncludeMany(item => item.Additionals.Where(additonal => additonal.ParentId == item.Id))
                                    .ToList();

                        // The packerItemIncrement option below chooses between the Status 0 items
                        // and all items with a non-negative status for the package slip.
                        var orderItems = items.Where(i => i.Status == 0).ToList();
                        var orderPackerItems = items.Where(i => i.Status >= 0).ToList();

                        //获取站点
                        string stationID = myRequest.Headers.Get("StationID");
                        SettingStationLists myStation = null;
                        // A missing StationID header, or an id with no station row, rejects the
                        // request before anything prints.
                        if (stationID == null)
                        {
                            throw new InvalidOperationException("No Station Selected!");
                        }
                        myStation = MySqlORM.DB.Select<SettingStationLists>()
                            .Where(s => s.Id == uint.Parse(stationID))
                            .ToOne();
                        if (myStation == null)
                        {
                            throw new InvalidOperationException("No Station!");
                        }
                        List<SettingPrinterLists> kitchenPrinters = SettingListCache.SettingPrinterLists.FindAll(p => p.Type == 2);

                        if (kitchenPrinters != null)
                        {
                            // The handler replies 200 without waiting for this task, so exceptions
                            // thrown inside it never reach the catch below.
                            System.Threading.Tasks.Task.Run(() =>
                            {
                                LocalPrintServer printServer = new LocalPrintServer();
                                PrintQueueCollection localPrinterCollection = printServer.GetPrintQueues(new[]
                                {
                                    EnumeratedPrintQueueTypes.Local
                                    , EnumeratedPrintQueueTypes.Connections,
                                });
                                //打印销毁菜品
                                foreach (System.Printing.PrintQueue printer in localPrinterCollection)
                                {
                                    foreach (var i in kitchenPrinters)
                                    {
                                        // Kitchen names match case-insensitively after trimming
                                        // the configured name; a template is built for each
                                        // matching queue and printer pair.
                                        if (printer.Name.ToLower() == i.PrinterName.Trim().ToLower())
                                        {
                                            // order is shared with the packer loop, so order.Items
                                            // must be reset to the void items before each kitchen
                                            // slip.
                                            order.Items = myVoidItems;
                                            new OrderItemVoidTemplate(order, i);
                                        }
                                    }
                                }
                                
                                //打印包装机
                                var printers = SettingListCache.SettingPrinterLists.FindAll(p => p.Type == 4);
                                if (printers != null)
                                {
                                    foreach (PrintQueue printer in localPrinterCollection)
                                    {
                                        foreach (var i in printers)
                                        {
                                            // Package is a comma-separated list of order types
                                            // compared exactly, without trimming. Example: "1,3"
                                            // with OrderType 3 prints, but "1, 3" yields " 3" and
                                            // does not.
                                            var pakcageList = i.Package.Split(',').ToList();
                                            if (!pakcageList.Contains(order.Order.OrderType.ToString()))
                                            {
                                                continue;
                                            }
                                            // This name compare is case-sensitive, unlike the
                                            // kitchen match.
                                            if (printer.Name == i.PrinterName.Trim())
                                            {
                                                // When the option's Status is 0, every non-negative
                                                // status item is used, and any other Status uses
                                                // only Status 0 items. Without the option,
                                                // order.Items keeps its current value, such as the
                                                // void items set by a kitchen match.
                                                var packerOption = SettingListCache.SettingConfigOptions.Find(t => t.Title.ToLower() == "packerItemIncrement".ToLower());
                                                if (packerOption != null)
                                                {
                                                    if(packerOption.Status == 0)
                                                    {
                                                        order.Items = orderPackerItems;
                                                    }else{
                                                        order.Items = orderItems;
                                                    } 
                                                }
                                                //套打包单
                                                if (order.Items.Count() == 0){
                                                    // No package slip is built when the chosen list is
                                                    // empty.
                                                    continue;
                                                }
                                                new PackageTemplate(order, i);
                                            }
                                        }
                                    }
                                }
                            });
                        }
                        else
                        {
                            throw new InvalidOperationException("No Printer!");
                        }
                        myResponse.WithContentType("application/json");
                        myResponse.WithCORS();
                        myResponse.WithCode(HttpStatusCode.OK);
                        myResponse.AsText("", "text/html");
                    }
                }
            }
            catch (Exception err)
            {
                myResponse.WithContentType("application/json");
                myResponse.WithCORS();
                myResponse.WithCode(HttpStatusCode.BadRequest);
                this.GZipResponse(err.Message, myRequest, myResponse);
            }
        }
    }
}
