/*
 * Abstract UserControl base for the library's user controls, whose static constructor keys its
 * default theme style to this type.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvneVex.UI.Controls
{
    public abstract class EvneVexUserControl : UserControl
    {
        static EvneVexUserControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EvneVexUserControl),
                new FrameworkPropertyMetadata(typeof(EvneVexUserControl)));
        }

        protected EvneVexUserControl()
        {
        }
    }
}
