/*
 * Converts values for a WPF binding: values pass through unchanged on the way to the target, while
 * on the way back a diagram node or connection element is unwrapped into its node or connection as
 * an ISelectableElement.
 */
using MiriRa.Process;
using Mindscape.WpfDiagramming.Foundation;
using Mindscape.WpfDiagramming;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Renravel.UI.View.ProcessEditor
{
    class DiagramElementConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var diagramNodeElement = value as DiagramNodeElement;
            if (diagramNodeElement != null)
                return diagramNodeElement.Node as ISelectableElement;

            var diagramConnectionElement = value as DiagramConnectionElement;
            if (diagramConnectionElement != null)
                return diagramConnectionElement.Connection as ISelectableElement;

            // Any other value, including null, binds back as null.
            return null;
        }
    }
}
