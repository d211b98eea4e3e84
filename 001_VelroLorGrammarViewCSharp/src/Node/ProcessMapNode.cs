/*
 * Renders one process map entry as C# members of a generated class. For four recognised map types
 * it writes a documented get-only property carrying the JsonIgnore and SwaggerWcfHidden
 * attributes. It then appends whatever the optional variable assignments node renders. Each line
 * is indented by the shared context's current amount, which this method reads but does not change
 * itself.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.View.Node;

namespace VelroLor.Grammar.View.CSharp.Node
{
    public class ProcessMapNode : VelroLor.Grammar.View.Node.ProcessMapNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var stringWriter = new StringWriter();
            // Plain == on strings is an ordinal, case-sensitive comparison. Any other
            // ProcessMapType value, including one cased differently, skips the property, and only
            // the assignments below are emitted.
            if (this.ProcessMapType == "BaseProcessMap" || this.ProcessMapType == "ProcessMap" || this.ProcessMapType == "UploadMap" || this.ProcessMapType == "DownloadMap")
            {
                stringWriter.WriteLine();
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "///");
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// {0} Auto-Property", this.QualifiedNameNode.ProcessSpecificName);
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "///");
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "[JsonIgnore, SwaggerWcfHidden]");
                // Doubled braces are format escapes. The getter builds a fresh instance on every
                // read: if ProcessSpecificQualifiedName is X.Map and GetProcessSpecificName
                // returns m, the line is public X.Map m { get { return new X.Map(); } }.
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "public {0} {1} {{ get {{ return new {0}(); }} }}", this.QualifiedNameNode.ProcessSpecificQualifiedName, this.ProcessInstanceName.GetProcessSpecificName());
            }
            // A null assignments node adds nothing, so an unrecognised map type with no
            // assignments yields an empty string.
            if (this.ProcessMapVariableAssignmentsNode != null)
            {
                stringWriter.Write(this.ProcessMapVariableAssignmentsNode.GenerateSource(sourceCodeContext));
            }
            return stringWriter.ToString();
        }
    }
}
