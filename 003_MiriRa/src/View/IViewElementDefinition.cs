using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.TypeDefinition;

namespace MiriRa.View
{
    /// <summary>
    /// Describes an object which represents a user-defined interface to a lower level implementation
    /// </summary>
    [ModelTypeAssociation(ModelType.ViewElement)]
    public interface IViewElementDefinition : IPropertiesProviderModelDefinition, IInheritanceModel
    {
        /// <summary>
        /// Gets or sets the view element this one is based on.
        /// </summary>
        IViewElementDefinition BasedOn { get; set; }

        /// <summary>
        /// Gets the behavior parameter data type of the view element definition
        /// </summary>
        /// <value>The type of the parameter data.</value>
        ITypeDefinition BehaviorParameterDataType { get; }

        /// <summary>
        /// The default icon image of the element. It is a WPF BitmapImage.
        /// </summary>
        BitmapImage DefaultIcon { get; set; }

        /// <summary>
        /// Gets an enumerable which represents the combined display field detail dataset based off of the locally defined value (or if not defined, the borrowed value)
        /// </summary>
        IEnumerable<ViewElementDisplayField> DisplayFieldDetails { get; }

        /// <summary>
        /// Gets or sets the file directory property.
        /// </summary>
        /// <value>The file directory property.</value>
        EntityDefinitionProperty FileDirectoryProperty { get; set; }

        /// <summary>
        /// Gets or sets the file filter property.
        /// </summary>
        /// <value>The file filter property.</value>
        EntityDefinitionProperty FileFilterProperty { get; set; }

        /// <summary>
        /// Gets or sets the file names property.
        /// </summary>
        /// <value>The file names property.</value>
        EntityDefinitionProperty FileNamesProperty { get; set; }

        /// <summary>
        /// The icon image shown while the pointer hovers over the element.
        /// </summary>
        BitmapImage HoverIcon { get; set; }

        /// <summary>
        /// Gets the inner entity definition.
        /// </summary>
        /// <value>The inner entity definition.</value>
        IEntityDefinition InnerEntityDefinition { get; }

        /// <summary>
        /// Gets or sets whether this element is automatically referenced within any container element
        /// </summary>
        /// <value><c>true</c> if this instance is automatically referenced; otherwise, <c>false</c>.</value>
        bool IsAutoReferenced { get; set; }

        /// <summary>
        /// Directly reports whether or not this view element is provided as "part of the framework," or by the user
        /// </summary>
        bool IsBuiltInElement { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is container.
        /// </summary>
        /// <value><c>true</c> if this instance is container; otherwise, <c>false</c>.</value>
        bool IsContainer { get; }

        /// <summary>
        /// Gets or sets a value determining whether or not this view element executes as a file download
        /// </summary>
        bool IsDownload { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is ignored when view rendered.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is ignored on preview; otherwise, <c>false</c>.
        /// </value>
        bool IsIgnoredOnPreview { get; }

        /// <summary>
        /// Gets a value indicating whether the behavior parameter is a list type
        /// </summary>
        bool IsListTypeBehaviorParameter { get; }

        /// <summary>
        /// Gets the value set by the user for indicating whether or not this object is ignored in preview
        /// </summary>
        /// <value><c>true</c> if this instance is local ignored on preview; otherwise, <c>false</c>.</value>
        bool IsLocalIgnoredOnPreview { get; set; }

        /// <summary>
        /// The list-type setting stored locally on this element. IsListTypeBehaviorParameter gives
        /// the resulting value.
        /// </summary>
        bool IsLocalListTypeBehaviorParameter { get; set; }

        /// <summary>
        /// Gets or sets whether the value local to the element definition 
        /// </summary>
        /// <value><c>true</c> if this instance is a local value provider; otherwise, <c>false</c>.</value>
        bool IsLocalValueProvider { get; set; }

        /// <summary>
        /// Gets or sets whether this view element is a system element
        /// </summary>
        bool IsSystemElement { get; set; }

        /// <summary>
        /// Gets whether the value provider setting taken from where either the local value override, or the base defintion's native value
        /// </summary>
        /// <value><c>true</c> if this instance is value provider; otherwise, <c>false</c>.</value>
        bool IsValueProvider { get; }

        /// <summary>
        /// Gets a value indicating whether this view element provides web configuration parameters
        /// </summary>
        bool IsWebConfigParameterProvider { get; }

        /// <summary>
        /// Gets or sets the web configuration parameters.
        /// </summary>
        /// <value>The web configuration parameters.</value>
        List<EnvironmentWebConfigParameter> WebConfigParameters { get; set; }

        /// <summary>
        /// The MIME maps this element contributes to web configuration, alongside
        /// WebConfigParameters.
        /// </summary>
        List<EnvironmentWebConfigMimeMap> WebConfigMimeMaps { get; set; }

        /// <summary>
        /// Gets or sets the behavior parameter data type.
        /// </summary>
        /// <value>The behavior parameter data type.</value>
        ITypeDefinition LocalBehaviorParameterDataType { get; set; }

        /// <summary>
        /// Gets an observable collection of display field metadata assigned to this local view element definition
        /// </summary>
        ObservableCollection<ViewElementDisplayField> LocalDisplayFieldDetails { get; }

        /// <summary>
        /// Gets or sets the local translation keys.
        /// </summary>
        ObservableCollection<TranslationKey> LocalTranslationKeys { get; set; }

        /// <summary>
        /// Marker for whether the parameter data type should be preferred from the related entity
        /// </summary>
        /// <value><c>true</c> if the parameter data type is referred from the related entity; otherwise, <c>false</c>.</value>
        bool ParameterDataTypeFromRelatedEntity { get; set; }

        /// <summary>
        /// Gets a collection of property default values
        /// </summary>
        EntityDefinitionPropertyDefaultValueCollection PropertyDefaultValues { get; }

        /// <summary>
        /// Gets or sets the resources referenced
        /// </summary>
        ViewElementResourceReferenceCollection ReferencedResources { get; set; }

        /// <summary>
        /// Gets or sets the ui actions.
        /// </summary>
        /// <value>The ui actions.</value>
        ViewElementUiActionCollection UiActions { get; set; }

        /// <summary>
        /// Gets the UI actions count.
        /// </summary>
        /// <value>The ui actions count.</value>
        int UiActionsCount { get; }

        /// <summary>
        /// Gets or sets the view element display name
        /// </summary>
        string ViewElementDisplayName { get; set; }

        /// <summary>
        /// Determines whether this reference view element instance derives from the specified view element type
        /// </summary>
        /// <param name="baseViewElementDefinition">The view element type</param>
        /// <returns><c>true</c> if the reference view element derives from the ui element type; otherwise, <c>false</c>.</returns>
        bool DerivesFrom(IViewElementDefinition baseViewElementDefinition);

        /// <summary>
        /// Determines whether this view element is the specified view element definition.
        /// </summary>
        /// <param name="viewElementDefinition">The view element definition.</param>
        /// <returns>
        ///   <c>true</c> if this view element is the specified view element definition; otherwise, <c>false</c>.
        /// </returns>
        bool IsA(IViewElementDefinition viewElementDefinition);

        /// <summary>
        /// Determines whether this view element is any of the specified view element definitions.
        /// </summary>
        /// <param name="viewElementDefinitions">The view element definitions.</param>
        /// <returns>
        ///   <c>true</c> if this view element is any of the specified view element definitions; otherwise, <c>false</c>.
        /// </returns>
        bool IsAny(params IViewElementDefinition[] viewElementDefinitions);

        /// <summary>
        /// Refreshes this view element and all definitions that derive from this view element
        /// </summary>
        void Refresh();

        /// <summary>
        /// Refreshes the properties on this view element definition
        /// </summary>
        void RefreshProperties();

        /// <summary>
        /// Refreshes the property.
        /// </summary>
        /// <param name="propertyId">The property definition identifier.</param>
        void RefreshProperty(Identifier propertyId);
    }
}
