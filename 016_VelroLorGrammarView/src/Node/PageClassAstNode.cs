/*
 * Holds the state shared by page blocks: the generated class name and model type, the view body,
 * its dependencies and whether it contains secure items. It has no Init of its own, so the Header,
 * Content, Footer and Region block nodes fill these in themselves.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;
using System.Collections.Generic;

namespace VelroLor.Grammar.View.Node
{
    public abstract class PageClassAstNode : AstNodeBase<SourceCodeContext>
    {
        public string ClassName { get; set; }
        public string ClassType { get; set; }
        public ViewBlockBodyNode ViewBlockBodyNode { get; set; }
        public List<string> Dependencies { get; set; }
        public bool ContainsSecureItems { get; set; }
    }
}
