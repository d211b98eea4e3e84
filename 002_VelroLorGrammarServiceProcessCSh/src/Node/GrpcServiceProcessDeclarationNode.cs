/*
 * Subclasses the inherited gRPC declaration node, adding and overriding nothing.
 */
using VelroLor.Grammar.ServiceProcess.Node;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Node
{
  public class GrpcServiceProcessDeclarationNode : ServiceProcess.Node.GrpcServiceProcessDeclarationNode
  {      
  }
}
