/*
 * Base class for type definitions that report no members and allow a nullable wrapper. Subclasses
 * pass the name, friendly name, identifier and namespace through the protected constructor.
 */
using System.Runtime.CompilerServices;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Expression;

namespace MiriRa.TypeDefinition
{
    public abstract class SimpleTypeDefinition : StaticNameTypeDefinition, ISimpleTypeDefinition
    {
        public override bool HasMembers { get { return false; } }

        public override bool SupportsNullableWrapper { get { return true; } }

        protected SimpleTypeDefinition(string typeName, string friendlyName, Identifier identifier, NamespaceInfo typeNamespace)
            : base(typeName, friendlyName, identifier, typeNamespace)
        {
        }
    }
}
