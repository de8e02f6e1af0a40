/*
 * Serves the order endpoints: a paged list, a filtered paged list, one order with its items and
 * modifiers, saving a whole order, and deleting an order. The constructor binds each handler to a
 * path under this class's route. Every handler uses the shared MySqlORM.DB context and sends its
 * result through SerializeData, GZipResponse and CORS headers. Saving runs in one database
 * transaction that advances the daily ticket counter, matches items and additionals against stored
 * rows, and sets the order's send status from item states; the client is notified only after the
 * transaction. An exception inside a handler's try block becomes a 400 reply whose body is the
 * exception message.
 */
using System;
using System.IO;
using System.Net;
using System.Timers;
using System.Linq;
using ralnoTia.Enum;
using ralnoTia.Entity;
using SimpleHttp;
using System.Data.SqlClient;
using ralnoTia.Common;
using Newtonsoft.Json;
using ralnoTia.Models;
using System.Collections.Generic;
using FreeSql;
using FreeSql.Internal;
using ralnoTia.Entity.Setting;
using System.Collections.Specialized;
using ralnoTia.Entity.Order;
using System.Printing;

namespace ralnoTia.Routes.V1.Orders
{
    /// <summary>
    /// Route handler for order records, built on BaseRoute; creating an instance registers all five
    /// endpoints with SimpleHttp.
    /// </summary>
    public class OrderList : BaseRoute
    {
        /// <summary>
        /// Base path from GetRoutePath, computed once in the constructor and used as the prefix of
        /// every registered pattern.
        /// </summary>
        private string route;
        public OrderList()
        {
            // The path must be resolved before the Route.Add calls below, which all concatenate
            // onto it.
            route = GetRoutePath(this);
            // Two path segments give the page number and page size; FreeSql's Page is 1-based, so
            // page=2, perpage=20 returns rows 21 to 40.
            SimpleHttp.Route.Add(route + "/{page}/{perpage}", orderRoute, ApiMethods.Method.GET.ToString());
            // Filters come from the query string, read through GetQueryString, not from the data
            // dictionary; only page and perpage come from the path.
            SimpleHttp.Route.Add(route + "/{page}/{perpage}/filter?{query}", filterOrderRoute, ApiMethods.Method.GET.ToString());
            // The same single-segment pattern is registered for GET here and for DELETE below, so
            // the HTTP method decides which handler runs.
            SimpleHttp.Route.Add(route + "/{id}", orderByIdRoute, ApiMethods.Method.GET.ToString());
            SimpleHttp.Route.Add(route, postRoute, ApiMethods.Method.POST.ToString());
            SimpleHttp.Route.Add(route + "/{id}", deleteRoute, ApiMethods.Method.DELETE.ToString());
        }

        /// <summary>
        /// Returns one page of all orders, unfiltered and in the database's default order; page or
        /// perpage that is not an integer throws and yields a 400.
        /// </summary>
        private void orderRoute(HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data)
        {
            try
            {
                long total;
                // Count(out total) runs a count query over the same select before Page limits it
                // to one page.
                var orders = MySqlORM.DB.Select<OrderLists>().Count(out total).Page(int.Parse(data["page"]), int.Parse(data["perpage"])).ToList();
                string json = SerializeData(orders);
                myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                GZipResponse(json, myRequest, myResponse);
            }
            catch(Exception e)
            {
                myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                GZipResponse(e.Message, myRequest, myResponse);
            }
        }

        /// <summary>
        /// Builds an order query from optional query-string filters, each ANDed with the others,
        /// then returns one page of the matches with fees rounded.
        /// </summary>
        private void filterOrderRoute(HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data)
        {
            NameValueCollection dict = GetQueryString(myRequest);
            // Key names are copied into an array so that each filter can test its presence with
            // Array.IndexOf.
            var keys = dict.AllKeys.Select(k => k).ToArray();
            short[] orderType = null;
            // A comma-separated list becomes a set of codes, so orderType=1,3 gives [1, 3] and
            // matches either type; a missing key leaves the array null and skips the filter.
            if (System.Array.IndexOf(keys, "orderType") != -1)
            {
                orderType = dict.Get("orderType").Split(',').Select(n => short.Parse(n)).ToArray();
            }

            short[] orderStatus = null;
            if (System.Array.IndexOf(keys, "orderStatus") != -1)
            {
                orderStatus = dict.Get("orderStatus").Split(',').Select(n => short.Parse(n)).ToArray();
            }

            short[] sendStatus = null;
            if (System.Array.IndexOf(keys, "sendStatus") != -1)
            {
                sendStatus = dict.Get("sendStatus").Split(',').Select(n => short.Parse(n)).ToArray();
            }

            short[] paymentMethod = null;
            if (System.Array.IndexOf(keys, "paymentMethod") != -1)
            {
                paymentMethod = dict.Get("paymentMethod").Split(',').Select(n => short.Parse(n)).ToArray();
            }

            // Card number stays empty unless given, and an empty value turns the card filter off,
            // so cardNum= behaves like an absent key.
            string cardNum = "";
            if (System.Array.IndexOf(keys, "cardNum") != -1)
            {
                cardNum = dict.Get("cardNum");
            }

            // MinValue and MaxValue are the defaults, so the date range filter applied later
            // matches every row when no dates are given.
            DateTime startDate = DateTime.MinValue;
            if (System.Array.IndexOf(keys, "startDate") != -1)
            {
                string startDateValue = dict.Get("startDate");
                if (startDateValue != "")
                {
                    // Parsing, formatting and parsing again cuts the time to the start of the day,
                    // so any time on a given day becomes 00:00:00 of that day.
                    startDate = DateTime.Parse(DateTime.Parse(dict.Get("startDate")).ToString("yyyy-MM-dd 00:00:00"));
                }
            }

            DateTime endDate = DateTime.MaxValue;
            if (System.Array.IndexOf(keys, "endDate") != -1)
            {
                string endDateValue = dict.Get("endDate");
                if (endDateValue != "")
                {
                    // The end bound is moved to 23:59:59 of its day, so the whole end day is
                    // included; an empty endDate keeps MaxValue.
                    endDate = DateTime.Parse(DateTime.Parse(endDateValue).ToString("yyyy-MM-dd 23:59:59"));
                }
            }

            try
            {
                long total;
                // FreeSql's Select is a builder whose Where adds to the same object, so the calls
                // below build on it without reassignment and their conditions are ANDed.
                var orders = MySqlORM.DB.Select<OrderLists>();

                //Order Type
                if(orderType != null)
                {
                    // Contains on the captured array is translated into an IN list over the
                    // OrderType column.
                    orders.Where(o => orderType.Contains(o.OrderType));             
                }

                //Order Status
                if (orderStatus != null)
                {
                    // Status, SendStatus and PaymentMethod are cast to short so they compare with
                    // the short codes parsed from the query string.
                    orders.Where(o => orderStatus.Contains((short)o.Status));
                }

                //Send Status
                if (sendStatus != null)
                {
                    orders.Where(o => sendStatus.Contains((short)o.SendStatus));
                }
                //Payment Method
                if (paymentMethod != null)
                {
                    orders.Where(o => paymentMethod.Contains((short)o.PaymentMethod));
                }

                //Card Number Search
                if (cardNum != "")
                {
                    orders.Where(o => o.CardNumber == cardNum);
                }

                // Filters on UpdatedAt, not creation time, and both bounds are inclusive.
                orders.Where(o => o.UpdatedAt >= startDate && o.UpdatedAt <= endDate);

                // Counting and paging use the filtered query, so the page numbers refer to the
                // filtered result, not to all orders.
                var orderList = orders.Count(out total).Page(int.Parse(data["page"]), int.Parse(data["perpage"])).ToList();
                orderList.ForEach(o => 
                {
                    // A midpoint rounds away from zero, so 0.125 becomes 0.13 rather than the
                    // banker's 0.12.
                    o.AdjustFee = Math.Round(o.AdjustFee, 2, MidpointRounding.AwayFromZero); 
                });
                string json = SerializeData(orderList);
                myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                GZipResponse(json, myRequest, myResponse);
            }
            catch (Exception e)
            {
                myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                GZipResponse(e.Message, myRequest, myResponse);
            }
        }

        /// <summary>
        /// Returns one order with its items, each item's additionals, and the language rows for
        /// each, all wrapped in an OrderListModel; an unknown id yields a serialized null with
        /// status 200.
        /// </summary>
        private void orderByIdRoute(HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data)
        {
            try
            {
                uint operatorID;
                // An absent OperatorID header means 0, and 0 means no operator restriction; a
                // non-numeric header throws and yields a 400.
                operatorID = (myRequest.Headers.Get("OperatorID") == null) ? 0 : uint.Parse(myRequest.Headers.Get("OperatorID"));

                OrderListModel order = null;

                var select = MySqlORM.DB.Select<OrderLists>();
                if (operatorID != 0)
                {
                    // With an operator set, an order owned by another operator is treated as not
                    // found and the reply is null.
                    select.Where(o => o.OperatorId == operatorID);
                }
                var myOrder = select.Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();
                if (myOrder != null)
                {
                    order = new OrderListModel();
                    myOrder.AdjustFee = Math.Round(myOrder.AdjustFee, 2, MidpointRounding.AwayFromZero);
                    order.Order = myOrder;

                    List<OrderItems> items = new List<OrderItems>();
                    var orderitems = MySqlORM.DB.Select<OrderItems>().Where(item => item.OrderId == myOrder.Id).ToList();

                    foreach (OrderItems item in orderitems)
                    {
                        List<OrderItemAdditionals> addItems = new List<OrderItemAdditionals>();
                        
                        // Item names come from the in-memory language cache, matched on the menu
                        // item id and the Item form slug, not from the database.
                        var itemLanguageList = GlobalCache.CommonCache.LanguageList.Where(c => c.RefId == item.ItemId).Where(c => c.FormSlug == (byte)FormSlug.Types.Item).ToList();
                        item.Language = itemLanguageList;

                        // Additionals are linked to their order item by ParentId, which holds the
                        // OrderItems row id.
                        var additionals = MySqlORM.DB.Select<OrderItemAdditionals>().Where(additonal => additonal.ParentId == item.Id).ToList();
                        foreach (OrderItemAdditionals orderItemAdditional in additionals)
                        {
                            // The form slug for an additional's language is taken from its
                            // ItemProperty value, so different kinds of modifier look up different
                            // language sets.
                            var addLanguageList = GlobalCache.CommonCache.LanguageList.Where(c => c.RefId == orderItemAdditional.ItemId)
                                .Where(c => c.FormSlug == ((int?)(sbyte?)orderItemAdditional.ItemProperty)).ToList();
                            orderItemAdditional.Language = addLanguageList;
                            // Tag language rows are found by using the TagMethod value as the
                            // reference id, limited to the ModifierTag form slug.
                            var addTagLanguageList = GlobalCache.CommonCache.LanguageList.Where(c => c.RefId == (ulong?)(sbyte?)orderItemAdditional.TagMethod)
                                .Where(c => c.FormSlug == ((int?)(byte)FormSlug.Types.ModifierTag)).ToList();
                            orderItemAdditional.TagLanguage = addTagLanguageList;
                            addItems.Add(orderItemAdditional);
                        }

                        item.Additionals = addItems;
                        items.Add(item);
                    }
                    order.Items = items;
                }

                string json = SerializeData(order);
                myResponse.WithCORS().WithCode(HttpStatusCode.OK);
                GZipResponse(json, myRequest, myResponse);
            }
            catch (Exception e)
            {
                myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                GZipResponse(e.Message, myRequest, myResponse);
            }
        }

        /// <summary>
        /// Saves a full order sent as JSON: it creates or updates the order row, adds, updates or
        /// deletes its items and additionals to match the request, recalculates the send status,
        /// then notifies clients with the stored order.
        /// </summary>
        private void postRoute(HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data)
        {
            try
            {
                using (Stream receiveStream = myRequest.InputStream)
                {
                    using (StreamReader readStream = new StreamReader(receiveStream, myRequest.ContentEncoding))
                    {
                        string json = readStream.ReadToEnd();
                        OrderListModel order = JsonConvert.DeserializeObject<OrderListModel>(json);

                        uint operatorID;
                        // Same OperatorID rule as the single-order GET; here the value is passed
                        // on to NotifyClient and does not filter anything.
                        operatorID = (myRequest.Headers.Get("OperatorID") == null) ? 0 : uint.Parse(myRequest.Headers.Get("OperatorID"));

                        // A non-zero Id means an existing order, which may be changed only while
                        // its status is Open.
                        if (order.Order.Id != 0)
                        {
                            //Check Order Locked
                            OrderLists myOrder = MySqlORM.DB.Select<OrderLists>().Where(o => o.Id == order.Order.Id).Take(1).ToOne();
                            if (myOrder.Status != (int)OrderStatusEnum.OrderStatus.Open)
                            {
                                // This exception is caught below and returned as a 400 with the
                                // text "Order Locked!", before any write starts.
                                throw new InvalidOperationException("Order Locked!");
                            }

                            if (order.Items != null && order.Items.Any()) 
                            {
                                var dbItems = MySqlORM.DB.Select<OrderItems>().Where(m => m.OrderId == order.Order.Id).ToList(e => e.Id);
                                var systemItems = order.Items.Select(i => (uint)i.Id).ToList();
                            }
                        }

                        LogRecorder.WriteLog("Processing Order:" + order.Order.Id.ToString());

                        OrderListModel order2 = new OrderListModel();
                        // Everything inside this lambda runs in one database transaction, so a
                        // failure at any step rolls back the ticket counter, the order and all its
                        // items together.
                        MySqlORM.DB.Transaction(() =>
                        {
                            // The ticket settings are read as a single row, taken as the one row
                            // holding the daily counter.
                            var ticket = MySqlORM.DB.Select<SettingTickets>().ToOne();
                            if(DateTime.Compare(DateTime.Now, ticket.ResetTime) > 0)
                            {
                                // When the reset time has passed, it moves forward by whole days
                                // past now; if now is 1 day and 3 hours after ResetTime, Days is 1
                                // and the new ResetTime is ResetTime plus 2 days, 21 hours ahead.
                                var timeResult = DateTime.Now.Subtract(ticket.ResetTime);
                                // CurrentNumber is set to InitNumber minus 1, so the next new
                                // order's increment produces InitNumber as its ticket.
                                MySqlORM.DB.Update<SettingTickets>(ticket.Id)
                                    .Set(t => t.ResetTime, ticket.ResetTime.AddDays(timeResult.Days + 1))
                                    .Set(t => t.CurrentNumber == t.InitNumber - 1)
                                    .ExecuteAffrows();
                            }

                            uint orderId = order.Order.Id;

                            // Only a new order, with Id 0, takes a ticket number; an existing
                            // order keeps the TicketNum it arrived with.
                            if(orderId == 0)
                            {
                                // The increment is evaluated in SQL from the column, so it uses
                                // the value after any reset above even though the ticket object
                                // read earlier is stale.
                                MySqlORM.DB.Update<SettingTickets>(ticket.Id)
                                    .Set(t => t.CurrentNumber == t.CurrentNumber + 1)
                                    .ExecuteAffrows();

                                // The row is read again to get the incremented number, which
                                // becomes the order's ticket as a string.
                                ticket = MySqlORM.DB.Select<SettingTickets>().ToOne();
                                order.Order.TicketNum = ticket.CurrentNumber.ToString();
                            }

                            // The repository inserts when the key is new and updates otherwise;
                            // the returned entity carries the key used to read the row back.
                            var myOrder = MySqlORM.DB.GetGuidRepository<OrderLists>().InsertOrUpdate(order.Order);

                            // WhereDynamic with the entity selects by its primary key, so order2
                            // holds the row as stored, including columns the database filled in.
                            myOrder = MySqlORM.DB.Select<OrderLists>().WhereDynamic(myOrder).First();
                            order2.Order = myOrder;
                            if (myOrder != null)
                            {
                                // These are the stored item ids before any insert, so items
                                // created below never appear here and are never deleted by the
                                // difference taken after the loop.
                                var dbItems = MySqlORM.DB.Select<OrderItems>().Where(m => m.OrderId == myOrder.Id).ToList(e => e.Id);
                                var existItems = new List<uint>();
                                var myItems = new List<OrderItems>();

                                // An empty or missing item list clears the order, deleting every
                                // item and every additional row under it.
                                if (order.Items == null || !order.Items.Any())
                                {
                                    MySqlORM.DB.Delete<OrderItems>().Where(m => m.OrderId == myOrder.Id).ExecuteAffrows();
                                    MySqlORM.DB.Delete<OrderItemAdditionals>().Where(m => m.OrderId == myOrder.Id).ExecuteAffrows();
                                }
                                else
                                {
                                    foreach (OrderItems item in order.Items)
                                    {
                                        long myItemId;
                                        //Order Item OrderId
                                        if (item.OrderId == 0)
                                        {
                                            // Items sent without an order id, as on a new order,
                                            // are attached to the saved order's id.
                                            item.OrderId = myOrder.Id;
                                        }

                                        OrderItems myItem = null;

                                        //fixed notes error
                                        item.Notes = item.Notes.Replace("\r\n", "").Replace("\r", "").Replace("\n", "");

                                        // Item id 0 means a new row; any other id updates that
                                        // existing row.
                                        if (item.Id == 0)
                                        {
                                            //New
                                            //Check Waiting Order
                                            if(item.Status == -1)
                                            {
                                                LogRecorder.WriteLog("Add Item a:" + item.Id.ToString());
                                                myItemId = MySqlORM.DB.Insert<OrderItems>(item)
                                                .IgnoreColumns(a => new { a.CreatedAt, a.UpdatedAt })
                                                .ExecuteIdentity();
                                            }
                                            else
                                            {
                                                LogRecorder.WriteLog("Add Item b:" + item.Id.ToString());
                                                myItemId = MySqlORM.DB.Insert<OrderItems>(item)
                                                .IgnoreColumns(a => new { a.Status, a.CreatedAt, a.UpdatedAt })
                                                .ExecuteIdentity();
                                            }
                                            

                                            //Get Inserted Id
                                            myItem = MySqlORM.DB.Select<OrderItems>().Where(o => o.Id == myItemId).ToOne();
                                        }
                                        else
                                        {
                                            // The same Status rule applies to updates: a -1 status
                                            // is written, and any other value leaves the stored
                                            // status unchanged.
                                            if (item.Status == -1)
                                            {
                                                //Update
                                                MySqlORM.DB.Update<OrderItems>().SetSource(item)
                                                .IgnoreColumns(a => new { a.CreatedAt, a.UpdatedAt })
                                                .ExecuteAffrows();
                                            }
                                            else
                                            {
                                                //Update
                                                MySqlORM.DB.Update<OrderItems>().SetSource(item)
                                                .IgnoreColumns(a => new { a.Status, a.CreatedAt, a.UpdatedAt })
                                                .ExecuteAffrows();
                                            }
                                            

                                            myItemId = item.Id;
                                            myItem = MySqlORM.DB.Select<OrderItems>().Where(o => o.Id == myItemId).ToOne();
                                        }
                                        // Every item kept or created is recorded here; stored
                                        // items missing from this list are deleted after the loop.
                                        existItems.Add(myItem.Id);

                                        // A null Additionals list removes all of the item's
                                        // additionals, while a non-null list is matched row by row
                                        // against the stored ones.
                                        if (item.Additionals != null)
                                        {
                                            var myAdditionals = MySqlORM.DB.Select<OrderItemAdditionals>().Where(m => m.ParentId == myItem.Id).ToList(e => e.Id);
                                            var myAdds = new List<uint>();

                                            var myAddItems = new List<OrderItemAdditionals>();
                                            foreach (OrderItemAdditionals additional in item.Additionals)
                                            {
                                                //Order Item OrderId
                                                if (additional.OrderId == 0)
                                                {
                                                    // New additionals take the order id and the id of
                                                    // the item just saved, so additionals of an item
                                                    // created in this request are linked correctly.
                                                    additional.OrderId = myOrder.Id;
                                                }

                                                //Order Item ParentId
                                                if (additional.ParentId == 0)
                                                {
                                                    additional.ParentId = myItem.Id;
                                                }

                                                var myAdd = MySqlORM.DB.GetGuidRepository<OrderItemAdditionals>().InsertOrUpdate(additional);
                                                myAddItems.Add(myAdd);
                                                myAdds.Add(myAdd.Id);
                                            }
                                            myItem.Additionals = myAddItems;

                                            // Stored additionals of this item that the request no
                                            // longer includes are deleted by primary key; with
                                            // stored {5, 6, 7} and sent {5, 7}, row 6 is removed.
                                            var deleteAdds = myAdditionals.Except(myAdds).ToList();
                                            MySqlORM.DB.Delete<OrderItemAdditionals>(deleteAdds).ExecuteAffrows();
                                        }
                                        else
                                        {
                                            MySqlORM.DB.Delete<OrderItemAdditionals>().Where(m => m.ParentId == myItem.Id).ExecuteAffrows();
                                        }

                                        myItems.Add(myItem);
                                    }

                                    // Same difference for items: stored item ids of this order not
                                    // in existItems are deleted.
                                    var deleteItems = dbItems.Except(existItems).ToList();
                                    MySqlORM.DB.Delete<OrderItems>(deleteItems).ExecuteAffrows();
                                
                                    // order2.Items is set only in this branch, so the response has
                                    // no item list when the request had no items.
                                    order2.Items = myItems;
                                }


                                //Update Online Order Status
                                var orderItemList = MySqlORM.DB.Select<OrderItems>().Where(item => item.OrderId == myOrder.Id).Where(item => item.Status != -1 ).ToList();
                                // Waiting items with status -1 are excluded, so only active items
                                // count toward the send status.
                                if (orderItemList.Any(i => i.Status == (uint)OrderItemStatusEnum.OrderItemStatus.Pending))  
                                {
                                    // Pending together with Ready gives PartialReady and Pending
                                    // alone gives NotSent; with no Pending item, including when no
                                    // active items exist, the status becomes AllReady.
                                    if (orderItemList.Any(i => i.Status == (uint)OrderItemStatusEnum.OrderItemStatus.Ready))
                                    {
                                        //Update Online Order Status to Partial Prepared
                                        MySqlORM.DB.Update<OrderLists>()
                                        .Set(o => o.SendStatus, (int)OrderSendStatusEnum.OrderSendStatus.PartialReady)
                                        .Where(o => o.Id == myOrder.Id)
                                        .ExecuteAffrows();
                                    }
                                    else
                                    {
                                        //Update Online Order Status to Not Sent
                                        MySqlORM.DB.Update<OrderLists>()
                                        .Set(o => o.SendStatus, (int)OrderSendStatusEnum.OrderSendStatus.NotSent)
                                        .Where(o => o.Id == myOrder.Id)
                                        .ExecuteAffrows();
                                    }
                                }
                                else
                                {
                                    //Update Online Order Status to Prepared
                                    MySqlORM.DB.Update<OrderLists>()
                                    .Set(o => o.SendStatus, (int)OrderSendStatusEnum.OrderSendStatus.AllReady)
                                    .Where(o => o.Id == myOrder.Id)
                                    .ExecuteAffrows();
                                }
                            }

                            LogRecorder.WriteLog("End Order:" + order.Order.Id.ToString());
                        });

                        // order2.Order was read before the send status update above, so the
                        // serialized SendStatus is the value from before this save.
                        string json2 = SerializeData(order2);
                        // Clients are notified only after the transaction has committed, using the
                        // saved order's id and table and the caller's operator id.
                        NotifyClient(order2.Order.Id, order2.Order.TableId, operatorID, (int)OrderUpdateEnum.OrderUpdate.Basic);

                        myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                        GZipResponse(json2, myRequest, myResponse);
                    }
                }
            }
            catch (Exception e)
            {
                myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                GZipResponse(e.Message, myRequest, myResponse);
            }
        }

        /// <summary>
        /// Deletes the order row with the id in the path and returns the number of rows affected,
        /// which is 0 when no such order exists.
        /// </summary>
        private void deleteRoute(HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data)
        {
            try
            {
                using (Stream receiveStream = myRequest.InputStream)
                {
                    using (StreamReader readStream = new StreamReader(receiveStream, myRequest.ContentEncoding))
                    {
                        // An entity holding only the id is used as the condition, so FreeSql
                        // matches it by primary key.
                        OrderLists myOrder = new OrderLists();
                        myOrder.Id = uint.Parse(data["id"]);

                        // Only rows of OrderLists are deleted here; this handler leaves the
                        // order's items and additionals alone.
                        var affRows = MySqlORM.DB.Delete<OrderLists>().Where(myOrder).ExecuteAffrows();

                        string json = SerializeData(affRows);
                        myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                        GZipResponse(json, myRequest, myResponse);
                    }
                }
            }
            catch (Exception e)
            {
                myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                GZipResponse(e.Message, myRequest, myResponse);
            }
        }

    }
}
