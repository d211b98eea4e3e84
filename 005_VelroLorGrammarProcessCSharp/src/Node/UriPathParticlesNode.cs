/*
 * Joins the path particles in list order with no separator. The order of UriPathParticleNodes
 * therefore sets the path order, and an empty list yields an empty string.
 */
namespace VelroLor.Grammar.Process.CSharp.Node
{
    using System.IO;

    public class UriPathParticlesNode : Process.Node.UriPathParticlesNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var stringWriter = new StringWriter();
            SourceCodeContext innerSourceCodeContext = sourceCodeContext.CreateCopy();

            foreach (Process.Node.UriPathParticleNode uriPathParticleNode in UriPathParticleNodes)
            {
                stringWriter.Write(uriPathParticleNode.GenerateSource(innerSourceCodeContext));
            }

            return stringWriter.ToString();
        }
    }
}
