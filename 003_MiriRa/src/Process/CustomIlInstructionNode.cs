/*
 * Holds custom IL text with the namespace providers it references, and passes itself to the
 * visitor's Visit overload for this type, logging any exception with the node before rethrowing
 * it.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using MiriRa.Common;

namespace MiriRa.Process
{
	public class CustomIlInstructionNode : InstructionNodeBase, ICustomIlInstructionNode
	{
		#region ICustomIlInstructionNode implementation

		public string IlText { get; set; }
		public IEnumerable<INamespaceProvider> ReferencedModels { get; set; }
		#endregion

		#region InstructionNodeBase overrides

		public override void Accept(IInstructionNodeVisitor visitor)
		{
			try
			{
				visitor.Visit(this);
			}
			catch (Exception ex)
			{
                ExceptionLogger.LogException(ex, "processing instruction node [{0}]", this);
                throw;
            }
        }
        #endregion
    }
}
