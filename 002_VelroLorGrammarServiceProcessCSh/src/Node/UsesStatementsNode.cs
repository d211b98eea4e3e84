/*
 * Concatenates the generated text of each child uses statement in list order. An empty list yields
 * an empty string.
 */
using System.IO;
using VelroLor.Grammar.ServiceProcess.Node;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Node
{
  public class UsesStatementsNode : ServiceProcess.Node.UsesStatementsNode
  {      
    public override string GenerateSource(SourceCodeContext sourceCodeContext)
    {
      var buffer = new StringWriter();

      // Each child writes its own line break, so Write adds no separator here.
      foreach ( ServiceProcess.Node.UsesStatementNode usesStatementNode in UsesStatementNodes ) 
        buffer.Write( usesStatementNode.GenerateSource( sourceCodeContext ) );

      return buffer.ToString();
    }
  }
}
