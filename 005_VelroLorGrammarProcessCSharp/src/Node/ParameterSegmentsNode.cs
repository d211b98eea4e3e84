/*
 * Adds no members and relies entirely on the base ParameterSegmentsNode.
 */
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ParameterSegmentsNode : Process.Node.ParameterSegmentsNode
    {
    }
}
