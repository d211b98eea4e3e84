/*
 * Adds nothing to the base declaration node it inherits.
 */
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class VariableDeclarationNode : Process.Node.VariableDeclarationNode
    {
    }
}
