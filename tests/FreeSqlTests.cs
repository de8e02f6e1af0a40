/*
 * Exercises MySqlORM.DB's query, paging, include, update, delete, repository, transaction and
 * dynamic-filter behaviour on OrderPayments and PaymentRefundLists rows. xUnit creates a new
 * instance for each test, so each test draws its own random order id in the field initializer. Pay
 * inserts payment rows under that id and returns their identities, and the tests then read those
 * rows back. Dispose deletes refund rows whose Notes hold the id and payment rows under the id, in
 * that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using ralnoTia.Entity.Order;
using Xunit;
using static ralnoTia.Common.MySqlORM;

// The FreeSql stand-in (stubs/FreeSql) through MySqlORM.DB and the program's entities, against the
// database the started server initialised. Every test works on its own order id and removes its rows.
[Collection("Server")]
public class FreeSqlTests : IDisposable
{
    /// <summary>
    /// Next returns a value from 100000000 up to int.MaxValue - 1, so it is positive and fits in
    /// uint; refund rows store its decimal string in Notes so that Dispose can find them.
    /// </summary>
    private readonly uint order = (uint)new Random().Next(100000000, int.MaxValue);

    /// <summary>
    /// Asking for the fixture makes xUnit start the "Server" collection before any test here
    /// touches DB; the instance is not kept.
    /// </summary>
    public FreeSqlTests(ServerFixture server) { }

    public void Dispose()
    {
        // Refund rows are matched by Notes because they are the only rows here that carry the
        // order id as text.
        DB.Delete<PaymentRefundLists>().Where(r => r.Notes == order.ToString()).ExecuteAffrows();
        DB.Delete<OrderPayments>().Where(p => p.OrderId == order).ExecuteAffrows();
    }

    /// <summary>
    /// ExecuteIdentity returns the new auto-increment Id as a long; it is narrowed to uint to match
    /// the entity's key type.
    /// </summary>
    private uint Pay(short method, decimal tips) =>
        (uint)DB.Insert(new OrderPayments { OrderId = order, PaymentMethod = method, Tips = tips }).ExecuteIdentity();

    [Fact]
    public void Where_CapturedValuesAndListContains()
    {
        // Methods 1, 8 and 3 with tips 1, 2 and 3, so the tips summed on the last line come to 6.
        Pay(1, 1); Pay(8, 2); Pay(3, 3);
        var data = new Dictionary<string, string> { { "id", order.ToString() } };
        // The array is built at run time and captured, so the Contains below must become an IN
        // list of the values {1, 8}.
        var methods = "1,8".Split(',').Select(short.Parse).ToArray();
        // ulong.Parse(data["id"]) reads a captured dictionary, and the second Where is ANDed with
        // the first.
        var list = DB.Select<OrderPayments>().Where(o => o.OrderId == ulong.Parse(data["id"])).Where(o => methods.Contains(o.PaymentMethod)).ToList();
        Assert.Equal(new short[] { 1, 8 }, list.Select(p => p.PaymentMethod).OrderBy(m => m));
        // No row has method 9, so First yields null rather than throwing.
        Assert.Null(DB.Select<OrderPayments>().Where(o => o.OrderId == order && o.PaymentMethod == 9).First());
        Assert.Equal(6m, DB.Select<OrderPayments>().Where(o => o.OrderId == order).Sum(o => o.Tips));
    }

    [Fact]
    public void OrderBy_Page_CountAtCallTime()
    {
        // Tips 1, 2 and 2; sorting by Tips descending and then by Id gives b, c, a.
        uint a = Pay(1, 1), b = Pay(1, 2), c = Pay(1, 2);
        var select = DB.Select<OrderPayments>().Where(o => o.OrderId == order).OrderByDescending(o => o.Tips).OrderBy(o => o.Id);
        // Count fills total (3) when it is called, before the page applies; page 2 of size 2 then
        // holds only the third row, a.
        select.Count(out long total).Page(2, 2);
        // Adding a condition after Count leaves total alone, and Tips > 0 keeps all three rows, so
        // the page stays {a}.
        select.Where(o => o.Tips > 0);
        Assert.Equal(3, total);
        Assert.Equal(new[] { a }, select.ToList().Select(p => p.Id));
        Assert.Equal(new[] { b, c }, DB.Select<OrderPayments>().Where(o => o.OrderId == order && o.Tips == 2).OrderBy(o => o.Id).ToList(o => o.Id));
    }

    [Fact]
    public void IncludeMany_LoadsListsOnlyWhenAsked()
    {
        uint a = Pay(1, 0), b = Pay(1, 0);
        // Only payment a gets refunds: one row with Status 1 and one with Status -1.
        DB.Insert(new PaymentRefundLists { PaymentId = a, Status = 1, Notes = order.ToString() }).ExecuteAffrows();
        DB.Insert(new PaymentRefundLists { PaymentId = a, Status = -1, Notes = order.ToString() }).ExecuteAffrows();
        // The then-filter keeps only Status 1 refunds, so a gets a list of 1 and b an empty list,
        // not null.
        var list = DB.Select<OrderPayments>().Where(o => o.OrderId == order).OrderBy(o => o.Id)
            .IncludeMany(o => o.RefundLists, then => then.Where(r => r.Status == 1)).ToList();
        Assert.Equal(new[] { 1, 0 }, list.Select(p => p.RefundLists.Count));
        // VoidLists was not included, so it stays null.
        Assert.Null(list[0].VoidLists);
        Assert.Null(DB.Select<OrderPayments>().Where(o => o.Id == a).ToOne().RefundLists);
    }

    [Fact]
    public void Update_SetForms()
    {
        uint id = Pay(1, 5);
        var entity = new { Tips = 2m };
        decimal old = 1m;
        // entity.Tips and old are captured values, so the column becomes 5 + 2 - 1 = 6.
        Assert.Equal(1, DB.Update<OrderPayments>(id).Set(p => p.Tips + entity.Tips - old).ExecuteAffrows());
        // A comparison inside Set is read as an assignment: AdjustFee = Tips * 2 = 12, using the
        // Tips already updated to 6.
        var update = DB.Update<OrderPayments>().Set(p => p.AdjustFee == p.Tips * 2);
        // The return values are ignored, so Set and Where must add to the same update object;
        // without the Where the update would have no row condition.
        update.Set(p => p.Status, (sbyte)1);
        update.Where(p => p.Id == id);
        update.ExecuteAffrows();
        var row = DB.Select<OrderPayments>(id).ToOne();
        Assert.Equal((6m, 12m, (sbyte)1), (row.Tips, row.AdjustFee, row.Status));
        // With no Set, updating from the entity changes no row.
        Assert.Equal(0, DB.Update<OrderPayments>(row).ExecuteAffrows());
    }

    [Fact]
    public void Delete_ByEntityKeyOnly()
    {
        uint a = Pay(1, 0), b = Pay(1, 0);
        // The entity's other fields keep their defaults and are not used, so only the row with key
        // a is deleted.
        Assert.Equal(1, DB.Delete<OrderPayments>().Where(new OrderPayments { Id = a }).ExecuteAffrows());
        Assert.Equal(new[] { b }, DB.Select<OrderPayments>().Where(o => o.OrderId == order).ToList(o => o.Id));
    }

    [Fact]
    public void InsertOrUpdate_InsertsThenUpdates_KeepingCreatedAt()
    {
        var repo = DB.GetGuidRepository<OrderPayments>();
        // With Id 0 this inserts and writes the new key back into the returned entity.
        var payment = repo.InsertOrUpdate(new OrderPayments { OrderId = order, Tips = 1 });
        Assert.True(payment.Id > 0);
        var created = DB.Select<OrderPayments>(payment.Id).ToOne().CreatedAt;
        payment.Tips = 7;
        // CreatedAt is moved to an earlier value to show that the update below does not write it.
        payment.CreatedAt = new DateTime(2001, 1, 1);
        // The entity now has a key, so this call updates the existing row instead of adding a
        // second one.
        repo.InsertOrUpdate(payment);
        var row = DB.Select<OrderPayments>().Where(o => o.OrderId == order).ToList().Single();
        // Single proves there was no second insert; Tips changed and CreatedAt kept the value from
        // the first insert.
        Assert.Equal((payment.Id, 7m, created), (row.Id, row.Tips, row.CreatedAt));
    }

    [Fact]
    public void Transaction_RollsBackOnThrow()
    {
        // The exception passes out of Transaction, after the insert has been rolled back.
        Assert.Throws<InvalidOperationException>(() => DB.Transaction(() =>
        {
            uint id = Pay(1, 0);
            // Inside the transaction the new row is visible.
            Assert.True(DB.Select<OrderPayments>().Where(o => o.Id == id).Any());
            throw new InvalidOperationException();
        }));
        // After the rollback no row exists under the order, so Dispose has nothing to delete.
        Assert.False(DB.Select<OrderPayments>().Where(o => o.OrderId == order).Any());
    }

    [Fact]
    public void WhereDynamicFilter_FromRouteJson()
    {
        Pay(1, 0); Pay(2, 0); Pay(3, 0);
        // Field names are in lower case, unlike the entity's properties, and the IN value is a
        // JSON array; 2 of the 3 payments (methods 1 and 3) match.
        var filter = JsonConvert.DeserializeObject<DynamicFilterInfo>("{\"Logic\":\"And\",\"Filters\":[{\"Field\":\"orderid\",\"Operator\":\"EQ\",\"Value\":\""
            + order + "\"},{\"Field\":\"paymentmethod\",\"Operator\":\"IN\",\"Value\":[1,3]}]}");
        Assert.Equal(2, DB.Select<OrderPayments>().WhereDynamicFilter(filter).Count());
        filter.Filters[0].Field = "nosuchfield";
        // The unknown field makes WhereDynamicFilter throw as soon as it is called, without
        // running a query.
        Assert.Throws<ArgumentException>(() => DB.Select<OrderPayments>().WhereDynamicFilter(filter));
    }
}
