/*
 * Backs the installer window. On construction it fills the product fields from the manifest and
 * lists the detected Revit installs. InstallCommand then runs RunInstall, which loads the manifest
 * again, validates its packages and passes it with the detected versions to InstallService. It
 * stops before installing if validation fails. Each stage updates StatusText and adds a
 * timestamped entry through Log, and the bound view learns of every change through
 * PropertyChanged.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Ralvirix.Bootstrapper.Models;
using Ralvirix.Bootstrapper.Services;

namespace Ralvirix.Bootstrapper.ViewModels;

public class MainWindowViewModel : INotifyPropertyChanged
{
    private string _productName = string.Empty;
    private string _productVersion = string.Empty;
    private string _installRoot = string.Empty;

    public string Title { get; } = "Ralvirix Installer";

    public string ProductName
    {
        get => _productName;
        private set { _productName = value; OnPropertyChanged(nameof(ProductName)); }
    }

    public string ProductVersion
    {
        get => _productVersion;
        private set { _productVersion = value; OnPropertyChanged(nameof(ProductVersion)); }
    }

    public string InstallRoot
    {
        get => _installRoot;
        private set { _installRoot = value; OnPropertyChanged(nameof(InstallRoot)); }
    }
    /// <summary>
    /// Filled once in the constructor, and RunInstall passes a copied list of it to the installer.
    /// </summary>
    public ObservableCollection<RevitInstallInfo> RevitVersions { get; } = new();

    private string _statusText = "Status: Ready";
    private string _logText = string.Empty;
    /// <summary>
    /// Holds the whole log, and LogText is rebuilt from it on every entry.
    /// </summary>
    private readonly StringBuilder _log = new();

    /// <summary>
    /// Exceptions from the two loads are not caught here and leave the constructor, unlike failures
    /// inside RunInstall. InstallCommand gets no predicate, so it can always execute.
    /// </summary>
    public MainWindowViewModel()
    {
        LoadManifestInfo();
        LoadRevitVersions();
        Log("Ready.");

        InstallCommand = new RelayCommand(_ =>
        {
            RunInstall();
        });
    }

    private void LoadManifestInfo()
    {
        var manifestService = new ManifestService();
        var manifest = manifestService.LoadManifest();

        ProductName = manifest.ProductName;
        ProductVersion = manifest.ProductVersion;
        InstallRoot = manifest.InstallRoot;
    }

    private void LoadRevitVersions()
    {
        var revitService = new RevitDetectionService();

        foreach (var version in revitService.GetInstalledRevitVersions())
        {
            RevitVersions.Add(version);
        }
    }

    /// <summary>
    /// Reads the manifest afresh instead of reusing the fields set at startup. Any exception from
    /// loading, validation or install lands in the catch, which sets the error status, logs the
    /// message and shows it in a dialog.
    /// </summary>
    private void RunInstall()
    {
        try
        {
            StatusText = "Status: Loading installer manifest...";
            Log("Loading installer manifest...");

            var manifestService = new ManifestService();
            var manifest = manifestService.LoadManifest();

            Log($"Product: {manifest.ProductName}");
            Log($"Version: {manifest.ProductVersion}");

            StatusText = "Status: Validating packages...";
            Log("Validating packages...");

            var validationService = new PackageValidationService();
            var validation = validationService.Validate(manifest);

            // On failure every validation message is logged, and the method returns before
            // InstallService is created.
            if (!validation.IsValid)
            {
                foreach (var message in validation.Messages)
                {
                    Log(message);
                }

                StatusText = "Status: Package validation failed.";

                MessageBox.Show(
                    "Package validation failed. Check the installer log.",
                    "Install",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);

                return;
            }

            StatusText = "Status: Installing packages...";
            Log("Installing packages...");

            var installService = new InstallService();
            // ToList hands the installer a separate list holding the versions detected at startup.
            installService.Install(manifest, RevitVersions.ToList());

            StatusText = "Status: Installation complete.";
            Log("Installation complete.");

            MessageBox.Show(
                "Ralvirix Filter Manager installation completed.",
                "Install",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            StatusText = "Status: Install error.";
            Log(ex.Message);

            MessageBox.Show(
                ex.Message,
                "Install Error",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Prefixes the message with the 24-hour local time, so "Ready." at 14:05:09 becomes
    /// "[14:05:09] Ready.". It then republishes the full accumulated text, so the log only grows.
    /// </summary>
    private void Log(string message)
    {
        var timestamp = DateTime.Now.ToString("HH:mm:ss");
        _log.AppendLine($"[{timestamp}] {message}");
        LogText = _log.ToString();
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public string StatusText
    {
        get => _statusText;
        // Like the other setters, this raises PropertyChanged even when the value is unchanged.
        private set
        {
            _statusText = value;
            OnPropertyChanged(nameof(StatusText));
        }
    }
    public string LogText
    {
        get => _logText;
        private set
        {
            _logText = value;
            OnPropertyChanged(nameof(LogText));
        }
    }
    public ICommand InstallCommand { get; }
}
