/*
 * Declares no members of its own, so it behaves exactly like its base endpoint node.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class GrpcServiceEndpointNode : Process.Node.GrpcServiceEndpointNode
    {
    }
}
