/*
 * Concatenates the generated source of every choice option in order. All options share one copied
 * context, and each option also takes its own copy before changing indentation.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class MakeChoiceBodyNode : Process.Node.MakeChoiceBodyNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var source = new StringWriter();

            var makeChoiceOptionSourceCodeContext = sourceCodeContext.CreateCopy();
            foreach (Process.Node.MakeChoiceOptionNode makeChoiceOptionNode in this.MakeChoiceOptionNodes)
            {
                source.Write( makeChoiceOptionNode.GenerateSource( makeChoiceOptionSourceCodeContext ) );
            }

            return source.ToString();
        }
    }
}
