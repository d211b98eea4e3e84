/*
 * Emits a single indented override line for a process property, without an attribute line or a
 * trailing blank line.
 */
using System.IO;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.DataTransfer.Node;

namespace VelroLor.Grammar.DataTransfer.CSharp.Node
{
	public class DerivedProcessMapNode : DataTransfer.Node.DerivedProcessMapNode
	{
		public override string GenerateSource(SourceCodeContext sourceCodeContext)
		{
			var outputStream = new StringWriter();

			var newObjectQualifiedName = string.Format("new {0}()", DerivedProcessQualifiedNameNode.ProcessSpecificQualifiedName);

			// The property type is the root process while the getter returns a new derived
			// process, which the root type must accept for the output to compile.
			outputStream.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) +
			                       "public override {0} {1} {{ get {{ return {2}; }} }}", 
			                       RootProcessQualifiedNameNode.ProcessSpecificQualifiedName, BaseProcessName.GetProcessSpecificName(), newObjectQualifiedName);

			return outputStream.ToString();
		}
	}
}
