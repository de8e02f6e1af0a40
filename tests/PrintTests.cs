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
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using Xunit;
using static ralnoTia.Common.MySqlORM;

// The print routes of the started program against the CUPS PDF queues Receipt and Kitchen: each test
// seeds its order, calls the route for the seeded station and reads back the PDF holding its own text
// (template word + this run's mark M). Printers (through the setting API), templates and stations are
// seeded once per run; rows of an earlier run are removed first.
[Collection("Server")]
public class PrintTests
{
    static readonly string M = Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper();
    static readonly Random rnd = new Random();
    static uint station, bare;
    static string token;
    readonly ServerFixture server;
    readonly HttpClient http;

    public PrintTests(ServerFixture server)
    {
        this.server = server;
        http = new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip })
        { BaseAddress = new Uri("http://" + server.Settings["client_address"].Value + ":" + server.Settings["client_port"].Value + "/") };
        lock (rnd) if (token == null) Seed();
    }

    void Seed()
    {
        var old = DB.Select<SettingPrinterTemplates>().Where(t => t.Title == "PrintTests").ToList().Select(t => t.Id).ToList();
        DB.Delete<SettingPrinterFormats>().Where(f => old.Contains(f.ParentId)).ExecuteAffrows();
        DB.Delete<SettingPrinterTemplates>().Where(t => t.Title == "PrintTests").ExecuteAffrows();
        DB.Delete<SettingPrinterLists>().Where(p => p.Title == "PrintTests").ExecuteAffrows();
        DB.Delete<SettingStationLists>().Where(s => s.Name == "PrintTests").ExecuteAffrows();
        DB.Delete<SettingCashDrawerLists>().Where(d => d.Name == "PrintTests").ExecuteAffrows();
        var options = new[] { "receiptList", "voidOrder", "CDP", "checklist" };
        DB.Delete<SettingConfigOptions>().Where(o => options.Contains(o.Title)).ExecuteAffrows();

        uint Template(string word, params string[] keys)
        {
            uint id = (uint)DB.Insert(new SettingPrinterTemplates { Title = "PrintTests", Language = "1" }).ExecuteIdentity();
            DB.Insert(new SettingPrinterFormats { ParentId = id, Type = 1, Notes = word + "-" + M, Fontsize = 14 }).ExecuteAffrows();
            foreach (var key in keys)
                DB.Insert(new SettingPrinterFormats { ParentId = id, Type = 0, Key = key, Title = key == "total" ? "Total" : null, Fontsize = 12, Sort = 2 }).ExecuteAffrows();
            return id;
        }
        uint receipt = Template("RECEIPT", "ticket", "items_price", "total"), payment = Template("PAYMENT", "payments");
        uint checklist = Template("CHECKLIST", "items"), kitchen = Template("KITCHEN", "items");
        uint label = Template("LABEL", "items"), packer = Template("PACKER", "items"), @void = Template("VOID", "items");
        DB.Insert(new SettingConfigOptions { Title = "receiptList", Value = "", Status = 1 }).ExecuteAffrows();
        DB.Insert(new SettingConfigOptions { Title = "voidOrder", Value = @void.ToString(), Status = 1 }).ExecuteAffrows();
        DB.Insert(new SettingConfigOptions { Title = "CDP", Value = "0", Option = "false", Status = 1 }).ExecuteAffrows();

        token = server.Login().Result;
        uint Printer(byte type, string queue, uint format) => (uint)JObject.Parse(Send("POST", "v1/setting/printer",
            new { Title = "PrintTests", PrinterName = queue, Type = type, FormatId = format, PaperSize = 80, Package = "1" }).Result.Item2)["Id"];
        uint receiptPrinter = Printer(1, "Receipt", receipt);
        Printer(2, "Kitchen", kitchen); Printer(3, "Kitchen", label); Printer(4, "Kitchen", packer);
        uint drawer = (uint)DB.Insert(new SettingCashDrawerLists { Name = "PrintTests", Printer = receiptPrinter }).ExecuteIdentity();
        station = (uint)DB.Insert(new SettingStationLists { Name = "PrintTests", ReceiptPrinter = receiptPrinter, ChecklistTemplate = checklist, PaymentTemplate = payment, CashDrawer = drawer }).ExecuteIdentity();
        bare = (uint)DB.Insert(new SettingStationLists { Name = "PrintTests" }).ExecuteIdentity();
    }

    async Task<(HttpStatusCode, string)> Send(string method, string path, object body, uint? at = null)
    {
        var request = new HttpRequestMessage(new HttpMethod(method), path);
        if (body != null) request.Content = new StringContent(body as string ?? JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        request.Headers.Add("Authorization", token);
        request.Headers.Add("StationID", (at ?? station).ToString());
        var response = await http.SendAsync(request);
        return (response.StatusCode, await response.Content.ReadAsStringAsync());
    }

    static uint Order(string item, decimal total, sbyte status = 0, DateTime? scheduled = null)
    {
        uint id = (uint)DB.Insert(new OrderLists { OrderType = 1, OperatorId = 1, TicketNum = "T" + M, Subtotal = total, Total = total, Status = status }).ExecuteIdentity();
        DB.Insert(new OrderItems { OrderId = id, ItemName = item + M, Quantity = 1, Price = total, Total = total, ScheduledSend = (sbyte)(scheduled == null ? 0 : 1), ScheduledTime = scheduled }).ExecuteAffrows();
        return id;
    }

    // The text of the first PDF written since `since` for which match holds.
    static string Pdf(DateTime since, Func<string, bool> match, int seconds = 40)
    {
        string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
        for (int i = 0; i < seconds * 2; i++, Thread.Sleep(500))
            foreach (var pdf in Directory.Exists(dir) ? Directory.GetFiles(dir, "*.pdf") : new string[0])
            {
                if (File.GetLastWriteTimeUtc(pdf) < since) continue;
                using (var p = Process.Start(new ProcessStartInfo("pdftotext", $"\"{pdf}\" -") { UseShellExecute = false, RedirectStandardOutput = true }))
                {
                    string text = p.StandardOutput.ReadToEnd();
                    if (match(text)) return text;
                }
            }
        Assert.Fail("no PDF found");
        return null;
    }

    static string Pdf(DateTime since, params string[] words) => Pdf(since, t => words.All(t.Contains));

    static void Until(Func<bool> done) { for (int i = 0; i < 20 && !done(); i++) Thread.Sleep(500); Assert.True(done()); }

    [Fact]
    public async Task LabelPackerChecklist_ThenKitchenMarksItemsSent()
    {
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
        Assert.Equal(HttpStatusCode.OK, (await Send("POST", $"v1/print/printvoidorder/{id}", "")).Item1);
        Pdf(since, "VOID-" + M, "Soup" + M);
    }

    [Fact]
    public async Task SummaryTipsAndDetailReports_PrintTheDaysOrder()
    {
        DateTime day = new DateTime(1990, 1, 1).AddDays(rnd.Next(9000));
        decimal amount = 1000 + rnd.Next(99999) / 100m;
        uint id = Order("Report", amount, 1);
        DB.Insert(new OrderPayments { OrderId = id, OperatorId = 1, PaymentMethod = 2, Type = 1, Status = 1, Paid = amount, Tips = 1.25m }).ExecuteAffrows();
        DB.Update<OrderLists>().Set(o => o.CreatedAt, day.AddHours(12)).Where(o => o.Id == id).ExecuteAffrows();
        DB.Update<OrderPayments>().Set(p => p.CreatedAt, day.AddHours(12)).Where(p => p.OrderId == id).ExecuteAffrows();
        var since = DateTime.UtcNow.AddSeconds(-2);
        Assert.Equal(HttpStatusCode.OK, (await Send("POST", "v1/print/printsummaryreport", new { PaymentMethod = "1,2", OperatorId = "1", StartDate = day, EndDate = day.AddDays(1).AddSeconds(-1), AmountFilter = 1, ItemFilter = 1, IsTimeFilter = false })).Item1);
        Pdf(since, "Summary Report", "$" + amount.ToString("0.00"));
        Assert.Equal(HttpStatusCode.OK, (await Send("GET", $"v1/print/printtipsreport/filter?payment_methods=2&operator=1&start_date={day:yyyy-MM-dd}&end_date={day:yyyy-MM-dd}&start_time=00:00:00&end_time=23:59:59", null)).Item1);
        Pdf(since, "Tips Report", id.ToString(), "$1.25");
        var (code, body) = await Send("GET", $"v1/print/printdetailreport/filter?startDate={day:yyyy-MM-dd}&endDate={day:yyyy-MM-dd}&paymentMethod=2,8&operatorId=1", null);
        Assert.Equal(amount, (decimal)JObject.Parse(body)["PaymentModel"].Single()["Paid"]);
        Pdf(since, "Detail Report", "$" + amount.ToString("0.00"));
    }

    [Fact]
    public async Task PrinterListTestPageAndDrawer_StationWithoutPrinterPrintsNothing()
    {
        var (code, body) = await Send("GET", "v1/print/printerlist", null);
        Assert.Equal(HttpStatusCode.OK, code);
        Assert.Subset(JArray.Parse(body).Select(q => (string)q).ToHashSet(), new[] { "Receipt", "Kitchen" }.ToHashSet());
        var since = DateTime.UtcNow.AddSeconds(-2);
        Assert.Equal(HttpStatusCode.OK, (await Send("POST", "v1/print/printertest/Receipt", "")).Item1);
        Pdf(since, t => t.Trim() == "Receipt");
        Assert.Equal((HttpStatusCode.OK, ""), await Send("POST", "v1/print/opencashdrawer", ""));
        uint id = Order("Rice", 2);
        Assert.Equal((HttpStatusCode.BadRequest, "No Printer!"), await Send("POST", "v1/print/printreceipt", new { PaymentMethod = 2, PaymentType = 1, SplitId = 0, OrderId = id, PaymentId = 0 }, bare));
    }

    [Fact]
    public void ScheduledItem_IsSentToKitchenAtItsTime()
    {
        uint id = Order("Cake", 5, 0, DateTime.Now.AddMinutes(-1));
        DB.Insert(new OrderScheduled { OrderId = id, Status = 0 }).ExecuteAffrows();
        Pdf(DateTime.UtcNow.AddSeconds(-2), t => t.Contains("KITCHEN-" + M) && t.Contains("Cake" + M), 80);
        Until(() => DB.Select<OrderItems>().Where(i => i.OrderId == id).First().Status == 1);
    }
}
