/*
 * Joins the extra query particles in list order with no separator, since each particle brings its
 * own ampersand. An empty list yields an empty string.
 */
namespace VelroLor.Grammar.Process.CSharp.Node
{
    using System.IO;

    public class UriQueryParticlesNode : Process.Node.UriQueryParticlesNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var stringWriter = new StringWriter();
            SourceCodeContext innerSourceCodeContext = sourceCodeContext.CreateCopy();

            foreach (Process.Node.UriQueryParticleNode uriQueryParticleNode in UriQueryParticleNodes)
            {
                stringWriter.Write(uriQueryParticleNode.GenerateSource(innerSourceCodeContext));
            }

            return stringWriter.ToString();
        }
    }
}
