/*
 * Overrides GenerateSource to return null, so a single REST security variable emits no text.
 */
using VelroLor.Grammar.ServiceProcess.Node;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Node
{
  public class RestSecurityVariableDeclarationNode : ServiceProcess.Node.RestSecurityVariableDeclarationNode
  {      
    public override string GenerateSource(SourceCodeContext sourceCodeContext)
    {
      return null;
    }
  }
}
