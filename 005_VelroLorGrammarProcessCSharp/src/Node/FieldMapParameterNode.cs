/*
 * Writes one field map entry as an object initializer. The owner part of the qualified field name
 * is assigned a new DisplayItemType, and inside it the field's name is set to the mapped
 * property's ToString() result.
 */
using System.IO;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class FieldMapParameterNode : Process.Node.FieldMapParameterNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var cSharpStringWriter = new StringWriter();
            var varOwner = FullyQualifiedFieldValueName.OwnerName;
            var varName = FullyQualifiedFieldValueName.Name;

            cSharpStringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "{0} = new {1} {{", varOwner, DisplayItemType);
            // The tab level of the caller's context is raised for the inner line and lowered right
            // after, so it is unchanged on return.
            sourceCodeContext.IncreaseTab();
            cSharpStringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "{0} = {1}.ToString()", varName, MappingPropertyName.FullyQualifiedName);
            sourceCodeContext.DecreaseTab();
            // The closing brace is written without a line break, so the list writer can append a
            // comma after it.
            cSharpStringWriter.Write("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "}");

            return cSharpStringWriter.ToString();
        }
    }
}
