/*
 * Adds no members and relies entirely on the base ProcessAnnotationsNode.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ProcessAnnotationsNode : Process.Node.ProcessAnnotationsNode
    {
    }
}
