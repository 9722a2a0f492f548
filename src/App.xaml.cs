using System.Windows;

namespace LanraVio;

/// <summary>
/// Opens MainWindow (StartupUri) and holds the brushes and styles that the pages look up.
/// </summary>
public partial class App : Application
{
}
