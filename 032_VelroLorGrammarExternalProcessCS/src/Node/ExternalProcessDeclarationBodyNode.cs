/*
 * A C# declaration-body node that adds nothing to the behaviour it inherits.
 */
namespace VelroLor.Grammar.ExternalProcess.CSharp.Node
{
    public class ExternalProcessDeclarationBodyNode : VelroLor.Grammar.ExternalProcess.Node.ExternalProcessDeclarationBodyNode
    {
    }
}
