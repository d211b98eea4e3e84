/*
 * Builds the query part of the URI template, and the output always ends with an isEvent={isEvent}
 * placeholder. With an assignment a=v and a further particle &b=w, the result is
 * ?a=v&b=w&isEvent={isEvent}. With no assignment, it is ?isEvent={isEvent}.
 */
namespace VelroLor.Grammar.Process.CSharp.Node
{
    using System.IO;

    public class UriQueryNode : Process.Node.UriQueryNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var stringWriter = new StringWriter();
            SourceCodeContext innerSourceCodeContext = sourceCodeContext.CreateCopy();

            if (UriAssignmentNode != null)
            {
                stringWriter.Write("?");
                stringWriter.Write(UriAssignmentNode.GenerateSource(innerSourceCodeContext));

                // The further particles are only written after a first assignment, because each
                // one starts with an ampersand rather than a question mark.
                if (UriQueryParticlesNode != null)
                {
                    stringWriter.Write(UriQueryParticlesNode.GenerateSource(innerSourceCodeContext));
                }

                stringWriter.Write("&isEvent={isEvent}");
            }
            else
            {
                stringWriter.Write("?isEvent={isEvent}");
            }

            return stringWriter.ToString();
        }
    }
}
