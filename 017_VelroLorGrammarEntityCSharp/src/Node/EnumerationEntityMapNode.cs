namespace VelroLor.Grammar.Entity.CSharp.Node
{
    public class EnumerationEntityMapNode : VelroLor.Grammar.Entity.Node.EnumerationEntityMapNode
    {
    }
}
