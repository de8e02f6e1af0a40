/*
 * Tests the websocket server and the YuansferPay payment class without the shared server fixture.
 * The websocket test reserves a free local port, starts WSServer on it, and checks a greeting, a
 * ping reply and a broadcast through Receive. The payment test runs a YuansferServer at the
 * sandbox URL from appSettings and walks one transaction from QR code through query and void.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ThirdPartyPayments;
using WebSocketService;
using Xunit;
using YuansferService;

public class LibraryTests
{
    /// <summary>
    /// Returns only what a single ReceiveAsync delivers, at most 1024 bytes, and gives up after 5
    /// seconds.
    /// </summary>
    private static async Task<string> Receive(ClientWebSocket ws)
    {
        var buf = new byte[1024];
        var r = await ws.ReceiveAsync(new ArraySegment<byte>(buf), new CancellationTokenSource(5000).Token);
        return Encoding.UTF8.GetString(buf, 0, r.Count);
    }

    [Fact]
    public async Task WSServer_GreetsAnswersPingAndBroadcasts()
    {
        // Port 0 lets the OS pick a free port; the listener stops again so that WSServer can bind
        // it.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        var url = "ws://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        var server = new WSServer(url);
        using (var ws = new ClientWebSocket())
        {
            await ws.ConnectAsync(new Uri(url), CancellationToken.None);
            // The server sends "Connected" before anything else, so this must be the first read.
            Assert.Equal("Connected", await Receive(ws));
            await ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes("ping")), WebSocketMessageType.Text, true, CancellationToken.None);
            Assert.Equal("pong", await Receive(ws));
            // SendMessage reaches the connected client with the text unchanged.
            server.SendMessage("{\"Code\":3}");
            Assert.Equal("{\"Code\":3}", await Receive(ws));
        }
    }

    [Fact]
    public void YuansferPay_QRCodeQueryAndVoid()
    {
        using (var service = new YuansferServer(ConfigurationManager.AppSettings["yuansferSandboxUrl"]))
        {
            service.Start();
            var pay = new ThirdPartyPayment("YuansferPay", JObject.Parse("{merchantNo:'m1',storeNo:'s1',token:'t',testMode:true}"));
            pay.GetQRCode(5, 1, 12.50m);
            // In test mode the QR code URL points at the configured sandbox.
            Assert.StartsWith(ConfigurationManager.AppSettings["yuansferSandboxUrl"], pay.GetQRCodeURL());
            Assert.StartsWith("100", pay.GetReferenceId());
            // The amount comes back as text with two decimals.
            Assert.Equal("12.50", pay.GetSaleAmount());
            // Before the sandbox's pay endpoint is hit, the transaction is not reported as paid.
            Assert.False(pay.TransactionQuery(pay.GetReferenceId()));
            // Posting the recordNo to the sandbox marks that reference as paid, so the next query
            // returns true.
            new WebClient().UploadString(ConfigurationManager.AppSettings["yuansferSandboxUrl"] + "pay", "{recordNo:'" + pay.GetReferenceId() + "'}");
            Assert.True(pay.TransactionQuery(pay.GetReferenceId()));
            Assert.False(pay.TransactionQuery("unknown"));
            Assert.True(pay.TransactionVoid(pay.GetReferenceId()));
            // A second void of the same reference fails, as does a void of an unknown one.
            Assert.False(pay.TransactionVoid(pay.GetReferenceId()));
            Assert.False(pay.TransactionVoid("unknown"));
        }
    }
}
