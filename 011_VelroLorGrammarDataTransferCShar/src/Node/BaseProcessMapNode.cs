/*
 * Emits the C# for a base process map: an indented [XmlIgnore, JsonIgnore] line, a virtual
 * read-only property, then a blank line.
 */
using System.IO;
using VelroLor.Grammar.DataTransfer.Node;

namespace VelroLor.Grammar.DataTransfer.CSharp.Node
{
	public class BaseProcessMapNode : DataTransfer.Node.BaseProcessMapNode
	{
		public override string GenerateSource(SourceCodeContext sourceCodeContext)
		{
			var outputStream = new StringWriter();

			outputStream.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) +
			                       "[XmlIgnore, JsonIgnore]");

			// Doubled braces are format escapes; a type A.B named B gives public virtual A.B B {
			// get { return new A.B(); } }.
			outputStream.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) +
			                       "public virtual {0} {1} {{ get {{ return new {0}(); }} }}", ProcessQualifiedNameNode.ProcessSpecificQualifiedName, ProcessQualifiedNameNode.ProcessSpecificName);

			outputStream.WriteLine();
			return outputStream.ToString();
		}
	}
}
