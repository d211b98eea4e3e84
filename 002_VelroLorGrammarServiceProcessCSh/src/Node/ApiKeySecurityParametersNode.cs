/*
 * Overrides the inherited GenerateSource to return null, so this node emits no C# source of its
 * own.
 */
using VelroLor.Grammar.ServiceProcess.Node;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Node
{
  public class ApiKeySecurityParametersNode : ServiceProcess.Node.ApiKeySecurityParametersNode 
  {            
    public override string GenerateSource(SourceCodeContext sourceCodeContext)
    {
      return null;
    }
  }
}
