/*
 * Renders a `new` expression for NewInstanceName. When there are variable assignments it writes a
 * brace initializer, and otherwise a bare constructor call.
 */
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.View.Node;

namespace VelroLor.Grammar.View.CSharp.Node
{
    public class NewInstanceNode : VelroLor.Grammar.View.Node.NewInstanceNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var sb = new StringWriter();

            // Nested assignments are rendered on a copy with IsStandAloneStatement off, so they
            // become initializer members, and the indentation changes stay local.
            var sourceContext = sourceCodeContext.CreateCopy();
            sourceContext.VariableAssignment.IsStandAloneStatement = false;

            if (VariableAssignmentsNode.VariableAssignmentNodes.Any())
            {
                sb.WriteLine("new {0} {{", NewInstanceName);

                sourceContext.IncreaseTab();
                sb.Write(VariableAssignmentsNode.GenerateSource(sourceContext));
                sourceContext.DecreaseTab();

                sb.Write(new string(' ', sourceContext.CurrentIndentationAmount) + "}");
            }
            else
            {
                // Without assignments the output is a single line with no trailing newline.
                sb.Write("new {0}()", NewInstanceName);
            }

            return sb.ToString();
        }
    }
}
