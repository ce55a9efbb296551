using System.Windows;

namespace MISQuickSearch;

/// <summary>
///     Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
}
