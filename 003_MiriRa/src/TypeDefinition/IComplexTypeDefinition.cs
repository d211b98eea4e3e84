/*
 * Extends the type definition with member containment, its library, a list item type and simple
 * members. It also declares ways to add plain, dynamic-argument and dynamic-type methods.
 */
using System.Collections.Generic;
using MiriRa.Common;
using MiriRa.Expression;
using MiriRa.Project;

namespace MiriRa.TypeDefinition
{
    public interface IComplexTypeDefinition : ITypeDefinition, ITypeMemberContainer
    {
        ILibraryDefinition LibraryDefinition { get; }
        ITypeDefinition ListItemTypeDefinition { get; }

        IEnumerable<IBasicVariableDefinition> SimpleTypeMembers { get; }

        /// <summary>
        /// Here the return type is fixed and the arguments come from a function. The dynamic type
        /// methods below do the reverse: a function from argument expressions yields the type
        /// definition.
        /// </summary>
        void AddDynamicArgumentsMethod(string methodName, System.Func<IEnumerable<IArgumentDefinition>> determineArguments, ITypeDefinition returnTypeDefinition);
        void AddDynamicTypeMethod(string methodName, System.Func<IEnumerable<IExpression>, ITypeDefinition> determineDataTypeFunction);
        void AddDynamicTypeMethod(string methodName, IEnumerable<IArgumentDefinition> arguments, System.Func<IEnumerable<IExpression>, ITypeDefinition> determineDataTypeFunction);
        void AddMethod(string methodName, ITypeDefinition returnType);
    }
}
