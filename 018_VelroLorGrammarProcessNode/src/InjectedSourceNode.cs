/*
 * Holds injected source text on an AST node. Init never reads this text from the parse tree, so it
 * arrives only through the constructor or the property setter.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class InjectedSourceNode : AstNodeBase<SourceCodeContext>
    {
        public string InjectedSource { get; set; }

        protected InjectedSourceNode() 
        {
        }

        protected InjectedSourceNode(string injectedSource)
        {
            InjectedSource = injectedSource;
        }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            AsString = "Injected Source";
        }
    }
}
