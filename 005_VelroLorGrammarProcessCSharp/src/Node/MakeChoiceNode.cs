/*
 * Builds a C# switch statement on the fully qualified name of the chosen value. The options from
 * MakeChoiceBodyNode become the cases, and a default case throws an ApplicationException naming
 * the unmatched value.
 */
using System;
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Process.CSharp.Writer;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class MakeChoiceNode : Process.Node.MakeChoiceNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var source = new StringWriter();

            var makeChoiceSourceCodeContext = sourceCodeContext.CreateCopy();

            string fullyQualifiedName = this.QualifiedNameNode.FullyQualifiedName;
            // The doubled brace in the format string writes one literal "{", so "Order.Status"
            // gives "switch ( Order.Status ) {" at the current indentation.
            source.WriteLine( "".PadLeft( makeChoiceSourceCodeContext.CurrentIndentationAmount ) + "switch ( {0} ) {{",fullyQualifiedName );
            makeChoiceSourceCodeContext.IncreaseTab();

            // Options are generated one tab deeper than the switch line.
            source.Write(this.MakeChoiceBodyNode.GenerateSource(makeChoiceSourceCodeContext));

            // The default label sits at the same depth as the case labels, and its throw one tab
            // further in.
            source.WriteLine( "".PadLeft( makeChoiceSourceCodeContext.CurrentIndentationAmount ) + "default:" );
            makeChoiceSourceCodeContext.IncreaseTab();
            source.WriteLine( "".PadLeft( makeChoiceSourceCodeContext.CurrentIndentationAmount ) + "throw new ApplicationException( \"Unrecognized value for {0}\");", fullyQualifiedName );
            makeChoiceSourceCodeContext.DecreaseTab();

            // This final DecreaseTab returns to the switch line's depth, so the closing brace
            // lines up with "switch".
            makeChoiceSourceCodeContext.DecreaseTab();
            source.WriteLine( "".PadLeft( makeChoiceSourceCodeContext.CurrentIndentationAmount ) + "}" );

            return source.ToString();
        }
    }
}
