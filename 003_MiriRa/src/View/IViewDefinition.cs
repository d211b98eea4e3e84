using System.Collections.ObjectModel;
using Renravel.Common.Identifiers;
using MiriRa.Entity;

namespace MiriRa.View
{
    /// <summary>
    /// Describes some object which represents a user-defined view definition, wrapping the definition in some namespace
    /// </summary>
    public interface IViewDefinition : IViewElementContainerDefinition
    {
        /// <summary>
        /// Gets or sets the view definition properties.
        /// </summary>
        ViewDefinitionProperties ViewDefinitionProperties { get; set; }

        /// <summary>
        /// Gets a collection of the ViewDefinitionRegions in the ViewDiagramModel
        /// </summary>
        ReadOnlyCollection<ViewDefinitionRegion> ViewDefinitionRegions { get; }

        /// <summary>
        /// Gets the URL of the view
        /// </summary>
        string ViewUrl { get; }

        /// <summary>
        /// Gets the qualified name of this node
        /// </summary>
        string GetQualifiedName(ViewDiagramNode node);
    }
}
