/*
 * Checks that clicking SITE opens its https link, while a javascript: Discord link, clicked first,
 * opens nothing.
 */
using System.Reflection;

namespace DorbeVexLauncher.Tests;

public class LinkTests : LauncherFolder
{
    [Fact]
    public async Task SiteOpensItsHttpsLinkAndDiscordsScriptLinkReachesNothing()
    {
        // test.sh preloads the shell stand-in and names the stand-in browser's record file.
        var record = Environment.GetEnvironmentVariable("BROWSER_LOG")!;
        File.Delete(record);
        Config("""{ "WebsiteUrl": "https://dorbevex.example/noticias", "DiscordUrl": "javascript:alert(1)" }""");
        using var form = await Initialized();
        Assert.True(Field<Button>(form, "_site").Enabled);

        // OnClick is protected, so reflection raises Click as a real click would; Discord is
        // clicked before SITE.
        foreach (var button in new[] { "_discord", "_site" })
            typeof(Button).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(Field<Button>(form, button), new object[] { EventArgs.Empty });

        // Polls the record file for up to 50 × 100 ms, then waits 500 ms more so that a late
        // second line would still be caught.
        for (var tries = 0; tries < 50 && !File.Exists(record); tries++) Thread.Sleep(100);
        Thread.Sleep(500);
        Assert.Equal(new[] { "https://dorbevex.example/noticias" }, File.ReadAllLines(record));
    }
}
