/*
 * Exercises the payment HTTP routes of the running server through the shared ServerFixture,
 * checking each answer and then the rows it left in the database. The constructor seeds terminals
 * and stations once, under a lock, and keeps the fixture's login token. Send attaches that token
 * and a station id to every request. Small static helpers insert orders, gift cards and online
 * orders and read back payment, order and void rows. Pay, Sale and QRPayment wrap the request
 * sequences the tests repeat, and Until polls for work the server finishes in the background.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.SystemSetting;
using Xunit;
using YuansferService;
using static ralnoTia.Common.MySqlORM;

// The payment routes of the started program. The card terminals (setting_terminal_lists at 127.0.0.1)
// are the PAX stand-in (stubs/Payment): one for sales, refunds, voids and tips, one for batches.
[Collection("Server")]
public class PaymentTests
{
    /// <summary>
    /// Lock for the one-time seeding in the constructor. It is static because xUnit builds a new
    /// PaymentTests instance for every test, and all of them must share the same terminals and
    /// stations.
    /// </summary>
    static readonly object once = new object();
    /// <summary>
    /// Terminal ids for port 10009 and port 10010. The other card tests sell through the first
    /// terminal, so the batch test can expect a TotalCount of 1 after a single sale on the second.
    /// </summary>
    static int terminal, batchTerminal;
    static uint station, batchStation;
    /// <summary>
    /// Stays null until seeding ends, so it also marks whether seeding has run.
    /// </summary>
    static string token;
    readonly ServerFixture server;

    public PaymentTests(ServerFixture server)
    {
        this.server = server;
        // Only the first instance to take the lock sees a null token and seeds; token is assigned
        // last, after both stations exist.
        lock (once) if (token == null)
        {
            int Terminal(string port) => (int)DB.Insert(new SettingTerminalLists { Name = "PaymentTests" + port, Ip = "127.0.0.1", Port = port, Manufacturer = "PAX", CommunicationType = "tcp", TimeOut = "60000", MID = "880000000001" }).ExecuteIdentity();
            uint Station(int at) => (uint)DB.Insert(new SettingStationLists { Name = "PaymentTests", Terminal = (uint)at }).ExecuteIdentity();
            // Each assignment stores the terminal id in the static field and passes it on, so
            // station ends up bound to the port 10009 terminal and batchStation to the port 10010
            // one.
            station = Station(terminal = Terminal("10009"));
            batchStation = Station(batchTerminal = Terminal("10010"));
            token = server.Token;
        }
    }

    /// <summary>
    /// A null body sends none, and a string is sent unchanged (raw JSON, or the empty string some
    /// routes take). Any other object is serialised to JSON. The token and a station id go with
    /// every call, and at replaces the default station.
    /// </summary>
    Task<(HttpStatusCode, string)> Send(string method, string path, object body, uint? at = null)
        => server.Send(method, path, body == null ? null : body as string ?? JsonConvert.SerializeObject(body), token, (at ?? station).ToString());

    /// <summary>
    /// Inserts an order with the given total (OrderType 1, operator 1, ticket PT) and returns its
    /// id. Status is left unset; the tests read 0 as open and 1 as settled.
    /// </summary>
    static uint Order(decimal total) => (uint)DB.Insert(new OrderLists { OrderType = 1, OperatorId = 1, TicketNum = "PT", Total = total }).ExecuteIdentity();
    static int Status(uint order) => DB.Select<OrderLists>().Where(o => o.Id == order).ToOne().Status;
    static OrderPayments Payment(uint id) => DB.Select<OrderPayments>().Where(p => p.Id == id).ToOne();
    static OnlineOrders Online(uint id) => DB.Select<OnlineOrders>().Where(o => o.Id == id).ToOne();
    /// <summary>
    /// ToOne gives null when no row matches, which the online delete test relies on to see the row
    /// gone.
    /// </summary>
    static OnlineOrderPayments OnlinePayment(uint id) => DB.Select<OnlineOrderPayments>().Where(p => p.Id == id).ToOne();
    // payment_void_lists.payment_id points at order_payments or online_order_payments: the latest row
    static decimal Voided(uint payment) => DB.Select<PaymentVoidLists>().Where(v => v.PaymentId == payment).OrderByDescending(v => v.Id).ToOne().ApprovedAmount;
    /// <summary>
    /// Makes a gift card numbered PT plus ten hex digits of a new GUID, so each call gets its own
    /// card. The balance is 50, so a payment of 10 leaves exactly 40.
    /// </summary>
    static string Card()
    {
        string card = "PT" + Guid.NewGuid().ToString("N").Substring(0, 10);
        DB.Insert(new GiftCards { Card = card, Amount = 50 }).ExecuteAffrows();
        return card;
    }
    /// <summary>
    /// Inserts an online order with a total of 10 through the repository, whose Insert hands back
    /// the entity with Id filled. DateTime ticks keep each Orderid distinct.
    /// </summary>
    static uint OnlineOrder() => DB.GetRepository<OnlineOrders>().Insert(new OnlineOrders { Orderid = "PT" + DateTime.Now.Ticks, OrderDate = DateTime.Now, Total = 10 }).Id;

    /// <summary>
    /// Posts a non-card order payment whose Total is Paid minus Change. For example, Pay(order, 2,
    /// 20, 15) sends Paid 20, Change 15 and Total 5. The tests pass 2 for cash, 3 for gift cards
    /// and 7 for QR.
    /// </summary>
    Task<(HttpStatusCode, string)> Pay(uint order, int method, decimal paid, decimal change = 0, string card = null) =>
        Send("POST", "v1/payments/orderpayment", new { OrderId = order, Type = 1, PaymentMethod = method, Total = paid - change, Paid = paid, Change = change, CardNum = card });

    /// <summary>
    /// Runs a card sale on station at, which is given both in the path and as the request's
    /// station. Total is Paid less the tip, so Sale(order, 14.5, station, 2) sends Total 12.5 and
    /// Tips 2. An approved sale answers ResponseCode "1", and the saved payment's id comes from
    /// ResponseModel.
    /// </summary>
    async Task<uint> Sale(uint order, decimal paid, uint at, decimal tips = 0)
    {
        var (code, body) = await Send("POST", "v1/payments/terminalpayment/" + at, new { OrderId = order, Type = 1, PaymentMethod = 1, Paid = paid, Total = paid - tips, Tips = tips }, at);
        // Passing the body as the message makes a failed call show the server's answer.
        Assert.True(code == HttpStatusCode.OK, body);
        Assert.Equal("1", (string)JToken.Parse(body)["ResponseCode"]);
        return (uint)JToken.Parse(body)["ResponseModel"]["Id"];
    }

    /// <summary>
    /// Polls get every 500 ms, up to 150 times (about 75 seconds). It returns the first non-null
    /// value, or null on timeout, which the callers then assert on.
    /// </summary>
    static async Task<T> Until<T>(Func<T> get) where T : class
    {
        T value = null;
        // The assignment inside the condition keeps the last result, so the loop stops as soon as
        // get returns something.
        for (int i = 0; i < 150 && (value = get()) == null; i++) await Task.Delay(500);
        return value;
    }

    [Fact]
    public async Task CashPayment_SettlesOrderOnceItsTotalIsCovered()
    {
        // An order of 10 paid 5 in cash stays open. A second payment of 20 with 15 change records
        // a Total of 5, which covers the remaining 5 and settles the order. The change of 15 is
        // then read back through the GET route.
        uint order = Order(10);
        Assert.Equal(HttpStatusCode.OK, (await Pay(order, 2, 5)).Item1);
        Assert.Equal(0, Status(order));
        var (code, body) = await Pay(order, 2, 20, 15);
        Assert.Equal(HttpStatusCode.OK, code);
        Assert.Equal(1, Status(order));
        Assert.Equal(15m, (decimal)JToken.Parse((await Send("GET", "v1/payments/orderpayment/" + JToken.Parse(body)["Id"], null)).Item2)["Change"]);
    }

    [Fact]
    public async Task CashPayment_CoveringItsSplit_CompletesTheSplit()
    {
        uint order = Order(8);
        // A split of 8 on an order of 8; a cash payment naming it by SplitId and covering its 8
        // must set the split's Status to 1.
        uint split = (uint)DB.Insert(new OrderSplitLists { OrderId = order, Amount = 8, Total = 8 }).ExecuteIdentity();
        var (code, body) = await Send("POST", "v1/payments/orderpayment", new { OrderId = order, SplitId = split, Type = 1, PaymentMethod = 2, Total = 8, Paid = 8 });
        Assert.True(code == HttpStatusCode.OK, body);
        Assert.Equal((sbyte)1, DB.Select<OrderSplitLists>().Where(s => s.Id == split).ToOne().Status);
    }

    [Fact]
    public async Task GiftCardPayment_DebitsCardAndWritesHistory_VoidCreditsItBack()
    {
        string card = Card();
        uint order = Order(10);
        // Paying 10 with method 3 debits the card from 50 to 40. It also writes one history row
        // with amount 10, balance 40, and the order and payment ids.
        uint id = (uint)JToken.Parse((await Pay(order, 3, 10, 0, card)).Item2)["Id"];
        Assert.Equal(40m, DB.Select<GiftCards>().Where(c => c.Card == card).ToOne().Amount);
        var history = DB.Select<GiftCardHistories>().Where(h => h.Card == card).ToOne();
        Assert.Equal((10m, 40m, (uint?)order, (uint?)id), (history.Amount, history.Balance, history.OrderId, history.PaymentId));
        // A further 41 exceeds the remaining 40 and is refused with 400.
        Assert.Equal((HttpStatusCode.BadRequest, "Gift Card Amount Error!"), await Pay(order, 3, 41, 0, card));
        // Voiding credits the 10 back to 50 and adds a Type -1 history row with amount 10 and
        // balance 50. It also marks the payment -1, reopens the order and records a void of 10. A
        // second void is refused.
        var (code, body) = await Send("PUT", "v1/payments/voidgiftcardpayment", new { PaymentId = id });
        Assert.True(code == HttpStatusCode.OK, body);
        history = DB.Select<GiftCardHistories>().Where(h => h.Card == card && h.Type == -1).ToOne();
        // history is read with ?. because ToOne yields null if no Type -1 row was written, letting
        // the tuple assertion report that instead of throwing.
        Assert.Equal((50m, 10m, 50m), (DB.Select<GiftCards>().Where(c => c.Card == card).ToOne().Amount, history?.Amount, history?.Balance));
        Assert.Equal((-1, 0, 10m), ((int)Payment(id).Status, Status(order), Voided(id)));
        Assert.Equal((HttpStatusCode.BadRequest, "Payment Already Voided!"), await Send("PUT", "v1/payments/voidgiftcardpayment", new { PaymentId = id }));
    }

    [Fact]
    public async Task GiftCardLoadVoid_TakesTheLoadOffTheCard()
    {
        string tag = Card();
        var card = DB.Select<GiftCards>().Where(c => c.Card == tag).ToOne();
        uint order = Order(20);
        // A cash payment of Type 2 for 20 is made, then the gift card route is given Amount 20
        // with a history row linked to that payment. The card ends at 70, so the route adds the 20
        // to the 50 already there.
        uint id = (uint)JToken.Parse((await Send("POST", "v1/payments/orderpayment", new { OrderId = order, Type = 2, PaymentMethod = 2, Total = 20, Paid = 20 })).Item2)["Id"];
        await Send("PUT", "v1/common/giftcard/" + card.Id, new { GiftCard = new { card.Id, card.Card, Amount = 20 }, GiftCardHistory = new { PaymentId = id, OrderId = order, CardId = card.Id, Type = 1 } });
        var history = DB.Select<GiftCardHistories>().Where(h => h.PaymentId == id).ToOne();
        Assert.Equal(70m, DB.Select<GiftCards>().Where(c => c.Id == card.Id).ToOne().Amount);
        // Voiding with the history id and payment id takes the 20 back off, leaving 50, and marks
        // both the history row and the payment -1.
        var (code, body) = await Send("PUT", "v1/payments/voidgiftcardpayment", new { history.Id, PaymentId = id });
        Assert.True(code == HttpStatusCode.OK, body);
        Assert.Equal((50m, -1, -1), (DB.Select<GiftCards>().Where(c => c.Id == card.Id).ToOne().Amount, (int)DB.Select<GiftCardHistories>().Where(h => h.Id == history.Id).ToOne().Status, (int)Payment(id).Status));
        // A second Type 2 payment has no history row. Its void is refused with "No Gift Card
        // History!" whether or not the earlier, already voided history id is passed, and the
        // payment keeps Status 1.
        uint unloaded = (uint)JToken.Parse((await Send("POST", "v1/payments/orderpayment", new { OrderId = order, Type = 2, PaymentMethod = 2, Total = 20, Paid = 20 })).Item2)["Id"];
        Assert.Equal((HttpStatusCode.BadRequest, "No Gift Card History!"), await Send("PUT", "v1/payments/voidgiftcardpayment", new { PaymentId = unloaded }));
        Assert.Equal((HttpStatusCode.BadRequest, "No Gift Card History!"), await Send("PUT", "v1/payments/voidgiftcardpayment", new { history.Id, PaymentId = unloaded }));
        Assert.Equal(1, (int)Payment(unloaded).Status);
    }

    [Fact]
    public async Task CardSale_ApprovedByTerminal_SavesPaymentAndTipAndSettlesOrder()
    {
        uint order = Order(12.5m);
        // An order of 12.5 is sold for 14.5 with a tip of 2. The payment approves 14.5, the tip
        // lands on both payment and order, the payment records the sales terminal, and a reference
        // number is stored.
        var payment = Payment(await Sale(order, 14.5m, station, 2));
        Assert.Equal((14.5m, 2m, 2m, terminal, (sbyte)1), (payment.ApprovedAmount, payment.Tips, DB.Select<OrderLists>().Where(o => o.Id == order).ToOne().Tips, payment.Terminal, payment.Status));
        Assert.False(string.IsNullOrEmpty(payment.RefNum));
        Assert.Equal(1, Status(order));
    }

    [Fact]
    public async Task CardSale_Declined_Answers400AndSavesNothing()
    {
        uint order = Order(5);
        // With a Paid of 0 the route answers 400 DECLINE, and no payment row is written for the
        // order.
        Assert.Equal((HttpStatusCode.BadRequest, "DECLINE"), await Send("POST", "v1/payments/terminalpayment/" + station, new { OrderId = order, Type = 1, PaymentMethod = 1, Paid = 0, Total = 5 }));
        Assert.False(DB.Select<OrderPayments>().Where(p => p.OrderId == order).Any());
        // A station bound to a terminal whose Manufacturer is "Other" gets "Can Not Get Terminal!"
        // even for a full payment of 5. Its id goes both in the path and as the request's station.
        uint other = (uint)DB.Insert(new SettingStationLists { Name = "PaymentTests", Terminal = (uint)DB.Insert(new SettingTerminalLists { Name = "PaymentTestsOther", Ip = "127.0.0.1", Port = "10011", Manufacturer = "Other", CommunicationType = "tcp", TimeOut = "60000", MID = "880000000001" }).ExecuteIdentity() }).ExecuteIdentity();
        Assert.Equal((HttpStatusCode.BadRequest, "Can Not Get Terminal!"), await Send("POST", "v1/payments/terminalpayment/" + other, new { OrderId = order, Type = 1, PaymentMethod = 1, Paid = 5, Total = 5 }, other));
    }

    [Fact]
    public async Task CardPayment_RefundThenVoid_ReopensOrder()
    {
        uint order = Order(20);
        // After a card sale of 20, a refund of 5 is approved. A further 16 is refused because only
        // 15 of the 20 remains.
        uint id = await Sale(order, 20, station);
        var (code, body) = await Send("POST", "v1/payments/refundpayment", new { Id = id, OrderId = order, Total = 5 });
        Assert.Equal(HttpStatusCode.OK, code);
        Assert.Equal(5m, (decimal)JToken.Parse(body)["ApprovedAmount"]);
        Assert.Equal((HttpStatusCode.BadRequest, "Refund Amount Exceeds Payment Total!"), await Send("POST", "v1/payments/refundpayment", new { Id = id, OrderId = order, Total = 16 }));
        // The void names the sales terminal. It marks the payment -1 and reopens the order, and a
        // repeat of the same void is refused.
        var @void = new { Id = id, OrderId = order, Terminal = terminal };
        Assert.Equal(HttpStatusCode.OK, (await Send("PUT", "v1/payments/voidpayment", @void)).Item1);
        Assert.Equal((-1, 0), ((int)Payment(id).Status, Status(order)));
        Assert.Equal((HttpStatusCode.BadRequest, "Payment Already Voided!"), await Send("PUT", "v1/payments/voidpayment", @void));
        Assert.Equal(5m, (decimal)JToken.Parse((await Send("GET", "v1/orders/paymentrefund/filter?paymentid=" + id, null)).Item2).Single()["ApprovedAmount"]);
        // Takes the single row of the first page of one void and looks it up by id; the test
        // expects it to be this payment's void.
        var voided = JToken.Parse((await Send("GET", "v1/orders/paymentvoid/1/1", null)).Item2).Single();
        Assert.Equal(id, (uint)JToken.Parse((await Send("GET", "v1/orders/paymentvoid/" + voided["Id"], null)).Item2)["PaymentId"]);
    }

    [Fact]
    public async Task StandalonePayment_RecordsCardTakenElsewhereWithItsTip()
    {
        uint order = Order(10);
        // Records a card payment taken outside the program: Total 10, Paid 12, Tips 2. It is
        // stored as Paid 10 with a tip of 2 and Terminal -1, and the order settles with its tip.
        var (code, body) = await Send("POST", "v1/payments/standalonepayment/" + station, new { OrderId = order, Type = 1, PaymentMethod = 1, Total = 10, Paid = 12, Tips = 2 });
        Assert.True(code == HttpStatusCode.OK, body);
        var payment = Payment((uint)JToken.Parse(body)["ResponseModel"]["Id"]);
        Assert.Equal((10m, 2m, -1, (sbyte)1), (payment.Paid, payment.Tips, payment.Terminal, payment.Status));
        Assert.Equal((1, 2m), (Status(order), DB.Select<OrderLists>().Where(o => o.Id == order).ToOne().Tips));
    }

    [Fact]
    public async Task SettleUnpaid_PaysEveryOpenOrderAndSplit()
    {
        // An order of 6 and an order of 8 marked IsSplit with a split of 8. The settle route
        // answers "1" and pays every open order, so payments are read back only for these two.
        uint order = Order(6), whole = Order(8);
        DB.Update<OrderLists>(whole).Set(o => o.IsSplit, (sbyte)1).ExecuteAffrows();
        uint split = (uint)DB.Insert(new OrderSplitLists { OrderId = whole, Amount = 8, Total = 8 }).ExecuteIdentity();
        Assert.Equal((HttpStatusCode.OK, "1"), await Send("POST", "v1/payments/settleunpaidpayment", new { Type = 1, PaymentMethod = 2 }));
        Assert.Equal((1, 1, (sbyte)1), (Status(order), Status(whole), DB.Select<OrderSplitLists>().Where(s => s.Id == split).ToOne().Status));
        var paid = DB.Select<OrderPayments>().Where(p => p.OrderId == order || p.OrderId == whole).ToList();
        // Sorted by Paid, the rows are the order of 6 with SplitId 0, then the split order's 8
        // carrying the split id.
        Assert.Equal(new[] { (order, 0u, 6m), (whole, split, 8m) }, paid.Select(p => (p.OrderId, p.SplitId, p.Paid)).OrderBy(p => p.Item3));
    }

    [Fact]
    public async Task OnlineCardSale_TipAdjustedThenVoided_KeepsOnlineOrderInStep()
    {
        uint order = OnlineOrder();
        // An online card sale of 10 with a tip of 2 approves 12 and stores the tip on both payment
        // and online order. It also writes the payment id into the order's Payid.
        var (code, body) = await Send("POST", "v1/payments/onlineterminalpayment/" + station, new { OrderId = order, Type = 1, PaymentMethod = 1, Paid = 10, Tips = 2 });
        Assert.True(code == HttpStatusCode.OK, body);
        uint id = (uint)JToken.Parse(body)["ResponseModel"]["Id"];
        Assert.Equal((12m, 2m, terminal, 2m, id.ToString()), (OnlinePayment(id).ApprovedAmount, OnlinePayment(id).Tips, OnlinePayment(id).Terminal, Online(order).Tips, Online(order).Payid));
        (code, body) = await Send("POST", "v1/payments/onlineadjusttips/" + terminal, new { Id = id, OrderId = order, Tips = 3 });
        Assert.True(code == HttpStatusCode.OK, body);
        // Adjusting the tip to 3 raises ApprovedAmount to 13 (10 plus 3). The void then records 13
        // and clears the order's tip to 0 and its Payid to null.
        Assert.Equal((13m, 3m, 3m), (OnlinePayment(id).ApprovedAmount, OnlinePayment(id).Tips, Online(order).Tips));
        (code, body) = await Send("PUT", "v1/payments/onlinevoidpayment", new { Id = id, OrderId = order, Terminal = terminal });
        Assert.True(code == HttpStatusCode.OK, body);
        Assert.Equal((-1, 0m, (string)null, 13m), ((int)OnlinePayment(id).Status, Online(order).Tips, Online(order).Payid, Voided(id)));
    }

    [Fact]
    public async Task OnlineCashPayment_SavedWithTipListedPaidVoidedAndDeleted()
    {
        uint order = OnlineOrder();
        // An online cash payment of Total 10, Paid 12 and Tips 2 is stored with Paid 10,
        // ApprovedAmount 12 and Terminal -1. The tip and Payid are copied to the online order.
        var (code, body) = await Send("POST", "v1/payments/onlineorderpayment", new { OrderId = order, Type = 1, PaymentMethod = 2, Total = 10, Paid = 12, Tips = 2 });
        Assert.True(code == HttpStatusCode.OK, body);
        uint id = (uint)JToken.Parse(body)["Id"];
        Assert.Equal((10m, 12m, -1, 2m, id.ToString()), (OnlinePayment(id).Paid, OnlinePayment(id).ApprovedAmount, OnlinePayment(id).Terminal, Online(order).Tips, Online(order).Payid));
        // The tip route takes a terminal id in its path but adjusts this cash payment too; payment
        // and order both end with 3.
        Assert.Equal(HttpStatusCode.OK, (await Send("POST", "v1/payments/onlineadjusttips/" + terminal, new { Id = id, OrderId = order, Tips = 3 })).Item1);
        Assert.Equal((3m, 3m), (OnlinePayment(id).Tips, Online(order).Tips));
        // The payment is read through the list route, its Status set to 1, and the whole row PUT
        // back as raw JSON, since Send passes strings unchanged. Paid stays 10.
        var row = (JObject)JToken.Parse((await Send("GET", "v1/orders/onlineorderpayment/filter?orderid=" + order, null)).Item2).Single();
        row["Status"] = 1;
        Assert.Equal(HttpStatusCode.OK, (await Send("PUT", "v1/orders/onlineorderpayment/" + id, row.ToString())).Item1);
        Assert.Equal(10m, (decimal)JToken.Parse((await Send("GET", "v1/payments/onlineorderpayment/" + id, null)).Item2)["Paid"]);
        (code, body) = await Send("PUT", "v1/payments/onlinevoidpayment", new { Id = id, OrderId = order, Total = 12 });
        Assert.True(code == HttpStatusCode.OK, body);
        // The void with Total 12 records 12, marks the payment -1 and clears tip and Payid on the
        // order. The delete route then answers "1" and the row is gone.
        Assert.Equal((-1, 0m, (string)null, 12m), ((int)OnlinePayment(id).Status, Online(order).Tips, Online(order).Payid, Voided(id)));
        Assert.Equal((HttpStatusCode.OK, "1"), await Send("DELETE", "v1/orders/onlineorderpayment/" + id, null));
        Assert.Null(OnlinePayment(id));
    }

    [Fact]
    public async Task OnlineCashPayments_AddTheirTipsToTheOrder()
    {
        uint order = OnlineOrder();
        // Two cash payments with tips of 2 and 3 must leave 5 on the online order, so each tip is
        // added rather than written over.
        foreach (decimal tip in new[] { 2m, 3m })
            Assert.Equal(HttpStatusCode.OK, (await Send("POST", "v1/payments/onlineorderpayment", new { OrderId = order, Type = 1, PaymentMethod = 2, Total = 5, Paid = 5 + tip, Tips = tip })).Item1);
        Assert.Equal(5m, Online(order).Tips);
    }

    [Fact]
    public async Task AdjustTips_OnTerminal_UpdatesPaymentAndOrder()
    {
        uint order = Order(10);
        // Adjusting a sale of 10 to a tip of 2.5 gives Tips 2.5 and ApprovedAmount 12.5 on the
        // payment, and sets the order's tip too.
        uint id = await Sale(order, 10, station);
        Assert.Equal(HttpStatusCode.OK, (await Send("POST", "v1/payments/adjusttips/" + terminal, new { Id = id, Tips = 2.5 })).Item1);
        Assert.Equal((2.5m, 12.5m), (Payment(id).Tips, Payment(id).ApprovedAmount));
        Assert.Equal(2.5m, DB.Select<OrderLists>().Where(o => o.Id == order).ToOne().Tips);
    }

    [Fact]
    public async Task CloseBatch_ForTerminalAndForStation_ReportsWhatWasTaken()
    {
        // After one sale of 7, closing the batch terminal reports 1 transaction and TotalAmount
        // "700", and the payment carries the batch id.
        uint first = await Sale(Order(7), 7, batchStation);
        var batch = JToken.Parse((await Send("GET", "v1/payments/batchterminal/" + batchTerminal, null)).Item2);
        Assert.Equal((1, "700", (uint)batch["BatchId"]), ((int)batch["TotalCount"], (string)batch["TotalAmount"], Payment(first).BatchId));
        // A sale of 3 closed by station instead gives "300" and a batch id different from the
        // first.
        uint second = await Sale(Order(3), 3, batchStation);
        batch = JToken.Parse((await Send("GET", "v1/payments/batchstation/" + batchStation, null)).Item2);
        Assert.Equal((1, "300", (uint)batch["BatchId"]), ((int)batch["TotalCount"], (string)batch["TotalAmount"], Payment(second).BatchId));
        Assert.NotEqual(Payment(first).BatchId, Payment(second).BatchId);
        // An online cash payment approving 12 is set to Status 1 before batch 0 is closed. The
        // batch history's Total is the ApprovedAmount of every order payment stamped with the new
        // id plus 12, and its Transaction count is theirs plus 1. The online payment gets the same
        // batch id.
        uint online = (uint)JToken.Parse((await Send("POST", "v1/payments/onlineorderpayment", new { OrderId = OnlineOrder(), Type = 1, PaymentMethod = 2, Total = 10, Paid = 12, Tips = 2 })).Item2)["Id"];
        DB.Update<OnlineOrderPayments>().Set(p => p.Status, (sbyte)1).Where(p => p.Id == online).ExecuteAffrows();
        uint id = (uint)JToken.Parse((await Send("GET", "v1/payments/batchterminal/0", null)).Item2)["BatchId"];
        var stamped = DB.Select<OrderPayments>().Where(p => p.BatchId == id).ToList();
        var written = DB.Select<BatchHistories>().Where(b => b.Id == id).ToOne();
        Assert.Equal((stamped.Sum(p => p.ApprovedAmount) + 12, stamped.Count + 1), (written.Total, written.Transaction));
        Assert.Equal(id, OnlinePayment(online).BatchId);
    }

    [Fact]
    public async Task AutoBatch_AtBatchTime_ClosesTerminalsAndWritesNotification()
    {
        // After a sale of 4, the single ticket settings row gets a BatchTime a minute in the past.
        // The test polls until the payment carries a batch id and a notification exists for that
        // batch.
        uint id = await Sale(Order(4), 4, batchStation);
        DB.Update<SettingTickets>(DB.Select<SettingTickets>().ToOne().Id).Set(t => t.BatchTime, DateTime.Now.AddMinutes(-1)).ExecuteAffrows();
        var note = await Until(() =>
        {
            uint batch = Payment(id).BatchId;
            return batch == 0 ? null : DB.Select<BatchNotifications>().Where(n => n.BatchId == batch).ToOne();
        });
        // The notification has Code "0" and the name built for the port 10010 terminal, and
        // BatchTime has been moved into the future.
        Assert.Equal(("0", "PaymentTests10010"), (note?.Code, note?.TerminalName));
        Assert.True(DB.Select<SettingTickets>().ToOne().BatchTime > DateTime.Now);
    }

    [Fact]
    public async Task SettleShift_GroupsTheStationsPayments()
    {
        // A cash payment of 1 is made, then settleshift with an empty body answers the group id as
        // text, which the payment must carry as TransactionGroupId.
        uint id = (uint)JToken.Parse((await Pay(Order(1), 2, 1)).Item2)["Id"];
        var (code, group) = await Send("POST", "v1/payments/settleshift", "");
        Assert.Equal(HttpStatusCode.OK, code);
        Assert.Equal(ulong.Parse(group), Payment(id).TransactionGroupId);
    }

    [Fact]
    public async Task TerminalMidCheck_RefusesTheStandInTerminal()
    {
        Assert.Equal((HttpStatusCode.BadRequest, "Not an encrypted value"), await Send("GET", "v1/payments/terminalpayment", null));
    }

    // A QR payment of 8 on a new order, its reference issued by the Yuansfer stand-in (which must run)
    async Task<(uint, uint, string)> QRPayment()
    {
        // Adds an active third-party payment row only when none is active, so an existing
        // configuration is kept.
        if (!DB.Select<SystemThirdPartyPayments>().Where(p => p.Status == 1).Any())
            DB.Insert(new SystemThirdPartyPayments { Title = "YuansferPay", Status = 1, Parameters = "{merchantNo:'m1',storeNo:'s1',token:'t',testMode:true}" }).ExecuteAffrows();
        uint order = Order(8);
        // Pays 8 with method 7 and prints the QR receipt; the reference is read only after that
        // print. Until the service reports payment, both the payment and the order stay at 0.
        uint id = (uint)JToken.Parse((await Pay(order, 7, 8)).Item2)["Id"];
        await Send("POST", "v1/print/printqrcodereceipt", new { OrderId = order, PaymentId = id, QRPayAmount = 8 });
        string reference = DB.Select<OrderThirdpartyPayments>().Where(p => p.PaymentId == id).ToOne()?.ReferenceId;
        Assert.NotNull(reference);
        Assert.Equal((0, 0), ((int)Payment(id).Status, Status(order)));
        return (order, id, reference);
    }

    /// <summary>
    /// Posts {recordNo: reference} to the pay path of the sandbox URL from the fixture settings and
    /// returns the service's text answer.
    /// </summary>
    string PayAtService(string reference) => new WebClient().UploadString(server.Settings["yuansferSandboxUrl"].Value + "pay", "{recordNo:'" + reference + "'}");

    [Fact]
    public async Task QRPayment_IsPaidOnceTheServiceReportsIt()
    {
        // The service runs only inside the using block, so it is stopped when the test ends.
        using (var yuansfer = new YuansferServer(server.Settings["yuansferSandboxUrl"].Value))
        {
            yuansfer.Start();
            var (order, id, reference) = await QRPayment();
            // After paying at the service, activethread is called and the third-party row is
            // polled until Status 1. Then the payment and the order must both be 1.
            PayAtService(reference);
            await Send("GET", "v1/common/activethread", null);
            Assert.NotNull(await Until(() => DB.Select<OrderThirdpartyPayments>().Where(p => p.PaymentId == id && p.Status == 1).ToOne()));
            Assert.Equal((1, 1), ((int)Payment(id).Status, Status(order)));
        }
    }

    [Fact]
    public async Task QRPaymentVoid_CancelsItsReferenceAtTheService()
    {
        using (var yuansfer = new YuansferServer(server.Settings["yuansferSandboxUrl"].Value))
        {
            yuansfer.Start();
            var (order, id, reference) = await QRPayment();
            // Voiding the unpaid QR payment marks it and its void row -1. A later pay at the
            // service is then answered with "cancelled reference".
            var (code, body) = await Send("PUT", "v1/payments/voidpayment", new { Id = id, OrderId = order });
            Assert.True(code == HttpStatusCode.OK, body);
            Assert.Equal((-1, -1), ((int)Payment(id).Status, (int)DB.Select<PaymentVoidLists>().Where(v => v.PaymentId == id).ToOne().Status));
            Assert.Contains("cancelled reference", PayAtService(reference));
        }
    }
}
