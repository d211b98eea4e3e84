/*
 * Declares no members of its own, so it behaves exactly like its base header inputs node.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class HeaderInputsNode : Process.Node.HeaderInputsNode
    {
    }
}
