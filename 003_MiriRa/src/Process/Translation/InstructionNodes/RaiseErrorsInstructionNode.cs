/*
 * Internal instruction node whose Accept passes itself to visitor.Visit, so overload resolution
 * picks the handler for this type. Any exception is logged with the node formatted into the
 * message and rethrown.
 */
using Renravel.Common;

namespace MiriRa.Process.Translation.InstructionNodes
{
    internal class RaiseErrorsInstructionNode : InstructionNodeBase, IRaiseErrorsInstructionNode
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
