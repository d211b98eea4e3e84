/*
 * Declares no members of its own, so it behaves exactly like its base input annotations node.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class InputAnnotationsNode : Process.Node.InputAnnotationsNode
    {
    }
}
