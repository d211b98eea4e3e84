// Stand-in for Xceed.Wpf.Toolkit.ColorPicker (Extended WPF Toolkit), under the XAML namespace
// http://schemas.xceed.com/wpf/xaml/toolkit. The XAML only places it; no member of it is read or set.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class ColorPicker : Control
    {
    }
}
