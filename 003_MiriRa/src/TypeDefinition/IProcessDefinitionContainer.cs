/*
 * Declares a read-only sequence of process definitions.
 */
using System.Collections.Generic;
using MiriRa.Process;

namespace MiriRa.TypeDefinition
{
    public interface IProcessDefinitionContainer
    {
        IEnumerable<IProcessDefinition> ProcessDefinitions { get; }
    }
}
