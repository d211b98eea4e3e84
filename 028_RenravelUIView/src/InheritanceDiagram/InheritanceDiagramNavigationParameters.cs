using System;
using Renravel.Common;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Navigation;
using Prism.Regions;

namespace Renravel.UI.View.InheritanceDiagram
{
    /// <summary>
    /// This class is used to send information through navigation to the InheritanceDiagramView
    /// <para />This is specific for the <see cref="InheritanceDiagram"/>
    /// </summary>
    public class InheritanceDiagramNavigationParameters : RenravelNavigationParameters
    {
        /// <summary>
        /// Gets or sets the <see cref="ModelType"/> to place at the focus for the <see cref="InheritanceDiagram"/>
        /// </summary>
        public ModelType InheritanceModelType { get; set; }

        /// <inheritdoc />
        public InheritanceDiagramNavigationParameters(ModelType inheritanceModelType)
        {
            // Used when navigating from code. The base parameters come from its parameterless
            // constructor.
            InheritanceModelType = inheritanceModelType;
        }

        /// <inheritdoc />
        public InheritanceDiagramNavigationParameters(NavigationParameters navigationUriQueryParameters) : base(navigationUriQueryParameters)
        {
            // Throws when no query parameters are supplied, before any value is read.
            Guard.NullArgument(navigationUriQueryParameters, "navigationUriQueryParameters");
            // The value is read under the same key as the property name. When it is missing or
            // empty, InheritanceModelType keeps the default ModelType value.
            var modelType = navigationUriQueryParameters.GetValue<string>("InheritanceModelType");
            if (modelType.IsNotEmpty())
            {
                InheritanceModelType = modelType.ToEnum<ModelType>();
            }
        }
    }
}
