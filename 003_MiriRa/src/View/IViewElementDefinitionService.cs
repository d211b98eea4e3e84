using System.Collections.Generic;
using System.Linq;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Project;

namespace MiriRa.View
{
    /// <summary>
    /// Specifies the behavior for a user-interface metadata service
    /// </summary>
    public interface IViewElementDefinitionService : IInheritanceService<IViewElementDefinition>, IPropertiesProviderModelDefinitionServiceBase<IViewElementDefinition>
    {
        /// <summary>
        /// Gets the container element view element definition.
        /// </summary>
        /// <value>
        /// The container element view element definition.
        /// </value>
        IViewElementDefinition ContainerElementViewElementDefinition { get; }

        /// <summary>
        /// Gets the content instruction.
        /// </summary>
        /// <value>
        /// The content instruction.
        /// </value>
        IViewElementDefinition ContentInstruction { get; }

        /// <summary>
        /// Gets the display instruction.
        /// </summary>
        /// <value>
        /// The display instruction.
        /// </value>
        IViewElementDefinition DisplayInstruction { get; }

        /// <summary>
        /// Gets the download instruction.
        /// </summary>
        /// <value>
        /// The download instruction.
        /// </value>
        IViewElementDefinition DownloadInstruction { get; }

        /// <summary>
        /// Gets the element pack view element definition.
        /// </summary>
        /// <value>
        /// The element pack view element definition.
        /// </value>
        IViewElementDefinition ElementPackViewElementDefinition { get; }

        /// <summary>
        /// Gets the event element view element definition.
        /// </summary>
        /// <value>
        /// The event element view element definition.
        /// </value>
        IViewElementDefinition EventElementViewElementDefinition { get; }

        /// <summary>
        /// Gets the field element.
        /// </summary>
        /// <value>
        /// The field element.
        /// </value>
        IViewElementDefinition FieldElement { get; }

        /// <summary>
        /// Gets the form view element definition.
        /// </summary>
        /// <value>
        /// The form view element definition.
        /// </value>
        IViewElementDefinition FormViewElementDefinition { get; }

        /// <summary>
        /// Gets the navigate instruction.
        /// </summary>
        /// <value>
        /// The navigate instruction.
        /// </value>
        IViewElementDefinition NavigateInstruction { get; }

        /// <summary>
        /// Gets the notification instruction.
        /// </summary>
        /// <value>
        /// The notification instruction.
        /// </value>
        IViewElementDefinition NotificationInstruction { get; }

        /// <summary>
        /// Gets the option detail view element definition.
        /// </summary>
        /// <value>
        /// The option detail view element definition.
        /// </value>
        IViewElementDefinition OptionDetailViewElementDefinition { get; }

        /// <summary>
        /// Gets the page instruction.
        /// </summary>
        /// <value>
        /// The page instruction.
        /// </value>
        IViewElementDefinition PageInstruction { get; }

        /// <summary>
        /// Gets the UI action view element definition.
        /// </summary>
        IViewElementDefinition UiAction { get; }

        /// <summary>
        /// Gets the page view element definition.
        /// </summary>
        IViewElementDefinition PageViewElementDefinition { get; }

        /// <summary>
        /// Gets the value instruction.
        /// </summary>
        /// <value>
        /// The value instruction.
        /// </value>
        IViewElementDefinition ValueInstruction { get; }

        /// <summary>
        /// Gets the video view element definition.
        /// </summary>
        /// <value>
        /// The video view element definition.
        /// </value>
        IViewElementDefinition VideoViewElementDefinition { get; }

        /// <summary>
        /// Gets the view element.
        /// </summary>
        /// <value>
        /// The view element.
        /// </value>
        IViewElementDefinition ViewElement { get; }

        /// <summary>
        /// Finds all the view element container properties for this view element.
        /// </summary>
        /// <param name="viewElementDefinition">The view element definition.</param>
        /// <param name="operatingContext">The operating context</param>
        /// <returns>
        /// An enumerable of entity definition properties
        /// </returns>
        IEnumerable<SimpleEntityDefinitionProperty> FindAllViewElementContainerProperties(IViewElementDefinition viewElementDefinition, IOperatingContext operatingContext);

        /// <summary>
        /// Finds the ancestors of the specified view element
        /// </summary>
        /// <param name="viewElement">The view element.</param>
        /// <returns>An enumerable of view element definitions</returns>
        IEnumerable<IViewElementDefinition> FindAncestors(IViewElementDefinition viewElement);

        /// <summary>
        /// Create an invalid instance of a view element.  This is for elements pulled from the database which are
        /// not resolvable, likely because the element was removed from the database
        /// </summary>
        /// <param name="missingModelId">The missing model identifier.</param>
        /// <param name="libraryDco">The library.</param>
        /// <param name="baseModelDefinition">The base model definition.</param>
        /// <returns>An invalid missing view element</returns>
        IViewElementDefinition CreateMissingViewElement(Identifier missingModelId, LibraryDco libraryDco, IModelDefinition baseModelDefinition = null);

        /// <summary>
        /// Finds the aggregate translation keys for this library
        /// </summary>
        /// <param name="libraryDefinition">The library definition.</param>
        /// <returns>
        /// A list of translation keys
        /// </returns>
        IList<string> FindAggregateTranslationKeys(ILibraryDefinition libraryDefinition);

        /// <summary>
        /// Find the root-most view element container properties for the specified view element
        /// </summary>
        /// <param name="viewElementDefinition">The view element definition.</param>
        /// <returns>An enumerable of entity definition properties</returns>
        IEnumerable<SimpleEntityDefinitionProperty> FindRootViewElementContainerProperties(IViewElementDefinition viewElementDefinition);

        /// <summary>
        /// Retrieves the list properties for list view element nodes where the view element
        /// has no property to determine the values
        /// </summary>
        /// <param name="viewElementDefinition">The view element definition.</param>
        /// <returns>An enumerable of entity property definitions</returns>
        IEnumerable<SimpleEntityDefinitionProperty> FindListPropertiesForListViewElementNodes(IViewElementDefinition viewElementDefinition);

        /// <summary>
        /// Retrieves all the view elements that are non-dependent.  This includes the ones that are marked as Auto Dependent
        /// </summary>
        /// <param name="viewElementDefinition">The view element</param>
        /// <param name="operatingContext">The operating context</param>
        /// <returns>An enumerable of view element definitions</returns>
        IEnumerable<IViewElementDefinition> FindNonDependentViewElementDefinitions(IViewElementDefinition viewElementDefinition, IOperatingContext operatingContext);

        /// <summary>
        /// Finds all the view element containers.
        /// </summary>
        /// <param name="operatingContext">The operating context</param>
        /// <returns>An enumerable of view element definitions</returns>
        IEnumerable<IViewElementDefinition> FindViewElementContainers(IOperatingContext operatingContext);

        /// <summary>
        /// Finds the view elements that serialize values
        /// </summary>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>A list of values adding view elements</returns>
        IEnumerable<IViewElementDefinition> FindViewElementsThatSerializeValues(IOperatingContext operatingContext);

        /// <summary>
        /// Retrieves a hash set of the dependencies
        /// </summary>
        /// <param name="viewElementDefinition">The view element.</param>
        /// <returns>The dependencies</returns>
        HashSet<IViewElementDefinition> RetrieveDependencies(IViewElementDefinition viewElementDefinition);

        /// <summary>
        /// Retrieves the view elements with option details
        /// </summary>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>An enumerable of view element definitions</returns>
        IEnumerable<IViewElementDefinition> RetrieveViewElementsWithOptionDetails(IOperatingContext operatingContext);

        /// <summary>
        /// Retrieves the view elements with web configuration parameter providers
        /// </summary>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>An enumerable of view element definitions</returns>
        IEnumerable<IViewElementDefinition> RetrieveViewElementsWithWebConfigParameterProviders(IOperatingContext operatingContext);
    }
}
