/*
 * Renders a parameter value from the first source that is set, checked in a fixed order, and
 * returns an empty string when none is set.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Extensions;

namespace VelroLor.Grammar.Process.CSharp.Node {
  public class SimpleParameterValueNode : VelroLor.Grammar.Process.Node.SimpleParameterValueNode {

    public override string GenerateSource( SourceCodeContext sourceCodeContext ) {

      // A non-empty string value wins even if other nodes are also set. The string and the
      // qualified name are returned as-is, while the call and typeof nodes generate their own
      // source.
      if ( StringValue.IsNotEmpty() ) return StringValue;
      if ( QualifiedNameNode != null ) return QualifiedNameNode.FullyQualifiedName;
      if ( TextMethodCallNode != null ) return TextMethodCallNode.GenerateSource( sourceCodeContext );
      if ( DateMethodCallNode != null ) return DateMethodCallNode.GenerateSource( sourceCodeContext );
      if ( ConvertMethodCallNode != null ) return ConvertMethodCallNode.GenerateSource( sourceCodeContext );
      if ( TypeOfNode != null ) return TypeOfNode.GenerateSource( sourceCodeContext );
      if ( RandomMethodCallNode != null ) return RandomMethodCallNode.GenerateSource( sourceCodeContext );

      return string.Empty;

    }

  }

}
