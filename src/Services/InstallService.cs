/*
 * Installs each manifest package whose version is reported as installed. The package folder beside
 * the executable is copied under InstallRoot\<version>, then its add-in manifest is copied on its
 * own into that version's add-in folder. Existing files are overwritten.
 */
using System.IO;
using Ralvirix.Bootstrapper.Models;

namespace Ralvirix.Bootstrapper.Services;

public class InstallService
{
    public void Install(InstallerManifest manifest, List<RevitInstallInfo> installedRevitVersions)
    {
        foreach (var package in manifest.Packages)
        {
            // Versions must match exactly, so package "2025" installs only when the list holds a
            // "2025" entry with IsInstalled true; any other package is skipped without a message.
            var installed = installedRevitVersions.Any(r => r.Version == package.RevitVersion && r.IsInstalled);
            if (!installed)
                continue;

            InstallPackage(manifest, package);
        }
    }

    private void InstallPackage(InstallerManifest manifest, RevitPackage package)
    {
        var sourceFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, package.SourceFolder);
        var targetAppFolder = Path.Combine(manifest.InstallRoot, package.RevitVersion);
        Directory.CreateDirectory(targetAppFolder);

        CopyDirectory(sourceFolder, targetAppFolder);

        var addinSource = Path.Combine(sourceFolder, package.AddinFile);
        var addinTargetFolder = GetAddinFolder(package.RevitVersion);
        Directory.CreateDirectory(addinTargetFolder);
        var addinTarget = Path.Combine(addinTargetFolder, package.AddinFile);

        // CopyDirectory skipped the .addin file, so this is its only copy; overwrite is true, so
        // reinstalling replaces it.
        File.Copy(addinSource, addinTarget, true);
    }

    private void CopyDirectory(string sourceFolder, string targetFolder)
    {
        Directory.CreateDirectory(targetFolder);

        foreach (var file in Directory.GetFiles(sourceFolder))
        {
            var name = Path.GetFileName(file);
            // This skip applies at every depth of the recursion, keeping add-in manifests out of
            // the application folder.
            if (Path.GetExtension(name).Equals(".addin", StringComparison.OrdinalIgnoreCase))
                continue;

            var targetFile = Path.Combine(targetFolder, name);
            File.Copy(file, targetFile, true);
        }

        foreach (var subDirectory in Directory.GetDirectories(sourceFolder))
        {
            var name = Path.GetFileName(subDirectory);
            var targetPath = Path.Combine(targetFolder, name);
            CopyDirectory(subDirectory, targetPath);
        }
    }

    /// <summary>
    /// Version "2027" resolves under the per-user roaming ApplicationData folder; every other
    /// version resolves under the machine-wide CommonApplicationData folder.
    /// </summary>
    private string GetAddinFolder(string revitVersion)
        => revitVersion == "2027"
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk", "Revit", "Addins", "2027")
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Autodesk", "Revit", "Addins", revitVersion);
}
