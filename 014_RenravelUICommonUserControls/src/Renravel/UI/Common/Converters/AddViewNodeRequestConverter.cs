/*
 * Multi-binding converter that combines a view element definition and a compatible container
 * provider into an AddViewNodeRequest that targets that container.
 */
using System;
using System.Windows.Data;
using System.Globalization;

using MiriRa.View;
using Renravel.UI.Common.UserControls.ViewEditor;

namespace Renravel.UI.Common.Converters
{
	public class AddViewNodeRequestConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Only the first two bound values are read; with fewer, Binding.DoNothing leaves the
			// binding target's current value in place.
			if (values.Length < 2)
			{
				return Binding.DoNothing;
			}

			var viewElementDefinition = values[0] as IViewElementDefinition;
			var parentProvider = values[1] as ICompatibleViewElementContainerProvider;

			// A null or wrongly typed value in either slot also yields DoNothing rather than a
			// partial request.
			if ((viewElementDefinition != null) && (parentProvider != null))
			{
				return new AddViewNodeRequest
				{
					ParentContainer = parentProvider,
					ChildViewElement = viewElementDefinition
				};
			}

			return Binding.DoNothing;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
