/*
 * Chooses RootStyle for a NamespaceNode whose IsRoot is true, and DefaultStyle for anything else,
 * including null or non-node items.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Renravel.UI.View.NamespaceExplorer
{
	public class NamespaceNodeStyleSelector : StyleSelector
	{
		public Style RootStyle { get; set; }
		public Style DefaultStyle { get; set; }

		public override Style SelectStyle(object item, DependencyObject container)
		{
			var node = item as NamespaceNode;

			if (node != null && node.IsRoot)
			{
				return RootStyle;
			}

			return DefaultStyle;
		}
	}
}
