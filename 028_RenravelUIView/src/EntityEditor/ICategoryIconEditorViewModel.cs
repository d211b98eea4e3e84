/*
 * Declares the category icon editor. It is opened with CategoryIconEditorNavigationParameters,
 * whose public properties travel in the navigation query, and it exposes the icon being edited.
 */
namespace Renravel.UI.View.EntityEditor
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Renravel.Common.Utility;
    using Renravel.Infrastructure.Composition;
    using MiriRa.Common;
    using MiriRa.Project;
    using MiriRa.Taxonomy;
    using Prism.Regions;

    /// <summary>
    /// Defines the view model for the category icon editor
    /// </summary>
    public interface ICategoryIconEditorViewModel : IEditorViewModel, Renravel.Infrastructure.Navigation.IAcceptsParameters<CategoryIconEditorNavigationParameters>
    {
        CategoryIcon CategoryIcon { get; set; }
    }
}
