/*
 * Writes one path segment that always starts with a slash. The segment is either the literal path
 * particle or, when a parameter node is set, its braced placeholder. So orders gives /orders and
 * parameter id gives /{id}.
 */
namespace VelroLor.Grammar.Process.CSharp.Node
{
    using System.IO;

    public class UriPathParticleNode : Process.Node.UriPathParticleNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var stringWriter = new StringWriter();
            SourceCodeContext innerSourceCodeContext = sourceCodeContext.CreateCopy();

            stringWriter.Write("/");
            if (UriParameterNode == null)
            {
                stringWriter.Write(PathParticle);
            }
            else
            {
                stringWriter.Write(UriParameterNode.GenerateSource(innerSourceCodeContext));
            }

            return stringWriter.ToString();
        }
    }
}
