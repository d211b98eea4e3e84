/*
 * Emits a call that loads an entity's history relative to an event, in either the before form or
 * the after form.
 */
using System.IO;
using VelroLor.Grammar.Common;

namespace VelroLor.Grammar.Process.CSharp.Node {
  public class RetrieveHistoryMethodCallNode : VelroLor.Grammar.Process.Node.RetrieveHistoryMethodCallNode {

    public override string GenerateSource( SourceCodeContext sourceCodeContext ) {

      sourceCodeContext.CreateCopy();

      var sourceWriter = new StringWriter();

      sourceWriter.Write( "{0}.", EntityName );

      switch ( MethodName ) {
        case "RetrieveHistoryBefore":
          sourceWriter.Write( "LoadAllAsOfBeforeEvent" );
          break;
        case "RetrieveHistoryAfter":
          sourceWriter.Write( "LoadAllAsOfAfterEvent" );
          break;
      }

      // Example: entity Policy with event qualified name e under RetrieveHistoryAfter gives
      // Policy.LoadAllAsOfAfterEvent( e.Id ).
      sourceWriter.Write( "( {0}.Id )", EventQualifiedNameNode.FullyQualifiedName );

      return sourceWriter.ToString();

    }

  }

}
