/*
 * Delegates source generation entirely to its ValueAssignmentDeclarationBodyNode, passing the same
 * context.
 */
namespace VelroLor.Grammar.Entity.CSharp.Node
{
    public class ValueAssignmentDeclarationNode : VelroLor.Grammar.Entity.Node.ValueAssignmentDeclarationNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            return ValueAssignmentDeclarationBodyNode.GenerateSource(sourceCodeContext);
        }
    }
}
