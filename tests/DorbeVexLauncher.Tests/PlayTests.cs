/*
 * Starts the game from a folder that passed its check. Each test finds the started client through
 * its Linux /proc command line, then checks the arguments and the hidden console, the file check
 * run again at launch, and the anti-cheat stopping the client.
 */
using System.Diagnostics;
using TorroDor;

namespace DorbeVexLauncher.Tests;

public class PlayTests : LauncherFolder
{
    [Fact]
    public async Task PlayStartsTheClientInTheLauncherFolderAndHidesItsConsole()
    {
        using var form = await Checked();
        await Run(form, "LaunchGameAsync");

        Assert.Equal("DORBEVEX INICIADO", Status(form));
        using var game = Game()!;
        try
        {
            Assert.Contains("with: --server dorbevex --lang pt", CommandLine(game));
            var mapState = "";
            // Runs xwininfo up to 50 times until the console window reports IsUnMapped, that is,
            // hidden.
            for (var tries = 0; tries < 50 && !mapState.Contains("IsUnMapped"); tries++, Thread.Sleep(100))
                mapState = Exec("xwininfo", "-name", "\"FroggoClient debug console\"");
            Assert.Contains("IsUnMapped", mapState);
        }
        finally { game.Kill(); }
    }

    [Fact]
    public async Task FileChangedAfterTheCheckBlocksTheStart()
    {
        using var form = await Checked();
        // Changing the file after the check alters its hash, and LaunchGameAsync checks again
        // before starting anything.
        Write(Dir, "data/dorbevex.grf", "GRF");
        await Run(form, "LaunchGameAsync");

        Assert.Equal("INICIALIZAÇÃO BLOQUEADA", Status(form));
        Assert.Null(Game());
    }

    [Fact]
    public async Task AntiCheatKillsTheGameOnlyWhileAListedToolRuns()
    {
        using var form = await Checked();
        await Run(form, "LaunchGameAsync");
        using var game = Game()!;
        var tool = Path.Combine(Path.GetTempPath(), "openkore");
        // A copy of sleep named openkore gives a process whose name is on the monitor's blocked
        // list.
        File.Copy("/bin/sleep", tool, true);
        Process? cheat = null;
        try
        {
            // With no listed tool running, the game outlives two 1500 ms monitor passes.
            Assert.False(game.WaitForExit(3000));
            cheat = Process.Start(tool, "30");
            // Once the tool runs, the monitor's next pass kills the game well within 5 s.
            Assert.True(game.WaitForExit(5000));
        }
        finally
        {
            if (!game.HasExited) game.Kill();
            cheat?.Kill();
        }
    }

    /// <summary>A launcher folder that passed its check, set to start the game client stand-in.</summary>
    private static async Task<MainForm> Checked()
    {
        Write(Dir, "data/dorbevex.grf", "grf");
        Sign(Dir, "data/dorbevex.grf");
        Config("""{ "GameExecutable": "game-client.sh", "GameArguments": "--server dorbevex --lang pt" }""");
        var form = await Initialized();
        Assert.True(PlayEnabled(form));
        return form;
    }

    /// <summary>The stand-in client started in this launcher folder, if one runs.</summary>
    private static Process? Game() =>
        Process.GetProcesses().FirstOrDefault(p => CommandLine(p).Contains(Dir.TrimEnd('/') + " with:"));

    private static string CommandLine(Process process)
    {
        // A process that exits before its file is read gives an IOException and counts as having
        // no command line.
        try { return File.ReadAllText($"/proc/{process.Id}/cmdline"); }
        catch (IOException) { return ""; }
    }
}
