using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common.Identifiers;

namespace MiriRa.TypeDefinition
{
    /// <summary>
    /// Represents a boolean type.
    /// </summary>
    public class BooleanTypeDefinition : BuiltInTypeDefinition
    {
        public BooleanTypeDefinition()
            : base("Boolean", Identifier)
        {
        }

        /// <summary>
        /// The identifier.
        /// </summary>
        private static readonly Identifier Identifier = new GuidIdentifier(Guid.Parse("31904f1b-f663-48e6-92d5-c553e0776912"));

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public override Identifier Id
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Identifier; }
        }

        /// <summary>
        /// Gets the type initialization mode.
        /// </summary>
        /// <value>
        /// The type initialization mode.
        /// </value>
        public override TypeInitializationMode TypeInitializationMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return TypeInitializationMode.NotInitializable; }
        }

        /// <summary>
        /// Gets the classification.
        /// </summary>
        public override TypeDefinitionClassification Classification
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return TypeDefinitionClassification.BuiltIn; }
        }

        /// <summary>
        /// Gets the initialization members.
        /// </summary>
        /// <returns>
        /// The initialization arguments or null if none are required.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override IEnumerable<IBasicVariableDefinition> GetInitializationMembers()
        {
            // An empty sequence is returned rather than null, even though the inherited summary
            // says null is allowed.
            return Enumerable.Empty<IBasicVariableDefinition>();
        }
    }
}
