/*
 * Emits one statement that adds the named entity to Outputs.SavedEntities, indented to the
 * context's current level. If this text lands in a reversal body, that node's replace rewrites it
 * to use ReversalOutputs.
 */
using System.IO;
using VelroLor.Grammar.Common;

namespace VelroLor.Grammar.Process.CSharp.Node {
  public class SaveEntitiesMethodCallNode : VelroLor.Grammar.Process.Node.SaveEntitiesMethodCallNode {

    public override string GenerateSource( SourceCodeContext sourceCodeContext ) {
      var internalSourceCodeContext = sourceCodeContext.CreateCopy();
      var sourceWriter = new System.IO.StringWriter();
      sourceWriter.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "Outputs.SavedEntities.Add( {0} );", EntityQualifiedNameNode.FullyQualifiedName );
      return sourceWriter.ToString();
    }

  }

}
