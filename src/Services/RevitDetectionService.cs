/*
 * Reports, for each of four fixed versions, whether the executable exists at its default install
 * path.
 */
using System.IO;
using Ralvirix.Bootstrapper.Models;

namespace Ralvirix.Bootstrapper.Services;

public class RevitDetectionService
{
    private readonly string[] _supportedVersions = { "2024", "2025", "2026", "2027" };

    public List<RevitInstallInfo> GetInstalledRevitVersions()
    {
        // Holds an entry for every supported version in array order, installed or not; callers
        // filter on IsInstalled.
        var result = new List<RevitInstallInfo>();

        foreach (var version in _supportedVersions)
        {
            var path = $@"C:\Program Files\Autodesk\Revit {version}\Revit.exe";
            result.Add(new RevitInstallInfo
            {
                Version = version,
                ExecutablePath = path,
                IsInstalled = File.Exists(path)
            });
        }

        return result;
    }
}
