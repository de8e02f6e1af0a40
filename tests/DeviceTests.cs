/*
 * Runs against the shared ServerFixture through v1/common routes. A CallHistory row inserted
 * straight into the database must appear in the paged list, change its Name through PUT, be the
 * single match of the number filter, and then vanish after DELETE. The weight-scale route must
 * answer 400 twice, the first time within five seconds. The comlist route must answer a JSON
 * array.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ralnoTia.Entity.Common;
using Xunit;
using static ralnoTia.Common.MySqlORM;

// Caller-ID history, the weight scale (weight_scale names a port this machine does not have) and the serial-port list.
[Collection("Server")]
public class DeviceTests
{
    readonly ServerFixture server;

    public DeviceTests(ServerFixture server) { this.server = server; }

    /// <summary>
    /// Prefixes every path with v1/common/, so "comlist" requests v1/common/comlist.
    /// </summary>
    Task<JToken> Call(string method, string path, object body = null) => server.Call(method, "v1/common/" + path, body);

    [Fact]
    public async Task CallHistory_StoredCallIsListedEditedFoundAndDeleted()
    {
        // Keeps the last ten digits of the tick count, for example 638400012345678901 gives
        // 2345678901. A number from an earlier run is then unlikely, so the filter below can
        // expect a single match.
        string number = (DateTime.Now.Ticks % 10000000000).ToString();
        var call = DB.GetGuidRepository<CallHistory>().Insert(new CallHistory { Line = "/dev/ttyS9", Number = number, Name = "BOB" });
        Assert.Contains((await Call("GET", "callhistorylist/1/50")).Select(c => (uint)c["Id"]), id => id == call.Id);
        await Call("PUT", "callhistorylist/" + call.Id, new { call.Id, call.Line, Number = number, Name = "ANN" });
        Assert.Equal("ANN", (string)(await Call("GET", "callhistorylist/filter?number=" + number)).Single()["Name"]);
        // The DELETE reply must be the number 1.
        Assert.Equal(1, (int)await Call("DELETE", "callhistorylist/" + call.Id));
        Assert.Empty(await Call("GET", "callhistorylist/filter?number=" + number));
    }

    [Fact]
    public async Task WeightScale_PortMissing_AnswersBadRequest()
    {
        var started = DateTime.Now;
        // Send is used instead of Call because its result carries the HTTP status as Item1.
        Assert.Equal(HttpStatusCode.BadRequest, (await server.Send("GET", "v1/common/itemweightscale", null, server.Token)).Item1);
        Assert.True(DateTime.Now - started < TimeSpan.FromSeconds(5));
        // A second request checks that the route still answers 400 after a failed attempt.
        Assert.Equal(HttpStatusCode.BadRequest, (await server.Send("GET", "v1/common/itemweightscale", null, server.Token)).Item1);
    }

    [Fact]
    public async Task ComList_AnswersArrayOfPortNames()
    {
        Assert.IsType<JArray>(await Call("GET", "comlist"));
    }
}
