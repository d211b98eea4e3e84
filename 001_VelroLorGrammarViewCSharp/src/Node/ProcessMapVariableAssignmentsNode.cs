/*
 * Turns up to three optional process-map assignments (file names, file directory, file filters)
 * into C# wrapper properties. Each present assignment yields a blank line, a summary doc comment,
 * the JsonIgnore and SwaggerWcfHidden attributes, and a property whose getter and setter both
 * forward to the fully qualified name the assignment targets. The blocks run in a fixed order and
 * are concatenated. When all three are null the result is an empty string.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.View.CSharp.Node
{
    public class ProcessMapVariableAssignmentsNode : VelroLor.Grammar.View.Node.ProcessMapVariableAssignmentsNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var stringWriter = new StringWriter();

            // Each block is independent. A null assignment is skipped without affecting the others
            // or the indentation.
            if (this.FileNamesVariableAssignmentAst != null)
            {
                // The target expression is used verbatim on both sides of the accessor bodies, so
                // the generated property reads and writes that member directly rather than holding
                // its own storage.
                var getSetValue = this.FileNamesVariableAssignmentAst.QualifiedNameNode.FullyQualifiedName;

                stringWriter.WriteLine();

                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "///");
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// {0} Auto-Property", this.FileNamesVariableAssignmentAst.VariableName);
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "///");
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "[JsonIgnore, SwaggerWcfHidden]");
                // File names are exposed as List<string>. With VariableName Files and target A.B,
                // this block emits public List<string> Files {, then get { return A.B; } and set {
                // A.B = value; } one level deeper, then a closing brace.
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "public List<string> {0} {{", this.FileNamesVariableAssignmentAst.VariableName);

                // The tab is raised only for the two accessor lines. Increase and Decrease must
                // stay paired, because the context's indentation is shared with every node
                // rendered after this one.
                sourceCodeContext.IncreaseTab();
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "get {{ return {0}; }}", getSetValue);
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "set {{ {0} = value; }}", getSetValue);
                sourceCodeContext.DecreaseTab();

                // This line is written after DecreaseTab, so the closing brace lines up with the
                // property declaration.
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "}");
            }

            // The directory block has the same shape as the one above, but it types its property
            // as a single string.
            if (this.FileDirectoryVariableAssignmentAst != null)
            {
                var getSetValue = this.FileDirectoryVariableAssignmentAst.QualifiedNameNode.FullyQualifiedName;

                stringWriter.WriteLine();

                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "///");
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// {0} Auto-Property", this.FileDirectoryVariableAssignmentAst.VariableName);
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "///");
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "[JsonIgnore, SwaggerWcfHidden]");
                // This block differs from the other two only by the string property type.
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "public string {0} {{", this.FileDirectoryVariableAssignmentAst.VariableName);

                sourceCodeContext.IncreaseTab();
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "get {{ return {0}; }}", getSetValue);
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "set {{ {0} = value; }}", getSetValue);
                sourceCodeContext.DecreaseTab();

                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "}");
            }

            // The filters block mirrors the file names block and is typed List<string>.
            if (this.FileFiltersVariableAssignmentAst != null)
            {
                var getSetValue = this.FileFiltersVariableAssignmentAst.QualifiedNameNode.FullyQualifiedName;

                stringWriter.WriteLine();

                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "///");
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// {0} Auto-Property", this.FileFiltersVariableAssignmentAst.VariableName);
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "///");
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "[JsonIgnore, SwaggerWcfHidden]");
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "public List<string> {0} {{", this.FileFiltersVariableAssignmentAst.VariableName);

                sourceCodeContext.IncreaseTab();
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "get {{ return {0}; }}", getSetValue);
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "set {{ {0} = value; }}", getSetValue);
                sourceCodeContext.DecreaseTab();

                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "}");
            }

            // The result holds the blocks in the order file names, directory, filters, each
            // preceded by its own blank line.
            return stringWriter.ToString();
        }
    }
}
