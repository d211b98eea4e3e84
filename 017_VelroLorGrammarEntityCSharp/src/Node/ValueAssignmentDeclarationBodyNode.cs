/*
 * Emits a static property on the current entity that looks up one value by its first assignment
 * line. The property name is that line's value with spaces removed. Its getter calls the FindBy
 * method for the line's property, passing the value as a string.
 */
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common.Extensions;

namespace VelroLor.Grammar.Entity.CSharp.Node
{
    public class ValueAssignmentDeclarationBodyNode : VelroLor.Grammar.Entity.Node.ValueAssignmentDeclarationBodyNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var result = new StringWriter();
            WriteEnumerationLookupMethod(result, sourceCodeContext);
            return result.ToString();
        }

        private void WriteEnumerationLookupMethod(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext)
        {
            // Only the first line is used. First throws InvalidOperationException when there are
            // no lines.
            var valueAssignmentKey = ValueAssignmentDeclarationLineNodes.First().PropertyValue.RemoveQuotes();

            // Doubled braces are format escapes for literal braces. For example, with property
            // Code and a value that reads Not Set once its quotes are removed, this emits public
            // static followed by the entity name and NotSet, then getter text return FindByCode(
            // "Not Set" ).
            cSharpOutput.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + @"public static {0} {1} {{", sourceCodeContext.CurrentEntityName, valueAssignmentKey.Replace(" ", string.Empty) );
		    
            // The getter is indented through a copy whose tab is increased. The closing brace uses
            // the original context's CurrentIndentationAmount.
            var sourceCodeContextCopy = sourceCodeContext.CreateCopy();
            sourceCodeContextCopy.IncreaseTab();
            var propertyName = ValueAssignmentDeclarationLineNodes.First().PropertyName;
            cSharpOutput.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + @"get {{ return FindBy{0}( ""{1}"" ); }}", propertyName, valueAssignmentKey );

		    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
        }
    }
}
