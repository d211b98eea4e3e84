/*
 * Declares a type in the model: its base type, root ancestor, inner type and owning model. It also
 * covers members, initialization members, classification and flags. It declares creating an
 * instance, testing descent within an operating context, and unwrapping.
 */
using System.Collections.Generic;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.Common;

namespace MiriRa.TypeDefinition
{
    public interface ITypeDefinition : IComponentDefinition, IIdentifierProvider, INamespaceProvider, IImmutableObject
    {
        ITypeDefinition BaseTypeDefinition { get; }
        TypeDefinitionClassification Classification { get; }
        string FriendlyName { get; }
        bool HasMembers { get; }
        IEnumerable<IBasicVariableDefinition> InitializationMembers { get; }
        ITypeDefinition InnerTypeDefinition { get; }
        bool IsDeclarable { get; }
        bool IsDefined { get; }
        IModelDefinition ModelDefinition { get; }
        ITypeDefinition RootAncestor { get; }
        bool SupportsNullableWrapper { get; }
        TypeInitializationMode TypeInitializationMode { get; }
        TypeDefinitionInstance CreateInstance();
        /// <summary>
        /// DerivesFrom is the only member here that needs an operating context.
        /// </summary>
        bool DerivesFrom(ITypeDefinition baseType, IOperatingContext operatingContext);
        ITypeDefinition Unwrap();
    }
}
