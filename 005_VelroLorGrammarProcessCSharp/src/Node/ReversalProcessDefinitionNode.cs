/*
 * Delegates to the reversal declaration when one exists and otherwise emits nothing, so no
 * ExecuteReversalProcess override is produced.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Process.CSharp.Writer;

namespace VelroLor.Grammar.Process.CSharp.Node {
  public class ReversalProcessDefinitionNode : VelroLor.Grammar.Process.Node.ReversalProcessDefinitionNode {

    public override string GenerateSource( SourceCodeContext sourceCodeContext ) {
      if ( ReversalProcessDeclarationNode != null ) return ReversalProcessDeclarationNode.GenerateSource( sourceCodeContext );
      return string.Empty;
    }

  }

}
