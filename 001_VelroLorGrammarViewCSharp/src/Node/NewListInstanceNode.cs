/*
 * Renders a `new List<T>` expression, with a brace initializer holding the listed values when
 * there are any. Otherwise it renders an empty constructor call.
 */
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.View.Node;

namespace VelroLor.Grammar.View.CSharp.Node
{
    public class NewListInstanceNode : VelroLor.Grammar.View.Node.NewListInstanceNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var sb = new StringWriter();

            if (NewListInstancesNode.InitializerValueNodes.Any())
            {
                sb.WriteLine("new {0} {{", GenericListNode.GenerateSource(sourceCodeContext));

                // Unlike the sibling nodes, this one changes the caller's own context and then
                // restores its level, so the net indentation is unchanged.
                sourceCodeContext.IncreaseTab();
                sb.Write( NewListInstancesNode.GenerateSource(sourceCodeContext));
                sourceCodeContext.DecreaseTab();

                sb.Write(new string(' ', sourceCodeContext.CurrentIndentationAmount) + "}");

            }
            else
            {
                // The empty form is indented and ends with a newline, whereas the brace form does
                // neither.
                sb.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) + "new {0} ()", GenericListNode.GenerateSource(sourceCodeContext));
            }

            return sb.ToString();
        }
    }
}
