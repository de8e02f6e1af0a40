/*
 * Starts ralnoTia.exe under mono from the test output directory and stops it when the collection
 * ends. The address and port come from the program's own appSettings. Startup polls until HTTP
 * answers, and refuses to start if something already answers there. ServerCollection binds the
 * fixture to the "Server" collection name, so all classes in that collection share one process and
 * one cached login token.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// Runs ralnoTia.exe once, as ./start does, for every test class marked [Collection("Server")]
/// (take ServerFixture in the constructor). Send(method, path, json, token) answers (status, body),
/// gzip undone; Login() gives a token for the seeded PIN, Token one such token logged in once; Call(method,
/// path, body) sends body as JSON with Token, asserts 200 and parses the answer; Settings holds the program's appSettings.
/// </summary>
public class ServerFixture : IDisposable
{
    public const string Pin = "1234";
    public readonly KeyValueConfigurationCollection Settings;
    private readonly HttpClient http;
    private readonly Process process;
    private string token;

    public ServerFixture()
    {
        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ralnoTia.exe");
        // Reads the exe's own .config, so the tests use the same address, port and websocket
        // address as the program.
        Settings = ConfigurationManager.OpenExeConfiguration(exe).AppSettings.Settings;
        // Automatic gzip decompression hands Send the plain text of compressed answers.
        http = new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip })
        { BaseAddress = new Uri("http://" + Settings["client_address"].Value + ":" + Settings["client_port"].Value + "/") };
        // Refusing here keeps the tests from running against another process already on the port.
        if (Answers()) throw new InvalidOperationException("Something already listens on " + http.BaseAddress);
        process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false });
        // Polls every 500 ms for up to 121 tries, about a minute, and stops early if the process
        // exits.
        for (int i = 0; !Answers(); i++)
        {
            if (process.HasExited || i > 120) throw new InvalidOperationException("ralnoTia.exe did not start");
            Thread.Sleep(500);
        }
    }

    private bool Answers()
    {
        // Any response, even an error status, counts as an answer; a refused connection throws and
        // yields false.
        try { return http.GetAsync("").Result != null; } catch { return false; }
    }

    public async Task<(HttpStatusCode, string)> Send(string method, string path, string json = null, string token = null, string station = null)
    {
        var request = new HttpRequestMessage(new HttpMethod(method), path);
        if (json != null) request.Content = new StringContent(json, Encoding.UTF8, "application/json");
        // TryAddWithoutValidation lets the raw token go out without an auth scheme.
        if (token != null) request.Headers.TryAddWithoutValidation("Authorization", token);
        if (station != null) request.Headers.Add("StationID", station);
        var response = await http.SendAsync(request);
        // The status is returned and not checked, so callers can test for errors.
        return (response.StatusCode, await response.Content.ReadAsStringAsync());
    }

    public async Task<string> Login()
    {
        var (code, body) = await Send("POST", "v1/user/login", "{\"Pin\":\"" + Pin + "\"}");
        // The token sits two levels deep, under Token.Token.
        return code == HttpStatusCode.OK ? (string)JObject.Parse(body)["Token"]["Token"] : throw new InvalidOperationException(body);
    }

    /// <summary>
    /// Logs in on the first read, blocking on the task, and returns the cached token afterwards.
    /// </summary>
    public string Token => token = token ?? Login().Result;

    public async Task<JToken> Call(string method, string path, object body = null)
    {
        var (code, text) = await Send(method, path, body == null ? null : JToken.FromObject(body).ToString(), Token);
        Assert.True(code == HttpStatusCode.OK, path + ": " + text);
        return JToken.Parse(text);
    }

    public void Dispose()
    {
        // The process is killed only if it is still running, then waited on so it has ended before
        // the run finishes.
        if (!process.HasExited) process.Kill();
        process.WaitForExit();
    }
}

[CollectionDefinition("Server")]
public class ServerCollection : ICollectionFixture<ServerFixture> { }
