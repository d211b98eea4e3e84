namespace VelroLor.Grammar.Entity.CSharp.Node
{
    public class EntityListDeclarationNode : VelroLor.Grammar.Entity.Node.EntityListDeclarationNode
    {
    }
}
