/*
 * Serves a signed manifest and the official files over HTTPS from a temporary folder on a free
 * local port, with the launcher's URLs pointed at it. The local folder then has a.grf missing and
 * b.grf altered. The tests check that start-up downloads the manifest and repairs both files, and
 * that downloads whose hash or signature does not match are refused and leave the local files
 * unchanged.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace DorbeVexLauncher.Tests;

public class OnlineRepairTests : LauncherFolder, IDisposable
{
    private readonly string _served = Path.Combine(Path.GetTempPath(), "dorbevex-served-" + Guid.NewGuid().ToString("N"));
    private readonly int _port;
    private readonly Process _server;

    public OnlineRepairTests()
    {
        // Binding port 0 lets the system pick a free port, which is freed again for the server to
        // take.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        _port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        // The server holds the signed manifest and the official files under patch/.
        Write(_served, "data/a.grf", "official a");
        Write(_served, "data/b.grf", "official b");
        Sign(_served, "data/a.grf", "data/b.grf");
        Directory.CreateDirectory(Path.Combine(_served, "patch"));
        // The files move under patch/, where PatchBaseUrl points, while the manifest and signature
        // stay at the served root.
        Directory.Move(Path.Combine(_served, "data"), Path.Combine(_served, "patch/data"));
        _server = Process.Start(new ProcessStartInfo("bash", $"{Stubs}/patch-server.sh {_served} {_port}") { UseShellExecute = false })!;
        // Retries the connection every 100 ms until the server accepts; after 100 tries the
        // SocketException is no longer caught and fails the test.
        for (var tries = 0; ; tries++)
        {
            try { new TcpClient("127.0.0.1", _port).Dispose(); break; }
            catch (SocketException) when (tries < 100) { Thread.Sleep(100); }
        }
        var url = $"https://localhost:{_port}";
        Config($$"""{ "ManifestUrl": "{{url}}/integrity-manifest.json", "ManifestSignatureUrl": "{{url}}/integrity-manifest.sig", "PatchBaseUrl": "{{url}}/patch" }""");
        Write(Dir, "data/b.grf", "altered b");
    }

    /// <summary>
    /// Stops the server process and removes the served folder.
    /// </summary>
    public void Dispose()
    {
        _server.Kill();
        Directory.Delete(_served, true);
    }

    [Fact]
    public async Task DownloadedManifestRepairsMissingAndAlteredFiles()
    {
        using var form = await Initialized();

        Assert.Equal("CLIENTE PROTEGIDO E ATUALIZADO", Status(form));
        Assert.Equal("official a", File.ReadAllText(Path.Combine(Dir, "data/a.grf")));
        Assert.Equal("official b", File.ReadAllText(Path.Combine(Dir, "data/b.grf")));
        // The downloaded manifest and signature are saved beside the launcher byte for byte.
        foreach (var file in new[] { "integrity-manifest.json", "integrity-manifest.sig" })
            Assert.Equal(File.ReadAllBytes(Path.Combine(_served, file)), File.ReadAllBytes(Path.Combine(Dir, file)));
    }

    [Fact]
    public async Task BadDownloadsAreRefused()
    {
        // The served b.grf no longer matches its hash in the manifest, so the repair is blocked
        // and the altered local copy stays.
        Write(_served, "patch/data/b.grf", "tampered b");
        using (var form = await Initialized())
        {
            Assert.Equal("ATUALIZAÇÃO BLOQUEADA", Status(form));
            Assert.Equal("altered b", File.ReadAllText(Path.Combine(Dir, "data/b.grf")));
        }

        // With no local manifest and a broken served signature, the download is refused and
        // nothing is saved.
        File.Delete(Path.Combine(Dir, "integrity-manifest.json"));
        File.AppendAllText(Path.Combine(_served, "integrity-manifest.json"), " ");
        using (var form = await Initialized())
        {
            Assert.Equal("ATUALIZAÇÃO BLOQUEADA", Status(form));
            Assert.False(File.Exists(Path.Combine(Dir, "integrity-manifest.json")));
        }
    }
}
