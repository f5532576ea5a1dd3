using System.Windows;

namespace SymeNix.SyncManager.GlicemyExport
{
    /// <summary>
    /// Avvio del programma: apre MainWindow (StartupUri in App.xaml).
    /// </summary>
    public partial class App : Application
    {
    }
}
