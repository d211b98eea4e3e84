namespace MiriRa.TypeDefinition
{
    using Common;
    using Renravel.Common.Identifiers;
    using Expression;
    using Renravel.Dal.Interface.DataCarrier;
    using MiriRa.Common;
    using MiriRa.View;
    using MiriRa.Project;

    /// <summary>
    /// Definition of the ImageResourceEnumEntry type.
    /// </summary>
    public class ImageResourceEnumEntryTypeDefinition : ComplexTypeDefinition
    {
        public ImageResourceEnumEntryTypeDefinition(ThemeResource themeResource)
            : base(themeResource.Name, NamespaceInfo.Global, themeResource.Id)
        {
            ThemeResource = themeResource;
        }

        /// <summary>
        /// Gets the type initializer mode used to determine how to initialize this type.
        /// </summary>
        /// <value>The type initializer mode.</value>
        public override TypeInitializationMode TypeInitializationMode => TypeInitializationMode.NotInitializable;

        /// <summary>
        /// Gets the classification of the type definition.
        /// </summary>
        /// <value>The classification of the type definition.</value>
        public override TypeDefinitionClassification Classification => TypeDefinitionClassification.BuiltIn;

        /// <summary>
        /// Gets a value indicating whether the type definition shall be declarable.
        /// </summary>
        /// <value>
        /// <c>True</c>, if this instance is declarable, <c>false</c> otherwise.
        /// </value>
        public override bool IsDeclarable => false;

        /// <summary>
        /// Gets the theme resource.
        /// </summary>
        /// <value>The theme resource.</value>
        public ThemeResource ThemeResource
        {
            // The value is only set privately, so outside code can observe the entry's theme
            // resource but never replace it.
            get => this.themeResource;
            private set
            {
                // Setting the same resource again, or null over null, raises no change
                // notification, so bound views are not refreshed needlessly.
                if (Equals(this.themeResource, value)) return;
                this.themeResource = value;
                // Notification is raised only after the field is assigned, so handlers reading
                // ThemeResource see the new value.
                this.OnPropertyChanged(nameof(this.ThemeResource));
            }
        }

        /// <summary>
        /// The theme resource
        /// </summary>
        private ThemeResource themeResource;
    }
}
