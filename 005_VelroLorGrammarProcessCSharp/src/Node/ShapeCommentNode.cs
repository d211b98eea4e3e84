/*
 * Emits a shape comment into the generated code, preceded by a blank line.
 */
using VelroLor.Grammar.Common;

namespace VelroLor.Grammar.Process.CSharp.Node {
  public class ShapeCommentNode : VelroLor.Grammar.Process.Node.ShapeCommentNode {

    public override string GenerateSource( SourceCodeContext sourceCodeContext ) {

      var sourceWriter = new System.IO.StringWriter();

      // Debug builds write all three values in brackets when any is set, for example //
      // ShapeComment:[Check total][P1][S4]. Other builds write only a non-null description.
      if ( sourceCodeContext.Build.DebugBuild ) {

        if ( ProcessId != null || ShapeId != null || Description != null ) {

          sourceWriter.WriteLine();
          sourceWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "// ShapeComment:[{0}][{1}][{2}]", Description, ProcessId, ShapeId );

        }

      }
      else {

        if ( Description != null ) {

          sourceWriter.WriteLine();
          sourceWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "// {0}", Description );

        }

      }

      return sourceWriter.ToString();
    }

  }

}
