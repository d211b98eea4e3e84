/*
 * Lets a visitor handle a start instruction node by calling visitor.Visit(this), so the overload
 * for this node's own type is chosen. Failures are logged with the node's string form and
 * rethrown.
 */
using Renravel.Common;

namespace MiriRa.Process
{
    public class StartInstructionNode : InstructionNodeBase, IStartInstructionNode
    {
        #region IInstructionNode Members

        public override void Accept( IInstructionNodeVisitor visitor )
        {
            try
            {
                visitor.Visit( this );
            }
            catch ( System.Exception exception )
            {
                ExceptionLogger.LogException( exception, "processing instruction node [{0}]", this );
                throw;
            }
        }

        #endregion
    }
}
