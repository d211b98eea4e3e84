/*
 * Renders one uses statement as a single indented C# using-alias line. A name of YesNoQuestion
 * yields an empty string instead.
 */
using System.IO;
using VelroLor.Grammar.ServiceProcess.Node;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Node
{
  public class UsesStatementNode : ServiceProcess.Node.UsesStatementNode
  {      
    public override string GenerateSource(SourceCodeContext sourceCodeContext)
    {
      var buffer = new StringWriter();

      // A YesNoQuestion name produces no line at all, so the buffer stays empty.
      if ( QualifiedNameNode.Name != "YesNoQuestion" ) 
      {
        // Entity aliases get a ServiceModel suffix: name Order gives "using OrderServiceModel =
        // …;". Every other type aliases the bare name.
        if ( UsesStatementType == "Entity" ) 
          buffer.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}ServiceModel = {1};", QualifiedNameNode.Name, QualifiedNameNode.GetTypeSpecificServiceReferenceQualifiedName(UsesStatementType) );
        else
          buffer.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0} = {1};", QualifiedNameNode.Name, QualifiedNameNode.GetTypeSpecificServiceReferenceQualifiedName(UsesStatementType) );

      }

      return buffer.ToString();
    }
  }
}
