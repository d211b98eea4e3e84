/*
 * Holds the state shared by view segment nodes: the parsed body, the dependency names taken from
 * it, and whether it holds secure items. The segment subclasses here fill all three in Init.
 */
#region Using

using System.Collections.Generic;
using Irony.Parsing;
using Irony.Ast;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;
#endregion

namespace VelroLor.Grammar.View.Node
{
    public abstract class ViewSegmentAstNode : VariableDeclarationAstNode
    {
        public ViewBlockBodyNode ViewBlockBodyNode { get; set; }
        public List<string> Dependencies { get; set; }
        public bool ContainsSecureItems { get; set; }
    }
}
