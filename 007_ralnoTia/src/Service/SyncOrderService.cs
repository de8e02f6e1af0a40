/*
 * Polls an online ordering API once a minute on a background thread and turns each returned order
 * into local order, payment, item and add-on rows, then prints it and queues it for order
 * displayers. The constructor starts the loop straight away; each round reads the endpoint, token
 * and store id from OnlineOrderSettingCache, posts, parses the reply and calls CreateOrder for
 * each order. CreateOrder writes everything inside one database transaction callback, keeps the
 * new order id in OrderId, and after the callback hands that id to AutoPrintOrder. AutoPrintOrder
 * runs on a pool task: it reloads the order, prints to receipt, kitchen, label, checklist and
 * package printers, and updates the print and send status columns.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Printing;
using System.Threading;
using Cuture.Http;
using Newtonsoft.Json;
using ralnoTia.Common;
using ralnoTia.Entity.Menus;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.User;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using ralnoTia.Models.JsonObject;
using ralnoTia.PrintTemplate;

namespace ralnoTia.Service
{
    public class SyncOrderService
    {
        /// <summary>
        /// Used as an interruptible sleep: WaitOne with a timeout returns false after waitTime, or
        /// true as soon as the event is signalled, which ends the polling loop.
        /// </summary>
        private AutoResetEvent exitEvent;
        private TimeSpan waitTime;

        /// <summary>
        /// A background thread, so it does not keep the process alive on shutdown.
        /// </summary>
        private Thread thread;

        /// <summary>
        /// Carries the id of the order inserted inside the transaction callback out to the
        /// AutoPrintOrder call that follows it; it keeps its last value between calls.
        /// </summary>
        private uint OrderId { get; set; }

        public SyncOrderService()
        {
            //创建任务退出信号
            exitEvent = new AutoResetEvent(false);
            //设置任务执行间隔时间
            waitTime = TimeSpan.FromMinutes(1);
            //创建并启动定时任务线程
            thread = new Thread(OnlineOrderService)
            {
                IsBackground = true
            };
            // Polling starts as soon as the service is constructed, with no first delay.
            thread.Start();
        }

        /// <summary>
        /// 后台拉需线上订单
        /// </summary>
        private async void OnlineOrderService()
        {
            //无限循环，直到收到退出信号
            while (true)
            {
                //要执行的定时任务
                try
                {
                    // The settings are read on every round, so changes to the cache take effect at
                    // the next poll.
                    var url = OnlineOrderSettingCache.API;
                    var token = OnlineOrderSettingCache.Token;
                    var storeId = OnlineOrderSettingCache.StoreId;
                    var request = url.CreateHttpRequest();
                    request.Method = HttpMethod.Post;
                    request.Headers.Add("storeId", storeId);
                    request.Headers.Add("token", token);
                    // After this await the rest of the loop, including the blocking WaitOne,
                    // continues on whatever thread the awaited call resumes on.
                    var response = await request.TryGetAsStringAsync();
                    LogRecorder.WriteLog("Online Order Start Working");
                    LogRecorder.WriteLog(response.Data);
                    // Only a 200 reply with a body is parsed; any other reply just ends this round
                    // and waits for the next.
                    if (response.Data != null && response.ResponseMessage.StatusCode ==
                        System.Net.HttpStatusCode.OK)
                    {
                        LogRecorder.WriteLog("Start Parse Orders");
                        // The error handler marks each deserialization error as handled, so fields
                        // that fail to parse are skipped instead of throwing and losing the whole
                        // batch.
                        var MyOrder = JsonConvert.DeserializeObject<Orders>(response.Data, new JsonSerializerSettings
                        {
                            Error = (se, ev) => { ev.ErrorContext.Handled = true; }
                        });
                        LogRecorder.WriteLog("Parsed Orders");
                        // Orders are created only when the reply says Success and carries at least
                        // one value.
                        if (MyOrder != null && MyOrder.Data.Values.Count > 0 && MyOrder.Success)
                        {
                            LogRecorder.WriteLog("Read Orders");
                            foreach (var order in MyOrder.Data.Values)
                            {
                                LogRecorder.WriteLog("Orders Start Create");
                                // An exception from one CreateOrder leaves the try block, so the
                                // remaining orders in this reply are not created until a later
                                // poll returns them.
                                CreateOrder(order);
                                LogRecorder.WriteLog("Orders Created");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are only logged; the loop carries on to the wait and polls again next
                    // minute.
                    LogRecorder.WriteLog(ex.Message);
                }
                finally
                {
                    LogRecorder.WriteLog("uOrder Closed");
                }

                
                //如果接受到退出通知，则退出循环，否则阻塞waitTime
                if (exitEvent.WaitOne(waitTime))
                {
                    LogRecorder.WriteLog("uOrder Api Closed");
                    break;
                }
            }
        }

        /// <summary>
        /// 生成订单
        /// </summary>
        /// <param name="Order"></param>
        private void CreateOrder(Value Order)
        {
             // The prefix is put in front of the remote ticket number to form TicketNum, falling
             // back to "uOrder" when the app setting is missing.
             var symbol = ConfigurationManager.AppSettings["symbol_uorder"] ?? "uOrder";
             // The ticket reset, the order, payment, item and add-on inserts all run inside this
             // one transaction callback.
             MySqlORM.DB.Transaction(() =>
            {
                // Reads the single ticket settings row to decide whether the daily ticket counter
                // must be reset.
                var ticket = MySqlORM.DB.Select<SettingTickets>().ToOne();
                //Reset
                if (DateTime.Compare(DateTime.Now, ticket.ResetTime) > 0)
                {
                    // Moves ResetTime past now by whole days. Example: ResetTime yesterday 04:00
                    // and now today 10:00 give a span of 1 day 6 hours, so Days is 1 and the new
                    // ResetTime is ResetTime plus 2 days, tomorrow 04:00; CurrentNumber goes back
                    // to InitNumber - 1.
                    TimeSpan span3 = DateTime.Now.Subtract(ticket.ResetTime);
                    MySqlORM.DB.Update<SettingTickets>(ticket.Id)
                        .Set(t => t.ResetTime, ticket.ResetTime.AddDays(span3.Days + 1))
                        .Set(t => t.CurrentNumber, ticket.InitNumber - 1)
                        .ExecuteAffrows();
                }
                //创建订单

                short OrderType = 0;
                // Maps the remote order type to the local one: 2 becomes 8 (delivery), while 1 and
                // any other value become 9 (pick up).
                switch (Order.Order.OrderType)
                {
                    case 1:
                        OrderType = 9; //Pick UP
                        break;
                    case 2:
                        OrderType = 8; //Delivery
                        break;
                    default:
                        OrderType = 9; //Pick UP
                        break;
                }

                List<string> addressParts = null;
                if (!string.IsNullOrEmpty(Order.Order.DeliveryAddress))
                {
                    // The address is expected as comma-separated Street, Optional, City, State,
                    // Zip; the parts are not trimmed, so spaces after commas stay in the values.
                    addressParts = Order.Order.DeliveryAddress.Split(',').ToList();
                    // A four-part address has no optional line, so an empty one is inserted at
                    // index 1. Example: "1 Main St, Town, ST, 12345" becomes Street "1 Main St",
                    // Optional "", City " Town", State " ST", Zip " 12345".
                    if (addressParts.Count == 4) addressParts.Insert(1, "");
                }

                // Copies the remote totals onto a local order row: Estimate is "ASAP" or "RSVD#"
                // plus the scheduled time, Notes is "name, phone:notes" or "phone:notes" when
                // there is no name, and Total is the remote total minus tips and Cdp (30 - 3 tips
                // - 1 Cdp gives 26).
                var OnlineOrder = new OrderLists()
                {
                    Platform = 0,
                    OrderType = OrderType,
                    Subtotal = Order.Subtotal,
                    ServiceFee = Order.CustomFees.Total,
                    DeliveryFee = Order.DeliveryFees,
                    Tax = Order.Tax,
                    Tips = Order.Tips,
                    Cdp = Order.Cdp,
                    Estimate = string.IsNullOrEmpty(Order.OrderParams.ScheduleTime)
                        ? "ASAP"
                        : "RSVD#" + Order.OrderParams.ScheduleTimeTZ,
                    Total = Order.Total - Order.Tips - Order.Cdp,
                    OrderDiscount = Order.Order.Discount,
                    Notes = (string.IsNullOrEmpty(Order.OrderParams.Name)
                        ? null
                        : Order.OrderParams.Name + ", ") + Order.Order.Phone.ToString() + ":" + Order.Order.Notes,
                    Status = Order.Order.IsPaid,
                    TicketNum = symbol + Order.Order.TicketNumber,
                    StationId = uint.Parse(OnlineOrderSettingCache.StationId),
                    OperatorId = uint.Parse(OnlineOrderSettingCache.OperatorId),
                    Station =  SettingListCache.SettingStationLists
                        .Where(s => s.Id == uint.Parse(
                            OnlineOrderSettingCache
                                .StationId))
                        .FirstOrDefault() !=
                              null
                        ? SettingListCache.SettingStationLists
                            .Where(s => s.Id == uint.Parse(OnlineOrderSettingCache.StationId))
                            .First().Name
                        : null,
                    ServerTag = OperatorCache.Operator
                        .Where(s => s.Id == uint.Parse(OnlineOrderSettingCache.OperatorId)).FirstOrDefault() !=
                                null
                        ? OperatorCache.Operator
                            .Where(s => s.Id == uint.Parse(OnlineOrderSettingCache.OperatorId)).First()
                            .Name
                        : null,
                    PaymentStatus = Order.Order.IsPaid,
                    CustomerAddress = addressParts == null
                        ? null
                        : JsonConvert.SerializeObject(new DeliveryAddress
                        {
                            Id = 0,
                            Street = addressParts[0],
                            Optional = addressParts[1],
                            City = addressParts[2],
                            State = addressParts[3],
                            Zip = addressParts[4],
                            OrderNotes = Order.Order.Notes,
                            DeliveryFee = Order.DeliveryFees,
                            Phone = Order.Order.Phone.ToString()
                        }),
                    CreatedAt = Order.Order.CreatedAt,
                };

                //Create Order
                var order = MySqlORM.DB.GetGuidRepository<OrderLists>().InsertOrUpdate(OnlineOrder);

                // Logged straight after the insert call, before the null check on its result.
                LogRecorder.WriteLog("Order Created");
                

                // Items, add-ons and the payment are written only when the order row came back
                // from the insert.
                if (order != null)
                {
                    // Kept so AutoPrintOrder, called after the transaction callback, knows which
                    // order to print.
                    OrderId = order.Id;
                    //Create Payment If Paid
                    if (Order.Order.IsPaid == 1)
                    {
                        // A paid order gets one payment row with Paid equal to the stored order
                        // total and no change, using the configured operator and station.
                        var Payment = new OrderPayments()
                        {
                            Type = 1,
                            OrderId = order.Id,
                            TableId = 0,
                            SplitId = 0,
                            PaymentMethod = 6,
                            ExtralType = -1,
                            Tax = order.Tax,
                            Tips = order.Tips,
                            Cdp = order.Cdp,
                            DeliveryFee = order.DeliveryFee,
                            ServiceFee = order.ServiceFee,
                            Discount = order.OrderDiscount,
                            Total = order.Total,
                            Paid = order.Total,
                            Change = 0,
                            OperatorId = uint.Parse(OnlineOrderSettingCache.OperatorId),
                            Station = int.Parse(OnlineOrderSettingCache.StationId),
                            Terminal = -2,
                        };
                        // Written inside the same transaction callback as the order.
                        MySqlORM.DB.GetGuidRepository<OrderPayments>().InsertOrUpdate(Payment);
                        LogRecorder.WriteLog("Payment Created");
                    }


                    //Create Items
                    foreach (var item in Order.Order.Item)
                    {
                        decimal _additionalPrice = 0;
                        decimal _additionalTotal = 0;
                        // Finds the printers mapped to this menu item; their ids are joined with
                        // commas into Printer, or Printer stays null when there are none.
                        var printers = MenuListCache.MenuItemToPrinters.FindAll(i => i.ItemId == item.RefId);
                        // Price and RegularPrice start at the remote base price and may be raised
                        // below once the add-ons are summed.
                        var orderItem = new OrderItems()
                        {
                            OrderId = order.Id,
                            ItemId = item.RefId ?? 0,
                            ItemName = item.ItemName,
                            ItemType = item.ItemType,
                            Price = item.Price,
                            RegularPrice = item.Price,
                            Quantity = item.Quantity,
                            Tax = item.Tax,
                            Total = item.Total,
                            Notes = item.Notes,
                            TaxRate = item.TaxRates,
                            Printer = printers.Count > 0
                                ? string.Join(",", printers.Select(p => p.PrinterId).ToArray())
                                : null
                        };
                        // The returned row supplies the ParentId that links each add-on to this
                        // item.
                        var newItem = MySqlORM.DB.GetGuidRepository<OrderItems>().InsertOrUpdate(orderItem);


                        // Each option becomes an add-on row whose printer list comes from the
                        // menu-item map for type 1 and the modifier map for type 2; other types,
                        // or a type with no mapping, keep "0".
                        foreach (var option in item.Options)
                        {
                            var additionalPrinter = "0";
                            if (option.ItemType == 1)
                            {
                                var aPrinters =
                                    MenuListCache.MenuItemToPrinters.FindAll(
                                        i => i.ItemId == option.RefId);
                                if (aPrinters.Count > 0)
                                    additionalPrinter = string.Join(",", aPrinters.Select(p => p.PrinterId).ToArray());
                            }

                            if (option.ItemType == 2)
                            {
                                var mPrinters =
                                    MenuListCache.ModifyItemToPrinters.FindAll(v =>
                                        v.ItemId == option.RefId);
                                if (mPrinters.Count > 0)
                                    additionalPrinter = string.Join(",", mPrinters.Select(p => p.PrinterId).ToArray());
                            }

                            // ItemType and ItemProperty both take the same mapped value from
                            // GetLocalItemProperty, and Total is quantity times price.
                            var addition = new OrderItemAdditionals()
                            {
                                ParentId = newItem.Id,
                                OrderId = order.Id,
                                ItemId = option.RefId ?? 0,
                                ItemName = option.ItemName,
                                Quantity = option.Quantity,
                                Price = option.Price,
                                Total = option.Quantity * option.Price,
                                ItemType = GetLocalItemProperty(option.ItemType),
                                Printer = additionalPrinter,
                                ExtraId = 1,
                                Status = 1,
                                ItemProperty = GetLocalItemProperty(option.ItemType)
                            };
                            // _additionalPrice adds unit prices only, while _additionalTotal adds
                            // quantity times price. Example: options 1.50 x2 and 0.50 x1 give 2.00
                            // and 3.50.
                            _additionalPrice += option.Price;
                            // Only _additionalTotal decides below whether the item needs updating.
                            _additionalTotal += option.Quantity * option.Price;
                            // ReSharper disable once UnusedVariable
                            var nAddition = MySqlORM.DB.GetGuidRepository<OrderItemAdditionals>().InsertOrUpdate(addition);
                        }

                        // When add-ons carry a positive total, the item is saved again with its
                        // unit prices raised by the summed add-on unit prices; with the example
                        // above a 10.00 item becomes 12.00, and its Total is left as received.
                        if (_additionalTotal > 0)
                        {
                            orderItem.Price = item.Price + _additionalPrice;
                            orderItem.RegularPrice = item.Price + _additionalPrice;
                            // ReSharper disable once RedundantAssignment
                            newItem = MySqlORM.DB.GetGuidRepository<OrderItems>().InsertOrUpdate(orderItem);
                        }
                        // Logged once per item, after its add-ons.
                        LogRecorder.WriteLog("Item Created");
                    }
                }
            });

            // Runs after the transaction callback has returned, using the id saved in OrderId.
            AutoPrintOrder(OrderId);
        }

        /// <summary>
        /// Maps a remote option type to the local add-on code: 1 gives 3, 2 gives 6, 3 gives 4, and
        /// anything else gives 0.
        /// </summary>
        public sbyte GetLocalItemProperty(sbyte itemType)
        {
            switch (itemType)
            {
                case 1:
                    return 3;
                case 2:
                    return 6;
                case 3:
                    return 4;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// 订单打印
        /// </summary>
        /// <param name="orderId"></param>
        private void AutoPrintOrder(uint orderId)
        {
            // An id of 0 means no order was created, so there is nothing to print.
            if (orderId == 0)
                return;
            // Printing runs on a pool task that the caller does not wait for, so polling goes on
            // while jobs are sent and errors here only reach the log.
            System.Threading.Tasks.Task.Run(() =>
            {
                // uint.Parse throws on a missing or non-numeric setting; this is outside the try
                // below, so the task fails before anything is printed.
                var stationID = uint.Parse(OnlineOrderSettingCache.StationId);
                var operatorId = uint.Parse(OnlineOrderSettingCache.OperatorId);
                bool AutoPrintCL = false;
                bool AutoPrintPK = false;
                // The same OrderListModel is passed to every template, and each section below may
                // replace order.Items, so a section that does not set Items sees whatever list the
                // section before it left there.
                var order = new OrderListModel();
                // Reloads the order from the database, so printing sees the stored values and not
                // the remote ones.
                var myOrder = MySqlORM.DB.Select<OrderLists>()
                    .Where(ul => ul.Id == orderId)
                    .ToOne();
                //订单主信息
                order.Order = myOrder;
                //order Items
                // ReSharper disable once StringLiteralTypo
                var orderitems = MySqlORM.DB.Select<OrderItems>();
                orderitems
                    .Where(item => item.OrderId == myOrder.Id);
                orderitems.OrderBy(s => s.Course);
                orderitems.OrderBy(s => s.Sort);
                orderitems
                    .IncludeMany(item =>
                        item.Additionals.Where(additonal => additonal.ParentId == item.Id));
                // _items holds items with Status 0, the ones not yet sent; allitems holds every
                // item with Status 0 or more. The status update after the try builds on this
                // split.
                var items = orderitems.ToList();
                var _items = items.Where(i => i.Status == 0).ToList();
                var allitems = items.Where(i => i.Status >= 0).ToList();
                order.Items = items;

                // An order with no items is neither printed nor queued nor status-updated.
                if (items.Count == 0) return;

                if (stationID == null) return;
                SettingStationLists myStation = null;
                myStation = MySqlORM.DB.Select<SettingStationLists>()
                    .Where(s => s.Id == stationID)
                    .ToOne();
                // Nothing is printed without a station row matching the configured station id.
                if (myStation == null) return;
                order.Station = myStation;

                try
                {
                    // Both local queues and connections to shared printers are listed, and each
                    // printer setting is matched against these queue names.
                    LocalPrintServer localPrintServer = new LocalPrintServer();
                    PrintQueueCollection printQueues = localPrintServer.GetPrintQueues(new[]
                    {
                        EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections
                    });
                    //Receipt Auto Print
                    var receiptPrinter = SettingListCache.SettingPrinterLists.Find(p =>
                        p.Id == myStation.ReceiptPrinter && p.Type == 1);
                    // The receipt printer is the station's ReceiptPrinter, and only when its type
                    // is 1.
                    if (receiptPrinter != null)
                    {
                        // If the receiptList option is absent, Find returns null and .Value
                        // throws. The catch below then logs it and skips all remaining printing
                        // and the status updates after it.
                        var rlistValue = SettingListCache.SettingConfigOptions.Find(c =>
                            c.Title.ToLower() == "receiptList".ToLower()).Value;
                        // receiptList is a comma list of local order types that get an automatic
                        // receipt.
                        var rlist = rlistValue.Split(',');


                        foreach (var printQueue in printQueues)
                        {
                            if (!string.IsNullOrEmpty(rlistValue) &&
                                rlist != null &&
                                rlist.Length != 0 &&
                                !rlist.Contains(order.Order.OrderType.ToString()))
                            {
                                continue;
                            }

                            // This match is case-sensitive on the trimmed setting name, unlike the
                            // other printer sections.
                            if (printQueue.Name == receiptPrinter.PrinterName.Trim())
                            {
                                //修改打印状态
                                MySqlORM.DB.Update<OrderLists>()
                                    .Set(o => o.Print, 1)
                                    .Where(o => o.Id == order.Order.Id)
                                    .ExecuteAffrows();
                                // The order is marked Print = 1 before the receipt template is
                                // built for it.
                                new ReceiptTemplate(order, receiptPrinter);
                            }
                        }
                    }

                    //kitchen auto print
                    var kitchenPrinters = SettingListCache.SettingPrinterLists.FindAll(p =>
                        p.Type == 2);
                    if (kitchenPrinters != null)
                    {
                        foreach (var printQueue in printQueues)
                        {
                            foreach (var kitchenPrinter in kitchenPrinters)
                            {
                                // Kitchen and label printers match queue names ignoring case and
                                // trailing spaces in the setting.
                                if (printQueue.Name.ToLower() == kitchenPrinter.PrinterName.ToLower().Trim())
                                {
                                    // Kitchen tickets carry only the unsent items (Status 0).
                                    order.Items = _items;
                                    // An order with no unsent items sends nothing to these
                                    // printers.
                                    if (order.Items.Count() == 0) continue;
                                    new KitchenTemplate(order, kitchenPrinter, false);
                                }
                            }
                        }
                    }


                    //label auto print
                    var labelPrinters = SettingListCache.SettingPrinterLists.FindAll(p =>
                        p.Type == 3);
                    if (labelPrinters != null)
                    {
                        foreach (var printQueue in printQueues)
                        {
                            foreach (var labelPrinter in labelPrinters)
                            {
                                if (printQueue.Name.ToLower() == labelPrinter.PrinterName.ToLower().Trim())
                                {
                                    // Labels, like kitchen tickets, carry only the unsent items.
                                    order.Items = _items;
                                    if (order.Items.Count() == 0) continue;
                                    new LabelTemplate(order, labelPrinter);
                                }
                            }
                        }
                    }


                    //CheckList
                    var checklistSetting =
                        SettingListCache.SettingConfigOptions.Find(c =>
                            c.Title.ToLower() == "checklist".ToLower());
                    string checkListValue = null;
                    string[] checklist = null;
                    // Without a checklist option, checkListValue stays null and the order-type
                    // filter below is not applied.
                    if (checklistSetting != null)
                    {
                        checkListValue = checklistSetting.Value;
                        checklist = checkListValue.Split(',');
                    }

                    var checklistPrinter = SettingListCache.SettingPrinterLists.Find(p =>
                        p.Id == myStation.ChecklistPrinter && p.Type == 1);
                    // With no type-1 checklist printer on the station, the station's receipt
                    // printer is used.
                    if (checklistPrinter == null)
                    {
                        checklistPrinter = SettingListCache.SettingPrinterLists.Find(p =>
                            p.Id == myStation.ReceiptPrinter && p.Type == 1);
                    }

                    if (checklistPrinter != null)
                    {
                        // Setting this flag makes the update after this section set Checklist = 1
                        // on the order.
                        AutoPrintCL = true;
                        var autoPrintCheckItemIncrement = SettingListCache.SettingConfigOptions.Find(
                            t =>
                                t.Title.ToLower() ==
                                "checklistItemIncrement"
                                    .ToLower());
                        if (autoPrintCheckItemIncrement != null)
                        {
                            // Status 0 on checklistItemIncrement prints every item each time; any
                            // other status prints only unsent items. If the option is absent,
                            // Items is left as the sections above set it.
                            if (autoPrintCheckItemIncrement.Status == 0)
                            {
                                order.Items = allitems;
                            }
                            else
                            {
                                order.Items = _items;
                            }
                        }

                        foreach (var printQueue in printQueues)
                        {
                            if (!string.IsNullOrEmpty(checkListValue) &&
                                checklist != null &&
                                checklist.Length != 0)
                            {
                                // With a checklist filter set, an order type missing from it, or
                                // an empty item list, skips every queue.
                                if (!checklist.Contains(order.Order.OrderType.ToString()) ||
                                    !order.Items.Any())
                                {
                                    continue;
                                }
                            }

                            if (printQueue.Name.ToLower() == checklistPrinter.PrinterName.ToLower().Trim())
                            {

                                if (order.Items.Count() == 0) continue;
                                // With the full-list setting, an order already marked Checklist =
                                // 1 does not get a checklist again.
                                if (autoPrintCheckItemIncrement != null &&
                                    autoPrintCheckItemIncrement.Status == 0 &&
                                    myOrder.Checklist == 1) continue;
                                new ChecklistTemplate(order, checklistPrinter);
                            }
                        }
                    }

                    //Package auto print
                    var packagePrinters = SettingListCache.SettingPrinterLists.FindAll(p =>
                        p.Type == 4);
                    if (packagePrinters != null)
                    {
                        // Setting this flag makes the update after this section set Packer = 1 on
                        // the order.
                        AutoPrintPK = true;
                        var autoPrintPackerItemIncrement =
                            SettingListCache.SettingConfigOptions.Find(t =>
                                t.Title.ToLower() == "packerItemIncrement"
                                    .ToLower());
                        if (autoPrintPackerItemIncrement != null)
                        {
                            // packerItemIncrement works like checklistItemIncrement: Status 0 uses
                            // all items and any other status only the unsent ones.
                            if (autoPrintPackerItemIncrement.Status == 0)
                            {
                                order.Items = allitems;
                            }
                            else
                            {
                                order.Items = _items;
                            }
                        }

                        foreach (var printQueue in printQueues)
                        {
                            foreach (var packagePrinter in packagePrinters)
                            {
                                // Each package printer has its own comma list of order types in
                                // Package.
                                var packageListPrinter = packagePrinter.Package;
                                List<string> packageList = null;
                                if (packageListPrinter != null && !string.IsNullOrEmpty(packageListPrinter))
                                {
                                    packageList = packagePrinter.Package.Split(',').ToList();
                                }

                                // A package printer with no Package list gets no automatic print.
                                if (packageList == null)
                                {
                                }
                                else
                                {
                                    // An order whose type is missing from this printer's list
                                    // skips only this printer.
                                    if (packageList != null && !packageList.Contains(order.Order.OrderType.ToString()))
                                    {
                                        continue;
                                    }

                                    if (printQueue.Name.ToLower() == packagePrinter.PrinterName.ToLower().Trim())
                                    {
                                        if (order.Items.Count() == 0) continue;
                                        // With the full-list setting, an order already marked
                                        // Packer = 1 is not packed again.
                                        if (autoPrintPackerItemIncrement != null &&
                                            autoPrintPackerItemIncrement.Status == 0 &&
                                            myOrder.Packer == 1
                                        ) continue;
                                        new PackageTemplate(order, packagePrinter);
                                    }
                                }
                            }
                        }
                    }

                    //订单显示器
                    if (!string.IsNullOrEmpty(myStation.OrderDisplayer))
                    {
                        // OrderDisplayer is a comma list of displayer ids, for example "2,5" gives
                        // [2, 5]; a non-numeric entry throws, which the catch logs and then skips
                        // the flag update and the status update after it.
                        var displayersIds = myStation.OrderDisplayer.Split(',').Select(uint.Parse).ToList();
                        if (displayersIds.Any() && _items.Any())
                        {
                            // Queue rows are added only when the order has none yet, so reprints
                            // do not queue it twice; each displayer gets one row with Status 0.
                            if (!MySqlORM.DB.Select<OrderQueuesLists>().Where(q => q.OrderId == order.Order.Id)
                                .Any())
                                foreach (var id in displayersIds)
                                {
                                    var nOrder = new OrderQueuesLists
                                    {
                                        OrderId = order.Order.Id,
                                        TicketNum = order.Order.TicketNum,
                                        DisplayerId = id,
                                        Status = 0
                                    };
                                    MySqlORM.DB.GetGuidRepository<OrderQueuesLists>().InsertOrUpdate(nOrder);
                                }
                        }
                    }


                    // Packer and Checklist are set in one update, each only when its section ran.
                    if (AutoPrintPK || AutoPrintCL)
                    {
                        var update = MySqlORM.DB.Update<OrderLists>();
                        update.Where(o => o.Id == order.Order.Id);
                        if (AutoPrintPK)
                            update.Set(o => o.Packer, 1);
                        if (AutoPrintCL)
                            update.Set(o => o.Checklist, 1);
                        update.ExecuteAffrows();
                    }
                }
                catch (Exception ex)
                {
                    // After a logged failure the task ends here, so item and send statuses stay as
                    // they were.
                    LogRecorder.WriteLog(ex.Message);
                    return;
                }

                // This runs outside the try and is reached only when printing did not fail.
                var markFired = MySqlORM.DB.Update<OrderItems>().Set(o => o.Status == 1);
                markFired.Where(o => o.OrderId == myOrder.Id);
                markFired.Where(item => item.Status == 0);
                markFired.ExecuteAffrows();

                // Items with Status -1 are ignored. With both Status 0 and 1 left, SendStatus
                // becomes 3; with only Status 0 left it becomes 0; when none are at 0 it becomes
                // 1.
                var sItems = MySqlORM.DB.Select<OrderItems>()
                    .Where(item => item.OrderId == myOrder.Id)
                    .Where(item => item.Status != -1)
                    .ToList();
                if (sItems.Any(i => i.Status == 0))
                {
                    if (sItems.Any(i => i.Status == 1))
                    {
                        MySqlORM.DB.Update<OrderLists>()
                            .Set(o => o.SendStatus, 3)
                            .Where(o => o.Id == myOrder.Id).ExecuteAffrows();
                    }
                    else
                    {
                        MySqlORM.DB.Update<OrderLists>()
                            .Set(o => o.SendStatus, 0)
                            .Where(o => o.Id == myOrder.Id).ExecuteAffrows();
                    }
                }
                else
                {
                    MySqlORM.DB.Update<OrderLists>()
                        .Set(o => o.SendStatus, 1)
                        .Where(o => o.Id == myOrder.Id).ExecuteAffrows();
                }
            });
        }
    }
}
