/*
 * Adds a mutable List of argument definitions to a type member.
 */
using System.Collections.Generic;
using MiriRa.Common;

namespace MiriRa.TypeDefinition
{
    public interface IMethodDefinition : ITypeMemberDefinition
    {
        List<IArgumentDefinition> Arguments { get; }
    }
}
