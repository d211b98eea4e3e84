/*
 * Builds the whole URI template as a quoted C# string literal, path first and then query. For
 * example, prefix api with particles orders and {id} and no query assignment gives
 * "api/orders/{id}?isEvent={isEvent}".
 */
namespace VelroLor.Grammar.Process.CSharp.Node
{
    using System.IO;

    public class UriTemplateNode : Process.Node.UriTemplateNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var stringWriter = new StringWriter();
            SourceCodeContext innerSourceCodeContext = sourceCodeContext.CreateCopy();

            stringWriter.Write("\"");
            stringWriter.Write(UriPathNode.GenerateSource(innerSourceCodeContext));
            stringWriter.Write(UriQueryNode.GenerateSource(innerSourceCodeContext));
            stringWriter.Write("\"");

            return stringWriter.ToString();
        }
    }
}
