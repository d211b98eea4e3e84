using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.TypeDefinition;
using System.Runtime.CompilerServices;

namespace MiriRa.View
{
    /// <summary>
    /// Provides a type definition adapter for a missing container element.
    /// </summary>
    public class MissingViewElementTypeDefinitionAdapter : ViewElementTypeDefinitionAdapter
    {
        /// <summary>
        /// Gets the classification of type definition.
        /// </summary>
        public override TypeDefinitionClassification Classification {
            // The Missing flag is added to whatever the base adapter reports, so every other
            // classification flag is kept.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return base.Classification | TypeDefinitionClassification.Missing; }
        }

        /// <summary>
        /// Initializes a new instance of the MissingViewElementTypeDefinitionAdapter class with the specified identifier,
        /// which describes its instances, and the specified operating context.
        /// </summary>
        /// <param name="modelId">The identifier of the element name who owns the model definition
        /// (eg. ElementPack1), combined with the identifier of the model definition (eg. ElementPack).</param>
        /// <param name="operatingContext">The operating context in which the type definition adapter is being used.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MissingViewElementTypeDefinitionAdapter(Identifier modelId, IOperatingContext operatingContext)
            : base(modelId, operatingContext) { }
    }
}
