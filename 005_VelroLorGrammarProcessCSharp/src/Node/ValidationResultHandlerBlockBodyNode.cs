/*
 * Concatenates the generated source of each line in a result-handler block. It uses a context copy
 * that marks variable assignments as standalone statements.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ValidationResultHandlerBlockBodyNode : Process.Node.ValidationResultHandlerBlockBodyNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            StringWriter stringWriter = new StringWriter();
            var newSourceCodeContext = sourceCodeContext.CreateCopy();
            // With this flag set, VariableAssignmentNode ends each assignment with ";" and also
            // writes its delayed property assignments.
            newSourceCodeContext.VariableAssignment.IsStandAloneStatement = true;

            foreach ( AstNodeBase<SourceCodeContext> blockLineNode in BlockLineNodes )
            {
                stringWriter.Write( blockLineNode.GenerateSource( newSourceCodeContext ) );
            }

            return stringWriter.ToString();
        }
    }
}
