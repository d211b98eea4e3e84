/*
 * Generates one C# source file for an external process definition and writes it to disk.
 * OutputClass builds the target path, then GenerateSource assembles the whole text in a
 * StringWriter by calling the Write helpers in a fixed order, and only then hands path and text to
 * FileWriter. The helpers share one copied SourceCodeContext. Each helper raises its indentation
 * level before a nested block and lowers it again afterwards, so each one returns the level it was
 * given. The emitted class has typed Inputs and Outputs properties, a constructor, an
 * ExecuteForwardProcessing override that calls the named process, and nested input and output
 * classes.
 */
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.ExternalProcess.Node;
using System;
using System.IO;
using System.Linq;

namespace VelroLor.Grammar.ExternalProcess.CSharp.Writer {
    /// <summary>
    /// Holds no state of its own. Every helper gets the context, the writer and the relevant node
    /// as parameters, so the writer and the context copy act as the shared state within one
    /// GenerateSource run.
    /// </summary>
    public class ExternalProcessWriter {
        /// <summary>
        /// The path and the source are both derived from the same definition node. FileWriter.Write
        /// runs only after GenerateSource has returned the complete text, so an exception during
        /// generation means this call writes nothing.
        /// </summary>
        public static void OutputClass( SourceCodeContext sourceCodeContext, ExternalProcessDefinitionNode externalProcessDefinitionNode ) {
            var outputFilePath = PopulateOutputFilePath( sourceCodeContext, externalProcessDefinitionNode.ExternalProcessDeclarationNode );
            var source = GenerateSource( sourceCodeContext, externalProcessDefinitionNode );
            FileWriter.Write( outputFilePath, source );
        }
        private static string PopulateOutputFilePath( SourceCodeContext sourceCodeContext, ExternalProcessDeclarationNode externalProcessDeclarationNode ) {
            // Builds the path from hard-coded backslash separators. For example, OutputPath
            // "C:\Out", library "Lib", owner "Own" and name "Sort" give
            // "C:\Out\Library\Lib\ExternalProcessReference\Own\Process\Sort.cs".
            var outputFilePath = string.Format( "{0}\\Library", sourceCodeContext.OutputPath );
            // The library folder depends on the build's IsImplementation flag, which is passed
            // into GetLibraryName, so the same declaration can land in different folders depending
            // on the build.
            var libraryName = externalProcessDeclarationNode.ExternalProcessQualifiedName.GetLibraryName( sourceCodeContext.Build.IsImplementation );
            outputFilePath = string.Format( "{0}\\{1}", outputFilePath, libraryName );
            outputFilePath = string.Format( "{0}\\{1}", outputFilePath, "ExternalProcessReference" );
            outputFilePath = string.Format( "{0}\\{1}", outputFilePath, externalProcessDeclarationNode.ExternalProcessQualifiedName.OwnerName );
            outputFilePath = string.Format( "{0}\\{1}", outputFilePath, "Process" );
            outputFilePath = string.Format( "{0}\\{1}.cs", outputFilePath, externalProcessDeclarationNode.ExternalProcessQualifiedName.Name );
            return outputFilePath;
        }
        private static string GenerateSource( SourceCodeContext sourceCodeContext, ExternalProcessDefinitionNode externalProcessDefinitionNode ) {
            // Setup context
            var stringWriter = new StringWriter();
            // All IncreaseTab and DecreaseTab calls below act on this copy rather than on the
            // caller's sourceCodeContext, and every helper receives the copy.
            var sourceCodeContextCopy = sourceCodeContext.CreateCopy();
            // Write Using Section
            WriteUsingSection( sourceCodeContextCopy, stringWriter );
            // Write Namespace
            WriteNamespace( sourceCodeContextCopy, stringWriter, externalProcessDefinitionNode.ExternalProcessDeclarationNode );
            // The namespace line is written at the starting level. One extra level applies to the
            // nested uses statements and to the class header.
            sourceCodeContextCopy.IncreaseTab();
            // Write Using Statement
            WriteInternalUsingStatement( sourceCodeContextCopy, stringWriter, externalProcessDefinitionNode.ExternalProcessDeclarationNode.ExternalProcessDeclarationBodyNode );
            // Write Class Definition
            stringWriter.WriteLine();
            WriteClassDefinition( sourceCodeContextCopy, stringWriter, externalProcessDefinitionNode.ExternalProcessDeclarationNode );
            // Raises the level again so that properties, constructor, method and nested classes
            // sit one level inside the generated class.
            sourceCodeContextCopy.IncreaseTab();
            // Write Class Properties
            WriteClassProperties( sourceCodeContextCopy, stringWriter, externalProcessDefinitionNode.ExternalProcessDeclarationNode );
            // Write Default Constructor
            WriteDefaultConstructor( sourceCodeContextCopy, stringWriter, externalProcessDefinitionNode.ExternalProcessDeclarationNode );
            // Write ExecuteForwardProcessing Method
            WriteExecuteForwardProcessingMethod( sourceCodeContextCopy, stringWriter, externalProcessDefinitionNode );
            // Write Inputs Class
            WriteInputsClass( sourceCodeContextCopy, stringWriter, externalProcessDefinitionNode );
            // Write Outputs Class
            WriteOutputsClass( sourceCodeContextCopy, stringWriter, externalProcessDefinitionNode );
            // Closing mirrors opening: lower the level, then close the class brace. Lower it once
            // more, then close the namespace brace. Swapping a DecreaseTab with its
            // WriteCloseBracket would misalign the braces.
            sourceCodeContextCopy.DecreaseTab();
            // Write Close Bracket
            WriteCloseBracket( sourceCodeContextCopy, stringWriter );
            sourceCodeContextCopy.DecreaseTab();
            WriteCloseBracket( sourceCodeContextCopy, stringWriter );
            // Return
            return stringWriter.ToString();
        }
        /// <summary>
        /// Pads every line with the copy's current indentation amount, which has not been raised
        /// yet at this point. These using directives appear before the namespace.
        /// </summary>
        private static void WriteUsingSection( SourceCodeContext sourceCodeContext, StringWriter stringWriter ) {
            // "".PadLeft(n) produces n spaces, which is how every emitted line gets its
            // indentation.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Process;" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Utility;" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Common.Model;" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System;" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.IO;" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Linq;" );
            // This call uses the format overload, so {0} is replaced by the project name.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}.ExternalProcessReference;", sourceCodeContext.Project.ProjectName );
            stringWriter.WriteLine();
        }
        private static void WriteNamespace( SourceCodeContext sourceCodeContextCopy, StringWriter stringWriter, ExternalProcessDeclarationNode externalProcessDeclarationNode ) {
            // Because a format argument is supplied, the opening brace has to be doubled ("{{") to
            // come out as a single "{".
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "namespace {0} {{", externalProcessDeclarationNode.ExternalProcessQualifiedName.ExternalProcessReferenceSpecificNamespace );
        }
        private static void WriteInternalUsingStatement( SourceCodeContext sourceCodeContextCopy, StringWriter stringWriter, ExternalProcessDeclarationBodyNode externalProcessBodyNode ) {
            // Each uses statement node renders itself from the context copy. No padding is added
            // here, and each result is written as its own line.
            foreach ( var usesStatement in externalProcessBodyNode.UsesStatementsNode.UsesStatementNodes ) {
                stringWriter.WriteLine( "{0}", usesStatement.GenerateSource( sourceCodeContextCopy ) );
            }
        }
        private static void WriteClassDefinition( SourceCodeContext sourceCodeContextCopy, StringWriter stringWriter, ExternalProcessDeclarationNode externalProcessDeclarationNode ) {
            // Example: name "Sort" in project "Demo" yields "public class SortProcess :
            // DemoExternalProcess {". The class suffix "Process" must match the constructor name
            // written in WriteDefaultConstructor.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public class {0}Process : {1}ExternalProcess {{", externalProcessDeclarationNode.ExternalProcessQualifiedName.Name, sourceCodeContextCopy.Project.ProjectName );
            stringWriter.WriteLine();
        }
        private static void WriteClassProperties( SourceCodeContext sourceCodeContextCopy, StringWriter stringWriter, ExternalProcessDeclarationNode externalProcessDeclarationNode ) {
            // Write Inputs Property
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// External process inputs" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
            // The emitted "new" property hides the base Inputs. Its getter casts base.Inputs to
            // the generated inputs class, and its setter stores into the base, so both views share
            // one value.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public new {0}ProcessInputs Inputs {{", externalProcessDeclarationNode.ExternalProcessQualifiedName.Name );
            sourceCodeContextCopy.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "get {{ return ( {0}ProcessInputs ) base.Inputs; }}", externalProcessDeclarationNode.ExternalProcessQualifiedName.Name );
            // This is the single-argument WriteLine, which does no formatting, so the braces stay
            // single here. Lines that pass a format argument must double them instead.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "set { base.Inputs = value; }" );
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
            // Write Outputs Property
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// External process outputs" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
            // Mirrors the Inputs property for outputs. The cast type name matches the class
            // emitted by WriteOutputsClass.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public new {0}ProcessOutputs Outputs {{", externalProcessDeclarationNode.ExternalProcessQualifiedName.Name );
            sourceCodeContextCopy.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "get {{ return ( {0}ProcessOutputs ) base.Outputs; }}", externalProcessDeclarationNode.ExternalProcessQualifiedName.Name );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "set { base.Outputs = value; }" );
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
        }
        /// <summary>
        /// The emitted constructor assigns Inputs and Outputs through the hiding properties, which
        /// store them in the base. That way the casts in the property getters find instances of the
        /// generated types.
        /// </summary>
        private static void WriteDefaultConstructor( SourceCodeContext sourceCodeContextCopy, StringWriter stringWriter, ExternalProcessDeclarationNode externalProcessDeclarationNode) {
			// Write Default Constructor
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// Default parameter-less constructor" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public {0}Process() {{", externalProcessDeclarationNode.ExternalProcessQualifiedName.Name);
            sourceCodeContextCopy.IncreaseTab();
            // The escaped quotes produce a string literal in the output. For name "Sort" this
            // gives Name = "SortProcess";.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "Name = \"{0}Process\";", externalProcessDeclarationNode.ExternalProcessQualifiedName.Name);
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "Inputs = new {0}ProcessInputs();", externalProcessDeclarationNode.ExternalProcessQualifiedName.Name);
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "Outputs = new {0}ProcessOutputs();", externalProcessDeclarationNode.ExternalProcessQualifiedName.Name);
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
        }
        /// <summary>
        /// Emits one local variable per complex-typed input, holding its converted form. Each
        /// variable is named after MapsToVariableName so that WriteMethodCall can pass it by that
        /// name.
        /// </summary>
        private static void WriteInputConversionSupport( SourceCodeContext sourceCodeContextCopy, StringWriter stringWriter, ExternalProcessInputsDeclarationNode externalProcessInputsDeclarationNode) {
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "// Convert inputs to external class");
            // Simple-typed inputs are skipped here. They are passed straight from Inputs in the
            // method call.
            foreach ( var variableDeclaration in externalProcessInputsDeclarationNode.VariableDeclarationsNode.VariableDeclarationNodes.Where(variableDeclaration => variableDeclaration.VariableTypeNode.IsComplexType())) {
                if (variableDeclaration.VariableTypeNode.IsList ) {
                    // Example: a list input "Items" mapped to "items" yields "var items =
                    // Inputs.Items.Select( listItem => listItem.Convert() ).ToList();".
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var {0} = Inputs.{1}.Select( listItem => listItem.Convert() ).ToList();", variableDeclaration.MapsToVariableName, variableDeclaration.VariableName);
                }
                else {
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var {0} = Inputs.{1}.Convert();", variableDeclaration.MapsToVariableName, variableDeclaration.VariableName);
                }
            }
            // The blank line separates the conversion block from the call that follows.
            stringWriter.WriteLine();
        }
        /// <summary>
        /// Writes only the call expression, with no indentation of its own. It continues the
        /// partial line the caller may already have started, such as an assignment prefix.
        /// </summary>
        private static void WriteMethodCall( StringWriter stringWriter, 
            ExternalProcessDefinitionNode externalProcessDefinitionNode ) {
            stringWriter.Write("{0}( ", externalProcessDefinitionNode.ExternalProcessDeclarationNode.ExternalProcessDeclarationBodyNode.ProcessName );
            // Arguments follow the declaration order of the inputs. Each complex input uses its
            // converted local variable and each simple input reads Inputs.<name> directly.
            // Example: inputs "Count" (simple) and "Items" (complex, mapped to "items") on process
            // "Run" yield "Run( Inputs.Count, items );". With no inputs the result is "Run(  );".
            var parameters = externalProcessDefinitionNode.ExternalProcessInputsDeclarationNode.VariableDeclarationsNode.VariableDeclarationNodes;
            foreach ( var parameter in parameters ) {
                if ( parameter.VariableTypeNode.IsComplexType()) {
                    stringWriter.Write( "{0}", parameter.MapsToVariableName );
                }
                else {
                    stringWriter.Write( "Inputs.{0}", parameter.VariableName);
                }
                // A separator is written after every parameter except the one equal to
                // parameters.Last().
                if ( parameter != parameters.Last() ) {
                    stringWriter.Write( ", " );
                }
            }
            // WriteLine ends the statement line, including any prefix written by the caller.
            stringWriter.WriteLine( " );" );
        }
        /// <summary>
        /// Emits the inputs class that the Inputs property casts to. It has one auto-property per
        /// input declaration, written inside the generated process class.
        /// </summary>
        private static void WriteInputsClass( SourceCodeContext sourceCodeContextCopy, StringWriter stringWriter, ExternalProcessDefinitionNode externalProcessDefinitionNode ) {
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// External process inputs" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public class {0}ProcessInputs : ExternalProcessInputs {{", externalProcessDefinitionNode.ExternalProcessDeclarationNode.ExternalProcessQualifiedName.Name );
            sourceCodeContextCopy.IncreaseTab();
            foreach ( var variableDeclaration in externalProcessDefinitionNode.ExternalProcessInputsDeclarationNode.VariableDeclarationsNode.VariableDeclarationNodes ) {
                // List inputs wrap the converted type in List<>, matching the Select/ToList
                // conversion emitted for complex list inputs.
                if (variableDeclaration.VariableTypeNode.IsList) {
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public List<{0}> {1} {{ get; set; }}", variableDeclaration.VariableTypeNode.ConvertVariableType(), variableDeclaration.VariableName );
                }
                else {
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public {0} {1} {{ get; set; }}", variableDeclaration.VariableTypeNode.ConvertVariableType(), variableDeclaration.VariableName );
                }
            }
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
        }
        /// <summary>
        /// Emits the outputs class with one auto-property per output declaration, followed by a
        /// ToString override. It raises the level for its own body and lowers it again before the
        /// closing brace.
        /// </summary>
        private static void WriteOutputsClass( SourceCodeContext sourceCodeContextCopy, StringWriter stringWriter, ExternalProcessDefinitionNode externalProcessDefinitionNode ) {
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// External process outputs" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public class {0}ProcessOutputs : ExternalProcessOutputs {{", externalProcessDefinitionNode.ExternalProcessDeclarationNode.ExternalProcessQualifiedName.Name );
            sourceCodeContextCopy.IncreaseTab();
            foreach ( var variableDeclaration in externalProcessDefinitionNode.ExternalProcessOutputsDeclarationNode.VariableDeclarationsNode.VariableDeclarationNodes ) {
                if ( variableDeclaration.VariableTypeNode.IsList ) {
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public List<{0}> {1} {{ get; set; }}", variableDeclaration.VariableTypeNode.ConvertVariableType(), variableDeclaration.VariableName );
                }
                else {
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public {0} {1} {{ get; set; }}", variableDeclaration.VariableTypeNode.ConvertVariableType(), variableDeclaration.VariableName );
                }
            }
            // A blank line separates the properties from the ToString override.
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// ToString override" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
            // The ToString override is emitted as fixed text. Every string here uses the
            // single-argument WriteLine, so its braces are written as single characters.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public override string ToString() {" );
            sourceCodeContextCopy.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var xmlStringWriter = new StringWriter();" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "xmlStringWriter.WriteLine( \"<Outputs>\" );" );
            // No format argument is given, so "{0}" and Result are copied into the generated code
            // verbatim. The formatting happens there, not here.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "xmlStringWriter.WriteLine( \"{0}\", Result );" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "xmlStringWriter.WriteLine( \"</Outputs>\" );" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "return xmlStringWriter.ToString();" );
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
            // This second DecreaseTab pairs with the IncreaseTab made after the class header,
            // returning to the level where the outputs class brace closes.
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
        }
        /// <summary>
        /// Writes a closing brace at the current level. Callers must lower the level before calling
        /// it.
        /// </summary>
        private static void WriteCloseBracket( SourceCodeContext sourceCodeContextCopy, StringWriter stringWriter ) {
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
        }
        /// <summary>
        /// Emits the ExecuteForwardProcessing override. The order inside the try block is: convert
        /// complex inputs, call the process, optionally convert the result into Outputs, then
        /// "return this;".
        /// </summary>
        private static void WriteExecuteForwardProcessingMethod( SourceCodeContext sourceCodeContextCopy, StringWriter stringWriter, ExternalProcessDefinitionNode externalProcessDefinitionNode ) {
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// Entry point for External Processing" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
            // The method body is two levels deep: one level for the method and one for the try
            // block.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "protected override VelroLorProcess ExecuteForwardProcessing() {" );
            sourceCodeContextCopy.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "try {" );
            sourceCodeContextCopy.IncreaseTab();
            // The conversion block, including its comment line, is only emitted when at least one
            // input is complex.
            if (externalProcessDefinitionNode.ExternalProcessInputsDeclarationNode.VariableDeclarationsNode.VariableDeclarationNodes.Any(variableDeclaration => variableDeclaration.VariableTypeNode.IsComplexType())) {
                WriteInputConversionSupport( sourceCodeContextCopy, stringWriter, externalProcessDefinitionNode.ExternalProcessInputsDeclarationNode );
            }
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "// Call external process" );
            // Only the first output declaration receives the call's return value. When there are
            // no outputs, the call is written as a bare statement.
            var firstOutputParameter = externalProcessDefinitionNode.ExternalProcessOutputsDeclarationNode.VariableDeclarationsNode.VariableDeclarationNodes.FirstOrDefault();
            if ( firstOutputParameter != null ) {
                // For a complex output the raw result is first kept in a local "output" so that it
                // can be converted below. For a simple output it is assigned straight to
                // Outputs.<name>.
                if (firstOutputParameter.VariableTypeNode.IsComplexType() ) {
                    stringWriter.Write( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var output = " );
                }
                else {
                   stringWriter.Write( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "Outputs.{0} = ", firstOutputParameter.VariableName );
                }
            }
            // The call completes the line begun by the prefix written above.
            WriteMethodCall( stringWriter, externalProcessDefinitionNode );
            // This repeats the null check from above, because the conversion only applies when a
            // first output exists and is complex.
            if ( firstOutputParameter != null && firstOutputParameter.VariableTypeNode.IsComplexType() ) {
                stringWriter.WriteLine();
                stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "// Convert outputs to data transfer type" );
                if (firstOutputParameter.VariableTypeNode.IsList) {
                    // Example: a list output "Rows" of type "RowDto" yields "Outputs.Rows =
                    // output.Select( item => new RowDto( item ) ).ToList();". Here VariableType is
                    // used directly, not ConvertVariableType.
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "Outputs.{0} = output.Select( item => new {1}( item ) ).ToList();", firstOutputParameter.VariableName, firstOutputParameter.VariableTypeNode.VariableType );
                }
                else {
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "Outputs.{0} = new {1}( output );", firstOutputParameter.VariableName, firstOutputParameter.VariableTypeNode.VariableType);
                }
            }
            stringWriter.WriteLine();
            // The emitted method returns the process instance itself.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "return this;" );
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
            // The emitted catch wraps any exception in an ApplicationException that names the
            // process class. The original exception becomes the inner exception.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "catch( Exception exception ) {" );
            sourceCodeContextCopy.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "throw new ApplicationException( \"Error executing {0}Process.\", exception );", externalProcessDefinitionNode.ExternalProcessDeclarationNode.ExternalProcessQualifiedName.Name );
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
            // Lowers the level back from the method body to member level before writing the
            // method's closing brace.
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
        }
    }
}
