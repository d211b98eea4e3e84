using EvneVex.UI.Converters;
using System.Windows.Controls;

namespace EvneVex.UI.Markup
{
  /// <summary>
  /// Markup extension to use <see cref="DataGridSelectionModeToSelectionModeConverter"/>.
  /// </summary>
  public class DataGridSelectionModeToSelectionModeConverterExtension : ConverterMarkupExtension<DataGridSelectionModeToSelectionModeConverter>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="DataGridSelectionModeToSelectionModeConverterExtension"/> class.
    /// </summary>
    public DataGridSelectionModeToSelectionModeConverterExtension()
       : base(null)
    {
    }
  }
}
