/*
 * Multi-binding converter that pairs a node Type with its containing RepeatNode to build a
 * CreateNodeRequest for that repeat node.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Input;

using MiriRa.Process;

namespace Renravel.UI.Common.Converters
{
	public class RepeatNodeRequestConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			if (values.Length < 2)
			{
				return Binding.DoNothing;
			}

			Type nodeType = values[0] as Type;
			RepeatNode containingRepeatNode = values[1] as RepeatNode;

			// A missing value, or a null or wrongly typed one in either slot, yields
			// Binding.DoNothing.
			if ((nodeType == null) || (containingRepeatNode == null))
			{
				return Binding.DoNothing;
			}

			// Prompts WPF to re-evaluate command CanExecute states before the request is returned.
			CommandManager.InvalidateRequerySuggested();

			return new CreateNodeRequest(nodeType, containingRepeatNode);
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
