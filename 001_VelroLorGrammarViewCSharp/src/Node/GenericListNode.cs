/*
 * Renders a generic list type, for example `List<Customer>`, using ListType as written.
 */
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.View.CSharp.Node
{
    public class GenericListNode : VelroLor.Grammar.View.Node.GenericListNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            return string.Format("List<{0}>", ListType);
        }
    }
}
