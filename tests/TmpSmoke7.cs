using System.Threading.Tasks;
using Xunit;
using Xunit.Abstractions;
[Collection("Server")]
public class TmpSmoke7
{
    private readonly ServerFixture server; private readonly ITestOutputHelper o;
    public TmpSmoke7(ServerFixture s, ITestOutputHelper o) { server = s; this.o = o; }
    [Fact]
    public async Task Smoke()
    {
        string t = await server.Login();
        string[] gets = System.IO.File.ReadAllLines("/tmp/r7/gets.txt");
        foreach (var line in gets)
        {
            var p = line.Split(new[]{' '}, 3);
            var (c, b) = await server.Send(p[0], p[1], p.Length > 2 ? p[2] : null, t);
            o.WriteLine(((int)c) + " " + line + " => " + (b.Length > 160 ? b.Substring(0, 160) : b));
        }
    }
}
