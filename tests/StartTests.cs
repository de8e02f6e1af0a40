/*
 * Covers the server's PIN login and token lifecycle, its case-insensitive public filter routes,
 * and its two push paths. One path is the websocket that BaseRoute.NotifyClient writes to; the
 * other is the plain socket relay that forwards a till's message to websocket clients. The tests
 * share the "Server" fixture and read addresses and ports from its settings.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ralnoTia.Routes.V1;
using SocketLibrary;
using Xunit;

[Collection("Server")]
public class StartTests
{
    private readonly ServerFixture server;

    public StartTests(ServerFixture server) { this.server = server; }

    [Fact]
    public async Task Login_TokenOpensProtectedRoutes_LogoutClosesThem()
    {
        // An unknown PIN is refused with BadRequest and the text "User Not Found".
        Assert.Equal((HttpStatusCode.BadRequest, "User Not Found"), await server.Send("POST", "v1/user/login", "{\"Pin\":\"no-such-pin\"}"));
        // Ticks make the PIN distinct on every run.
        string pin = "L" + DateTime.Now.Ticks;
        await server.Call("POST", "v1/user/user", new { Name = "Lee", Pin = pin });
        var (code, body) = await server.Send("POST", "v1/user/login", "{\"Pin\":\"" + pin + "\"}");
        Assert.Equal(HttpStatusCode.OK, code);
        // The token is nested at Token.Token and the user's Id at User.Id.
        string token = (string)JObject.Parse(body)["Token"]["Token"], id = (string)JObject.Parse(body)["User"]["Id"];
        // A request without a token is refused with "No Token".
        Assert.Equal((HttpStatusCode.BadRequest, "No Token"), await server.Send("GET", "v1/user/user"));
        Assert.Equal(HttpStatusCode.OK, (await server.Send("GET", "v1/user/user", null, token)).Item1);
        // DELETE on login/{id} logs the user out; the same token is then refused as "User Not
        // Found".
        Assert.Equal(HttpStatusCode.OK, (await server.Send("DELETE", "v1/user/login/" + id, null, token)).Item1);
        Assert.Equal((HttpStatusCode.BadRequest, "User Not Found"), await server.Send("GET", "v1/user/user", null, token));
        // Logging in again does not bring the old token back; it stays refused.
        Assert.Equal(HttpStatusCode.OK, (await server.Send("POST", "v1/user/login", "{\"Pin\":\"" + pin + "\"}")).Item1);
        Assert.Equal((HttpStatusCode.BadRequest, "User Not Found"), await server.Send("GET", "v1/user/user", null, token));
        // An admin with the same PIN must also send the right password; the PIN alone is refused.
        await server.Call("POST", "v1/user/admin", new { Name = "Boss", Pin = pin, Password = "secret" });
        Assert.Equal((HttpStatusCode.BadRequest, "User Not Found"), await server.Send("POST", "v1/user/adminlogin", "{\"Pin\":\"" + pin + "\"}", server.Token));
        Assert.Equal(HttpStatusCode.OK, (await server.Send("POST", "v1/user/adminlogin", "{\"Pin\":\"" + pin + "\",\"Password\":\"secret\"}", server.Token)).Item1);
    }

    [Fact]
    public async Task FilterRoute_MatchesQueryInAnyCase_WithoutToken()
    {
        // The path is mixed-case and sent without a token, yet the filter route must still match
        // and return the fixture's user.
        var (code, body) = await server.Send("GET", "V1/User/User/filter?pin=" + ServerFixture.Pin);
        Assert.Equal(HttpStatusCode.OK, code);
        Assert.Equal(ServerFixture.Pin, (string)JArray.Parse(body)[0]["Pin"]);
    }

    /// <summary>
    /// Subclasses BaseRoute so the test can call NotifyClient directly. The test checks that the
    /// resulting message has Code 3 and carries the order id.
    /// </summary>
    private class Notifier : BaseRoute
    {
        public void Send(ulong orderId) { NotifyClient(orderId, 2, 1, 3); }
    }

    [Fact]
    public async Task NotifyClient_ReachesWebsocketClients_AfterActiveThread()
    {
        // Starts the notification thread first; the websocket checks below rely on it running.
        Assert.Equal((HttpStatusCode.OK, "true"), await server.Send("GET", "v1/common/activethread"));
        using (var ws = new ClientWebSocket())
        {
            var buffer = new byte[4096];
            await ws.ConnectAsync(new Uri(server.Settings["websocket_address"].Value), CancellationToken.None);
            // Each receive gets its own 5-second cancellation, so a missing frame fails the test
            // instead of hanging. The first frame must be the "Connected" greeting.
            var r = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), new CancellationTokenSource(5000).Token);
            Assert.Equal("Connected", Encoding.UTF8.GetString(buffer, 0, r.Count));
            new Notifier().Send(42);
            r = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), new CancellationTokenSource(5000).Token);
            var message = JObject.Parse(Encoding.UTF8.GetString(buffer, 0, r.Count));
            Assert.Equal(3, (int)message["Code"]);
            Assert.Equal(42, (int)message["Data"]["OrderId"]);
        }
    }

    [Fact]
    public async Task Relay_StaysUp_WhenManyTillsConnectAtOnce()
    {
        const string message = "{\"Code\":1,\"Message\":\"Ok\",\"Data\":{\"OrderId\":7}}";
        // Each relay call opens its own socket to server_address and socket_port, sends the
        // message, and returns up to 1024 bytes of reply.
        Func<string> relay = () =>
        {
            using (var sock = new ConnectedSocket(server.Settings["server_address"].Value, int.Parse(server.Settings["socket_port"].Value)))
            {
                sock.Send(message);
                return sock.Receive(1024);
            }
        };
        // Ten rounds of 100 concurrent relays make 1,000 connections. The relay must still work
        // afterwards.
        for (int round = 0; round < 10; round++)
            await Task.WhenAll(Enumerable.Range(0, 100).Select(_ => Task.Run(relay)));
        using (var ws = new ClientWebSocket())
        {
            var buffer = new byte[4096];
            await ws.ConnectAsync(new Uri(server.Settings["websocket_address"].Value), CancellationToken.None);
            // Consumes the greeting frame, which this test does not check.
            var r = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), new CancellationTokenSource(5000).Token);
            // A relay sent after the load must still be answered with "ok".
            Assert.Equal("ok", relay());
            r = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), new CancellationTokenSource(5000).Token);
            // The websocket client must receive the relayed message byte for byte as it was sent.
            Assert.Equal(message, Encoding.UTF8.GetString(buffer, 0, r.Count));
        }
    }
}
