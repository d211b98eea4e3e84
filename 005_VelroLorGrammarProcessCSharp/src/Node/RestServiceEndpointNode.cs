/*
 * Uses the base REST service endpoint node without adding any members.
 */
using VelroLor.Grammar.Common;

namespace VelroLor.Grammar.Process.CSharp.Node {
  public class RestServiceEndpointNode : VelroLor.Grammar.Process.Node.RestServiceEndpointNode {

  }

}
