/*
 * Irony AST node base whose GenerateSource receives the typed source code context and returns null
 * unless a subclass overrides it.
 */
using VelroLor.Grammar.Common.CodeContext;

using Irony.Interpreter.Ast;

namespace VelroLor.Grammar.Common.Node
{
    public abstract class AstNodeBase<TSourceCodeContext> : AstNode where TSourceCodeContext : SourceCodeContextBase
    {
        public virtual string GenerateSource(TSourceCodeContext sourceCodeContext) => null;
    }
}
