namespace Renravel.UI.Common.UserControls;

using System.Windows.Controls;

/// <summary>
/// The radio button the data editor's grids show for choosing one entry.
/// </summary>
public class RenravelRadioButton : RadioButton
{
}
