/*
 * Tests for the installer bootstrapper that drive its manifest, validation, detection and install
 * services and its main view model against real files on disk. WithManifest swaps in the manifest
 * file under the test output folder and restores it afterward. WithAddinTarget removes the add-in
 * file an install writes into the per-machine or per-user Revit folders, along with any folders
 * the install created. MakePackage builds throwaway package folders under a temp directory, and
 * each test that creates one deletes it at its end.
 */
using System.Text.Json;
using Ralvirix.Bootstrapper.Models;
using Ralvirix.Bootstrapper.Services;
using Ralvirix.Bootstrapper.ViewModels;
using Xunit;

// The manifest and the add-in folders are shared by every test, so none runs in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ralvirix.Bootstrapper.Tests;

public class BootstrapperTests
{
    /// <summary>
    /// The backslash inside the segment makes this a Windows path; it resolves to the same file the
    /// shipped-manifest test reads with separate segments.
    /// </summary>
    private static readonly string ManifestPath =
        Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\installer-manifest.json");

    // Writes the manifest where ManifestService reads it (null: no file), then puts back what was there.
    private static void WithManifest(string? json, Action test)
    {
        // A null here means no manifest existed before, so the finally block deletes whatever the
        // test wrote instead of leaving it behind.
        var saved = File.Exists(ManifestPath) ? File.ReadAllText(ManifestPath) : null;
        try
        {
            if (json == null) File.Delete(ManifestPath);
            else File.WriteAllText(ManifestPath, json);
            test();
        }
        finally
        {
            if (saved == null) File.Delete(ManifestPath);
            else File.WriteAllText(ManifestPath, saved);
        }
    }

    // Runs the test, then removes the add-in file it installs and the folders that did not exist before.
    private static void WithAddinTarget(string addinTarget, Action test)
    {
        // Walks up from the add-in's folder while each ancestor is missing, so created ends as the
        // highest missing one. For example, if Addins exists but Addins\2024 does not, created is
        // Addins\2024, and deleting it recursively removes only what the install made. If the
        // folder already exists, created stays null.
        string? created = null;
        for (var folder = Path.GetDirectoryName(addinTarget); folder != null && !Directory.Exists(folder); folder = Path.GetDirectoryName(folder))
            created = folder;
        try
        {
            test();
        }
        finally
        {
            // Runs even when the test fails; File.Delete does not throw when the file is absent.
            File.Delete(addinTarget);
            if (created != null) Directory.Delete(created, true);
        }
    }

    /// <summary>
    /// Creates root\Packages\version holding a placeholder DLL named for that version and the
    /// add-in file with the given text, and returns the full path for use as SourceFolder.
    /// </summary>
    private static string MakePackage(string root, string version, string addinFile, string addinText = "<RevitAddIns />")
    {
        var folder = Directory.CreateDirectory(Path.Combine(root, "Packages", version)).FullName;
        File.WriteAllText(Path.Combine(folder, $"Ralvirix.FilterManager.{version}.dll"), "dll");
        File.WriteAllText(Path.Combine(folder, addinFile), addinText);
        return folder;
    }

    [Fact]
    public void Start_ShowsTheShippedManifestAndTheSupportedRevitVersions()
    {
        var shipped = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "installer-manifest.json"));
        WithManifest(shipped, () =>
        {
            var viewModel = new MainWindowViewModel();

            Assert.Equal("Ralvirix Installer", viewModel.Title);
            Assert.Equal("Ralvirix Filter Manager", viewModel.ProductName);
            Assert.Equal("1.0.0", viewModel.ProductVersion);
            Assert.Equal(@"C:\Ralvirix\Apps", viewModel.InstallRoot);
            Assert.Equal(new[] { "2024", "2025", "2026", "2027" }, viewModel.RevitVersions.Select(r => r.Version));
            foreach (var revit in viewModel.RevitVersions)
            {
                Assert.Equal($@"C:\Program Files\Autodesk\Revit {revit.Version}\Revit.exe", revit.ExecutablePath);
                // IsInstalled must match whether Revit.exe exists on this machine, so the test
                // passes with or without Revit installed.
                Assert.Equal(File.Exists(revit.ExecutablePath), revit.IsInstalled);
            }
            Assert.Equal("Status: Ready", viewModel.StatusText);
            // The log must hold exactly one timestamped Ready line.
            Assert.Matches(@"^\[\d\d:\d\d:\d\d\] Ready\.\r?\n$", viewModel.LogText);
            Assert.True(viewModel.InstallCommand.CanExecute(null));

            var packages = new ManifestService().LoadManifest().Packages;
            // The manifest's packages must list the same Revit versions in the same order as the
            // view model.
            Assert.Equal(viewModel.RevitVersions.Select(r => r.Version), packages.Select(p => p.RevitVersion));
            foreach (var package in packages)
            {
                Assert.Equal($"Packages\\{package.RevitVersion}", package.SourceFolder);
                Assert.Equal($"Ralvirix.FilterManager.{package.RevitVersion}.dll", package.DllName);
                Assert.EndsWith(".addin", package.AddinFile);
            }
        });
    }

    [Fact]
    public void Install_CopiesPackagesOfInstalledRevitVersionsOnly()
    {
        var temp = Directory.CreateTempSubdirectory().FullName;
        // A random name keeps this add-in from colliding with a real one in the shared Revit
        // add-in folders.
        var addinFile = $"Ralvirix.Test.{Guid.NewGuid():N}.addin";
        var source2024 = MakePackage(temp, "2024", addinFile);
        // The nested Resources folder checks that the copy recurses, and nested.addin checks that
        // .addin files stay out of the install root at any depth.
        Directory.CreateDirectory(Path.Combine(source2024, "Resources"));
        File.WriteAllText(Path.Combine(source2024, "Resources", "filters.json"), "{}");
        File.WriteAllText(Path.Combine(source2024, "Resources", "nested.addin"), "");
        var source2025 = MakePackage(temp, "2025", addinFile);
        var installRoot = Path.Combine(temp, "Apps");
        var json = JsonSerializer.Serialize(new InstallerManifest
        {
            InstallRoot = installRoot,
            Packages =
            {
                new RevitPackage { RevitVersion = "2024", SourceFolder = source2024, DllName = "Ralvirix.FilterManager.2024.dll", AddinFile = addinFile },
                new RevitPackage { RevitVersion = "2025", SourceFolder = source2025, DllName = "Ralvirix.FilterManager.2025.dll", AddinFile = addinFile },
            }
        });
        // Revit 2024 add-ins are expected under the machine-wide CommonApplicationData folder,
        // unlike 2027's per-user folder.
        var addinTarget = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Autodesk", "Revit", "Addins", "2024", addinFile);

        WithManifest(json, () => WithAddinTarget(addinTarget, () =>
        {
            // RunInstall's steps, in its order.
            var manifest = new ManifestService().LoadManifest();
            Assert.True(new PackageValidationService().Validate(manifest).IsValid);
            var detected = new RevitDetectionService().GetInstalledRevitVersions();
            // Overrides detection so that only 2024 counts as installed, whatever Revit versions
            // this machine has.
            detected.ForEach(r => r.IsInstalled = r.Version == "2024");
            new InstallService().Install(manifest, detected);

            var target = Path.Combine(installRoot, "2024");
            Assert.True(File.Exists(Path.Combine(target, "Ralvirix.FilterManager.2024.dll")));
            Assert.True(File.Exists(Path.Combine(target, "Resources", "filters.json")));
            // No .addin file may be copied anywhere under the target, including the nested one;
            // the add-in only goes to addinTarget.
            Assert.Empty(Directory.GetFiles(target, "*.addin", SearchOption.AllDirectories));
            Assert.True(File.Exists(addinTarget));
            // 2025 is not marked installed, so nothing may be created for it.
            Assert.False(Directory.Exists(Path.Combine(installRoot, "2025")));

            var products = new ProductDetectionService();
            Assert.True(products.IsInstalled(manifest, "2024"));
            Assert.False(products.IsInstalled(manifest, "2025"));
        }));
        Directory.Delete(temp, true);
    }

    [Fact]
    public void Install_Revit2027AddinGoesUnderTheUserFolderAndIsOverwritten()
    {
        var temp = Directory.CreateTempSubdirectory().FullName;
        var addinFile = $"Ralvirix.Test.{Guid.NewGuid():N}.addin";
        var source = MakePackage(temp, "2027", addinFile, "first");
        var manifest = new InstallerManifest
        {
            InstallRoot = Path.Combine(temp, "Apps"),
            Packages = { new RevitPackage { RevitVersion = "2027", SourceFolder = source, DllName = "Ralvirix.FilterManager.2027.dll", AddinFile = addinFile } }
        };
        // Builds the detection result directly, so the test does not depend on Revit being
        // present.
        var detected = new List<RevitInstallInfo> { new() { Version = "2027", IsInstalled = true } };
        var addinTarget = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk", "Revit", "Addins", "2027", addinFile);

        WithAddinTarget(addinTarget, () =>
        {
            new InstallService().Install(manifest, detected);
            // Changing the source add-in between two installs shows that the second install
            // replaces the existing file instead of keeping the first copy.
            File.WriteAllText(Path.Combine(source, addinFile), "second");
            new InstallService().Install(manifest, detected);

            Assert.Equal("second", File.ReadAllText(addinTarget));
        });
        Directory.Delete(temp, true);
    }

    [Fact]
    public void Validate_RefusesMissingFolderDllAndAddin()
    {
        var temp = Directory.CreateTempSubdirectory().FullName;
        var missingFolder = Path.Combine(temp, "Packages", "2024");
        // The missing 2024 folder yields only a folder message, while the existing but empty 2025
        // folder yields both a DLL and an add-in message.
        var emptyFolder = Directory.CreateDirectory(Path.Combine(temp, "Packages", "2025")).FullName;
        var manifest = new InstallerManifest
        {
            Packages =
            {
                new RevitPackage { RevitVersion = "2024", SourceFolder = missingFolder, DllName = "a.dll", AddinFile = "a.addin" },
                new RevitPackage { RevitVersion = "2025", SourceFolder = emptyFolder, DllName = "b.dll", AddinFile = "b.addin" },
            }
        };

        var result = new PackageValidationService().Validate(manifest);

        Assert.False(result.IsValid);
        // Messages follow package order, and within a package the order is folder, then DLL, then
        // add-in.
        Assert.Equal(new[]
        {
            $"Missing package folder for Revit 2024: {missingFolder}",
            $"Missing DLL for Revit 2025: {Path.Combine(emptyFolder, "b.dll")}",
            $"Missing addin manifest for Revit 2025: {Path.Combine(emptyFolder, "b.addin")}",
        }, result.Messages);
        Directory.Delete(temp, true);
    }

    /// <summary>
    /// The null case writes no file, "null" is a JSON literal that deserializes to nothing, and the
    /// last case uses mismatched property-name casing. Every case expects the default install root
    /// and no packages.
    /// </summary>
    [Theory]
    [InlineData(null, "", "")]
    [InlineData("null", "", "")]
    [InlineData("{\"productname\":\"Filters\",\"PRODUCTVERSION\":\"2.1\"}", "Filters", "2.1")]
    public void LoadManifest_FallsBackToAnEmptyManifestAndIgnoresCase(string? json, string productName, string productVersion)
    {
        WithManifest(json, () =>
        {
            var manifest = new ManifestService().LoadManifest();

            Assert.Equal(productName, manifest.ProductName);
            Assert.Equal(productVersion, manifest.ProductVersion);
            Assert.Equal(@"C:\Ralvirix\Apps", manifest.InstallRoot);
            Assert.Empty(manifest.Packages);
        });
    }
}
