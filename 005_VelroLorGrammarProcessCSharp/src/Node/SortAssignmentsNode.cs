/*
 * Joins sort assignments into a comma-separated ordering list, adding descending when a direction
 * contains Descending; for example: Name, Date descending.
 */
using Irony.Interpreter;
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common;

namespace VelroLor.Grammar.Process.CSharp.Node {
  public class SortAssignmentsNode : VelroLor.Grammar.Process.Node.SortAssignmentsNode {

    public override string GenerateSource( SourceCodeContext sourceCodeContext ) {

      var sourceWriter = new StringWriter();

      foreach ( var sortAssignmentNode in SortAssignmentNodes ) {

        sourceWriter.Write( sortAssignmentNode.SortColumnName );

        if ( sortAssignmentNode.SortDirection.Contains( "Descending" ) ) {
          sourceWriter.Write( " descending" );
        }

        // Compares each node against the last one, so the separator is left off after the final
        // entry.
        if ( sortAssignmentNode != SortAssignmentNodes.Last() ) {
          sourceWriter.Write( ", " );
        }

      }

      return sourceWriter.ToString();
    }

  }

}
