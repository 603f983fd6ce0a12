/*
 * Checks the frame counter's label after the lobby has run for a while. It then serves three real
 * HTTP requests through CUDLR.RequestContext on a background task while HttpClient sends them in
 * the same order. That order matches each reply type to its request, and the parsed paths are
 * compared after both sides finish.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

// Small parts: the frame counter's label, the remote console's request context and the response helpers.
public class SmallPartsTests
{
    [Fact]
    public void FrameCounterShowsTheFrameTime()
    {
        Play.Start("LobbyScene");
        Play.Do("wait 3");
        // 33.3 ms is 1000 / 30, the frame time at 30 fps.
        Assert.Contains("gui: 33.3 ms (30 fps)", Play.Screen());
    }

    static int FreePort()
    {
        // Port 0 lets the system pick a free port, which is read back before the listener is
        // stopped.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    [Fact]
    public async Task RequestPathIsUnescapedAndResponsesAreWritten()
    {
        int port = FreePort();
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        string file = Path.GetTempFileName();
        File.WriteAllText(file, "file body");
        var seen = new System.Collections.Generic.List<string>();
        var serve = Task.Run(() =>
        {
            // There are three contexts, one per client request, so await serve can complete.
            for (int i = 0; i < 3; i++)
            {
                var ctx = new CUDLR.RequestContext(listener.GetContext());
                seen.Add(ctx.path);
                if (i == 0) ctx.Response.WriteString("hello 세계");
                else if (i == 1) ctx.Response.WriteBytes(new byte[] { 1, 2, 3 });
                else ctx.Response.WriteFile(file, "text/plain", true);
                ctx.Response.Close();
            }
        });
        using (var http = new HttpClient())
        {
            string root = "http://127.0.0.1:" + port;
            Assert.Equal("hello 세계", await http.GetStringAsync(root + "/a%20b.txt"));
            Assert.Equal(new byte[] { 1, 2, 3 }, await http.GetByteArrayAsync(root + "/"));
            var res = await http.GetAsync(root + "/x");
            Assert.Equal("file body", await res.Content.ReadAsStringAsync());
            Assert.Contains("attachment; filename=" + Path.GetFileName(file), res.Content.Headers.ContentDisposition.ToString());
        }
        await serve;
        listener.Stop();
        // The path comes back unescaped (%20 becomes a space), and the bare root comes back as
        // /index.html.
        Assert.Equal(new[] { "/a b.txt", "/index.html", "/x" }, seen);
    }
}
