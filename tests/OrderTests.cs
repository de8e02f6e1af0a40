/*
 * Drives the order endpoints end to end through the started server, with each test creating its
 * own orders by posting bodies that Order builds. Call sends JSON with the fixture's token and
 * fails the test on any status other than 200, returning the parsed answer. Tests read results
 * back through GET routes and compare item lists by the name-plus-quantity strings from Names.
 * They cover ticket numbering, editing, listing and filters, splits, locking, merging, voids,
 * queues and the websocket notice for a new order.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ralnoTia.Common;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.Tables;
using Xunit;

[Collection("Server")]
public class OrderTests
{
    private readonly ServerFixture server;

    public OrderTests(ServerFixture server) { this.server = server; }

    /// <summary>
    /// Calls that must expect a non-200 status go to server.Send instead.
    /// </summary>
    Task<JToken> Call(string method, string path, object body = null) => server.Call(method, path, body);

    /// <summary>
    /// Id 0 means the item is not saved yet; price, quantity and total are fixed at 5, 1 and 5.
    /// </summary>
    private static JObject Item(string name) => JObject.FromObject(new { Id = 0, ItemId = 1, ItemName = name, Price = 5, Quantity = 1, Total = 5, Notes = "" });

    /// <summary>
    /// Each name becomes one item, so Order("Soup", "Tea") carries two items.
    /// </summary>
    private static JObject Order(params string[] names) =>
        JObject.FromObject(new { Order = new { Id = 0, OrderType = 1, StationId = 1, Status = 0 }, Items = names.Select(Item) });

    /// <summary>
    /// An item Soup with Quantity 3 becomes "Soup3".
    /// </summary>
    private static string[] Names(JToken order) => order["Items"].Select(i => (string)i["ItemName"] + i["Quantity"]).ToArray();

    [Fact]
    public async Task NewOrder_TakesNextTicketAndItsItems_NumberingRestartsAfterResetTime()
    {
        var ticket = MySqlORM.DB.Select<SettingTickets>().ToOne();
        // A ResetTime two days back makes the next order restart numbering at InitNumber.
        MySqlORM.DB.Update<SettingTickets>(ticket.Id).Set(t => t.ResetTime, DateTime.Now.AddDays(-2)).ExecuteAffrows();
        var first = await Call("POST", "v1/orders/orderlist", Order("Soup", "Tea"));
        var second = await Call("POST", "v1/orders/orderlist", Order("Rice"));
        // The first order gets InitNumber and the second InitNumber + 1, with both joined into one
        // string for comparison.
        Assert.Equal(ticket.InitNumber + "|" + (ticket.InitNumber + 1), first["Order"]["TicketNum"] + "|" + second["Order"]["TicketNum"]);
        Assert.Equal(new[] { "Soup1", "Tea1" }, Names(first));
        Assert.All(first["Items"], i => Assert.Equal((uint)first["Order"]["Id"], (uint)i["OrderId"]));
        // After the reset the server has moved ResetTime into the future.
        Assert.True(MySqlORM.DB.Select<SettingTickets>().ToOne().ResetTime > DateTime.Now);
    }

    [Fact]
    public async Task EditOrder_ChangesItems_KeepsTicket()
    {
        var order = await Call("POST", "v1/orders/orderlist", Order("Soup", "Tea"));
        // The returned order keeps its Id, so posting it back edits it; the first item's quantity
        // becomes 3 and the second item is replaced by a new Cake item.
        order["Items"][0]["Quantity"] = 3;
        order["Items"][1] = Item("Cake");
        var edited = await Call("POST", "v1/orders/orderlist", order);
        Assert.Equal(new[] { "Soup3", "Cake1" }, Names(edited));
        Assert.Equal(new[] { "Soup3", "Cake1" }, Names(await Call("GET", "v1/orders/orderlist/" + order["Order"]["Id"])));
        // Editing keeps the ticket number the order got at creation.
        Assert.Equal((string)order["Order"]["TicketNum"], (string)edited["Order"]["TicketNum"]);
    }

    [Fact]
    public async Task ListsFiltersHistoryAndTable_FindTheOrder()
    {
        // Tick-based tag and customer values keep the filters below from matching rows from other
        // runs; the customer id is taken modulo 1000000000 so it fits in uint.
        string tag = "t" + DateTime.Now.Ticks;
        uint table = MySqlORM.DB.GetRepository<ZoneTables>().Insert(new ZoneTables { Name = tag }).Id, customer = (uint)(DateTime.Now.Ticks % 1000000000);
        var body = Order("Soup", "Tea");
        body["Order"]["TableId"] = table; body["Order"]["TableTag"] = tag; body["Order"]["CardNumber"] = tag; body["Order"]["CustomerId"] = customer; body["Order"]["PaymentMethod"] = 2;
        uint id = (uint)(await Call("POST", "v1/orders/orderlist", body))["Order"]["Id"];
        Assert.Contains(await Call("GET", "v1/orders/orderlist/1/1000000"), o => (uint)o["Id"] == id);
        Assert.Equal(new[] { "Soup1", "Tea1" }, Names(await Call("GET", "v1/orders/orderlist/" + id)));
        Assert.Equal(id, (uint)(await Call("GET", "v1/orders/orderlist/1/10/filter?orderType=1&orderStatus=0&cardNum=" + tag)).Single()["Id"]);
        // orderfilters answers a bool; no order has payment method 9, so the second query is
        // false.
        Assert.True((bool)await Call("GET", "v1/orders/orderfilters/filter?orderType=1&paymentMethod=2&tableTag=" + tag));
        Assert.False((bool)await Call("GET", "v1/orders/orderfilters/filter?paymentMethod=9&tableTag=" + tag));
        // History wraps its results in a List property.
        Assert.Equal(id, (uint)(await Call("GET", "v1/orders/orderhistory/1/10/filter?customerId=" + customer))["List"].Single()["Id"]);
        Assert.Equal(id, (uint)(await Call("GET", "v1/table/zonetableorderlist/" + table)).Single()["OrderList"].Single()["Id"]);
    }

    [Fact]
    public async Task SplitOrderInTwo_ReadsBothSplits()
    {
        var order = await Call("POST", "v1/orders/orderlist", Order("Soup", "Tea"));
        uint id = (uint)order["Order"]["Id"];
        // Posts one split per item, each holding that item with quantity 1.
        await Call("POST", "v1/orders/ordersplit", order["Items"].Select(i => new { OrderId = id, Total = 5, SplitItemLists = new[] { new { OrderId = id, OrderItemId = (uint)i["Id"], Quantity = 1 } } }));
        var splits = await Call("GET", "v1/orders/ordersplit/" + id);
        // The splits come back in the same order as the items they were built from.
        Assert.Equal(order["Items"].Select(i => (uint)i["Id"]), splits.Select(s => (uint)s["SplitItemLists"].Single()["OrderItemId"]));
        Assert.Equal(new[] { "Tea1" }, Names(await Call("GET", "v1/orders/ordersplittedlist/" + id + "/" + splits[1]["Id"])));
        // After the two splits, IsSplit on the order reads 2.
        Assert.Equal(2, (int)(await Call("GET", "v1/orders/orderlist/" + id))["Order"]["IsSplit"]);
    }

    [Fact]
    public async Task EmptiedSplit_KeepsItemsSharedWithOtherSplits()
    {
        var order = await Call("POST", "v1/orders/orderlist", Order("Soup"));
        uint id = (uint)order["Order"]["Id"], item = (uint)order["Items"][0]["Id"];
        // Both splits point at the same single Soup item.
        await Call("POST", "v1/orders/ordersplit", new[] { 1, 2 }.Select(n => new { OrderId = id, Total = 5, SplitItemLists = new[] { new { OrderId = id, OrderItemId = item, Quantity = 1 } } }));
        var splits = await Call("GET", "v1/orders/ordersplit/" + id);
        // Re-posts the first split; the second split must still list Soup1 afterwards, so the item
        // both splits share survives.
        await Call("POST", "v1/orders/ordersplittedlist", new { Order = new { Id = id }, OrderSplit = splits[0] });
        Assert.Equal(new[] { "Soup1" }, Names(await Call("GET", "v1/orders/ordersplittedlist/" + id + "/" + splits[1]["Id"])));
    }

    [Fact]
    public async Task OrderLocker_UnlockLetsAnotherTillLock()
    {
        uint id = (uint)(await Call("POST", "v1/orders/orderlist", Order("Soup")))["Order"]["Id"];
        // Station A locks and then unlocks (1 then 0); station B's lock then succeeds, each call
        // answering 1.
        Assert.Equal(1, (int)await Call("PUT", "v1/orders/orderlocker/" + id + "/A/1"));
        Assert.Equal(1, (int)await Call("PUT", "v1/orders/orderlocker/" + id + "/A/0"));
        Assert.Equal(1, (int)await Call("PUT", "v1/orders/orderlocker/" + id + "/B/1"));
    }

    [Fact]
    public async Task MergeOrders_MovesItemsToMaster_ClosesSlave()
    {
        var master = await Call("POST", "v1/orders/orderlist", Order("Soup"));
        var slave = await Call("POST", "v1/orders/orderlist", Order("Tea"));
        await Call("POST", "v1/orders/ordermerge", new { MasterID = master["Order"]["Id"], SlaveID = slave["Order"]["Id"], MasterOrder = master["Order"] });
        Assert.Equal(new[] { "Soup1", "Tea1" }, Names(await Call("GET", "v1/orders/orderlist/" + master["Order"]["Id"])));
        // The merged-away order is left with Status -1.
        Assert.Equal(-1, (int)(await Call("GET", "v1/orders/orderlist/" + slave["Order"]["Id"]))["Order"]["Status"]);
    }

    [Fact]
    public async Task VoidItemAndOrder_RecordsVoids_VoidedOrderIsLocked()
    {
        var order = await Call("POST", "v1/orders/orderlist", Order("Soup", "Tea"));
        uint id = (uint)order["Order"]["Id"];
        // Voids the second item before voiding the whole order, so two void records exist, with
        // notes "item" and "order".
        await Call("POST", "v1/orders/orderitemvoid", new[] { new { OrderId = id, OrderItemId = order["Items"][1]["Id"], ItemId = 1, Quantity = 1, Notes = "item" } });
        await Call("POST", "v1/orders/ordervoid", new { OrderId = id, Notes = "order" });
        Assert.Equal(new[] { "item", "order" }, (await Call("GET", "v1/orders/ordervoid/filter?orderId=" + id)).Select(v => (string)v["Notes"]).OrderBy(n => n));
        var voided = await Call("GET", "v1/orders/orderlist/" + id);
        // Every item and the order itself end with Status -1.
        Assert.All(voided["Items"].Append(voided["Order"]), o => Assert.Equal(-1, (int)o["Status"]));
        // Send is used directly because Call would fail on the expected 400; posting the original
        // order again is refused.
        Assert.Equal((HttpStatusCode.BadRequest, "Order Locked!"), await server.Send("POST", "v1/orders/orderlist", order.ToString(), server.Token));
    }

    [Fact]
    public async Task OrderQueue_AddSetStatusReadDelete()
    {
        uint id = (uint)(await Call("POST", "v1/orders/orderlist", Order("Soup")))["Order"]["Id"];
        await Call("POST", "v1/orders/orderqueues", new { OrderId = id, DisplayerId = 1, TicketNum = "7", Status = 0 });
        Assert.Contains(await Call("GET", "v1/orders/orderqueues"), q => (uint)q["OrderId"] == id);
        // The PUT answers the string "1" and the DELETE the number 1, so they are compared
        // differently.
        Assert.Equal("1", (string)await Call("PUT", "v1/orders/orderqueues", new { OrderId = id, Status = 1 }));
        Assert.Equal(1, (int)(await Call("GET", "v1/orders/orderqueues/" + id))["Status"]);
        Assert.Equal(1, (int)await Call("DELETE", "v1/orders/orderqueues/" + id));
        // After the delete, the GET answers a JSON null.
        Assert.Equal(JTokenType.Null, (await Call("GET", "v1/orders/orderqueues/" + id)).Type);
    }

    [Fact]
    public async Task NewOrder_NotifiesWebsocketClients()
    {
        using (var ws = new ClientWebSocket())
        {
            var buffer = new byte[4096];
            await ws.ConnectAsync(new Uri(server.Settings["websocket_address"].Value), CancellationToken.None);
            // Discards the greeting sent on connect.
            await ws.ReceiveAsync(new ArraySegment<byte>(buffer), new CancellationTokenSource(5000).Token);
            uint id = (uint)(await Call("POST", "v1/orders/orderlist", Order("Soup")))["Order"]["Id"];
            JObject message;
            // Skips notices for other orders until one carries this order's id; each read times
            // out after 5 seconds, so the loop ends with an exception rather than hanging.
            do
            {
                var r = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), new CancellationTokenSource(5000).Token);
                message = JObject.Parse(Encoding.UTF8.GetString(buffer, 0, r.Count));
            } while ((uint?)message.SelectToken("Data.OrderId") != id);
            // Code 1 marks the new-order notice.
            Assert.Equal(1, (int)message["Code"]);
        }
    }
}
