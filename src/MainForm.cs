/*
 * Runs a game launcher window that, once shown, reads an optional JSON config and obtains a signed
 * integrity manifest. The manifest is downloaded when both manifest URLs are HTTPS and read from
 * files beside the executable otherwise. Its RSA signature is checked against an embedded public
 * key before every listed file is hashed. When the patch URL is HTTPS, missing or altered files
 * are downloaded to a staging folder, hash-checked, moved into place and checked again. A
 * verification run that succeeds enables Play, and launching checks the files once more, starts
 * the client, hides matching windows and closes the form. The fields _config and _manifest, and
 * the _shutdown token, are shared by all of these steps.
 */
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace TorroDor;

/// <summary>
/// Holds both the window layout and the verify, repair and launch workflow, all run from UI event
/// handlers on the UI thread.
/// </summary>
internal sealed class MainForm : Form
{
    /// <summary>
    /// Fixed palette for the painted background, panels and buttons; the status text colours are
    /// set inline in the workflow methods instead.
    /// </summary>
    private static readonly Color Navy = Color.FromArgb(6, 14, 32);
    private static readonly Color PanelNavy = Color.FromArgb(14, 28, 54);
    private static readonly Color ButtonNavy = Color.FromArgb(21, 42, 78);
    private static readonly Color Gold = Color.FromArgb(221, 176, 74);
    private static readonly Color PaleGold = Color.FromArgb(249, 224, 161);
    private static readonly Color Ice = Color.FromArgb(190, 222, 255);
    private static readonly Color Muted = Color.FromArgb(163, 180, 205);

    private readonly Label _status;
    private readonly Label _detail;
    private readonly ProgressBar _progress;
    private readonly Button _play;
    private readonly Button _repair;
    private readonly Button _site;
    private readonly Button _discord;
    private readonly PictureBox _logo;
    private readonly Panel _news;
    private readonly Label _newsTitle;
    private readonly Label _newsText;
    /// <summary>
    /// Cancelled when the form closes, so every pending config read, download, hash or copy that
    /// takes this token stops at that point.
    /// </summary>
    private readonly CancellationTokenSource _shutdown = new();
    /// <summary>
    /// A single client shared by the manifest downloads and the file repairs, with compressed
    /// responses decoded and a ten-minute timeout.
    /// </summary>
    private readonly HttpClient _http = new(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.All }) { Timeout = TimeSpan.FromMinutes(10) };
    /// <summary>
    /// Starts with defaults so the Site and Discord handlers have a value to read before
    /// InitializeAsync replaces it.
    /// </summary>
    private LauncherConfig _config = new();
    /// <summary>
    /// Stays null until a manifest loads and its signature passes; LaunchGameAsync refuses to start
    /// while it is null.
    /// </summary>
    private IntegrityManifest? _manifest;
    private byte[]? _manifestBytes;

    private string BaseDirectory => AppContext.BaseDirectory;

    public MainForm()
    {
        _status = new Label();
        _detail = new Label();
        _progress = new ProgressBar();
        _play = new Button();
        _repair = new Button();
        _site = new Button();
        _discord = new Button();
        _logo = new PictureBox();
        _news = new Panel();
        _newsTitle = new Label();
        _newsText = new Label();

        Text = "DorbeVex — Launcher Oficial";
        ClientSize = new Size(1100, 650);
        MinimumSize = new Size(940, 580);
        StartPosition = FormStartPosition.CenterScreen;
        BackColor = Navy;
        Font = new Font("Segoe UI", 9.5F, FontStyle.Regular, GraphicsUnit.Point);
        DoubleBuffered = true;
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;

        // The embedded image is scaled to 64×64 and turned into an icon handle; when no resource
        // matches, the default form icon is kept.
        using var icon = LoadEmbeddedImage("favicon.png");
        if (icon is not null) Icon = Icon.FromHandle(new Bitmap(icon, new Size(64, 64)).GetHicon());

        BuildInterface();
        // Initialization waits for Shown so the window is already visible while the config is read
        // and files are hashed or downloaded.
        Shown += async (_, _) => await InitializeAsync();
        FormClosed += (_, _) => _shutdown.Cancel();
    }

    protected override void OnPaintBackground(PaintEventArgs e)
    {
        // A gradient brush cannot be built on an empty rectangle, which the client area can be
        // when the window is minimized, so painting is skipped then.
        if (ClientRectangle.Width <= 0 || ClientRectangle.Height <= 0) return;
        using var gradient = new System.Drawing.Drawing2D.LinearGradientBrush(ClientRectangle, Color.FromArgb(4, 10, 24), Color.FromArgb(14, 34, 66), 22F);
        e.Graphics.FillRectangle(gradient, ClientRectangle);
        using var glow = new SolidBrush(Color.FromArgb(24, Gold));
        // The 620-pixel ellipse is centred on the form width (Width / 2 − 310) and starts 220
        // pixels above the top, so only its lower part shows as a soft glow.
        e.Graphics.FillEllipse(glow, Width / 2 - 310, -220, 620, 620);
    }

    private void BuildInterface()
    {
        // Docking order matters: the header and footer are added as edge docks and brought to the
        // front so the Fill content panel takes only the space between them.
        var header = new Panel { Dock = DockStyle.Top, Height = 64, BackColor = Color.FromArgb(230, 3, 10, 24) };
        Controls.Add(header);
        header.Controls.Add(new Label { Text = "DORBEVEX", ForeColor = PaleGold, Font = new Font("Georgia", 17F, FontStyle.Bold), AutoSize = true, Location = new Point(24, 17) });
        header.Controls.Add(new Label { Text = "LAUNCHER OFICIAL  •  INTEGRIDADE PROTEGIDA", ForeColor = Ice, Font = new Font("Segoe UI Semibold", 8.5F), AutoSize = true, Location = new Point(239, 24) });

        var content = new Panel { Dock = DockStyle.Fill, BackColor = Color.Transparent };
        Controls.Add(content);
        content.BringToFront();

        _logo.SizeMode = PictureBoxSizeMode.Zoom;
        _logo.BackColor = Color.Transparent;
        _logo.Image = LoadEmbeddedImage("solvitec-logo.png");
        _logo.SetBounds(65, 86, 690, 215);
        content.Controls.Add(_logo);

        var rule = new Panel { BackColor = Gold, Height = 1, Width = 690, Location = new Point(65, 316) };
        content.Controls.Add(rule);

        _news.SetBounds(65, 342, 690, 150);
        _news.BackColor = Color.FromArgb(215, PanelNavy);
        _news.Paint += (_, e) => DrawPanelBorder(e.Graphics, _news.ClientRectangle);
        content.Controls.Add(_news);
        _newsTitle.Text = "BEM-VINDO AO DORBEVEX";
        _newsTitle.ForeColor = PaleGold;
        _newsTitle.Font = new Font("Georgia", 12F, FontStyle.Bold);
        _newsTitle.AutoSize = true;
        _newsTitle.Location = new Point(24, 21);
        _news.Controls.Add(_newsTitle);
        _newsText.ForeColor = Color.FromArgb(216, 226, 240);
        _newsText.Font = new Font("Segoe UI", 10F);
        _newsText.SetBounds(24, 55, 635, 70);
        _newsText.Text = "Uma nova jornada começa. Mantenha o launcher atualizado e jogue sempre pela entrada oficial.";
        _news.Controls.Add(_newsText);

        var securityCard = new Panel { BackColor = Color.FromArgb(225, PanelNavy), Location = new Point(790, 388), Size = new Size(255, 130) };
        securityCard.Paint += (_, e) => DrawPanelBorder(e.Graphics, securityCard.ClientRectangle);
        content.Controls.Add(securityCard);
        securityCard.Controls.Add(new Label { Text = "◆  PROTEÇÃO SOLVITEC", ForeColor = PaleGold, AutoSize = true, Location = new Point(18, 16), Font = new Font("Segoe UI Semibold", 9.5F) });
        securityCard.Controls.Add(new Label { Text = "Arquivos assinados e verificados\nantes de cada inicialização.", ForeColor = Muted, AutoSize = true, Location = new Point(18, 47), Font = new Font("Segoe UI", 9F) });

        var footer = new Panel { Dock = DockStyle.Bottom, Height = 125, BackColor = Color.FromArgb(242, 3, 10, 24) };
        Controls.Add(footer);
        footer.BringToFront();

        _status.Text = "PREPARANDO O LAUNCHER";
        _status.ForeColor = PaleGold;
        _status.Font = new Font("Segoe UI Semibold", 10F);
        _status.AutoSize = true;
        _status.Location = new Point(28, 18);
        footer.Controls.Add(_status);

        _detail.Text = "Verificando os componentes de segurança...";
        _detail.ForeColor = Muted;
        _detail.AutoEllipsis = true;
        _detail.SetBounds(28, 45, 645, 42);
        footer.Controls.Add(_detail);

        _progress.SetBounds(28, 92, 645, 8);
        _progress.Style = ProgressBarStyle.Continuous;
        footer.Controls.Add(_progress);

        // Play starts disabled and only a verification run that ends in success turns it on.
        ConfigureButton(_play, "JOGAR AGORA", new Rectangle(824, 24, 240, 62), true);
        _play.Enabled = false;
        _play.Click += async (_, _) => await LaunchGameAsync();
        footer.Controls.Add(_play);

        ConfigureButton(_repair, "VERIFICAR / REPARAR", new Rectangle(690, 24, 122, 35), false);
        // The same routine runs at startup with manual set to false; the flag changes nothing in
        // the shown body.
        _repair.Click += async (_, _) => await VerifyAndUpdateAsync(manual: true);
        footer.Controls.Add(_repair);

        ConfigureButton(_site, "SITE", new Rectangle(690, 59, 58, 24), false);
        // The URL is read when the button is clicked, so the config loaded later by
        // InitializeAsync is used.
        _site.Click += (_, _) => OpenUrl(_config.WebsiteUrl);
        footer.Controls.Add(_site);

        ConfigureButton(_discord, "DISCORD", new Rectangle(754, 59, 58, 24), false);
        _discord.Click += (_, _) => OpenUrl(_config.DiscordUrl);
        footer.Controls.Add(_discord);
    }

    private static void ConfigureButton(Button button, string text, Rectangle bounds, bool primary)
    {
        button.Text = text;
        button.Bounds = bounds;
        button.FlatStyle = FlatStyle.Flat;
        button.Cursor = Cursors.Hand;
        button.FlatAppearance.BorderSize = 1;
        // Primary buttons get a gold border, a brighter fill and a 13-point bold font, while
        // secondary ones use 7.8-point regular text to fit their small bounds.
        button.FlatAppearance.BorderColor = primary ? Gold : Color.FromArgb(81, 107, 146);
        button.BackColor = primary ? Color.FromArgb(35, 78, 130) : ButtonNavy;
        button.ForeColor = primary ? PaleGold : Color.FromArgb(205, 218, 237);
        button.Font = new Font("Segoe UI Semibold", primary ? 13F : 7.8F, primary ? FontStyle.Bold : FontStyle.Regular);
    }

    private static void DrawPanelBorder(Graphics graphics, Rectangle bounds)
    {
        // DrawRectangle puts the right and bottom edges at x + width and y + height, so without
        // shrinking by one pixel those edges would fall outside the client area.
        bounds.Width--;
        bounds.Height--;
        using var border = new Pen(Color.FromArgb(125, Gold));
        graphics.DrawRectangle(border, bounds);
        using var shine = new Pen(Color.FromArgb(55, Ice));
        graphics.DrawLine(shine, 7, 4, bounds.Width - 7, 4);
    }

    private async Task InitializeAsync()
    {
        try
        {
            _config = await LoadConfigAsync();
            _newsTitle.Text = _config.NewsTitle;
            _newsText.Text = _config.NewsText;
            // Site and Discord stay disabled unless their URLs parse as absolute; OpenUrl later
            // also limits them to http and https.
            _site.Enabled = Uri.TryCreate(_config.WebsiteUrl, UriKind.Absolute, out _);
            _discord.Enabled = Uri.TryCreate(_config.DiscordUrl, UriKind.Absolute, out _);
            await VerifyAndUpdateAsync(manual: false);
        }
        catch (Exception ex)
        {
            // Any failure reading the config, including malformed JSON, ends here before
            // verification starts.
            SetError("FALHA AO INICIAR", ex.Message);
        }
    }

    private async Task<LauncherConfig> LoadConfigAsync()
    {
        var path = Path.Combine(BaseDirectory, "launcher-config.json");
        // A missing config file and a file holding JSON null both yield the default settings.
        if (!File.Exists(path)) return new LauncherConfig();
        using var stream = File.OpenRead(path);
        return await JsonSerializer.DeserializeAsync<LauncherConfig>(stream, JsonOptions(), _shutdown.Token) ?? new LauncherConfig();
    }

    private async Task VerifyAndUpdateAsync(bool manual)
    {
        SetBusy(true, "VERIFICANDO INTEGRIDADE", "Conferindo a assinatura e os arquivos oficiais...");
        try
        {
            // If either manifest URL is missing, not absolute or not HTTPS, the copy stored on
            // disk is used, so a working remote setup needs both URLs.
            if (!IsHttps(_config.ManifestUrl) || !IsHttps(_config.ManifestSignatureUrl))
                await LoadLocalManifestAsync();
            else
                await DownloadTrustedManifestAsync();

            var result = await VerifyFilesAsync(_manifest!, _shutdown.Token);
            // Repair is only tried when the patch base URL is HTTPS; without it a failed check
            // goes straight to the error branch.
            if (!result.Success && IsHttps(_config.PatchBaseUrl))
            {
                // For example, 2 missing and 3 size- or hash-mismatched files give a count of 5.
                SetBusy(true, "REPARANDO ARQUIVOS", $"Baixando {result.Missing.Count + result.Modified.Count} arquivo(s) oficial(is)...");
                await RepairFilesAsync(_manifest!, result, _shutdown.Token);
                // The repaired set is hashed again from disk rather than trusting the repair step.
                result = await VerifyFilesAsync(_manifest!, _shutdown.Token);
            }

            if (!result.Success)
            {
                // At most four file names are listed so the detail label stays short.
                var names = result.Missing.Concat(result.Modified).Take(4).Select(Path.GetFileName);
                SetError("ARQUIVOS PRECISAM DE REPARO", string.Join(", ", names) + (IsHttps(_config.PatchBaseUrl) ? "" : " — configure o servidor de atualização."));
                return;
            }

            _status.Text = "CLIENTE PROTEGIDO E ATUALIZADO";
            // This exact colour also marks success for the finally block, which disables Play when
            // the status has any other colour, so both places must change together.
            _status.ForeColor = Color.FromArgb(125, 230, 176);
            _detail.Text = $"{result.Checked} arquivos oficiais verificados • versão {_manifest!.Version}";
            // Progress is continuous again at this point because SetBusy(false) runs later in
            // finally.
            _progress.Value = 100;
            _play.Enabled = true;
        }
        catch (CryptographicException)
        {
            // Raised by a failed manifest signature and also by a repaired file whose downloaded
            // hash does not match.
            SetError("ATUALIZAÇÃO BLOQUEADA", "A assinatura de segurança do pacote é inválida.");
        }
        catch (Exception ex)
        {
            SetError("NÃO FOI POSSÍVEL VERIFICAR", ex.Message);
        }
        finally
        {
            SetBusy(false);
            // Play stays enabled only if the success branch above set the status colour; errors
            // and early returns leave it disabled.
            if (_status.ForeColor != Color.FromArgb(125, 230, 176)) _play.Enabled = false;
            _repair.Enabled = true;
        }
    }

    private async Task LoadLocalManifestAsync()
    {
        var manifestPath = Path.Combine(BaseDirectory, "integrity-manifest.json");
        var signaturePath = Path.Combine(BaseDirectory, "integrity-manifest.sig");
        // Both the manifest and its signature must exist, otherwise no verification is possible.
        if (!File.Exists(manifestPath) || !File.Exists(signaturePath))
            throw new FileNotFoundException("O manifesto de segurança não foi encontrado.");
        _manifestBytes = await File.ReadAllBytesAsync(manifestPath, _shutdown.Token);
        var signature = await File.ReadAllBytesAsync(signaturePath, _shutdown.Token);
        // The signature is checked over the raw bytes before any JSON parsing, so unsigned content
        // is never deserialized.
        VerifySignature(_manifestBytes, signature);
        _manifest = JsonSerializer.Deserialize<IntegrityManifest>(_manifestBytes, JsonOptions()) ?? throw new InvalidDataException("Manifesto inválido.");
    }

    private async Task DownloadTrustedManifestAsync()
    {
        _manifestBytes = await _http.GetByteArrayAsync(_config.ManifestUrl, _shutdown.Token);
        var signature = await _http.GetByteArrayAsync(_config.ManifestSignatureUrl, _shutdown.Token);
        // The download is only kept once its signature checks out, so the disk copy used by the
        // local path is always a pair that passed this check.
        VerifySignature(_manifestBytes, signature);
        _manifest = JsonSerializer.Deserialize<IntegrityManifest>(_manifestBytes, JsonOptions()) ?? throw new InvalidDataException("Manifesto remoto inválido.");
        // Saving both files lets a later run verify offline, and the local loader verifies them
        // again each time.
        await File.WriteAllBytesAsync(Path.Combine(BaseDirectory, "integrity-manifest.json"), _manifestBytes, _shutdown.Token);
        await File.WriteAllBytesAsync(Path.Combine(BaseDirectory, "integrity-manifest.sig"), signature, _shutdown.Token);
    }

    private static async Task<IntegrityResult> VerifyFilesAsync(IntegrityManifest manifest, CancellationToken token)
    {
        var result = new IntegrityResult();
        var root = Path.GetFullPath(AppContext.BaseDirectory);
        foreach (var item in manifest.Files)
        {
            token.ThrowIfCancellationRequested();
            // Every manifest path goes through SafePath, which throws and aborts the whole check
            // if a path resolves outside the base folder.
            var target = SafePath(root, item.Path);
            if (!File.Exists(target)) { result.Missing.Add(item.Path); continue; }
            var info = new FileInfo(target);
            // A size mismatch is reported without hashing, so such files are not added to Checked.
            if (info.Length != item.Size) { result.Modified.Add(item.Path); continue; }
            using var input = new FileStream(target, FileMode.Open, FileAccess.Read, FileShare.Read, 1024 * 1024, FileOptions.Asynchronous | FileOptions.SequentialScan);
            // Hex output is upper case, so the comparison ignores case to accept manifests with
            // lower-case hashes.
            var hash = Convert.ToHexString(await SHA256.HashDataAsync(input, token));
            if (!hash.Equals(item.Sha256, StringComparison.OrdinalIgnoreCase)) result.Modified.Add(item.Path);
            // Counts every file that existed with the right size and was hashed, including those
            // whose hash did not match.
            result.Checked++;
        }
        return result;
    }

    private async Task RepairFilesAsync(IntegrityManifest manifest, IntegrityResult result, CancellationToken token)
    {
        // Paths are matched without case to suit Windows file names; the loop runs only for
        // manifest items in this set, so the set is never empty when the progress division runs.
        var wanted = result.Missing.Concat(result.Modified).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Downloads land in a staging folder first, so a partial or wrong download never
        // overwrites a live file.
        var staging = Path.Combine(BaseDirectory, ".solvitec-update");
        Directory.CreateDirectory(staging);
        var completed = 0;
        foreach (var item in manifest.Files.Where(f => wanted.Contains(f.Path)))
        {
            token.ThrowIfCancellationRequested();
            // Each segment is escaped on its own so the separators survive; for example "maps\new
            // town.gat" becomes "maps/new%20town.gat".
            var escaped = string.Join('/', item.Path.Replace('\\', '/').Split('/').Select(Uri.EscapeDataString));
            var url = _config.PatchBaseUrl.TrimEnd('/') + "/" + escaped;
            // The staged path mirrors the manifest path under the staging folder and gets the same
            // containment check as the final target.
            var staged = SafePath(staging, item.Path);
            Directory.CreateDirectory(Path.GetDirectoryName(staged)!);
            using (var input = await _http.GetStreamAsync(url, token))
            using (var output = new FileStream(staged, FileMode.Create, FileAccess.Write, FileShare.None, 1024 * 1024, true))
                await input.CopyToAsync(output, token);
            // The staged copy is re-read from disk after the write streams are closed, so the hash
            // covers exactly what will be moved.
            using (var check = File.OpenRead(staged))
            {
                var hash = Convert.ToHexString(await SHA256.HashDataAsync(check, token));
                if (!hash.Equals(item.Sha256, StringComparison.OrdinalIgnoreCase))
                    throw new CryptographicException("Hash inválido: " + item.Path);
            }
            var target = SafePath(BaseDirectory, item.Path);
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            // The move replaces any existing file only after its hash has matched.
            File.Move(staged, target, overwrite: true);
            completed++;
            // Capped at 99 so full progress is reserved for success; with 3 files the values go
            // 33, 66, 99, and duplicate manifest entries cannot push it past the cap.
            _progress.Value = Math.Min(99, (int)(completed * 100.0 / wanted.Count));
        }
    }

    private async Task LaunchGameAsync()
    {
        // Disabled at once so repeated clicks cannot start a second launch while this one is still
        // checking files.
        _play.Enabled = false;
        try
        {
            if (_manifest is null) throw new InvalidOperationException("Verificação ainda não concluída.");
            // Files are hashed again right before starting, which catches changes made after the
            // last verification.
            var verification = await VerifyFilesAsync(_manifest, _shutdown.Token);
            if (!verification.Success)
            {
                SetError("INICIALIZAÇÃO BLOQUEADA", "Um arquivo foi alterado depois da verificação.");
                return;
            }
            // The executable path from the config must also resolve inside the base folder.
            var executable = SafePath(BaseDirectory, _config.GameExecutable);
            var process = Process.Start(new ProcessStartInfo
            {
                FileName = executable,
                Arguments = _config.GameArguments,
                WorkingDirectory = BaseDirectory,
                UseShellExecute = true,
                WindowStyle = ProcessWindowStyle.Hidden
            }) ?? throw new InvalidOperationException("O cliente não iniciou.");

            _status.Text = "DORBEVEX INICIADO";
            _detail.Text = "Boa jornada!";
            // Both helpers get a token that is never cancelled, so they keep running after this
            // form closes.
            AntiCheatMonitor.Start(process, CancellationToken.None);
            _ = HideDebugConsoleAsync(process, CancellationToken.None);
            // The short delay leaves the started message visible before the form closes, which
            // cancels _shutdown.
            await Task.Delay(1200, _shutdown.Token);
            Close();
        }
        catch (Exception ex)
        {
            SetError("ERRO AO ABRIR O JOGO", ex.Message);
            // After any launch error the button is re-enabled so the user can try again.
            _play.Enabled = true;
        }
    }

    private static async Task HideDebugConsoleAsync(Process game, CancellationToken token)
    {
        // Eighty passes with a 250 ms pause give about twenty seconds of polling, ending early
        // once the game process exits.
        for (int i = 0; i < 80; i++)
        {
            if (token.IsCancellationRequested || game.HasExited) break;

            // Walks every top-level window, not only the game's, and hides each one whose title
            // contains either fixed substring.
            NativeMethods.EnumWindows((handle, _) =>
            {
                // Titles longer than the 512-character buffer are truncated before the substring
                // test.
                var title = new StringBuilder(512);
                NativeMethods.GetWindowText(handle, title, title.Capacity);
                var value = title.ToString();

                if (value.Contains("FroggoClient", StringComparison.OrdinalIgnoreCase) ||
                    value.Contains("rAthena", StringComparison.OrdinalIgnoreCase))
                {
                    NativeMethods.ShowWindow(handle, NativeMethods.SW_HIDE);
                }

                // Returning true keeps the enumeration going through all remaining windows.
                return true;
            }, IntPtr.Zero);

            // Not resumed on the UI thread, whose message loop ends when the form closes.
            await Task.Delay(250, token).ConfigureAwait(false);
        }
    }

    private void VerifySignature(byte[] data, byte[] signature)
    {
        var assembly = System.Reflection.Assembly.GetExecutingAssembly();
        // Single throws unless exactly one embedded resource ends with this name.
        var keyName = assembly.GetManifestResourceNames().Single(n => n.EndsWith("manifest-public.pem"));
        using var stream = assembly.GetManifestResourceStream(keyName)!;
        using var reader = new StreamReader(stream);
        using var rsa = RSA.Create();
        rsa.ImportFromPem(reader.ReadToEnd());
        // RSA-PSS over SHA-256; any mismatch throws, and the caller turns that into the
        // blocked-update message.
        if (!rsa.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pss))
            throw new CryptographicException("Assinatura inválida.");
    }

    private void SetBusy(bool busy, string? title = null, string? detail = null)
    {
        // Busy mode shows the wait cursor, blocks Repair and switches the bar to marquee; null
        // text arguments leave the current labels unchanged.
        UseWaitCursor = busy;
        _repair.Enabled = !busy;
        if (title is not null) _status.Text = title;
        if (detail is not null) _detail.Text = detail;
        if (busy) { _status.ForeColor = PaleGold; _progress.Style = ProgressBarStyle.Marquee; }
        else _progress.Style = ProgressBarStyle.Continuous;
    }

    private void SetError(string title, string detail)
    {
        _status.Text = title;
        // The red status colour differs from the success colour, so the finally block in
        // VerifyAndUpdateAsync also keeps Play disabled after an error.
        _status.ForeColor = Color.FromArgb(244, 116, 116);
        _detail.Text = detail;
        _progress.Style = ProgressBarStyle.Continuous;
        _progress.Value = 0;
        _play.Enabled = false;
    }

    private static Image? LoadEmbeddedImage(string suffix)
    {
        var asm = System.Reflection.Assembly.GetExecutingAssembly();
        // The first resource whose name ends with the suffix wins, compared without case; null is
        // returned when none exists.
        var name = asm.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(suffix, StringComparison.OrdinalIgnoreCase));
        if (name is null) return null;
        using var stream = asm.GetManifestResourceStream(name);
        if (stream is null) return null;
        // Image.FromStream needs its stream to stay open, so a clone is returned before the stream
        // and the original image are disposed.
        using var image = Image.FromStream(stream);
        return image.Clone() as Image;
    }

    /// <summary>
    /// A fresh options instance is built on every call; property names are matched without case.
    /// </summary>
    private static JsonSerializerOptions JsonOptions() => new() { PropertyNameCaseInsensitive = true, WriteIndented = true, DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull };
    /// <summary>
    /// True only for absolute URLs whose scheme is https; empty or relative strings return false.
    /// </summary>
    private static bool IsHttps(string value) => Uri.TryCreate(value, UriKind.Absolute, out var uri) && uri.Scheme == Uri.UriSchemeHttps;

    private static string SafePath(string root, string relative)
    {
        // The trailing separator is forced so that a root of "C:\Game" does not also accept
        // "C:\GameOld\...".
        root = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        // A rooted relative path replaces the root in Path.Combine, and ".." segments are resolved
        // here, so both cases end up failing the prefix check below.
        var target = Path.GetFullPath(Path.Combine(root, relative.Replace('/', Path.DirectorySeparatorChar)));
        // For example, with root "C:\Game\", "data/a.grf" returns "C:\Game\data\a.grf", while
        // "../x.dll" resolves to "C:\x.dll" and throws.
        if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("Caminho inseguro no manifesto.");
        return target;
    }

    private static void OpenUrl(string value)
    {
        // Only absolute http and https URLs are opened, through the shell's default handler; any
        // other value is ignored without a message.
        if (Uri.TryCreate(value, UriKind.Absolute, out var uri) && uri.Scheme is "https" or "http")
            Process.Start(new ProcessStartInfo(uri.ToString()) { UseShellExecute = true });
    }
}
