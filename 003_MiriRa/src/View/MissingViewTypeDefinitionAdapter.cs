using System.Collections.Generic;

using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.TypeDefinition;

namespace MiriRa.View
{
    /// <summary>
    /// Represents a view type definition adapter for a missing type.
    /// </summary>
    public class MissingViewTypeDefinitionAdapter
        : ViewTypeDefinitionAdapter
    {
        /// <summary>
        /// Created on first read of DynamicTypes and kept for the life of the adapter, so every
        /// caller shares and mutates the same set.
        /// </summary>
        private HashSet<IComplexTypeDefinition> dynamicTypes;

        #region Construction and Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="MissingViewTypeDefinitionAdapter"/> class with the specified <see cref="Identifier"/> and <see cref="IOperatingContext"/>.
        /// </summary>
        /// <param name="modelId">The <see cref="Identifier"/> of the model associated with the view type definition.</param>
        /// <param name="operatingContext">The <see cref="IOperatingContext"/> within which to interact.</param>
        public MissingViewTypeDefinitionAdapter(Identifier modelId, IOperatingContext operatingContext) 
            : base(modelId, operatingContext) {}

        #endregion

        #region Properties

        /// <see cref="IViewTypeDefinition.Classification" />
        public override TypeDefinitionClassification Classification
        {
            // Adds the Missing flag to whatever the base reports, so a missing adapter still
            // carries its base classification bits.
            get => base.Classification | TypeDefinitionClassification.Missing;
        }

        /// <see cref="IViewTypeDefinition.DynamicTypes" />
        public override HashSet<IComplexTypeDefinition> DynamicTypes
        {
            get
            {
                // Never returns null: an adapter that has been given no dynamic types yields an
                // empty set rather than failing callers that enumerate it.
                if (dynamicTypes == null)
                {
                    dynamicTypes = new HashSet<IComplexTypeDefinition>();
                }
                return dynamicTypes;
            }
        }

        #endregion
    }
}
