/*
 * Builds a C# object-initializer expression for a choice detail. When a choice source is set, the
 * expression also includes a Choices member filled by a LINQ query over that source.
 * GenerateSource works on a copy of the context with IsStandAloneStatement turned off, so nested
 * assignments render as initializer members. WritePopulateChoices writes the query, and GetDisplay
 * supplies the display column, which defaults to "Description".
 */
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.View.Node;

namespace VelroLor.Grammar.View.CSharp.Node
{
    public class ChoiceDetailNode : VelroLor.Grammar.View.Node.ChoiceDetailNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var sb = new StringWriter();

            // Working on a copy keeps the tab changes and the flag change from leaking back to the
            // caller's context.
            var sourceContext = sourceCodeContext.CreateCopy();
            sourceContext.VariableAssignment.IsStandAloneStatement = false;

            if (VariableAssignmentsNode.VariableAssignmentNodes.Any())
            {
                // The brace form is used only when there are assignments. With none, the plain
                // `new X()` below is emitted and ChoiceSource is ignored.
                sb.WriteLine("new {0} {{", ChoiceDetail);

                sourceContext.IncreaseTab();

                if (ChoiceSource != null)
                {
                    WritePopulateChoices(sourceContext, sb);
                }
                sb.Write(VariableAssignmentsNode.GenerateSource(sourceContext));
                sourceContext.DecreaseTab();

                // The closing brace is written after DecreaseTab, so it lines up with the outer
                // level.
                sb.Write(new string(' ', sourceContext.CurrentIndentationAmount) + "}");
            }
            else
            {
                sb.Write("new {0}()", ChoiceDetail);
            }

            return sb.ToString();
        }

        private void WritePopulateChoices(SourceCodeContext sourceCodeContext, TextWriter textWriter)
        {
            var camel = ChoiceSourceString.ToCamelCase();

            // Opens the PopulateChoices call with the display column as a quoted string. The
            // query's range variable is the camel-cased source name, and it iterates the source's
            // QueryAll().
            textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) + "Choices = ChoiceHelper.PopulateChoices( \"{0}\", ( from {1} in {2}.QueryAll()", GetDisplay(sourceCodeContext), camel, ChoiceSourceString);
            sourceCodeContext.IncreaseTab();

            // Explicit sort assignments are used when present; otherwise the query orders
            // ascending by the display column.
            if (OrderByNode != null &&
               (OrderByNode.SortAssignmentsNode != null && OrderByNode.SortAssignmentsNode.SortAssignmentNodes.Any()))
            {
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) + "orderby");
                var idx = 1;
                foreach (var sortAssignmentNode in OrderByNode.SortAssignmentsNode.SortAssignmentNodes)
                {
                    textWriter.Write("{0}.{1}", camel, sortAssignmentNode.SortColumnName);
                    // Any direction containing "Descending" sorts descending; every other value,
                    // including an unrecognised one, sorts ascending.
                    textWriter.Write(sortAssignmentNode.SortDirection.Contains("Descending") ? " descending" : " ascending");

                    // The comma goes between keys only. With two sort nodes, idx 1 is followed by
                    // ", " and idx 2 is not.
                    if (idx != OrderByNode.SortAssignmentsNode.SortAssignmentNodes.Count)
                    {
                       textWriter.Write(", ");
                    }
                    idx++;
                }
            }
            else
            {
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) + "orderby {0}.{1} ascending", camel, GetDisplay(sourceCodeContext));
            }
            // Closes both the query and the call. The trailing comma is there because the
            // initializer's other assignments follow.
            textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) + "select ( BaseEntity ){0} ).ToList() ),", camel);
            sourceCodeContext.DecreaseTab();
        }

        private string GetDisplay(SourceCodeContext sourceCodeContext)
        {
            // Quotes are stripped from the configured display value because it is re-emitted
            // inside quotes and as a member name.
            return ChoiceDisplay == null ? "Description" : ChoiceDisplay.InitializerValueNode.GenerateSource(sourceCodeContext).RemoveQuotes();
        }
    }
}
