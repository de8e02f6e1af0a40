/*
 * Exercises the server's settings, staff, floor plan, customer, gift card, upload and custom
 * button routes over HTTP through the shared "Server" fixture. Side effects are checked directly
 * in the database through MySqlORM.DB. Each test creates its own rows and uses the random tag to
 * keep names, pins, phones, barcodes and slugs distinct from rows left by earlier runs against the
 * same database. Ok is a shorthand for server.Call whose result is read as JSON. server.Send is
 * used where a failing status and its body text are expected. Client builds a raw HttpClient when
 * a test needs its own StationID header or a multipart body.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Menus;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using Xunit;

/// <summary>
/// Classes in the same xUnit collection share one ServerFixture instance and do not run in parallel
/// with one another.
/// </summary>
[Collection("Server")]
public class SettingTests
{
    private readonly ServerFixture server;
    /// <summary>
    /// A six-digit number from 100000 to 999999. xUnit makes a new class instance for each test, so
    /// each test gets its own tag.
    /// </summary>
    private readonly string tag = new Random().Next(100000, 999999).ToString();

    public SettingTests(ServerFixture server) { this.server = server; }

    Task<JToken> Ok(string method, string path, object body = null) => server.Call(method, path, body);

    /// <summary>
    /// The base address comes from the fixture's client_address and client_port settings. The
    /// fixture's token and the StationID header go on every request, and gzip responses are
    /// decompressed transparently.
    /// </summary>
    private HttpClient Client(string station = "0")
    {
        var http = new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip })
        { BaseAddress = new Uri("http://" + server.Settings["client_address"].Value + ":" + server.Settings["client_port"].Value + "/") };
        http.DefaultRequestHeaders.Add("Authorization", server.Token);
        http.DefaultRequestHeaders.Add("StationID", station);
        return http;
    }

    [Fact]
    public async Task Tax_CrudRoundTrip_DeleteStripsTaxFromItems_StoreRefused()
    {
        // The new tax's Id is read back and reused in every later call of this test.
        var id = (uint)(await Ok("POST", "v1/setting/tax", new { Name = "HST", Rate = "13" }))["Id"];
        // The item's Tax holds a comma-separated list of tax ids. With a new id of 15 it reads
        // "7,15", and after the delete the test expects only "7" to remain.
        var item = MySqlORM.DB.GetRepository<MenuItems>().Insert(new MenuItems { Name = "Tea", Tax = "7," + id });
        Assert.Contains(await Ok("GET", "v1/setting/tax"), t => (uint)t["Id"] == id);
        await Ok("PUT", "v1/setting/tax/" + id, new { Id = id, Name = "GST", Rate = "5" });
        Assert.Equal("GST", (string)(await Ok("GET", "v1/setting/tax/" + id))["Name"]);
        // DELETE answers with a count; 1 means one tax row went.
        Assert.Equal(1, (int)await Ok("DELETE", "v1/setting/tax/" + id));
        Assert.Equal("7", MySqlORM.DB.Select<MenuItems>().Where(m => m.Id == item.Id).ToOne().Tax);
        // The store route is expected to answer BadRequest with exactly this message in the test
        // environment.
        Assert.Equal((HttpStatusCode.BadRequest, "Not an encrypted value"), await server.Send("GET", "v1/setting/store"));
    }

    [Fact]
    public async Task Hardware_StationPrinterTerminalRows_TesterRefusesTerminalItCannotReach()
    {
        var printer = await Ok("POST", "v1/setting/printer", new { Title = "Bar", PrinterName = "Bar", Type = 1 });
        var terminal = await Ok("POST", "v1/setting/terminal", new { Name = "T1", Manufacturer = "PAX", Ip = "192.0.2.1", Port = "10009", CommunicationType = "TCP" });
        // The station references the printer and terminal by the Ids returned from the two POSTs
        // above.
        var station = await Ok("POST", "v1/setting/station", new { Name = "S" + tag, ReceiptPrinter = printer["Id"], Terminal = terminal["Id"] });
        Assert.Contains(await Ok("GET", "v1/setting/station"), s => (string)s["Name"] == "S" + tag && (int)s["Terminal"] == (int)terminal["Id"]);
        // The body is hand-built JSON naming the terminal, and the station Id travels in the
        // StationID header. The terminal's address can't be reached from the test host, so the
        // tester must refuse.
        var r = await Client((string)station["Id"]).PostAsync("v1/setting/terminaltester", new StringContent("{\"Id\":" + terminal["Id"] + "}"));
        Assert.Equal((HttpStatusCode.BadRequest, "Can Not Get Terminal Infomation"), (r.StatusCode, await r.Content.ReadAsStringAsync()));
    }

    [Fact]
    public async Task Staff_NewPinLogsIn_WithItsRolePermissionsUntilRemoved_ClocksInThenOut()
    {
        var user = await Ok("POST", "v1/user/user", new { Name = "Ann", Pin = tag, Password = "x", Barcode = "B" + tag });
        var permission = await Ok("POST", "v1/systemsetting/permissions", new { Name = "Refund", Slug = "refund" + tag });
        var role = await Ok("POST", "v1/systemsetting/roles", new { Name = "Manager", Permissions = new[] { new { PermissionId = permission["Id"] } } });
        // Assigns the new role, which holds the one new permission, to the new user.
        await Ok("PUT", "v1/systemsetting/roleusers/" + user["Id"], new[] { new { RoleId = role["Id"], UserId = user["Id"] } });
        var login = await Ok("POST", "v1/user/login", new { Pin = tag });
        // Single also proves that login returned exactly one permission.
        Assert.Equal((int)permission["Id"], (int)login["Permissions"].Single()["PermissionId"]);
        Assert.Equal(1, (int)await Ok("DELETE", "v1/systemsetting/rolepermissions/" + role["Id"] + "/" + permission["Id"]));
        // A fresh login after the role loses its permission must return an empty permission list.
        Assert.Empty((await Ok("POST", "v1/user/login", new { Pin = tag }))["Permissions"]);
        // The first clock call with the barcode opens a record whose ClockOut is null. The second
        // call with the same barcode must fill ClockOut on that same record, checked by its Id in
        // the database.
        var clockIn = (await Ok("POST", "v1/common/clockinout", new { Barcode = "B" + tag }))["ClockList"];
        Assert.Equal(JTokenType.Null, clockIn["ClockOut"].Type);
        await Ok("POST", "v1/common/clockinout", new { Barcode = "B" + tag });
        Assert.NotNull(MySqlORM.DB.Select<ClockInOutList>().Where(c => c.Id == (uint)clockIn["Id"]).ToOne().ClockOut);
    }

    [Fact]
    public async Task FloorPlan_ZoneHoldsTable_ClearTableFreesTableAndOrder()
    {
        var zone = await Ok("POST", "v1/table/zone", new { Name = "Patio" + tag, Status = 1 });
        // A PUT to id 0 creates the table; its returned Id is used for the rest of the test.
        var table = await Ok("PUT", "v1/table/zonetable/0", new { Name = "P1", ZoneId = zone["Id"], Status = 1 });
        // The zone list nests its tables under ZoneTableLists, and the new zone must hold only
        // this table.
        Assert.Equal((uint)table["Id"], (uint)(await Ok("GET", "v1/table/zone")).Single(z => (uint)z["Id"] == (uint)zone["Id"])["ZoneTableLists"].Single()["Id"]);
        var order = MySqlORM.DB.GetRepository<OrderLists>().Insert(new OrderLists { TableId = (uint)table["Id"], Zone = (int)zone["Id"] });
        // The body is an array of order ids to detach. Afterwards the order's TableId must be null
        // and the table's Status 0.
        await Ok("PUT", "v1/table/cleartable/" + table["Id"], new[] { order.Id });
        Assert.Null(MySqlORM.DB.Select<OrderLists>().Where(o => o.Id == order.Id).ToOne().TableId);
        Assert.Equal(0, (int)(await Ok("GET", "v1/table/zonetable/" + table["Id"]))["Status"]);
        // Unlike the PUT above, POST answers with the count 1 rather than the row.
        Assert.Equal(1, (int)await Ok("POST", "v1/table/zonetable", new { Name = "P2", ZoneId = zone["Id"], Status = 1 }));
    }

    [Fact]
    public async Task Customer_FoundByPhone_ReservationListed()
    {
        var bob = await Ok("POST", "v1/orders/customer", new { Name = "Bob", Phone = "555" + tag });
        // The phone filter carries the tag, so exactly one customer must match, and it must carry
        // the current name.
        Assert.Equal("Bob", (string)(await Ok("GET", "v1/orders/customer/1/10/filter?phone=555" + tag))["List"].Single()["Name"]);
        await Ok("PUT", "v1/orders/customer/" + bob["Id"], new { Name = "Rob", Phone = "555" + tag });
        Assert.Equal("Rob", (string)(await Ok("GET", "v1/orders/customer/1/10/filter?phone=555" + tag))["List"].Single()["Name"]);
        var reservation = await Ok("POST", "v1/common/customerreservation", new { Name = "Bob", Phone = "555" + tag, Adult = 4, ReserveTime = DateTime.Now });
        Assert.Contains(await Ok("GET", "v1/common/customerreservation/filter?phone=555" + tag), x => (int)x["Id"] == (int)reservation["Id"]);
    }

    [Fact]
    public async Task Ticket_PutOfOnlyANumber_KeepsResetTime()
    {
        // Takes the first ticket row and PUTs only its Id and InitNumber; the ResetTime that was
        // left out must survive.
        var ticket = MySqlORM.DB.Select<SettingTickets>().ToOne();
        await Ok("PUT", "v1/setting/ticket", new { ticket.Id, ticket.InitNumber });
        Assert.Equal(ticket.ResetTime, MySqlORM.DB.Select<SettingTickets>().ToOne().ResetTime);
        await Ok("GET", "v1/setting/ticket");
        var rule = await Ok("GET", "v1/setting/ticketreset");
        // The reset rule is read and written back unchanged; the newest ticket row by Id must then
        // carry its ResetTime.
        await Ok("PUT", "v1/setting/ticketreset", rule);
        Assert.Equal((DateTime)rule["ResetTime"], MySqlORM.DB.Select<SettingTickets>().OrderByDescending(t => t.Id).ToOne().ResetTime);
    }

    [Fact]
    public async Task Warehouse_RowPostedAgain_CountsItsQuantityOnce()
    {
        var item = MySqlORM.DB.GetRepository<MenuItems>().Insert(new MenuItems { Name = "Flour" + tag });
        // The first post has no Id, so it creates a warehouse row for 5 units.
        await Ok("POST", "v1/setting/warehouse", new[] { new { ItemId = item.Id, Quantity = 5, Type = 1 } });
        var row = MySqlORM.DB.Select<SettingWarehouseLists>().Where(w => w.ItemId == item.Id).ToOne();
        // The second post names that row's Id with 7 units. The item's quantity must become 7, not
        // 5 + 7 = 12.
        await Ok("POST", "v1/setting/warehouse", new[] { new { row.Id, ItemId = item.Id, Quantity = 7, Type = 1 } });
        Assert.Equal(7, MySqlORM.DB.Select<MenuItems>().Where(m => m.Id == item.Id).ToOne().Quantity);
    }

    [Fact]
    public async Task LanguageItem_ShowsInMenuList_HappyHourSaved()
    {
        var group = await Ok("POST", "v1/menus/group", new { Name = "Lunch", Status = 1 });
        // FormSlug 1 with RefId attaches the French name to the new menu group, and the menu list
        // must show it under that group's Language entries.
        await Ok("POST", "v1/common/languageitem", new { RefId = group["Id"], FormSlug = 1, Language = "fr", Value = "Déjeuner" + tag });
        Assert.Contains(await Ok("GET", "v1/menus/menulists"), g => g["Language"].Any(l => (string)l["Value"] == "Déjeuner" + tag));
        var happy = await Ok("POST", "v1/promotions/happyhour", new { Title = "Late", Rate = "10", StartTime = "15:00:00", EndTime = "17:00:00", Status = 1 });
        // The start time must read back in the same "HH:mm:ss" form it was sent in.
        Assert.Equal("15:00:00", (string)(await Ok("GET", "v1/promotions/happyhour/" + happy["Id"]))["StartTime"]);
    }

    [Fact]
    public async Task GiftCard_IssuedThenLoaded_BalanceAndHistoryRead_StockListed()
    {
        var card = await Ok("POST", "v1/common/giftcard", new { Card = "GC" + tag, Amount = 50 });
        // Loads 20 onto the 50 card with a history entry of Type 2, giving 70.
        await Ok("PUT", "v1/common/giftcard/" + card["Id"], new { GiftCard = new { Id = card["Id"], Card = "GC" + tag, Amount = 20 }, GiftCardHistory = new { Type = 2, CardId = card["Id"] } });
        Assert.Equal(70m, (decimal)(await Ok("GET", "v1/common/giftcard/" + card["Id"]))["Amount"]);
        // Balances are sorted so the check does not depend on the order the history comes back in:
        // 50 at issue, 70 after the load.
        Assert.Equal(new[] { 50m, 70m }, (await Ok("GET", "v1/common/giftcardhistory/filter?card=GC" + tag)).Select(h => (decimal)h["Balance"]).OrderBy(b => b));
        // Issuing the same card number again adds 5 to the existing card (70 + 5 = 75) instead of
        // making a second GiftCards row.
        await Ok("POST", "v1/common/giftcard", new { Card = "GC" + tag, Amount = 5 });
        Assert.Equal((75m, 1L), ((decimal)(await Ok("GET", "v1/common/giftcard/" + card["Id"]))["Amount"], MySqlORM.DB.Select<GiftCards>().Where(c => c.Card == "GC" + tag).Count()));
        // A null CardId counts as 0 and so fails the check; every history row must point at the
        // one card.
        Assert.All(MySqlORM.DB.Select<GiftCardHistories>().Where(h => h.Card == "GC" + tag).ToList(), h => Assert.Equal((uint)card["Id"], h.CardId ?? 0));
        var stock = await Ok("POST", "v1/common/giftcardlist", new { Title = "$25", Amount = 25, Price = 20 });
        Assert.Contains(await Ok("GET", "v1/common/giftcardlist"), s => (uint)s["Id"] == (uint)stock["Id"]);
    }

    [Fact]
    public async Task Upload_IsServedAsStaticFile_CacheAndBroadcastAnswer()
    {
        Assert.Contains(await Ok("GET", "v1/common/iconlist"), i => ((string)i).EndsWith("cash.svg"));
        // Form field "f" with file name "a.txt"; both names are quoted explicitly in the multipart
        // headers.
        var form = new MultipartFormDataContent { { new ByteArrayContent(Encoding.UTF8.GetBytes("menu " + tag)), "\"f\"", "\"a.txt\"" } };
        var http = Client();
        var r = await http.PostAsync("v1/common/uploadfiles", form);
        // The returned FilePath is fetched through the same client, and its content must be the
        // uploaded text.
        string path = (string)JToken.Parse(await r.Content.ReadAsStringAsync())["FilePath"];
        Assert.Equal("menu " + tag, await http.GetStringAsync(path));
        Assert.Equal(1, (int)await Ok("GET", "v1/common/initcache"));
        Assert.Equal(1, (int)await Ok("GET", "v1/notification/initdata"));
        // Only asks that the connected-station count is a non-negative number.
        Assert.True((int)await Ok("GET", "v1/common/stationconnectedlist") >= 0);
    }

    [Fact]
    public async Task CustomActionAndCustomOperation_StayInTheirOwnTables()
    {
        // The action and the operation get different slugs. Each list must then hold its own slug
        // and not the other's.
        await Ok("POST", "v1/systemsetting/buttoncustomaction", new[] { new { SlugKey = "act" + tag, Url = "x" } });
        await Ok("POST", "v1/systemsetting/buttoncustomoperation", new[] { new { SlugKey = "op" + tag, Url = "y" } });
        var actions = (await Ok("GET", "v1/systemsetting/buttoncustomaction")).Select(a => (string)a["SlugKey"]).ToList();
        var operations = (await Ok("GET", "v1/systemsetting/buttoncustomoperation")).Select(a => (string)a["SlugKey"]).ToList();
        Assert.True(actions.Contains("act" + tag) && !actions.Contains("op" + tag), string.Join(",", actions));
        Assert.True(operations.Contains("op" + tag) && !operations.Contains("act" + tag), string.Join(",", operations));
    }
}
