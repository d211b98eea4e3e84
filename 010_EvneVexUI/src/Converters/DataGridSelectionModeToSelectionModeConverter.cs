/*
 * Translates a list control's SelectionMode into the DataGridSelectionMode a DataGrid expects, and
 * back. DataGridSelectionMode has only Single and Extended, so two source values share one target.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace EvneVex.UI.Converters
{
    [ValueConversion(typeof(SelectionMode), typeof(DataGridSelectionMode))]
    public class DataGridSelectionModeToSelectionModeConverter : ValueConverter<SelectionMode, DataGridSelectionMode>
    {
        public override DataGridSelectionMode Convert(SelectionMode value, object parameter, System.Globalization.CultureInfo culture)
        {
            switch (value)
            {
                case SelectionMode.Single:
                    return DataGridSelectionMode.Single;
                // Multiple maps to Extended, so a Multiple value comes back from a round trip as
                // Extended.
                case SelectionMode.Extended:
                case SelectionMode.Multiple:
                    return DataGridSelectionMode.Extended;
                // Values outside the named members fall back to Single.
                default:
                    return DataGridSelectionMode.Single;
            }
        }

        public override SelectionMode ConvertBack(DataGridSelectionMode value, object parameter, System.Globalization.CultureInfo culture)
        {
            switch (value)
            {
                case DataGridSelectionMode.Single:
                    return SelectionMode.Single;
                case DataGridSelectionMode.Extended:
                    return SelectionMode.Extended;
                // Unnamed values fall back to Single in the reverse direction too.
                default:
                    return SelectionMode.Single;
            }
        }
    }
}
