/*
 * Generates the redo part of a process by delegating to its declaration node when one is present;
 * with no declaration, the result is an empty string.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class RedoProcessDefinitionNode : VelroLor.Grammar.Process.Node.RedoProcessDefinitionNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            if (this.RedoProcessDeclarationNode != null)
            {
                return this.RedoProcessDeclarationNode.GenerateSource(sourceCodeContext);
            }
            return string.Empty;
        }
    }
}
