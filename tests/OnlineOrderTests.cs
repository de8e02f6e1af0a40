/*
 * Runs a local order-platform server, points the online-order settings cache at it, starts order
 * syncing and polls the database until the pulled order shows up. The other tests go through the
 * HTTP routes alone: an online order inserted straight into the database is listed, filtered, paid
 * and summed in the report, and a platform-shaped menu is stored with its ids remapped and read
 * back. Tickets and names use DateTime.Now.Ticks, so rows from earlier runs don't match.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using OrderPlatform;
using ralnoTia.Common;
using ralnoTia.Entity.Menus;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.Service;
using Xunit;
using static ralnoTia.Common.MySqlORM;

// Orders pulled from the online-ordering platform (stand-in stubs/OrderPlatform), online orders and
// their payments, the online report and the menu exchange with the platform.
[Collection("Server")]
public class OnlineOrderTests
{
    readonly ServerFixture server;

    public OnlineOrderTests(ServerFixture server) { this.server = server; }

    /// <summary>
    /// Unlike MenuTests, this prepends "v1/", so callers pass paths without it.
    /// </summary>
    Task<JToken> Call(string method, string path, object body = null) => server.Call(method, "v1/" + path, body);

    /// <summary>
    /// A paid pickup order with subtotal 10, tax 0.7 and tips 2, for a platform total of 12.7,
    /// holding one Tea line at 10.
    /// </summary>
    static string PaidPickup(string ticket) => JObject.FromObject(new
    {
        tax = 0.7m, subtotal = 10m, total = 12.7m, tips = 2m, customFees = new { total = 0 }, orderParams = new { name = "Ann" },
        order = new { ticket_number = ticket, order_type = 1, is_paid = 1, phone = 5551234567, notes = "ring", created_at = DateTime.Now,
            item = new[] { new { item_name = "Tea", price = 10m, quantity = 1, total = 10m, options = new object[0] } } }
    }).ToString();

    /// <summary>
    /// The order is checked at once, then up to 59 more times 500 ms apart, about 30 seconds in
    /// all, before a TimeoutException naming the ticket. The stored ticket number is the platform's
    /// ticket with "uOrder" in front.
    /// </summary>
    static async Task<OrderLists> Pulled(string ticket)
    {
        for (int i = 0; i < 60; i++, await Task.Delay(500))
        {
            var order = DB.Select<OrderLists>().Where(o => o.TicketNum == "uOrder" + ticket).ToOne();
            if (order != null) return order;
        }
        throw new TimeoutException(ticket);
    }

    [Fact]
    public async Task PaidPickup_IsPulledOnceWithItemsAndPayment()
    {
        // Both tickets share the same tick-based suffix style but differ by prefix, so they never
        // collide with each other or with earlier runs.
        string a = "A" + DateTime.Now.Ticks, b = "B" + DateTime.Now.Ticks;
        // The platform listens on port 18097 with store id "7" and token "secret", the same three
        // values the settings cache is given below.
        using (var platform = new OrderPlatformServer("http://127.0.0.1:18097/", "7", "secret"))
        {
            platform.Start();
            // The settings are assigned after InitCache, so whatever the cache load puts in those
            // fields is replaced by the local platform's address, store id and token.
            InitCacheList.InitCache();
            (OnlineOrderSettingCache.API, OnlineOrderSettingCache.StoreId, OnlineOrderSettingCache.Token) = ("http://127.0.0.1:18097/", "7", "secret");
            (OnlineOrderSettingCache.StationId, OnlineOrderSettingCache.OperatorId) = ("1", "1");
            platform.Add(PaidPickup(a));
            new SyncOrderService();
            var order = await Pulled(a);
            // The expected total is 10.7, the platform's 12.7 less the 2 tips. The notes join
            // name, phone and notes, giving "Ann, 5551234567:ring".
            Assert.Equal((9, 10.7m, "Ann, 5551234567:ring"), (order.OrderType, order.Total, order.Notes));
            Assert.Equal("Tea", DB.Select<OrderItems>().Where(i => i.OrderId == order.Id).ToList().Single().ItemName);
            var payment = DB.Select<OrderPayments>().Where(p => p.OrderId == order.Id).ToList().Single();
            // The payment records the same 10.7 as the order total, with the fixed method 6 and
            // terminal -2.
            Assert.Equal((6, -2, 10.7m), (payment.PaymentMethod, payment.Terminal, payment.Paid));
            // Pulling a second order proves a later sync pass ran, so the count below shows that
            // ticket a was not stored a second time.
            platform.Add(PaidPickup(b));
            new SyncOrderService();
            await Pulled(b);
            Assert.Equal(1, DB.Select<OrderLists>().Where(o => o.TicketNum == "uOrder" + a).Count());
        }
    }

    [Fact]
    public async Task OnlineOrder_ListedFilteredPaidAndCountedInReport()
    {
        string tag = "o" + DateTime.Now.Ticks;
        // The repository Insert writes the new identity back into the entity, which is where Id
        // comes from.
        uint id = DB.GetRepository<OnlineOrders>().Insert(new OnlineOrders { Orderid = tag, OrderDate = DateTime.Now, Subtotal = 18, Tips = 2, Total = 20 }).Id;
        // Page 1 with size 50 must include the new order.
        Assert.Contains((await Call("GET", "orders/onlineorderlist/1/50")).Select(o => (uint)o["Id"]), x => x == id);
        Assert.Equal(id, (uint)(await Call("GET", "orders/onlineorderlist/filter?orderid=" + tag)).Single()["Id"]);
        await Call("POST", "orders/onlineorderpayment", new { OrderId = id, Type = 1, PaymentMethod = 2, Total = 20, Paid = 20, Status = 1 });
        Assert.Equal(20m, (decimal)(await Call("GET", "orders/onlineorderpayment/" + id)).Single()["Paid"]);
        var report = await Call("GET", "reports/onlineorder/reportonlinesummary/filter?orderid=" + tag);
        Assert.Equal((1, 20m, 2m), ((int)report["orderCount"], (decimal)report["total"], (decimal)report["paymentTips"]));
    }

    [Fact]
    public async Task MenuFromPlatform_IsStoredLinkedAndExportedBack()
    {
        string tag = "P" + DateTime.Now.Ticks;
        var none = new object[0];
        // The ids in this payload are platform ids; links such as group_id, item_id and section_id
        // refer to them, so the import has to map each one to a local id.
        var map = await Call("PUT", "synconlineorder/syncmenu", new { success = true, data = new {
            storeTaxList = new[] { new { id = 10, ref_id = 999999, name = tag, tax = "8" } }, MenuGroup = new[] { new { id = 1, name = tag, status = 1 } },
            MenuCategory = new[] { new { id = 2, group_id = 1, name = tag, status = 1 } },
            MenuItem = new[] { new { id = 3, name = tag, price = 4.5m, status = 1 } },
            MenuItemVariants = new[] { new { id = 5, item_id = 3, name = tag, price = 5.5m, sort = 1 } },
            MenuModifyCategory = new[] { new { id = 6, name = tag, sort = 1, status = 1 } },
            MenuModifyItem = new[] { new { id = 7, category_id = 6, name = tag, price = 0.5m } },
            MenuSection = new[] { new { id = 8, name = tag } },
            MenuCategoryToItem = new[] { new { id = 4, category_id = 2, item_id = 3 } },
            MenuCategoryToModify = none, MenuItemToModify = none, MenuItemToSection = none,
            MenuSectionItem = new[] { new { id = 9, item_id = 3, section_id = 8 } }, MenuSectionModify = none } });
        var category = DB.Select<MenuCategories>().Where(c => c.Name == tag).ToOne();
        Assert.True(DB.Select<SettingTaxLists>().Where(t => t.Name == tag).Any());
        var item = DB.Select<MenuItems>().Where(i => i.Name == tag).ToOne();
        // The category must hold the local group's id, not the platform id 1 it was sent with.
        Assert.Equal(DB.Select<MenuGroups>().Where(g => g.Name == tag).ToOne().Id, category.GroupId);
        Assert.True(DB.Select<MenuCategoriesToItems>().Where(l => l.CategoryId == category.Id && l.ItemId == item.Id).Any());
        var variant = DB.Select<MenuItemVariants>().Where(v => v.Name == tag).ToOne();
        // The variant is linked by the local item id rather than the platform id 3, and keeps its
        // price of 5.5.
        Assert.Equal((item.Id, 5.5m), (variant.ItemId, variant.Price.Value));
        var modifyCategory = DB.Select<ModifyCategories>().Where(c => c.Name == tag).ToOne();
        Assert.Equal(modifyCategory.Id, DB.Select<ModifyItems>().Where(m => m.Name == tag).ToOne().CategoryId);
        var section = DB.Select<MenuSections>().Where(s => s.Name == tag).ToList().Single();
        Assert.True(DB.Select<MenuSectionItems>().Where(l => l.SectionId == section.Id && l.ItemId == item.Id).Any());
        // The reply maps platform ids to local ids: entry 2 keyed "2" gives the local category id
        // and entry 8 keyed "8" the local section id.
        Assert.Equal((category.Id, section.Id), ((uint)map[2]["2"], (uint)map[8]["8"]));
        // A GET on the same route exports the menu, and its categories must include the one just
        // imported.
        Assert.Contains((await Call("GET", "synconlineorder/syncmenu"))["menuCategories"], c => (string)c["Name"] == tag);
    }
}
