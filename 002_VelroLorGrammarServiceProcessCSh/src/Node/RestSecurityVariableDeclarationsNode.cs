/*
 * Overrides GenerateSource to return null, so the REST security variable list emits no text.
 */
using VelroLor.Grammar.ServiceProcess.Node;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Node
{
  public class RestSecurityVariableDeclarationsNode : ServiceProcess.Node.RestSecurityVariableDeclarationsNode
  {      
    public override string GenerateSource(SourceCodeContext sourceCodeContext)
    {
      return null;
    }
  }
}
