/*
 * Emits a call to GetTypeName on the fully qualified name, as in a.b.GetTypeName().
 */
namespace VelroLor.Grammar.Process.CSharp.Node
{
    using System.IO;

    public class TypeOfNode : Process.Node.TypeOfNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var stringWriter = new StringWriter();

            stringWriter.Write("{0}.GetTypeName()", QualifiedNameNode.FullyQualifiedName);

            return stringWriter.ToString();
        }
    }
}
