/*
 * Gives a declaration node a slot for the variable assignments it carries.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Parsing;

namespace VelroLor.Grammar.View.Node
{
    public abstract class ViewDeclarationAstNode : VariableDeclarationAstNode
    {
        public VariableAssignmentsNode VariableAssignmentsNode { get; set; }
    }
}
