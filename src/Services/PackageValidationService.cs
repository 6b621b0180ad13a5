/*
 * Checks that each package's folder, DLL and add-in manifest exist beside the executable, and
 * collects one message per missing item.
 */
using System.IO;
using Ralvirix.Bootstrapper.Models;

namespace Ralvirix.Bootstrapper.Services;

public class PackageValidationService
{
    public PackageValidationResult Validate(InstallerManifest manifest)
    {
        // Only a failure sets this to false, so an empty package list yields a valid result with
        // no messages.
        var result = new PackageValidationResult { IsValid = true };

        foreach (var package in manifest.Packages)
        {
            var folderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, package.SourceFolder);

            if (!Directory.Exists(folderPath))
            {
                result.IsValid = false;
                result.Messages.Add($"Missing package folder for Revit {package.RevitVersion}: {folderPath}");
                // A missing folder gives one message and skips the DLL and add-in checks, which
                // would fail anyway; a present folder can add up to two messages.
                continue;
            }

            var dllPath = Path.Combine(folderPath, package.DllName);
            if (!File.Exists(dllPath))
            {
                result.IsValid = false;
                result.Messages.Add($"Missing DLL for Revit {package.RevitVersion}: {dllPath}");
            }

            var addinPath = Path.Combine(folderPath, package.AddinFile);
            if (!File.Exists(addinPath))
            {
                result.IsValid = false;
                result.Messages.Add($"Missing addin manifest for Revit {package.RevitVersion}: {addinPath}");
            }
        }

        return result;
    }
}
