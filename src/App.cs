using System.Windows;

namespace Ralvirix.Bootstrapper;

public partial class App : Application
{
}
