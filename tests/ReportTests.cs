/*
 * Seeds one day of report data once for all tests in the class and checks report endpoints against
 * totals derived from those rows. Static fields hold the token, the item id and the seeded day, so
 * every instance reuses them. The first constructor to run seeds under a lock, using a null token
 * as the signal that seeding has not happened yet. Get and Post fail with the path and body on any
 * status other than 200, and Totals compares named fields as a single string.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.SystemSetting;
using Xunit;
using static ralnoTia.Common.MySqlORM;

// One day (its own date, far back) of a paid order and an open one, with items, payments and gift card
// history rows, under a menu item, category, menu type, order type and platform of their own.
[Collection("Server")]
public class ReportTests
{
    static readonly object once = new object();
    /// <summary>
    /// Adds 0 to 6999 days to a fixed base day, chosen from the current second, so separate runs
    /// land on different days.
    /// </summary>
    static readonly DateTime day = new DateTime(2001, 1, 1).AddDays(DateTime.Now.Ticks / TimeSpan.TicksPerSecond % 7000);
    static readonly string tag = "R" + DateTime.Now.Ticks, range = "filter?startDate=" + day.ToString("yyyy-MM-dd") + "&endDate=" + day.ToString("yyyy-MM-dd");
    static string token;
    static uint item;
    readonly ServerFixture server;

    public ReportTests(ServerFixture server)
    {
        this.server = server;
        // Wait blocks the constructor; the lock keeps seeding to a single run when instances are
        // built concurrently.
        lock (once) if (token == null) Seed().Wait();
    }

    async Task<JToken> Get(string path)
    {
        var (code, text) = await server.Send("GET", "v1/reports/" + path, null, token);
        Assert.True(code == HttpStatusCode.OK, path + ": " + text);
        return JToken.Parse(text);
    }

    async Task<JToken> Post(string path, object body)
    {
        var (code, text) = await server.Send("POST", path, JToken.FromObject(body).ToString(), token);
        Assert.True(code == HttpStatusCode.OK, path + ": " + text);
        return JToken.Parse(text);
    }

    async Task Seed()
    {
        token = await server.Login();
        uint type = (uint)DB.Insert(new SettingMenuType { Title = tag, Status = 1 }).ExecuteIdentity();
        // The range 1000 to 30999 fits in a short; this scope is the seeded orders' OrderType, and
        // its tag is the key that summaries report per order type.
        short scope = (short)(1000 + DateTime.Now.Ticks % 30000);
        DB.Insert(new SystemOrderType { Scope = scope, Slug = tag, Title = tag, Status = 1 }).ExecuteAffrows();
        uint platform = (uint)DB.Insert(new PlatformLists { Name = tag }).ExecuteIdentity();
        // The category endpoint returns a list; the first entry's Id is taken.
        uint category = (uint)(await Post("v1/menus/category", new { lists = new[] { new { Name = tag, Status = 1 } } }))[0]["Id"];
        // Quantity 7 is the stock that the stock report must return.
        item = (uint)(await Post("v1/menus/item", new { Item = new { Name = tag, Price = 5, Status = 1, MenuType = type, Quantity = 7 }, Category = new[] { new { CategoryId = category } } }))["Item"]["Id"];

        // The paid order totals 25; the open one has the default status and a total of 8, which
        // the reports count as unpaid.
        uint paid = (uint)DB.Insert(new OrderLists { OrderType = scope, Platform = platform, OperatorId = 1, TicketNum = tag, Status = 1, Subtotal = 20, Tax = 2, Gratuity = 3, ItemDiscount = 1, Total = 25 }).ExecuteIdentity();
        uint open = (uint)DB.Insert(new OrderLists { OrderType = scope, OperatorId = 1, TicketNum = tag, Total = 8 }).ExecuteIdentity();
        DB.Insert(new OrderItems { OrderId = paid, ItemId = item, ItemName = tag, MenuType = type, Quantity = 4, Total = 20, Tax = 1.5m, Status = 1 }).ExecuteAffrows();
        // This voided item (status -1, quantity 9) must stay out of the sell reports, which show
        // only 4 and 20.
        DB.Insert(new OrderItems { OrderId = paid, ItemId = item, ItemName = tag, MenuType = type, Quantity = 9, Total = 45, Status = -1 }).ExecuteAffrows();
        DB.Insert(new OrderPayments { OrderId = paid, PaymentMethod = 2, Type = 1, Paid = 10, Status = 1 }).ExecuteAffrows();
        DB.Insert(new OrderPayments { OrderId = paid, PaymentMethod = 1, Type = 1, Paid = 15, Tips = 2, Cdp = 0.5m, Status = 1 }).ExecuteAffrows();
        // The status -1 payment of 99 still counts in the unfiltered payment list (10 + 15 + 99 =
        // 124).
        DB.Insert(new OrderPayments { OrderId = paid, PaymentMethod = 2, Type = 1, Paid = 99, Status = -1 }).ExecuteAffrows();
        // Each tuple holds a type, an amount and a price; the reports give 1 new card, 6 charged,
        // 20 added and 18 in sales.
        var cards = new[] { (GiftCardHistories.TypeCode.News, 50m, 0m), (GiftCardHistories.TypeCode.Charge, 6m, 0m), (GiftCardHistories.TypeCode.Add, 20m, 18m) }
            .Select(g => (uint)DB.Insert(new GiftCardHistories { Card = tag, Type = (sbyte)g.Item1, Amount = g.Item2, Price = g.Item3, Status = 1 }).ExecuteIdentity()).ToArray();
        // Inserts stamp the current time, so CreatedAt is moved to noon of the seeded day to put
        // every row inside the range.
        DB.Update<OrderLists>().Set(o => o.CreatedAt, day.AddHours(12)).Where(o => o.Id == paid || o.Id == open).ExecuteAffrows();
        DB.Update<OrderItems>().Set(o => o.CreatedAt, day.AddHours(12)).Where(o => o.OrderId == paid).ExecuteAffrows();
        DB.Update<OrderPayments>().Set(o => o.CreatedAt, day.AddHours(12)).Where(o => o.OrderId == paid).ExecuteAffrows();
        DB.Update<GiftCardHistories>().Set(o => o.CreatedAt, day.AddHours(12)).Where(o => cards.Contains(o.Id)).ExecuteAffrows();
    }

    /// <summary>
    /// Drops trailing zeros, so 0.50 becomes "0.5" and 25.00 becomes "25".
    /// </summary>
    static string N(JToken v) => ((decimal)v).ToString("0.##");

    /// <summary>
    /// For "a=1 b=2" this looks up report["a"] and report["b"] and rebuilds the string, so a
    /// failure shows every field at once.
    /// </summary>
    static void Totals(JToken report, string expected) =>
        Assert.Equal(expected, string.Join(" ", expected.Split(' ').Select(p => p.Split('=')[0]).Select(k => k + "=" + N(report[k]))));

    [Fact]
    public async Task Summaries_AddUpTheDaysOrdersPaymentsAndGiftCards()
    {
        var summary = await Get("reportsummary/" + range);
        // unpaid=8 is the open order; cashTotal=10 and creditCardTotal=15 come from methods 2 and
        // 1; the tag key holds the paid order's 25.
        Totals(summary, "orderCount=1 unpaidOrderCount=1 unpaid=8 subTotal=21 taxTotal=2 gratuity=3 itemDiscountTotal=1 cashTotal=10 creditCardTotal=15 cdp=0.5 sdp=0 " + tag + "=25 newGiftCard=1 chargeGiftCard=6 addGiftCardValue=20 salesTotal=18");
        // Daily results are keyed MM/dd/yyyy; the range covers the seeded day and the next one,
        // which must be empty.
        var daily = await Get("reportdailysummary/filter?startDate=" + day.ToString("yyyy-MM-dd") + "&endDate=" + day.AddDays(1).ToString("yyyy-MM-dd"));
        // creditCardTotal=17 here is the 15 paid plus the 2 tips.
        Totals(daily[day.ToString("MM/dd/yyyy")], "orderCount=1 subTotal=20 cashTotal=10 creditCardTotal=17 cdp=0.5 " + tag + "=25 newGiftCard=1 chargeGiftCard=6 addGiftCardValue=18");
        Totals(daily[day.AddDays(1).ToString("MM/dd/yyyy")], "orderCount=0 cashTotal=0 newGiftCard=0");
        Totals((await Get("reportplatform/" + range))[tag], "orderCount=1 subTotal=20 taxTotal=2 gratuity=3");
        // Total 33 = 25 paid + 8 unpaid.
        Totals(await Get("reportrecall/" + range), "Count=2 Total=33 Paid=25 UnPaid=8 CDP=0.5 Gratuity=3 PaymentTips=2 ItemDiscount=1");
        // A ticket number that matches nothing zeroes every total.
        Totals(await Get("reportsummary/" + range + "&ticketnum=none"), "orderCount=0 unpaid=0 cashTotal=0 " + tag + "=0");
        Totals(await Get("reportrecall/" + range + "&ticketnum=none"), "Count=0 Total=0 Paid=0");
    }

    [Fact]
    public async Task Payments_ListTheDaysPaymentsByMethod()
    {
        Assert.Equal(124m, (await Get("reportpayment/" + range)).Sum(p => (decimal)p["Paid"]));
        // With the method filter only the 10 and 15 payments remain.
        Assert.Equal(25m, (await Get("reportpayment/" + range + "&paymentMethod=1|2")).Sum(p => (decimal)p["Paid"]));
    }

    [Fact]
    public async Task Items_CountTheDaysSoldItemsAndStock()
    {
        Assert.Equal("4 20", string.Join("|", (await Get("reportitemtopsell/" + range)).Select(i => i["Quantity"] + " " + N(i["Amount"]))));
        Assert.Equal(tag + " 4 20", string.Join("|", (await Get("reportcategorytopsell/" + range)).Select(i => i["Name"] + " " + i["Quantity"] + " " + N(i["Amount"]))));
        Assert.Equal(4, (int)(await Get("reportdailyitemsell/" + range))[day.ToString("MM/dd/yyyy")].Single(i => (string)i["Key"] == tag)["Value"]);
        // 21.5 is the item total of 20 plus the 1.5 tax.
        Assert.Equal(new[] { 4m, 21.5m, 20m, 1.5m }, (await Get("reportmenuitem/" + range))[tag].Select(v => (decimal)v));
        Assert.Equal(7, (int)(await Get("warehouse/reportstocks/filter?id=" + item)).Single()["Value"]);
        // Order id 0 matches no item.
        Assert.Empty(await Get("reportitemtopsell/" + range + "&orderid=0"));
    }

    // On a fresh database: the items a till posts get their time from the database, and the summary finds its CDP setting.
    [Fact]
    public async Task TillOrderPaidInCash_IsCountedToday()
    {
        string today = "filter?startDate=" + DateTime.Now.ToString("yyyy-MM-dd") + "&endDate=" + DateTime.Now.ToString("yyyy-MM-dd");
        var order = await Post("v1/orders/orderlist", new { Order = new { Id = 0, OrderType = 1, StationId = 1, Status = 0, Total = 10 },
            Items = new[] { new { Id = 0, ItemId = item, ItemName = tag, Price = 5, Quantity = 2, Total = 10, Notes = "" } } });
        uint id = (uint)order["Order"]["Id"];
        // This payment goes through Send because it needs a StationID header of "1".
        Assert.Equal(HttpStatusCode.OK, (await server.Send("POST", "v1/payments/orderpayment", JToken.FromObject(new { OrderId = id, Type = 1, PaymentMethod = 2, Total = 10, Paid = 10 }).ToString(), token, "1")).Item1);
        // Reported by the order id, the till's two items of 5 read "2 10".
        Assert.Equal("2 10", string.Join("|", (await Get("reportitemtopsell/" + today + "&orderid=" + id)).Select(i => i["Quantity"] + " " + N(i["Amount"]))));
        Assert.True((int)(await Get("reportsummary/" + today))["orderCount"] > 0);
    }
}
