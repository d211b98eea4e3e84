using System;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using Mindscape.WpfDiagramming;

namespace Renravel.Infrastructure.Converters
{
	/// <summary>Provides a <see cref="IValueConverter" /> implementation that converts a <see cref="DiagramConnectionPoint" /> to the <see cref="Dock" /> matching its <see cref="Node" />-relative edge.</summary>
	public class NodeEdgeToOrientationConverter : IValueConverter
	{
		#region Methods

		/// <summary>Converts the <see cref="Node" />-relative edge of a specified <see cref="DiagramConnectionPoint" /> to the corresponding <see cref="Dock" />.</summary>
		/// <param name="value">The <see cref="DiagramConnectionPoint" /> from which to retreive the connected <see cref="Node" />-relative edge as the binding source.</param>
		/// <param name="targetType">The target <see cref="Type" />.</param>
		/// <param name="parameter">Not used.</param>
		/// <param name="culture">The <see cref="CultureInfo" />.</param>
		/// <returns>A <see cref="Dock" /> that is derived from the edge of the <paramref name="value" />; <see cref="Edge.Bottom" /> when <paramref name="value" /> is not a <see cref="DiagramConnectionPoint" />.</returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var connectionPoint = value as DiagramConnectionPoint;
			// A value that is not a connection point yields the Edge value rather than a Dock, so
			// the binding target receives a different enum type on this path.
			if (connectionPoint == null) return Edge.Bottom;

			// Each diagram edge maps one-to-one to the Dock member of the same name, so a
			// connection on a node's left side docks left.
			switch (connectionPoint.Edge)
			{
				case Edge.Left: return Dock.Left;
				case Edge.Right: return Dock.Right;
				case Edge.Bottom: return Dock.Bottom;
				case Edge.Top: return Dock.Top;
				// Any edge outside the four listed sides produces null, which the binding target
				// must tolerate.
				default: return null;
			}
		}

		/// <summary>Not supported; always returns <see langword="null" />.</summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { return null; }
		#endregion
	}
}
