namespace TorroDor;

/// <summary>
/// Settings read from launcher-config.json beside the launcher. Empty URLs keep the local signed
/// manifest, leave SITE and DISCORD disabled and turn repair off.
/// </summary>
internal sealed class LauncherConfig
{
    public string NewsTitle { get; set; } = "BEM-VINDO AO DORBEVEX";
    public string NewsText { get; set; } = "Uma nova jornada começa. Mantenha o launcher atualizado e jogue sempre pela entrada oficial.";
    public string WebsiteUrl { get; set; } = "";
    public string DiscordUrl { get; set; } = "";
    public string ManifestUrl { get; set; } = "";
    public string ManifestSignatureUrl { get; set; } = "";
    public string PatchBaseUrl { get; set; } = "";
    public string GameExecutable { get; set; } = "DorbeVex.exe";
    public string GameArguments { get; set; } = "";
}
