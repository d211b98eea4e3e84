/*
 * Emits the same text as BaseProcessMapNode: an indented [XmlIgnore, JsonIgnore] line, a virtual
 * property returning a new process instance on each read, then a blank line.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.DataTransfer.Node;

namespace VelroLor.Grammar.DataTransfer.CSharp.Node
{
	public class ProcessMapNode : DataTransfer.Node.ProcessMapNode
	{
		public override string GenerateSource(SourceCodeContext sourceCodeContext)
		{
			var outputStream = new StringWriter();

			// Every line is prefixed with CurrentIndentationAmount spaces produced by PadLeft.
			outputStream.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) +
								   "[XmlIgnore, JsonIgnore]");

			outputStream.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) +
								   "public virtual {0} {1} {{ get {{ return new {0}(); }} }}",
								   ProcessQualifiedNameNode.ProcessSpecificQualifiedName, ProcessQualifiedNameNode.ProcessSpecificName);

			outputStream.WriteLine();
			return outputStream.ToString();
		}
	}
}
