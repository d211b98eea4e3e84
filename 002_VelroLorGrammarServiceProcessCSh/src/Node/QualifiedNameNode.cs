/*
 * Uses the node's FullyQualifiedName as its generated source, adding no indentation or line break.
 */
using VelroLor.Grammar.ServiceProcess.Node;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Node
{
  public class QualifiedNameNode : ServiceProcess.Node.QualifiedNameNode
  {      
    public override string GenerateSource(SourceCodeContext sourceCodeContext)
    {
      return FullyQualifiedName;
    }
  }
}
