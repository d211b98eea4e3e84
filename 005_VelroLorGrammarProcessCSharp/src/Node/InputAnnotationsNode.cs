using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Attribute;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Process.CSharp.CodeContext;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    /// <summary>
    /// Adds nothing beyond the base node.
    /// </summary>
    public class InputAnnotationsNode : Process.Node.InputAnnotationsNode
    {
    }
}
