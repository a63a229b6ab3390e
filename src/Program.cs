namespace TorroDor;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new MainForm());
        // The process lives on while the game runs (AntiCheatMonitor); under Mono the closed
        // window leaves the screen only when one more message pass sends its X requests.
        Application.DoEvents();
    }
}
