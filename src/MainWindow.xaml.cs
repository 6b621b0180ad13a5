/*
 * Creates the main window and its view model; if the view model constructor throws, the exception
 * text is shown in an error box and the window opens without a data context.
 */
using System.Windows;
using Ralvirix.Bootstrapper.ViewModels;

namespace Ralvirix.Bootstrapper;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        try
        {
            DataContext = new MainWindowViewModel();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.ToString(), "Startup Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
