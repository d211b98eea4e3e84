/*
 * Emits the source of a C# outputs class for the current process. The class gets a property for
 * each declared output variable, a DeletedEntities list, a parameterless constructor that creates
 * values for five currency or nullable types, and a ToString override that writes the outputs as
 * tagged text. Every line is indented with spaces taken from the context copy, and each
 * IncreaseTab is matched by a DecreaseTab, so the class closes at the indentation it opened with.
 */
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ProcessOutputsNode : VelroLor.Grammar.Process.Node.ProcessOutputsNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            StringWriter returnValue = new StringWriter();
            // Every IncreaseTab and DecreaseTab below is called on this object rather than on the
            // context passed in.
            SourceCodeContext currentSourceCodeContext = sourceCodeContext.CreateCopy();

            returnValue.WriteLine();
            // "".PadLeft(n) gives n spaces, so each emitted line starts at the current indentation
            // amount.
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "///" );
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// Business process outputs" );
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "///" );
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The doubled brace becomes a single literal brace after formatting; with ProcessName
            // Order this line reads public class OrderReversalOutputs : BusinessProcessOutputs {.
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "public class {0}ReversalOutputs : BusinessProcessOutputs {{", currentSourceCodeContext.ProcessName );

            // Increase indentation for the class members
            currentSourceCodeContext.IncreaseTab();

            // Output properties
            if ( base.OutputVariableDeclarationsNode.VariableDeclarationNodes.Count > 0 )
            {
                foreach ( VelroLor.Grammar.Process.Node.VariableDeclarationNode variableDeclarationNode in base.OutputVariableDeclarationsNode.VariableDeclarationNodes )
                {
                    // Doubled braces survive string.Format as single ones, so a Decimal output
                    // whose name node generates Total becomes public Decimal Total { get; set; }.
                    string sourceCode = string.Format( "public {0} {1} {{ get; set; }}", variableDeclarationNode.VariableType, variableDeclarationNode.VariableNameNode.GenerateSource( currentSourceCodeContext ) );
                    // Keyword replacement runs on the whole formatted line, after the type and
                    // name are inserted and before the line is indented and written.
                    sourceCode = SyntaxReplacer.PerformKeywordReplacements( sourceCode );
                    returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + sourceCode );
                }
            }
            // This is written without format arguments, so its braces are already single. The
            // property is emitted for every process, even one with no declared outputs.
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "public List<BaseEntity> DeletedEntities { get; set; }" );
            
            // Generate the parameterless constructor
            returnValue.WriteLine();
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "///" );
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// Default parameter-less constructor" );
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "///" );
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The constructor name is built from the same ProcessName and ReversalOutputs suffix
            // as the class declaration above, so the two match.
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "public {0}ReversalOutputs() {{", currentSourceCodeContext.ProcessName );
            currentSourceCodeContext.IncreaseTab();

            // Default the property values (if any)
            if ( base.OutputVariableDeclarationsNode.VariableDeclarationNodes.Count > 0 )
            {
                // Only these five type names get an instance created here; any other output, such
                // as a string or int, keeps its default value. A NullableDate output whose name
                // generates DueDate yields DueDate = new NullableDate();. The type match is exact
                // and case-sensitive.
                foreach ( VelroLor.Grammar.Process.Node.VariableDeclarationNode variableDeclarationNode in base.OutputVariableDeclarationsNode.VariableDeclarationNodes.Where( variableDeclarationNode => variableDeclarationNode.VariableType == "Currency" || variableDeclarationNode.VariableType == "NullableCurrency" || variableDeclarationNode.VariableType == "NullableDate" || variableDeclarationNode.VariableType == "NullableDecimal" || variableDeclarationNode.VariableType == "NullableInteger" ) )
                {
                    string sourceCode = string.Format( "{0} = new {1}();", variableDeclarationNode.VariableNameNode.GenerateSource( currentSourceCodeContext ), variableDeclarationNode.VariableType );
                    sourceCode = SyntaxReplacer.PerformKeywordReplacements( sourceCode );
                    returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + sourceCode );
                }
            }
            // DeletedEntities is created for every process, so the list is non-null once the
            // constructor has run.
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "DeletedEntities = new List<BaseEntity>();" );
            
            // Close off the default constructor
            currentSourceCodeContext.DecreaseTab();
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "}" );

            // Generate the ToString method
            returnValue.WriteLine();
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "///" );
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// ToString override" );
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "///" );
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "public override string ToString() {" );
            currentSourceCodeContext.IncreaseTab();

            // The generated ToString builds its text in a StringWriter. It opens with <Outputs>,
            // writes one entry per declared output and closes with </Outputs>.
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "var xmlStringWriter = new StringWriter();" );
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "xmlStringWriter.WriteLine( \"<Outputs>\" );" );
            foreach ( VelroLor.Grammar.Process.Node.VariableDeclarationNode variableDeclarationNode in this.OutputVariableDeclarationsNode.VariableDeclarationNodes )
            {
                // List outputs are wrapped in a null check and in a tag named after the variable,
                // with one line for each element inside.
                if ( variableDeclarationNode.IsList )
                {
                    returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "if ( {0} != null ) {{", variableDeclarationNode.VariableNameNode.FullyQualifiedName );
                    currentSourceCodeContext.IncreaseTab();
                    returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "xmlStringWriter.WriteLine( \"<{0}>\" );", variableDeclarationNode.VariableNameNode.FullyQualifiedName );
                    // For a list named Items this emits foreach ( var item in Items ) {, and item
                    // is the loop variable that the element lines below refer to.
                    returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "foreach ( var item in {0} ) {{", variableDeclarationNode.VariableNameNode.FullyQualifiedName );
                    currentSourceCodeContext.IncreaseTab();
                    // The switch tests the list's element type, and the element name written for
                    // each item also comes from ListType.
                    switch ( variableDeclarationNode.ListType )
                    {
                        case "string":
                        case "int":
                        case "Decimal":
                        case "Currency":
                        case "DateTime":
                        case "NullableCurrency":
                        case "NullableDate":
                        case "NullableDecimal":
                        case "NullableInteger":
                            // Here {{0}} becomes {0} after formatting, so for ListType int the
                            // generated line is xmlStringWriter.WriteLine( "<int>{0}</int>",
                            // item);.
                            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "xmlStringWriter.WriteLine( \"<{0}>{{0}}</{0}>\", item);", variableDeclarationNode.ListType );
                            break;
                        default:
                            // This is called without format arguments, so {0} is written literally
                            // and the generated line formats item with no surrounding tag.
                            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "xmlStringWriter.WriteLine( \"{0}\", item );" );
                            break;
                    }
                    // This and the next DecreaseTab each come before a closing brace and undo the
                    // two IncreaseTab calls of this branch, so the next output starts at the same
                    // depth.
                    currentSourceCodeContext.DecreaseTab();
                    returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "}" );
                    returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "xmlStringWriter.WriteLine( \"</{0}>\" );", variableDeclarationNode.VariableNameNode.FullyQualifiedName );
                    currentSourceCodeContext.DecreaseTab();
                    returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "}" );
                }
                else
                {
                    // Scalar outputs of these types are tagged with the variable's generated name;
                    // other types are written as the value's formatted text with no tag.
                    switch ( variableDeclarationNode.VariableType )
                    {
                        case "string":
                        case "int":
                        case "Decimal":
                        case "Currency":
                        case "DateTime":
                        case "NullableCurrency":
                        case "NullableDate":
                        case "NullableDecimal":
                        case "NullableInteger":
                            // The single format argument fills all three {0} slots, so an output
                            // whose name generates Total becomes xmlStringWriter.WriteLine(
                            // "<Total>{0}</Total>", Total );.
                            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "xmlStringWriter.WriteLine( \"<{0}>{{0}}</{0}>\", {0} );", variableDeclarationNode.VariableNameNode.GenerateSource( currentSourceCodeContext ) );
                            break;
                        default:
                            // Only {{0}} is escaped here, giving xmlStringWriter.WriteLine( "{0}",
                            // Total ); for a name generated as Total.
                            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "xmlStringWriter.WriteLine( \"{{0}}\", {0} );", variableDeclarationNode.VariableNameNode.GenerateSource( currentSourceCodeContext ) );
                            break;
                    }
                }
            }
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "xmlStringWriter.WriteLine( \"</Outputs>\" );" );
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "return xmlStringWriter.ToString();" );
            
            currentSourceCodeContext.DecreaseTab();
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "}" );

            // Close off the class
            currentSourceCodeContext.DecreaseTab();
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "}" );
            return returnValue.ToString();
        }
    }
}
