/*
 * Checks printed output by polling the PDF folder in the user's home for files written after a
 * request and extracting their text. The constructor runs Seed once, under a lock on rnd. Seed
 * fills the static station, bare and token fields that Send uses on every request. Tests insert
 * their own orders, payments, cash and report rows through the ORM. Report tests move those rows
 * to a random day so that report totals only see the test's own data.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OrderPlatform;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Entity.User;
using ralnoTia.GlobalCache;
using ralnoTia.Service;
using Xunit;
using YuansferService;
using static ralnoTia.Common.MySqlORM;

// The print routes of the started program against the CUPS PDF queues Receipt and Kitchen: each test
// seeds its order, calls the route for the seeded station and reads back the PDF holding its own text
// (template word + this run's mark M). Printers (through the setting API), templates and stations are
// seeded once per run; rows of an earlier run are removed first.
[Collection("Server")]
public class PrintTests
{
    /// <summary>
    /// Six upper-case hex digits of a new GUID, fixed for the run. It is appended to template
    /// words, item names and other seeded text, so a PDF only matches the run and test that made
    /// it.
    /// </summary>
    static readonly string M = Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper();
    /// <summary>
    /// Picks random report days and cash group ids; it is also the lock for seeding.
    /// </summary>
    static readonly Random rnd = new Random();
    /// <summary>
    /// station has a receipt printer, checklist and payment templates and a cash drawer; bare has
    /// none and is used for the refusals.
    /// </summary>
    static uint station, bare;
    static string token;
    readonly ServerFixture server;

    public PrintTests(ServerFixture server)
    {
        this.server = server;
        // Seed assigns token partway through, but another instance waits on the lock until Seed
        // returns, so it never sees a half-seeded run.
        lock (rnd) if (token == null) Seed();
    }

    void Seed()
    {
        // Ids are read into a list first so the formats of old templates can be deleted by
        // ParentId before the templates themselves.
        var old = DB.Select<SettingPrinterTemplates>().Where(t => t.Title == "PrintTests").ToList().Select(t => t.Id).ToList();
        DB.Delete<SettingPrinterFormats>().Where(f => old.Contains(f.ParentId)).ExecuteAffrows();
        DB.Delete<SettingPrinterTemplates>().Where(t => t.Title == "PrintTests").ExecuteAffrows();
        DB.Delete<SettingPrinterLists>().Where(p => p.Title == "PrintTests").ExecuteAffrows();
        DB.Delete<SettingStationLists>().Where(s => s.Name == "PrintTests").ExecuteAffrows();
        DB.Delete<SettingCashDrawerLists>().Where(d => d.Name == "PrintTests").ExecuteAffrows();
        // These options point the void order, void item, refund and void payment prints at
        // templates. They are deleted here and inserted again below with this run's template ids.
        var options = new[] { "voidOrder", "voidItem", "refund", "voidPayment" };
        DB.Delete<SettingConfigOptions>().Where(o => options.Contains(o.Title)).ExecuteAffrows();

        uint receipt = Template("RECEIPT", "ticket", "items_price", "total"), payment = Template("PAYMENT", "payments");
        uint checklist = Template("CHECKLIST", "items"), kitchen = Template("KITCHEN", "items");
        uint label = Template("LABEL", "items"), packer = Template("PACKER", "items"), @void = Template("VOID", "items");
        // voidOrder reuses the VOID template; the other three get templates of their own with void
        // notes, refunds or voids rows.
        var voids = new[] { ("voidOrder", @void), ("voidItem", Template("VOIDITEM", "items", "void_notes")), ("refund", Template("REFUND", "refunds")), ("voidPayment", Template("VOIDPAY", "voids")) };
        foreach (var (title, template) in voids) DB.Insert(new SettingConfigOptions { Title = title, Value = template.ToString(), Status = 1 }).ExecuteAffrows();

        // Must be set before Printer, which posts through Send.
        token = server.Token;
        // Creates a printer through the setting API and blocks on the result to read its Id. Types
        // 2, 3 and 4 all print to the Kitchen queue, with the kitchen, label and packer templates.
        uint Printer(byte type, string queue, uint format) => (uint)JObject.Parse(Send("POST", "v1/setting/printer",
            new { Title = "PrintTests", PrinterName = queue, Type = type, FormatId = format, PaperSize = 80, Package = "1" }).Result.Item2)["Id"];
        uint receiptPrinter = Printer(1, "Receipt", receipt);
        Printer(2, "Kitchen", kitchen); Printer(3, "Kitchen", label); Printer(4, "Kitchen", packer);
        // The cash drawer is tied to the receipt printer and then to station, so the drawer opens
        // for station but not for bare.
        uint drawer = (uint)DB.Insert(new SettingCashDrawerLists { Name = "PrintTests", Printer = receiptPrinter }).ExecuteIdentity();
        station = (uint)DB.Insert(new SettingStationLists { Name = "PrintTests", ReceiptPrinter = receiptPrinter, ChecklistTemplate = checklist, PaymentTemplate = payment, CashDrawer = drawer }).ExecuteIdentity();
        bare = (uint)DB.Insert(new SettingStationLists { Name = "PrintTests" }).ExecuteIdentity();
    }

    // A template of this run: a size-14 row with the word and the run's mark, then one row for each key.
    static uint Template(string word, params string[] keys)
    {
        // The first row (Type 1) carries WORD-M at size 14, the text every PDF check looks for.
        // Each key then becomes a Type 0 row at size 12, and only total gets the title "Total"
        // that the receipt check reads.
        uint id = (uint)DB.Insert(new SettingPrinterTemplates { Title = "PrintTests", Language = "1" }).ExecuteIdentity();
        DB.Insert(new SettingPrinterFormats { ParentId = id, Type = 1, Notes = word + "-" + M, Fontsize = 14 }).ExecuteAffrows();
        foreach (var key in keys)
            DB.Insert(new SettingPrinterFormats { ParentId = id, Type = 0, Key = key, Title = key == "total" ? "Total" : null, Fontsize = 12, Sort = 2 }).ExecuteAffrows();
        return id;
    }

    Task<(HttpStatusCode, string)> Send(string method, string path, object body, uint? at = null)
        => server.Send(method, path, body == null ? null : body as string ?? JsonConvert.SerializeObject(body), token, (at ?? station).ToString());

    static uint Order(string item, decimal total, sbyte status = 0, DateTime? scheduled = null)
    {
        // Uses ticket T+M, with subtotal and total both the given amount, and one item named
        // item+M at quantity 1. A scheduled time sets ScheduledSend to 1 and stores the time.
        uint id = (uint)DB.Insert(new OrderLists { OrderType = 1, OperatorId = 1, TicketNum = "T" + M, Subtotal = total, Total = total, Status = status }).ExecuteIdentity();
        DB.Insert(new OrderItems { OrderId = id, ItemName = item + M, Quantity = 1, Price = total, Total = total, ScheduledSend = (sbyte)(scheduled == null ? 0 : 1), ScheduledTime = scheduled }).ExecuteAffrows();
        return id;
    }

    // The text of the first PDF written since `since` for which match holds.
    static string Pdf(DateTime since, Func<string, bool> match, int seconds = 40)
    {
        // A missing PDF folder counts as empty instead of failing.
        string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
        // Every pass re-reads each PDF newer than since, then sleeps 500 ms in the loop's step, so
        // seconds*2 passes last about that many seconds. A match returns at once.
        for (int i = 0; i < seconds * 2; i++, Thread.Sleep(500))
            foreach (var pdf in Directory.Exists(dir) ? Directory.GetFiles(dir, "*.pdf") : new string[0])
            {
                // Both times are UTC. Callers take since 2 seconds before the request, so a file
                // stamped up to that much earlier still counts.
                if (File.GetLastWriteTimeUtc(pdf) < since) continue;
                // pdftotext with "-" writes the text to standard output, which is read whole
                // before matching.
                using (var p = Process.Start(new ProcessStartInfo("pdftotext", $"\"{pdf}\" -") { UseShellExecute = false, RedirectStandardOutput = true }))
                {
                    string text = p.StandardOutput.ReadToEnd();
                    if (match(text)) return text;
                }
            }
        // Assert.Fail throws, so the return after it is never reached.
        Assert.Fail("no PDF found");
        return null;
    }

    static string Pdf(DateTime since, params string[] words) => Pdf(since, t => words.All(t.Contains));

    // Calls the route, expects 200 and gives the text of the PDF holding all words.
    async Task<string> Printed(string method, string path, object body, params string[] words)
    {
        // since is taken before the request, so the PDF the request causes is newer.
        var since = DateTime.UtcNow.AddSeconds(-2);
        var (code, text) = await Send(method, path, body);
        Assert.True(code == HttpStatusCode.OK, text);
        return Pdf(since, words);
    }

    /// <summary>
    /// Checks done up to 20 times at 500 ms (about 10 seconds), then asserts it once more.
    /// </summary>
    static void Until(Func<bool> done) { for (int i = 0; i < 20 && !done(); i++) Thread.Sleep(500); Assert.True(done()); }

    [Fact]
    public async Task LabelPackerChecklist_ThenKitchenMarksItemsSent()
    {
        // One order of 8 goes through label, packer, checklist and kitchen, each with body "[]".
        // Every PDF must hold its template word and "1x Dumpling"+M. After the kitchen print, the
        // item's Status turns 1 and the order's SendStatus becomes 1.
        uint id = Order("Dumpling", 8);
        foreach (var (path, word) in new[] { ($"printlabel/{id}", "LABEL"), ($"printpacker/{id}/0", "PACKER"), ($"printchecklist/{id}", "CHECKLIST"), ($"printkitchen/{id}/0", "KITCHEN") })
        {
            var since = DateTime.UtcNow.AddSeconds(-2);
            Assert.Equal(HttpStatusCode.OK, (await Send("POST", "v1/print/" + path, "[]")).Item1);
            Pdf(since, word + "-" + M, "1x Dumpling" + M);
        }
        Until(() => DB.Select<OrderItems>().Where(i => i.OrderId == id).First().Status == 1);
        Assert.Equal(1, DB.Select<OrderLists>().Where(o => o.Id == id).First().SendStatus);
    }

    [Fact]
    public async Task ReceiptAndPaymentReceipt_ListItemsTotalAndPayment()
    {
        uint id = Order("Noodle", 12.5m);
        // A payment of method 8 for 12.5. The receipt must list the item, Total and $12.50, and
        // the payment receipt prints the method as EBT.
        uint pay = (uint)DB.Insert(new OrderPayments { OrderId = id, PaymentMethod = 8, Type = 1, Status = 1, Paid = 12.5m }).ExecuteIdentity();
        var since = DateTime.UtcNow.AddSeconds(-2);
        Assert.Equal(HttpStatusCode.OK, (await Send("POST", "v1/print/printreceipt", new { PaymentMethod = 2, PaymentType = 1, SplitId = 0, OrderId = id, PaymentId = 0 })).Item1);
        Assert.Contains("$12.50", Pdf(since, "RECEIPT-" + M, "Noodle" + M, "Total"));
        Assert.Equal(HttpStatusCode.OK, (await Send("POST", "v1/print/printpaymentreceipt", new { PaymentMethod = 8, PaymentType = 1, SplitId = 0, OrderId = id, PaymentId = pay })).Item1);
        Pdf(since, "PAYMENT-" + M, "EBT", "$12.50");
    }

    [Fact]
    public async Task VoidOrder_PrintsVoidTicketOnKitchen()
    {
        uint id = Order("Soup", 4);
        var since = DateTime.UtcNow.AddSeconds(-2);
        // Voiding the order prints through the voidOrder option's VOID template, with the order's
        // item.
        Assert.Equal(HttpStatusCode.OK, (await Send("POST", $"v1/print/printvoidorder/{id}", "")).Item1);
        Pdf(since, "VOID-" + M, "Soup" + M);
    }

    [Fact]
    public async Task SummaryTipsAndDetailReports_PrintTheDaysOrder()
    {
        // A random day from 1990 up to 8999 days later, and an amount from 1000 to 1999.98, so no
        // other data shares the day or the total.
        DateTime day = new DateTime(1990, 1, 1).AddDays(rnd.Next(9000));
        decimal amount = 1000 + rnd.Next(99999) / 100m;
        // A settled order carries a cash payment of amount with a tip of 1.25, next to an open
        // order of 7. Both orders and the payment are moved to noon of that day.
        uint id = Order("Report", amount, 1), open = Order("Report", 7);
        DB.Insert(new OrderPayments { OrderId = id, OperatorId = 1, PaymentMethod = 2, Type = 1, Status = 1, Paid = amount, Tips = 1.25m }).ExecuteAffrows();
        DB.Update<OrderLists>().Set(o => o.CreatedAt, day.AddHours(12)).Where(o => o.Id == id || o.Id == open).ExecuteAffrows();
        // A menu type created through the API is set on both orders' items, so the summary can
        // list it.
        uint type = (uint)JObject.Parse((await Send("POST", "v1/setting/menutype", new { Title = "Type" + M, Status = 1 })).Item2)["Id"];
        DB.Update<OrderItems>().Set(i => i.MenuType, type).Where(i => i.OrderId == id || i.OrderId == open).ExecuteAffrows();
        DB.Update<OrderPayments>().Set(p => p.CreatedAt, day.AddHours(12)).Where(p => p.OrderId == id).ExecuteAffrows();
        var since = DateTime.UtcNow.AddSeconds(-2);
        Assert.Equal(HttpStatusCode.OK, (await Send("POST", "v1/print/printsummaryreport", new { PaymentMethod = "1,2", OperatorId = "1", StartDate = day, EndDate = day.AddDays(1).AddSeconds(-1), AmountFilter = 1, ItemFilter = 1, IsTimeFilter = false })).Item1);
        // The summary must show the settled amount and the menu type but not amount plus 7, so the
        // open order's 7 is left out. Spaces are stripped before those checks.
        string summary = Pdf(since, "Summary Report", "$" + amount.ToString("0.00")).Replace(" ", "");
        Assert.Contains("Type" + M, summary);
        Assert.DoesNotContain("$" + (amount + 7).ToString("0.00"), summary);
        Assert.Equal(HttpStatusCode.OK, (await Send("GET", $"v1/print/printtipsreport/filter?payment_methods=2&operator=1&start_date={day:yyyy-MM-dd}&end_date={day:yyyy-MM-dd}&start_time=00:00:00&end_time=23:59:59", null)).Item1);
        Pdf(since, "Tips Report", id.ToString(), "$1.25");
        // The detail report answers JSON whose PaymentModel holds only this payment of amount, and
        // it prints the amount too.
        var (code, body) = await Send("GET", $"v1/print/printdetailreport/filter?startDate={day:yyyy-MM-dd}&endDate={day:yyyy-MM-dd}&paymentMethod=2,8&operatorId=1", null);
        Assert.Equal(amount, (decimal)JObject.Parse(body)["PaymentModel"].Single()["Paid"]);
        Pdf(since, "Detail Report", "$" + amount.ToString("0.00"));
    }

    [Fact]
    public async Task PrinterListTestPageAndDrawer_StationWithoutPrinterPrintsNothing()
    {
        var (code, body) = await Send("GET", "v1/print/printerlist", null);
        Assert.Equal(HttpStatusCode.OK, code);
        // Assert.Subset takes the superset first, so Receipt and Kitchen must both be among the
        // queue names returned.
        Assert.Subset(JArray.Parse(body).Select(q => (string)q).ToHashSet(), new[] { "Receipt", "Kitchen" }.ToHashSet());
        var since = DateTime.UtcNow.AddSeconds(-2);
        Assert.Equal(HttpStatusCode.OK, (await Send("POST", "v1/print/printertest/Receipt", "")).Item1);
        Pdf(since, t => t.Trim() == "Receipt");
        // Opening the drawer on station answers 200 with an empty body. On bare it is refused, and
        // a receipt on bare gives "No Printer!".
        Assert.Equal((HttpStatusCode.OK, ""), await Send("POST", "v1/print/opencashdrawer", ""));
        Assert.Equal(HttpStatusCode.BadRequest, (await Send("POST", "v1/print/opencashdrawer", "", bare)).Item1);
        uint id = Order("Rice", 2);
        Assert.Equal((HttpStatusCode.BadRequest, "No Printer!"), await Send("POST", "v1/print/printreceipt", new { PaymentMethod = 2, PaymentType = 1, SplitId = 0, OrderId = id, PaymentId = 0 }, bare));
    }

    [Fact]
    public void ScheduledItem_IsSentToKitchenAtItsTime()
    {
        // An item due a minute ago with a scheduled row of status 0, and no request at all. The
        // background sender is expected to print the kitchen ticket within 80 seconds and then
        // mark the item sent.
        uint id = Order("Cake", 5, 0, DateTime.Now.AddMinutes(-1));
        DB.Insert(new OrderScheduled { OrderId = id, Status = 0 }).ExecuteAffrows();
        Pdf(DateTime.UtcNow.AddSeconds(-2), t => t.Contains("KITCHEN-" + M) && t.Contains("Cake" + M), 80);
        Until(() => DB.Select<OrderItems>().Where(i => i.OrderId == id).First().Status == 1);
    }

    [Fact]
    public async Task ReprintAndVoidItem_PrintOnKitchen()
    {
        uint id = Order("Tofu", 6);
        // Items are marked sent first: as the last check shows, reprint answers "No Item need Send
        // Now!" for an order whose item is unsent. The reprint carries "Resend".
        DB.Update<OrderItems>().Set(i => i.Status, (sbyte)1).Where(i => i.OrderId == id).ExecuteAffrows();
        await Printed("POST", $"v1/print/reprintkitchen/{id}", "", "Resend", "KITCHEN-" + M, "Tofu" + M);
        uint item = DB.Select<OrderItems>().Where(i => i.OrderId == id).First().Id;
        // The body gives quantity 2, and the ticket prints "2x Tofu" though the item was ordered
        // once, so the printed count comes from the request.
        await Printed("POST", $"v1/print/printvoiditem/{id}", new[] { new { OrderItemId = item, Quantity = 2, Notes = "Burnt" + M } }, "VOIDITEM-" + M, "2x Tofu" + M, "Burnt" + M);
        Assert.Equal((HttpStatusCode.BadRequest, "No Item need Send Now!"), await Send("POST", $"v1/print/reprintkitchen/{Order("Unsent", 1)}", ""));
    }

    [Fact]
    public async Task RefundVoidGiftCardOnlineAndQRReceipts_PrintOnReceipt()
    {
        uint id = Order("Tea", 9);
        uint pay = (uint)DB.Insert(new OrderPayments { OrderId = id, PaymentMethod = 1, Type = 1, Status = 1, Paid = 9 }).ExecuteIdentity();
        // A refund of 4.5 on VISA R+M prints card type and number together with $4.50. The void of
        // 9 below likewise prints $9.00.
        uint refund = (uint)DB.Insert(new PaymentRefundLists { PaymentId = pay, ApprovedAmount = 4.5m, CardType = "VISA", CardNum = "R" + M }).ExecuteIdentity();
        await Printed("POST", $"v1/print/printrefund/{refund}/{pay}", "", "REFUND-" + M, "VISA R" + M, "$4.50");
        uint @void = (uint)DB.Insert(new PaymentVoidLists { PaymentId = pay, ApprovedAmount = 9, CardType = "VISA", CardNum = "V" + M }).ExecuteIdentity();
        await Printed("POST", $"v1/print/printvoidpayment/{@void}/{pay}/{id}", "", "VOIDPAY-" + M, "VISA V" + M, "$9.00");
        // A gift card history of amount 20 and balance 30 prints its card number and
        // Balance:30.00.
        uint gift = (uint)DB.Insert(new GiftCardHistories { Card = "G" + M, Amount = 20, Balance = 30 }).ExecuteIdentity();
        await Printed("POST", "v1/print/printgiftcardreceipt", new { ReceiptID = gift }, "Gift Card", "Card Number:G" + M, "Balance:30.00");
        // An online order's payment of method 6 for 7.25 prints through the payment template.
        uint online = (uint)DB.Insert(new OnlineOrders { Orderid = "O" + M, Total = 7.25m, OrderDate = DateTime.Now }).ExecuteIdentity();
        DB.Insert(new OnlineOrderPayments { OrderId = online, PaymentMethod = 6, Type = 1, Status = 1, Paid = 7.25m }).ExecuteAffrows();
        await Printed("POST", "v1/print/printonlinepaymentreceipt", new { PaymentMethod = 6, PaymentType = 1, SplitId = 0, OrderId = online, PaymentId = 0 }, "PAYMENT-" + M, "$7.25");
        using (var yuansfer = new YuansferServer(server.Settings["yuansferSandboxUrl"].Value))
        {
            yuansfer.Start();
            // The QR receipt needs an active third-party payment row and the QR service running;
            // it prints on the receipt template with the order's item.
            if (!DB.Select<SystemThirdPartyPayments>().Where(p => p.Status == 1).Any())
                DB.Insert(new SystemThirdPartyPayments { Title = "YuansferPay", Status = 1, Parameters = "{merchantNo:'m1',storeNo:'s1',token:'t',testMode:true}" }).ExecuteAffrows();
            uint qr = (uint)DB.Insert(new OrderPayments { OrderId = id, PaymentMethod = 7, Type = 1, Paid = 9 }).ExecuteIdentity();
            await Printed("POST", "v1/print/printqrcodereceipt", new { OrderId = id, PaymentId = qr, QRPayAmount = 9 }, "RECEIPT-" + M, "Tea" + M);
        }
    }

    [Fact]
    public async Task PayoutSafeDropAndShiftSummary_PrintTheCashRecords()
    {
        // A random group id, so that only this test's rows are summed.
        ulong group = (ulong)rnd.Next(1, int.MaxValue);
        uint Cash(sbyte type, decimal amount) => (uint)DB.Insert(new SettingCashHistory { Type = type, Amount = amount, PayTo = "P" + M, TransactionGroupId = group, OperatorId = 1 }).ExecuteIdentity();
        // Type 3 is a payout of 20, type 4 a safe drop of 300 and type 1 a cash entry of 100. A
        // cash payment of 50 is added, all in the group.
        uint payout = Cash(3, 20), drop = Cash(4, 300);
        Cash(1, 100);
        DB.Insert(new OrderPayments { PaymentMethod = 2, Type = 1, Status = 1, Paid = 50, TransactionGroupId = group }).ExecuteAffrows();
        // Operator 1 prints as Admin on the payout.
        await Printed("POST", "v1/print/printcashpayout", new { Id = payout, OperatorId = "1" }, "Payout", "Operator:Admin", "$P" + M, "$20.00");
        await Printed("POST", "v1/print/printsafedropreport", new { Id = drop, OperatorId = "1" }, "Safe Drop", "Ref#" + drop, "$300.00");
        // The shift report lists 50, 100, 20 and 300, and -170, which matches 50 + 100 - 20 - 300.
        await Printed("POST", "v1/print/printshiftsummaryreport", new { TransactionGroupId = group, OperatorId = 1 }, "Shift Report", "$50.00", "$100.00", "$20.00", "$300.00", "$-170.00");
    }

    [Fact]
    public async Task ClockDriverPlatformAndBatchReports_PrintTheDaysRecords()
    {
        DateTime day = new DateTime(1990, 1, 1).AddDays(rnd.Next(9000));
        // A clock entry from 9:00 to 17:00 prints Total Hrs:8.00.
        DB.Insert(new ClockInOutList { OperatorId = 1, OperatorName = "C" + M, ClockIn = day.AddHours(9), ClockOut = day.AddHours(17) }).ExecuteAffrows();
        await Printed("GET", $"v1/print/printclockinoutreport/filter?startDate={day:yyyy-MM-dd}&endDate={day:yyyy-MM-dd}&operatorId=1", null, "Time Clock Report", "C" + M, "Total Hrs:8.00");
        ulong driver = (ulong)DB.Insert(new DriverList { Name = "D" + M }).ExecuteIdentity();
        uint platform = (uint)DB.Insert(new PlatformLists { Name = "P" + M }).ExecuteIdentity();
        // A settled order of 30 gets the new driver and platform, a delivery fee of 4.5, payment
        // method 2, and noon of the day as created and updated time.
        uint id = Order("Pizza", 30, 1);
        DB.Update<OrderLists>().Set(o => o.Driver, driver).Set(o => o.DeliveryFee, 4.5m).Set(o => o.PaymentMethod, (short)2).Set(o => o.Platform, platform)
            .Set(o => o.CreatedAt, day.AddHours(12)).Set(o => o.UpdatedAt, day.AddHours(12)).Where(o => o.Id == id).ExecuteAffrows();
        // The common initcache route is called after the driver and platform rows exist, before
        // the reports that name them.
        await Send("GET", "v1/common/initcache", null);
        // The driver report is asked with bare dates and then with full date-times. The second
        // range starts the day before, and its start date prints as MM/dd/yyyy.
        await Printed("POST", "v1/print/printdriverreport", new { StartDate = $"{day:yyyy-MM-dd}", EndDate = $"{day:yyyy-MM-dd}", PaymentMethod = "2", OperatorId = driver.ToString() }, "Delivery Fee Report", "Operator:D" + M, "$4.50");
        await Printed("POST", "v1/print/printdriverreport", new { StartDate = $"{day.AddDays(-1):yyyy-MM-dd} 00:00:00", EndDate = $"{day:yyyy-MM-dd} 23:59:59", PaymentMethod = "2", OperatorId = driver.ToString() }, $"Start Date:{day.AddDays(-1):MM/dd/yyyy}", "Operator:D" + M, "$4.50");
        await Printed("GET", $"v1/print/printplatformreport/filter?startDate={day:yyyy-MM-dd}&endDate={day:yyyy-MM-dd}", null, "Platform Report", "P" + M, "$30.00");
        // A batch history with one card payment of 30 stamped with it prints 1 transaction and
        // $30.00.
        uint batch = (uint)DB.Insert(new BatchHistories { OperatorId = 1 }).ExecuteIdentity();
        DB.Insert(new OrderPayments { OrderId = id, PaymentMethod = 1, Type = 1, Status = 1, Paid = 30, ApprovedAmount = 30, BatchId = batch }).ExecuteAffrows();
        await Printed("POST", $"v1/print/printbatch/{batch}", "", "Batch Report", "Operator:Admin", "Transactions:1", "$30.00");
    }

    // On a fresh database (only the printers and station seeded): an online order pulled from the platform prints its kitchen ticket.
    [Fact]
    public void OnlineOrderFromPlatform_PrintsItsKitchenTicket()
    {
        // A local order platform on port 18098 runs inside the using block. After the cache is
        // filled, the online order settings are pointed at it, at station and at operator 1,
        // replacing what the cache loaded.
        using (var platform = new OrderPlatformServer("http://127.0.0.1:18098/", "8", "secret"))
        {
            platform.Start();
            InitCacheList.InitCache();
            (OnlineOrderSettingCache.API, OnlineOrderSettingCache.StoreId, OnlineOrderSettingCache.Token) = ("http://127.0.0.1:18098/", "8", "secret");
            (OnlineOrderSettingCache.StationId, OnlineOrderSettingCache.OperatorId) = (station.ToString(), "1");
            // One paid order of 6 with a single item Wonton+M is queued on the platform.
            platform.Add(JObject.FromObject(new { tax = 0, subtotal = 6m, total = 6m, tips = 0, customFees = new { total = 0 }, orderParams = new { name = "Bo" },
                order = new { ticket_number = "W" + M, order_type = 1, is_paid = 1, created_at = DateTime.Now,
                    item = new[] { new { item_name = "Wonton" + M, price = 6m, quantity = 1, total = 6m, options = new object[0] } } } }).ToString());
            var since = DateTime.UtcNow.AddSeconds(-2);
            // The test only constructs SyncOrderService and then waits for the kitchen PDF, so the
            // pull is expected to start from the constructor.
            new SyncOrderService();
            Pdf(since, "KITCHEN-" + M, "Wonton" + M);
        }
    }

    // Tickets of several orders printed at once each come out with their own text, and a size-14 row printed after them still reads.
    [Fact]
    public async Task TicketsPrintedAtOnce_EachComesOutWithItsText()
    {
        // Six orders, Pie0 to Pie5, are printed by concurrent requests: even indexes as labels,
        // odd as packers. Each PDF must hold its own item name, and a label printed afterwards
        // must still come out with its text.
        var ids = Enumerable.Range(0, 6).Select(i => Order("Pie" + i, 3)).ToArray();
        var since = DateTime.UtcNow.AddSeconds(-2);
        var answers = await Task.WhenAll(ids.Select((id, i) => Send("POST", i % 2 == 0 ? $"v1/print/printlabel/{id}" : $"v1/print/printpacker/{id}/0", "[]")));
        Assert.All(answers, a => Assert.Equal(HttpStatusCode.OK, a.Item1));
        for (int i = 0; i < ids.Length; i++) Pdf(since, (i % 2 == 0 ? "LABEL-" : "PACKER-") + M, "Pie" + i + M);
        await Printed("POST", $"v1/print/printlabel/{Order("Fig", 3)}", "[]", "LABEL-" + M, "Fig" + M);
    }

    [Fact]
    public async Task Receipt_PrintsPaidAndChangeOfTheOrdersPayments()
    {
        // A BILL template with paid and change rows is used by a Receipt printer created through
        // the API, on a station with only that printer. An order of 15 paid 20 with 5 change
        // prints $20.00 and $5.00.
        uint template = Template("BILL", "paid", "change");
        uint printer = (uint)JObject.Parse((await Send("POST", "v1/setting/printer", new { Title = "PrintTests", PrinterName = "Receipt", Type = 1, FormatId = template, PaperSize = 80, Package = "1" })).Item2)["Id"];
        uint at = (uint)DB.Insert(new SettingStationLists { Name = "PrintTests", ReceiptPrinter = printer }).ExecuteIdentity();
        uint id = Order("Bill", 15);
        DB.Insert(new OrderPayments { OrderId = id, PaymentMethod = 2, Type = 1, Status = 1, Paid = 20, Change = 5 }).ExecuteAffrows();
        var since = DateTime.UtcNow.AddSeconds(-2);
        Assert.Equal(HttpStatusCode.OK, (await Send("POST", "v1/print/printreceipt", new { PaymentMethod = 2, PaymentType = 1, SplitId = 0, OrderId = id, PaymentId = 0 }, at)).Item1);
        Pdf(since, "BILL-" + M, "$20.00", "$5.00");
    }
}
