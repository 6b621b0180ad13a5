/*
 * Reads the installer manifest from the Config folder beside the executable; a missing file or a
 * JSON null yields a default manifest with no packages.
 */
using System.IO;
using System.Text.Json;
using Ralvirix.Bootstrapper.Models;

namespace Ralvirix.Bootstrapper.Services;

public class ManifestService
{
    private const string ManifestRelativePath = "Config\\installer-manifest.json";

    public InstallerManifest LoadManifest()
    {
        var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ManifestRelativePath);
        if (!File.Exists(path))
            return new InstallerManifest();

        var json = File.ReadAllText(path);
        // Property names match case-insensitively, so "productName" in the JSON fills ProductName.
        return JsonSerializer.Deserialize<InstallerManifest>(json, new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        }) ?? new InstallerManifest();
    }
}
