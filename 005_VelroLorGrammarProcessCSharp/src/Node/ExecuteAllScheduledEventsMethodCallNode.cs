/*
 * Emits one indented statement calling ExecuteScheduledEvents on the entity, with the user name as
 * its argument, followed by a newline.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Process.Node;
using System.IO;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ExecuteAllScheduledEventsMethodCallNode : Process.Node.ExecuteAllScheduledEventsMethodCallNode
    {
        #region Overridden Public Methods

        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            // The copy is read only for its indentation amount.
            var copySourceCodeContext = sourceCodeContext.CreateCopy();

            var executeallScheduledEventsSource = string.Format( "".PadLeft( copySourceCodeContext.CurrentIndentationAmount ) 
                                                                     + "{0}.ExecuteScheduledEvents( {1} );", 
                                                                 EntityQualifiedNameNode.FullyQualifiedName, 
                                                                 UserQualifiedNameNameNode.FullyQualifiedName );

            var sourceCode = new StringWriter();
            sourceCode.WriteLine( executeallScheduledEventsSource );

            return sourceCode.ToString();
        }

        #endregion
    }
}
