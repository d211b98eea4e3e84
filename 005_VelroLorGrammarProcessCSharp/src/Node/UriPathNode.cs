/*
 * Writes the path prefix followed directly by the particles' text. No separator is added between
 * them, because each particle starts with its own slash.
 */
namespace VelroLor.Grammar.Process.CSharp.Node
{
    using System.IO;

    public class UriPathNode : Process.Node.UriPathNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var stringWriter = new StringWriter();
            SourceCodeContext innerSourceCodeContext = sourceCodeContext.CreateCopy();

            stringWriter.Write(PathPrefix);
            stringWriter.Write(UriPathParticlesNode.GenerateSource(innerSourceCodeContext));

            return stringWriter.ToString();
        }
    }
}
