/*
 * Runs the launcher's start-up check with no download URLs. The settings file sets the news and
 * links, a locally signed manifest over present files turns Play on, and each failed check keeps
 * Play off with its own status and detail.
 */
namespace DorbeVexLauncher.Tests;

public class OfflineCheckTests : LauncherFolder
{
    [Fact]
    public async Task SettingsFileSetsNewsAndLinks_DefaultsStandWithoutIt()
    {
        // With no settings file, the built-in news title shows and SITE stays off because
        // WebsiteUrl is empty.
        using (var defaults = await Initialized())
        {
            Assert.Equal("BEM-VINDO AO DORBEVEX", Field<Label>(defaults, "_newsTitle").Text);
            Assert.False(Field<Button>(defaults, "_site").Enabled);
        }

        // The lowercase "newsTitle" key still applies. "dorbevex" is not a link, so Discord stays
        // off.
        Config("""{ "newsTitle": "EVENTO DE INVERNO", "NewsText": "Neve em Prontera.", "WebsiteUrl": "https://dorbevex.example/", "DiscordUrl": "dorbevex" }""");
        using var form = await Initialized();
        Assert.Equal("EVENTO DE INVERNO", Field<Label>(form, "_newsTitle").Text);
        Assert.Equal("Neve em Prontera.", Field<Label>(form, "_newsText").Text);
        Assert.True(Field<Button>(form, "_site").Enabled);
        Assert.False(Field<Button>(form, "_discord").Enabled);
    }

    [Fact]
    public async Task SignedManifestOverTwoFiles_EnablesPlay()
    {
        Write(Dir, "data/dorbevex.grf", "grf data");
        Write(Dir, "data/clientinfo.xml", "<clientinfo/>");
        Sign(Dir, "data/dorbevex.grf", "data/clientinfo.xml");

        using var form = await Initialized();
        Assert.Equal("CLIENTE PROTEGIDO E ATUALIZADO", Status(form));
        Assert.Equal("2 arquivos oficiais verificados • versão 7.1", Detail(form));
        Assert.True(PlayEnabled(form));
    }

    [Fact]
    public async Task FailedChecks_KeepPlayDisabled()
    {
        // The folder is cleared only when the test starts, so each later step builds on the files
        // left by the one before.
        await AssertRefused("NÃO FOI POSSÍVEL VERIFICAR", "O manifesto de segurança não foi encontrado.");

        Write(Dir, "data/a.grf", "a");
        Write(Dir, "data/b.grf", "b");
        Sign(Dir, "data/a.grf", "data/b.grf");
        // One space appended after signing makes the signature fail.
        File.AppendAllText(Path.Combine(Dir, "integrity-manifest.json"), " ");
        await AssertRefused("ATUALIZAÇÃO BLOQUEADA", "A assinatura de segurança do pacote é inválida.");

        Sign(Dir, "data/a.grf", "data/b.grf");
        // After re-signing, a.grf is deleted and b.grf is changed, so both are listed by name;
        // with no PatchBaseUrl the detail asks for an update server.
        File.Delete(Path.Combine(Dir, "data/a.grf"));
        Write(Dir, "data/b.grf", "B");
        await AssertRefused("ARQUIVOS PRECISAM DE REPARO", "a.grf, b.grf — configure o servidor de atualização.");

        // A manifest entry that points outside the launcher folder is rejected before any file is
        // read.
        Write(Dir, "../x", "outside");
        Sign(Dir, "../x");
        await AssertRefused("NÃO FOI POSSÍVEL VERIFICAR", "Caminho inseguro no manifesto.");
    }

    /// <summary>
    /// Builds a fresh form for each case, so every assertion sees a new start-up check.
    /// </summary>
    private static async Task AssertRefused(string status, string detail)
    {
        using var form = await Initialized();
        Assert.Equal(status, Status(form));
        Assert.Equal(detail, Detail(form));
        Assert.False(PlayEnabled(form));
    }
}
