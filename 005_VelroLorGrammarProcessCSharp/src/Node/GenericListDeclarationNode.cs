/*
 * Writes the C# type List<T>, using dynamic as T when the view element context lists ListType as a
 * dynamic type.
 */
using VelroLor.Grammar.Common;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class GenericListDeclarationNode : Process.Node.GenericListDeclarationNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            return string.Format("List<{0}>", (sourceCodeContext.ViewElementContext.ViewElementDynamicTypes.Contains(ListType) ? "dynamic" : ListType));
        }
    }
}
