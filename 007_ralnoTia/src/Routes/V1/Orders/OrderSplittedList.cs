/*
 * Reads and saves one split of an order over HTTP: a GET route returns the order, the split and
 * the split's items with their additionals and cached language entries, and a POST route saves a
 * posted split. The save upserts the split, its items, their link rows and their additionals
 * inside one transaction. It then removes items dropped from the split unless another split of the
 * same order still links them, recomputes the order totals from all of its splits, and sets the
 * order's send status from the item statuses. Both handlers reply through the base route's gzip
 * helper and turn any exception into a 400 reply that carries the exception message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using SimpleHttp;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;
using static ralnoTia.Enum.ApiMethods;
using ralnoTia.GlobalCache;
using ralnoTia.Models;

namespace ralnoTia.Routes.V1.Orders
{
    /// <summary>
    /// Route handler class; its constructor registers both endpoints with the shared Route table,
    /// so creating an instance is what makes them reachable.
    /// </summary>
    public class OrderSplittedList:BaseRoute
    {
        /// <summary>
        /// Base path for this handler, as resolved by the base route from this instance.
        /// </summary>
        private string route;
        public OrderSplittedList()
        {
            route = GetRoutePath(this);
            // The two path segments arrive in the data dictionary under the keys orderId and
            // splittedId, which GET parses as ulong.
            Route.Add(route + "/{orderId}/{splittedId}", GET, Method.GET.ToString());
            // POST takes no path parameters; the split and order ids come from the JSON body
            // instead.
            Route.Add(route, Save, Method.POST.ToString());

        }

        /// <summary>
        /// Builds the response in three queries plus per-item work: the order, the split (checked
        /// to belong to that order), and the split's link rows, whose OrderItemId values decide
        /// which order items are returned.
        /// </summary>
        private void GET(HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data)
        {
            try
            {
                OrderListModel myOrderSplits = new OrderListModel();
                // A non-numeric or missing orderId makes ulong.Parse throw, which the catch turns
                // into a 400.
                OrderLists myOrder = MySqlORM.DB.Select<OrderLists>().Where(ul => ul.Id == ulong.Parse(data["orderId"])).ToOne();
                myOrderSplits.Order = myOrder;
                // Filtering on both Id and OrderId means a split id from a different order yields
                // no split.
                OrderSplitLists mySplitted = MySqlORM.DB.Select<OrderSplitLists>().Where(ul=>ul.Id== ulong.Parse(data["splittedId"])).Where(ul=>ul.OrderId== ulong.Parse(data["orderId"])).ToOne();
                myOrderSplits.OrderSplit = mySplitted;
                List<OrderSplitItemLists> mySplittedItems = MySqlORM.DB.Select<OrderSplitItemLists>().Where(ul => ul.SplitId == ulong.Parse(data["splittedId"])).Where(ul => ul.OrderId == ulong.Parse(data["orderId"])).ToList();
                List<uint> itemIds = mySplittedItems.Select(e => e.OrderItemId).ToList();
                List<OrderItems> myItems = new List<OrderItems>();
                // All items of the order are loaded once and filtered in memory against itemIds,
                // rather than queried per id.
                List<OrderItems> listItems = MySqlORM.DB.Select<OrderItems>().Where(item => item.OrderId == myOrder.Id).ToList();
                foreach (OrderItems item in listItems)
                {
                    // Skips order items that have no link row in this split, so only the split's
                    // share of the order is returned.
                    if (!itemIds.Contains(item.Id))
                        continue;
                    List<OrderItemAdditionals> myAdditionals = new List<OrderItemAdditionals>();
                    // Language entries come from the in-memory cache, matched on the catalogue
                    // item id and the item form type.
                    item.Language = CommonCache.LanguageList.Where(c => c.RefId == item.ItemId).Where(c => c.FormSlug == (byte)ralnoTia.Enum.FormSlug.Types.Item).ToList();
                    List<OrderItemAdditionals> orderItemAdditionals = MySqlORM.DB.Select<OrderItemAdditionals>().Where(additonal => additonal.ParentId == item.Id).ToList();

                    foreach (OrderItemAdditionals orderItemAdditional in orderItemAdditionals)
                    {
                        // For additionals, the form type to match is taken from the additional's
                        // own ItemProperty rather than a fixed type.
                        orderItemAdditional.Language = CommonCache.LanguageList.Where(c => c.RefId == orderItemAdditional.ItemId).Where(c => c.FormSlug == orderItemAdditional.ItemProperty).ToList();
                        // Tag names are looked up by TagMethod against the cache entries of the
                        // modifier-tag form type; RefId is cast to long for the comparison.
                        orderItemAdditional.TagLanguage = CommonCache.LanguageList.Where(c => (long)c.RefId == orderItemAdditional.TagMethod).Where(c => c.FormSlug == (byte)ralnoTia.Enum.FormSlug.Types.ModifierTag).ToList();
                        myAdditionals.Add(orderItemAdditional);
                    }
                    item.Additionals = myAdditionals;
                    // Attaches this split's link row for the item, which carries the
                    // split-specific quantity; the OrderId filter keeps it to the same order.
                    item.OrderSplitItemList = mySplittedItems.Where(o => o.OrderItemId == item.Id).Where(o => o.OrderId == item.OrderId).FirstOrDefault();
                    myItems.Add(item);
                }
                myOrderSplits.Items = myItems;
                string myData = SerializeData(myOrderSplits);
                myResponse.WithCORS();
                myResponse.WithCode(HttpStatusCode.OK);
                GZipResponse(myData, myRequest, myResponse);
            }
            catch (Exception e)
            {
                myResponse.WithContentType("application/json");
                myResponse.WithCORS();
                myResponse.WithCode(HttpStatusCode.BadRequest);
                GZipResponse(e.Message, myRequest, myResponse);
            }
        }

        /// <summary>
        /// Expects a JSON OrderListModel whose OrderSplit and Order ids identify the split. Its
        /// Items list is the complete new content of the split: anything the split linked before
        /// and is not in the list gets unlinked.
        /// </summary>
        private void Save(HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data)
        {
            try
            {
                using (Stream inputStream = myRequest.InputStream)
                {
                    using (var reader = new StreamReader(inputStream, myRequest.ContentEncoding))
                    {
                        var requestStr = reader.ReadToEnd();
                        var orderListModel = JsonConvert.DeserializeObject<OrderListModel>(requestStr);
                        // A missing OperatorID header gives 0; a non-numeric one throws and ends
                        // in a 400.
                        uint OperatorID = myRequest.Headers.Get("OperatorID") == null ? 0 : uint.Parse(myRequest.Headers.Get("OperatorID"));
                        OrderListModel order = new OrderListModel();
                        // Taken before the transaction starts, this is the set of order item ids
                        // the split linked before the save. The later deletions compare against
                        // it.
                        List<uint> mySplitItems = MySqlORM.DB.Select<OrderSplitItemLists>()
                                                                .Where(ul => ul.SplitId == orderListModel.OrderSplit.Id)
                                                                .Where(ul => ul.OrderId == orderListModel.Order.Id)
                                                                .ToList(e => e.OrderItemId);
                        // All database writes for the save run inside this transaction; the
                        // response is only built after it returns.
                        MySqlORM.DB.Transaction(() =>
                        {
                            OrderLists myOrder = orderListModel.Order;
                            // Inserts a new split or updates the existing one; the returned entity
                            // is what goes back to the client.
                            OrderSplitLists mySplit = MySqlORM.DB.GetGuidRepository<OrderSplitLists>().InsertOrUpdate(orderListModel.OrderSplit);
                            order.OrderSplit = mySplit;
                            // Looks up the stored order using the posted order object as a dynamic
                            // filter, so later updates work on the stored values rather than the
                            // posted ones.
                            myOrder = MySqlORM.DB.Select<OrderLists>().WhereDynamic(myOrder).First();
                            order.Order = myOrder;

                            if (myOrder != null && mySplit != null)
                            {
                                List<uint> itemIds = new List<uint>();
                                List<OrderItems> myItems = new List<OrderItems>();
                                // Empty or missing Items clears the split. Example: the split
                                // linked items {5, 7} and another split links {7}, so deleteIds is
                                // {5}: item 5 and its additionals are deleted, item 7 survives,
                                // and all of this split's link rows are removed.
                                if (orderListModel.Items == null || orderListModel.Items.Any() is false)
                                {
                                    List<uint> sharedIds = MySqlORM.DB.Select<OrderSplitItemLists>()
                                                                      .Where(m => m.OrderId == myOrder.Id)
                                                                      .Where(m => m.SplitId != orderListModel.OrderSplit.Id)
                                                                      .ToList(e => e.OrderItemId);
                                    List<uint> deleteIds = mySplitItems.Except(sharedIds).ToList();
                                    MySqlORM.DB.Delete<OrderItems>().Where(m => m.OrderId == myOrder.Id).Where(m => deleteIds.Contains(m.Id)).ExecuteAffrows();
                                    MySqlORM.DB.Delete<OrderItemAdditionals>().Where(m => m.OrderId == myOrder.Id).Where(m => deleteIds.Contains(m.ParentId)).ExecuteAffrows();
                                    MySqlORM.DB.Delete<OrderSplitItemLists>().Where(m => m.OrderId == myOrder.Id).Where(m => m.SplitId == orderListModel.OrderSplit.Id).ExecuteAffrows();
                                }
                                else
                                {
                                    foreach (OrderItems item in orderListModel.Items)
                                    {
                                        // New items arrive with OrderId 0 and are attached to the
                                        // stored order before the upsert.
                                        if (item.OrderId == 0) item.OrderId = myOrder.Id;
                                        OrderItems myItem = MySqlORM.DB.GetGuidRepository<OrderItems>().InsertOrUpdate(item);
                                        itemIds.Add(myItem.Id);
                                        // For a newly inserted item the link row has no item id
                                        // yet, so the id produced by the upsert is filled in. Each
                                        // posted item must carry an OrderSplitItemList or this
                                        // line throws.
                                        if (item.OrderSplitItemList.OrderItemId == 0) item.OrderSplitItemList.OrderItemId = myItem.Id;
                                        MySqlORM.DB.GetGuidRepository<OrderSplitItemLists>().InsertOrUpdate(item.OrderSplitItemList);
                                        if (item.Additionals != null)
                                        {
                                            // Ids of the additionals stored before this save;
                                            // whatever is not re-saved below is deleted. Example:
                                            // stored {11, 12, 13}, saved {11, 14}, so {12, 13} are
                                            // deleted.
                                            List<uint> tempIds = MySqlORM.DB.Select<OrderItemAdditionals>().Where(m => m.ParentId == myItem.Id).ToList(e => e.Id);
                                            List<uint> _addIds = new List<uint>();
                                            List<OrderItemAdditionals> myAdds = new List<OrderItemAdditionals>();
                                            foreach (OrderItemAdditionals additional in item.Additionals)
                                            {
                                                if (additional.OrderId == 0) additional.OrderId = myOrder.Id;
                                                if (additional.ParentId == 0) additional.ParentId = myItem.Id;
                                                OrderItemAdditionals myAdditional = MySqlORM.DB.GetGuidRepository<OrderItemAdditionals>().InsertOrUpdate(additional);
                                                myAdds.Add(myAdditional);
                                                _addIds.Add(myAdditional.Id);
                                            }
                                            myItem.Additionals = myAdds;
                                            List<uint> disIds = tempIds.Except(_addIds).ToList();
                                            MySqlORM.DB.Delete<OrderItemAdditionals>(disIds).ExecuteAffrows();
                                        }
                                        else
                                            MySqlORM.DB.Delete<OrderItemAdditionals>().Where(m => m.OrderId == myOrder.Id).Where(m => m.ParentId == myItem.Id).ExecuteAffrows();
                                        myItems.Add(myItem);
                                    }

                                    // Items the split linked before but are missing from the
                                    // posted list. Example: previously {5, 7, 9}, posted {5, 9},
                                    // so 7 is discarded.
                                    List<uint> discardIds = mySplitItems.Except(itemIds).ToList();

                                    foreach (uint id in discardIds)
                                    {
                                        // Checks whether any other split of the same order still
                                        // links this item; if one does, the item row is kept.
                                        bool isInSplitted = MySqlORM.DB.Select<OrderSplitItemLists>()
                                                                       .Where(m => m.OrderId == myOrder.Id)
                                                                       .Where(m => m.SplitId != orderListModel.OrderSplit.Id)
                                                                       .Where(m => m.OrderItemId == id)
                                                                       .Any();
                                        if (!isInSplitted)
                                        {
                                            // Before an unshared item is deleted, its total is
                                            // subtracted from the stored order total.
                                            decimal itemTotal = MySqlORM.DB.Select<OrderItems>(id).ToOne(o => o.Total);
                                            MySqlORM.DB.Update<OrderLists>()
                                                        .Where(o => o.Id == myOrder.Id)
                                                        .Set(o => o.Total - itemTotal)
                                                        .ExecuteAffrows();
                                            MySqlORM.DB.Delete<OrderItems>(id).ExecuteAffrows();
                                        }
                                        // Reads how many units this split held of the item and
                                        // subtracts them from the item's quantity. If the item row
                                        // was just deleted, that update matches no row.
                                        uint Qty = MySqlORM.DB.Select<OrderSplitItemLists>()
                                                            .Where(m => m.OrderId == myOrder.Id)
                                                            .Where(m => m.SplitId == orderListModel.OrderSplit.Id)
                                                            .Where(m => m.OrderItemId == id)
                                                            .ToOne(o => o.Quantity);

                                        MySqlORM.DB.Update<OrderItems>(id).Set(i => i.Quantity - Qty).ExecuteAffrows();
                                        // Removes this split's link row for the discarded item, so
                                        // the item no longer appears in the split.
                                        MySqlORM.DB.Delete<OrderSplitItemLists>()
                                                        .Where(m => m.OrderId == myOrder.Id)
                                                        .Where(m => m.SplitId == orderListModel.OrderSplit.Id)
                                                        .Where(m => m.OrderItemId == id).ExecuteAffrows();

                                    }
                                }
                                order.Items = myItems;
                                // Only splits and items with a non-negative Status count toward
                                // the recomputed order figures.
                                List<OrderSplitLists> splits = MySqlORM.DB.Select<OrderSplitLists>()
                                                                        .Where(o => o.OrderId == myOrder.Id)
                                                                        .Where(o => o.Status >= 0).ToList();
                                List<OrderItems> items = MySqlORM.DB.Select<OrderItems>()
                                                                    .Where(o => o.OrderId == myOrder.Id)
                                                                    .Where(o => o.Status >= 0)
                                                                    .ToList();
                                // The order subtotal includes each split's adjust fee. The
                                // remaining money fields are plain sums over the splits, except
                                // ItemDiscount, which is summed over the items.
                                myOrder.Subtotal = splits.Sum(s => s.Subtotal + s.AdjustFee);
                                myOrder.Tax = splits.Sum(s => s.Tax);
                                myOrder.DeliveryFee = splits.Sum(s => s.DeliveryFee);
                                myOrder.ServiceFee = splits.Sum(s => s.ServiceFee);
                                myOrder.Tips = splits.Sum(s => s.Tips);
                                myOrder.Gratuity = splits.Sum(s => s.Gratuity);
                                myOrder.Cdp = splits.Sum(s => s.Cdp);
                                myOrder.Total = splits.Sum(s => s.Total);
                                myOrder.ItemDiscount = items.Sum(s => s.Discount);
                                myOrder.OrderDiscount = splits.Sum(s => s.OrderDiscount);
                                // ServerTag and OperatorId are the only fields taken from the
                                // posted order; everything else comes from the stored row and the
                                // sums above.
                                myOrder.ServerTag = orderListModel.Order.ServerTag;
                                myOrder.OperatorId = orderListModel.Order.OperatorId;
                                MySqlORM.DB.GetGuidRepository<OrderLists>().InsertOrUpdate(myOrder);

                                // Send status is derived from every non-deleted item of the order,
                                // across all splits and not only the saved one.
                                List<OrderItems> mergedItems = MySqlORM.DB.Select<OrderItems>().Where(item => item.OrderId == myOrder.Id).Where(item => item.Status != (int)OrderItemStatus.Deleted).ToList();
                                // Submitted items mixed with fired items give status 3; submitted
                                // items without fired ones give 0.
                                if (mergedItems.Any(i => i.Status == (int)OrderItemStatus.Submitted))
                                {
                                    if (mergedItems.Any(i => i.Status == (int)OrderItemStatus.Fired))
                                        MySqlORM.DB.Update<OrderLists>().Set(o => o.SendStatus, 3).Where(o => o.Id == myOrder.Id).ExecuteAffrows(); // Partial
                                    else
                                        MySqlORM.DB.Update<OrderLists>().Set(o => o.SendStatus, 0).Where(o => o.Id == myOrder.Id).ExecuteAffrows(); // Submitted
                                }
                                else
                                {
                                    // No submitted item among the remaining items gives status 1,
                                    // including when no items are left.
                                    MySqlORM.DB.Update<OrderLists>().Set(o => o.SendStatus, 1).Where(o => o.Id == myOrder.Id).ExecuteAffrows();// Fired
                                }
                            }
                        });
                        // Serialization and the client notification happen only after the
                        // transaction has returned.
                        string myData = SerializeData(order);
                        // Tells connected clients about the order and table using the split
                        // broadcast mode and the operator from the header.
                        NotifyClient(order.Order.Id, order.Order.TableId, OperatorID, (byte)BroadCastMode.Split);
                        myResponse.WithContentType("application/json");
                        myResponse.WithCORS();
                        myResponse.WithCode(HttpStatusCode.OK);
                        GZipResponse(myData, myRequest, myResponse);
                    }
                }
            }
            catch (Exception e)
            {
                myResponse.WithContentType("application/json");
                myResponse.WithCORS();
                myResponse.WithCode(HttpStatusCode.BadRequest);
                GZipResponse(e.Message, myRequest, myResponse);
            }
        }
    }
}
