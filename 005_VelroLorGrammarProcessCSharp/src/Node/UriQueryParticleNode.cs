/*
 * Writes one extra query assignment preceded by an ampersand, as in &b=w. It relies on
 * UriQueryNode having already written the leading question mark.
 */
namespace VelroLor.Grammar.Process.CSharp.Node
{
    using System.IO;

    public class UriQueryParticleNode : Process.Node.UriQueryParticleNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var stringWriter = new StringWriter();
            SourceCodeContext innerSourceCodeContext = sourceCodeContext.CreateCopy();

            stringWriter.Write("&");
            stringWriter.Write(UriAssignmentNode.GenerateSource(innerSourceCodeContext));

            return stringWriter.ToString();
        }
    }
}
