namespace TorroDor;

/// <summary>The signed list of official files in integrity-manifest.json.</summary>
internal sealed class IntegrityManifest
{
    public string Version { get; set; } = "";
    public List<IntegrityFile> Files { get; set; } = new();
}

internal sealed class IntegrityFile
{
    /// <summary>Relative to the launcher folder, '/' separated.</summary>
    public string Path { get; set; } = "";
    public long Size { get; set; }
    public string Sha256 { get; set; } = "";
}
