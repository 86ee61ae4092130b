// Stand-in for Telerik's RadButton for WPF (not served by NuGet): a plain Button under the
// XAML namespace that the views name.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A button.
    /// </summary>
    public class RadButton : Button
    {
    }
}
