using System.Diagnostics;
using System.Reflection;
using TorroDor;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorbeVexLauncher.Tests;

/// <summary>
/// The launcher folder is this test assembly's folder (AppContext.BaseDirectory); each test starts
/// from one without settings, manifest or game data, and runs MainForm's own steps there.
/// </summary>
public abstract class LauncherFolder
{
    protected static readonly string Dir = AppContext.BaseDirectory;
    protected static readonly string Stubs = Path.Combine(Dir, "../../../../../stubs");

    protected LauncherFolder()
    {
        foreach (var file in new[] { "launcher-config.json", "integrity-manifest.json", "integrity-manifest.sig" })
            File.Delete(Path.Combine(Dir, file));
        foreach (var folder in new[] { "data", ".solvitec-update" })
            if (Directory.Exists(Path.Combine(Dir, folder))) Directory.Delete(Path.Combine(Dir, folder), true);
    }

    internal static Task Run(MainForm form, string method, params object[] args) =>
        (Task)typeof(MainForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)!.Invoke(form, args)!;

    internal static T Field<T>(MainForm form, string name) =>
        (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(form)!;

    internal static string Status(MainForm form) => Field<Label>(form, "_status").Text;
    internal static string Detail(MainForm form) => Field<Label>(form, "_detail").Text;
    internal static bool PlayEnabled(MainForm form) => Field<Button>(form, "_play").Enabled;

    internal static async Task<MainForm> Initialized()
    {
        var form = NewForm();
        await Run(form, "InitializeAsync");
        return form;
    }

    /// <summary>
    /// A new control installs the WinForms synchronization context, whose posts only a message loop
    /// runs; the test's own context is kept so that awaits go on without one.
    /// </summary>
    internal static MainForm NewForm()
    {
        var context = SynchronizationContext.Current;
        var form = new MainForm();
        SynchronizationContext.SetSynchronizationContext(context);
        return form;
    }

    protected static void Config(string json) => File.WriteAllText(Path.Combine(Dir, "launcher-config.json"), json);

    protected static void Write(string folder, string path, string text)
    {
        var full = Path.Combine(folder, path);
        Directory.CreateDirectory(Path.GetDirectoryName(full)!);
        File.WriteAllText(full, text);
    }

    /// <summary>Signs a manifest over the given files of the folder with the publisher stand-in.</summary>
    protected static void Sign(string folder, params string[] files) =>
        Exec("bash", Path.Combine(Stubs, "sign-manifest.sh"), folder, "7.1", string.Join(" ", files));

    protected static string Exec(string program, params string[] args)
    {
        using var process = Process.Start(new ProcessStartInfo(program, string.Join(" ", args)) { UseShellExecute = false, RedirectStandardOutput = true })!;
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }
}
