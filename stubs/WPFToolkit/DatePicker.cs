// STAND-IN for the WPF Toolkit: maps the toolkit's XAML namespace to a DatePicker that is the
// framework's own System.Windows.Controls.DatePicker, so that MainWindow.xaml's tk:DatePicker builds
// and behaves as the framework's control.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/wpf/2008/toolkit", "WpfToolkitStandIn")]

namespace WpfToolkitStandIn
{
    /// <summary>
    /// The framework's DatePicker under the toolkit's XAML namespace.
    /// </summary>
    public class DatePicker : System.Windows.Controls.DatePicker
    {
    }
}
