/*
 * Emits a RetrieveInputParameter call on the event's qualified name. The parameter name argument
 * is the text generated by its simple parameter value node.
 */
using System.IO;
using VelroLor.Grammar.Common;

namespace VelroLor.Grammar.Process.CSharp.Node {
  public class RetrieveInputParameterMethodCallNode : VelroLor.Grammar.Process.Node.RetrieveInputParameterMethodCallNode {

    public override string GenerateSource( SourceCodeContext sourceCodeContext ) {

      sourceCodeContext.CreateCopy();

      var sourceWriter = new StringWriter();

      sourceWriter.Write( "{0}.RetrieveInputParameter( {1} )", EventQualifiedNameNode.FullyQualifiedName, ParameterNameSimpleParameterValueNode.GenerateSource( sourceCodeContext ) );

      return sourceWriter.ToString();

    }

  }

}
