/*
 * Generates the wrapped variable assignment with IsLocalVariableDeclaration switched on. The flag
 * is set on the caller's context itself, so everything that generation reaches sees it, and it is
 * cleared once the assignment returns.
 */
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class LocalVariableAssignmentNode : Process.Node.LocalVariableAssignmentNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            sourceCodeContext.VariableAssignment.IsLocalVariableDeclaration = true;
            string source = this.VariableAssignmentNode.GenerateSource( sourceCodeContext );
            sourceCodeContext.VariableAssignment.IsLocalVariableDeclaration = false;

            return source;
        }
    }
}
