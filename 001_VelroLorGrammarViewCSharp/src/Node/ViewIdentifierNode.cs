/*
 * Returns Id after the Remove("-") and RemoveQuotes extensions, upper-cased with ToUpper.
 */
using System;
using VelroLor.Grammar.Common.Extensions;

namespace VelroLor.Grammar.View.CSharp.Node
{
    public class ViewIdentifierNode : global::VelroLor.Grammar.View.Node.ViewIdentifierNode
    {
        public override String GenerateSource(SourceCodeContext sourceCodeContext)
        {
            return Id.Remove("-").RemoveQuotes().ToUpper();
        }
    }
}
