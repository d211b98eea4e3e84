/*
 * Uses the base sort assignment node without adding any members.
 */
using VelroLor.Grammar.Common;

namespace VelroLor.Grammar.Process.CSharp.Node {
  public class SortAssignmentNode : VelroLor.Grammar.Process.Node.SortAssignmentNode {

  }

}
