/*
 * A WPF value converter for display: string values are returned after RemoveAll("Instruction"),
 * while any other value, and every ConvertBack value, passes through unchanged.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using System;
    using System.Windows.Data;

	public class PageInstructionDisplayConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is string name)
			{
				return name.RemoveAll("Instruction");
			}

			return value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => value;
    }
}
