/*
 * Plain data types passed between the services: a JSON-loaded manifest listing per-version
 * packages, a validation result, and one detection record per checked version. Defaults fill any
 * property the JSON omits.
 */
namespace Ralvirix.Bootstrapper.Models;

public class InstallerManifest
{
    public string ProductName { get; set; } = string.Empty;
    public string ProductVersion { get; set; } = string.Empty;
    public string Publisher { get; set; } = "Ralvirix BIM";
    public string InstallRoot { get; set; } = @"C:\Ralvirix\Apps";
    /// <summary>
    /// Starts empty, so a missing manifest file yields no packages to validate or install.
    /// </summary>
    public List<RevitPackage> Packages { get; set; } = new();
}

public class RevitPackage
{
    public string RevitVersion { get; set; } = string.Empty;
    public string SourceFolder { get; set; } = string.Empty;
    public string DllName { get; set; } = string.Empty;
    public string AddinFile { get; set; } = string.Empty;
}

public class PackageValidationResult
{
    public bool IsValid { get; set; }
    public List<string> Messages { get; set; } = new();
}

public class RevitInstallInfo
{
    public string Version { get; set; } = string.Empty;
    public string ExecutablePath { get; set; } = string.Empty;
    public bool IsInstalled { get; set; }
}
