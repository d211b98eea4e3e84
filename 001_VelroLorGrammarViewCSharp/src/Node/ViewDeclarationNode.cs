/*
 * Emits the C# source text of the class for the current view, derived from
 * VelroLor.Core.View.Element.Model.Page. The class name comes from CurrentViewName, and the body
 * is written by ViewBodyNode.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.View.CSharp.Node
{
  public class ViewDeclarationNode : VelroLor.Grammar.View.Node.ViewDeclarationNode
  {
    public override string GenerateSource( SourceCodeContext sourceCodeContext )
    {
      var sw = new StringWriter();

      sw.WriteLine();
      sw.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
      sw.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
      sw.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// Class housing the logic for {0}",
        sourceCodeContext.CurrentViewName );
      sw.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
      sw.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
      sw.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
        "public class {0} : VelroLor.Core.View.Element.Model.Page {{", sourceCodeContext.CurrentViewName );

      // The body is generated one tab deeper on the passed context itself. DecreaseTab afterwards
      // restores its indentation before the closing brace is written.
      sourceCodeContext.IncreaseTab();

      sw.Write( ViewBodyNode.GenerateSource( sourceCodeContext ) );

      sourceCodeContext.DecreaseTab();

      sw.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );

      return sw.ToString();
    }
  }
}
