/*
 * Writes one "case value:" label, then the option's block body one tab deeper, then a "break;" at
 * that same deeper depth. Every generated case therefore ends with a break.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class MakeChoiceOptionNode : Process.Node.MakeChoiceOptionNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var source = new StringWriter();
            var makeChoiceOptionSourceCodeContext = sourceCodeContext.CreateCopy();

            // The label value comes from the parameter value node, so it may be a qualified name,
            // a method call result or a literal.
            source.WriteLine( "".PadLeft( makeChoiceOptionSourceCodeContext.CurrentIndentationAmount ) + "case {0}:", this.ParameterValueNode.GenerateSource( makeChoiceOptionSourceCodeContext ) );
            makeChoiceOptionSourceCodeContext.IncreaseTab();

            source.Write( this.BlockBodyNode.GenerateSource( makeChoiceOptionSourceCodeContext ) );
            
            source.WriteLine( "".PadLeft( makeChoiceOptionSourceCodeContext.CurrentIndentationAmount ) + "break;" );

            // This DecreaseTab changes only the local copy and has no effect on the returned text.
            makeChoiceOptionSourceCodeContext.DecreaseTab();

            return source.ToString();
        }
    }
}
