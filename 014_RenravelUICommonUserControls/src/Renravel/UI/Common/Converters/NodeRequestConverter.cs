/*
 * Multi-binding converter that turns a node Type and a process connection point into a
 * CreateNodeRequest for that connection point's edge.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Input;

using Mindscape.WpfDiagramming;

using MiriRa.Process;
using MiriRa.Common;

namespace Renravel.UI.Common.Converters
{
	public class NodeRequestConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Fewer than two values, or either value null or of the wrong type, leaves the target
			// unchanged via Binding.DoNothing.
			if (values.Length < 2)
			{
				return Binding.DoNothing;
			}

			Type nodeType = values[0] as Type;
			ProcessNodeConnectionPoint connectionPoint = values[1] as ProcessNodeConnectionPoint;

			if ((nodeType == null) || (connectionPoint == null))
			{
				return Binding.DoNothing;
			}

			// Makes WPF re-evaluate CanExecute on its commands each time a new request is
			// produced.
			CommandManager.InvalidateRequerySuggested();

			// The context node is null when the connection point's owner is not a ProcessNodeBase,
			// and it is passed on as null.
			ProcessNodeBase contextNode = connectionPoint.Connectable as ProcessNodeBase;

			return new CreateNodeRequest(nodeType, connectionPoint.Edge, contextNode);
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
