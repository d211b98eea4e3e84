/*
 * Emits a fixed piece of C# text, given when the node is constructed, as one line at the current
 * indentation, followed by a line break.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;
using Irony.Parsing;
using System.IO;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class InjectedSourceNode : Process.Node.InjectedSourceNode
    {
        /// <summary>
        /// The text is passed to the base node, and GenerateSource reads it back through
        /// InjectedSource.
        /// </summary>
        public InjectedSourceNode(string injectedSource)
            : base(injectedSource)
        { }

        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var cSharpStringWriter = new StringWriter();
            cSharpStringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + InjectedSource);

            return cSharpStringWriter.ToString();
        }
    }
}
