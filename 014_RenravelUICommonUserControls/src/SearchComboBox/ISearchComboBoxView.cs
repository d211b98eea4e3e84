/*
 * Marks the search combo box view as an IView, adding no members.
 */
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.Common.UserControls.SearchComboBox
{
    public interface ISearchComboBoxView : IView
    {
    }
}
