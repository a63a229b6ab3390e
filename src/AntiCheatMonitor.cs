using System.Diagnostics;

namespace TorroDor;

internal static class AntiCheatMonitor
{
    private static readonly string[] BlockedTools = { "cheatengine-x86_64", "cheatengine-i386", "openkore", "wpepro" };

    public static void Start(Process game, CancellationToken token)
    {
        // A foreground thread keeps the launcher process alive after the form closes, until the
        // game exits.
        new Thread(() => Watch(game, token)) { IsBackground = false, Name = "AntiCheatMonitor" }.Start();
    }

    private static void Watch(Process game, CancellationToken token)
    {
        while (!token.IsCancellationRequested && !game.HasExited)
        {
            if (Process.GetProcesses().Any(IsBlockedTool))
            {
                game.Kill();
                return;
            }
            token.WaitHandle.WaitOne(1500);
        }
    }

    private static bool IsBlockedTool(Process process)
    {
        using (process)
        {
            // A process that ends while the list is read has no name left to compare.
            try { return BlockedTools.Contains(process.ProcessName, StringComparer.OrdinalIgnoreCase); }
            catch (InvalidOperationException) { return false; }
        }
    }
}
