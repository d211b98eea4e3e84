/*
 * Instruction node that holds raw IL text together with the models that text refers to, given as
 * namespace providers.
 */
#region

using System;
using System.Collections.Generic;
using MiriRa.Common;

#endregion

namespace MiriRa.Process
{
    public interface ICustomIlInstructionNode : IInstructionNode
    {
        String IlText { get; set; }

        IEnumerable<INamespaceProvider> ReferencedModels { get; set; }
    }
}
