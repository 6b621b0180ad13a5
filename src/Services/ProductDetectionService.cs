using System.IO;
using Ralvirix.Bootstrapper.Models;

namespace Ralvirix.Bootstrapper.Services;

public class ProductDetectionService
{
    public bool IsInstalled(InstallerManifest manifest, string revitVersion)
    {
        // This ignores package.DllName and builds the name from the version, for example
        // Ralvirix.FilterManager.2025.dll under InstallRoot\2025.
        var targetFolder = Path.Combine(manifest.InstallRoot, revitVersion);
        var dllPath = Path.Combine(targetFolder, $"Ralvirix.FilterManager.{revitVersion}.dll");
        return File.Exists(dllPath);
    }
}
