namespace MiriRa.Common
{
    using System.Runtime.CompilerServices;
    using Renravel.Common;
    using Renravel.Common.Identifiers;
    using Renravel.Common.Utility;
    using MiriRa.Taxonomy;

    /// <summary>
    /// The missing model definition base type supports basic operations that each missing model definition must support.
    /// </summary>
    public abstract class MissingModelDefinition : IdentifierProvider
    {
        /// <summary>
        /// Stores the display name.
        /// </summary>
        private readonly string displayName;

        /// <summary>
        /// Gets or sets the model type.
        /// </summary>
        public ModelType ModelType { get; set; }

        /// <summary>
        /// Gets or sets the tags.
        /// </summary>
        public TagCollection Tags { get; set; }

        /// <summary>
        /// Gets or sets the missing model index.
        /// </summary>
        public int MissingModelIndex { get; set; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public virtual string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // The name is derived, not stored. For example, ModelType Enum with
                // MissingModelIndex 3 gives "MissingEnum3". Changing either property changes the
                // name straight away.
                return $"Missing{this.ModelType}{this.MissingModelIndex}";
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // A missing model's name always comes from its type and index, so any assignment
                // throws.
                throw new System.InvalidOperationException("Cannot set the name of a missing model.");
            }
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public string DisplayName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.displayName;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MissingModelDefinition"/> type.
        /// </summary>
        /// <param name="modelId">The model id.</param>
        /// <param name="modelType">The model type.</param>
        /// <param name="missingModelIndex">The missing model index.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected MissingModelDefinition(Identifier modelId, ModelType modelType, int missingModelIndex)
            : base(modelId)
        {
            this.ModelType = modelType;
            this.MissingModelIndex = missingModelIndex;
            // The display name is built once, at construction, using the lowercased friendly name
            // of the type. Later changes to ModelType or MissingModelIndex do not update it,
            // unlike Name.
            this.displayName = $"This {EnumFriendlyNameRetriever.RetrieveFriendlyName(this.ModelType).ToLower()} is missing - {this.MissingModelIndex}";
            // Every missing model starts with a single "Missing" category tag. Replacing Tags
            // drops that tag.
            this.Tags = new TagCollection { new Tag("Missing", TagType.Category) };
        }
    }
}
