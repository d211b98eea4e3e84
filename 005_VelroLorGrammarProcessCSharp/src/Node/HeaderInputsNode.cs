using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Attribute;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Common.Serialization;
using VelroLor.Grammar.Process.CSharp.CodeContext;
using VelroLor.Grammar.Process.CSharp.Strings;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    /// <summary>
    /// No C# specific generation; behaviour comes entirely from the base node.
    /// </summary>
    public class HeaderInputsNode : Process.Node.HeaderInputsNode
    {
    }
}
