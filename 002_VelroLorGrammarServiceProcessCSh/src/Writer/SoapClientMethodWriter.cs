/*
 * Generates the C# source of a SOAP client for one service process declaration and writes it to a
 * file under the output path. OutputClass builds the path, then WriteClassDefinition writes
 * everything into one StringWriter in a fixed order, inside a namespace taken from the
 * declaration: using directives, the declaration's own uses, a service interface, a partial client
 * class, a data-contract inputs class and a data-contract outputs class. Outputs named Validations
 * are dropped once, and the filtered list feeds every later step. In every generated signature the
 * first output is the return value and any further outputs become out parameters, so the helpers
 * that build signatures, arguments and locals all skip the first output. Indentation comes from a
 * SourceCodeContext, and each writer that calls IncreaseTab balances it with DecreaseTab.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.ServiceProcess.Node;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Writer
{
    /// <summary>
    /// A class to write the SoapClient source code for generated process classes that access Soap services.
    /// </summary>
    public class SoapClientMethodWriter
    {
        /// <summary>
        /// Outputs a class schema
        /// </summary>
        /// <param name="sourceCodeContext">A source code context</param>
        /// <param name="soapServiceProcessDeclarationNode">The soap service parse tree node</param>
        /// <param name="serviceProcessInputsNode">The soap service inputs parse tree node</param>
        /// <param name="serviceProcessOutputsNode">The soap service outputs parse tree node</param>        
        public static void OutputClass(
            SourceCodeContext sourceCodeContext,
            SoapServiceProcessDeclarationNode soapServiceProcessDeclarationNode,
            ServiceProcessInputsNode serviceProcessInputsNode,
            ServiceProcessOutputsNode serviceProcessOutputsNode )
        {
            // The target path is resolved before any source is produced, and it depends only on
            // the context and the declaration's qualified name.
            string outputFilePath = PopulateOutputFilePath( sourceCodeContext, soapServiceProcessDeclarationNode );
            // The whole file is generated as one string in memory, so FileWriter.Write receives
            // the complete text in a single call.
            string source = WriteClassDefinition(
                sourceCodeContext,
                soapServiceProcessDeclarationNode,
                serviceProcessInputsNode,
                serviceProcessOutputsNode );
            // The write happens only after WriteClassDefinition returns, so nothing is written if
            // generation throws.
            FileWriter.Write( outputFilePath, source );
        }

        /// <summary>
        /// Writes the Soap Client Interface Code
        /// </summary>
        /// <param name="sourceCodeContext">The source code context</param>
        /// <param name="soapServiceProcessDeclarationNode">The soap service parse tree node</param>
        /// <param name="serviceProcessInputsNode">The service inputs parse tree node</param>
        /// <param name="serviceProcessOutputsNode">The service outputs parse tree node</param>
        /// <returns>The fully generated source code as a string</returns>
        public static string WriteClassDefinition(
            SourceCodeContext sourceCodeContext,
            SoapServiceProcessDeclarationNode soapServiceProcessDeclarationNode,
            ServiceProcessInputsNode serviceProcessInputsNode,
            ServiceProcessOutputsNode serviceProcessOutputsNode )
        {
            // Every section is appended to this one writer. The helpers write into it and return
            // nothing, so the order of calls below is the order of the generated file.
            StringWriter stringWriter = new StringWriter();
            // Indentation steps in this method and its helpers act on the value returned by
            // CreateCopy, not on the context the caller passed in.
            SourceCodeContext sourceCodeContextCopy = sourceCodeContext.CreateCopy();

            // The using directives are written before the namespace opens, so they sit at file
            // level in the generated source.
            WriteUsingStatements( stringWriter, sourceCodeContextCopy );
            // Opens the namespace; the doubled brace in the format string emits one literal brace.
            // The matching closing brace is written at the end of this method, after the tab is
            // decreased again.
            stringWriter.WriteLine(
                new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) +
                "namespace {0} {{", soapServiceProcessDeclarationNode.QualifiedNameNode.SoapServiceReferenceSpecificNamespace );
            // Everything from here to the closing brace is indented one level deeper than the
            // namespace line.
            sourceCodeContextCopy.IncreaseTab();
            // The declaration's own uses statements are emitted inside the namespace, after the
            // fixed usings.
            WriteInternalUsingSection( sourceCodeContextCopy, stringWriter, soapServiceProcessDeclarationNode );
            
            // Drops every output whose name is exactly Validations (an ordinal, case-sensitive
            // comparison). This filtered list, not the raw outputs node, goes to every later
            // writer, so the return type, out parameters and outputs class never include it. For
            // outputs Result, Validations, Count the list becomes Result, Count.
            List<VariableDeclarationNode> outputVariableDeclarationNodes =
                serviceProcessOutputsNode.VariableDeclarationsNode.VariableDeclarationNodes
                    .Where( variableDeclarationNode => variableDeclarationNode.VariableName != "Validations" )
                    .ToList();
            // The interface carries the operation attributes and the flat service signature, which
            // the channel method later forwards to through base.Channel.
            WriteServiceInterface(
                sourceCodeContextCopy,
                stringWriter,
                soapServiceProcessDeclarationNode,
                serviceProcessInputsNode,
                outputVariableDeclarationNodes );
            // The client class holds both the process-facing wrapper method and the channel method
            // it calls.
            WriteServiceClient(
                sourceCodeContextCopy,
                stringWriter,
                soapServiceProcessDeclarationNode,
                serviceProcessInputsNode,
                outputVariableDeclarationNodes );
            // The inputs class wraps the process inputs and exposes them under their mapped names;
            // the wrapper method constructs it.
            WriteServiceInputs(
                sourceCodeContextCopy,
                stringWriter,
                soapServiceProcessDeclarationNode,
                serviceProcessInputsNode );
            // The outputs class collects the channel results and converts them back to the process
            // Outputs type.
            WriteServiceOutputs(
                sourceCodeContextCopy,
                stringWriter,
                soapServiceProcessDeclarationNode,
                outputVariableDeclarationNodes );

            // Balances the IncreaseTab above, so the closing brace lines up with the namespace
            // line.
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "}" );
            return stringWriter.ToString();
        }

        /// <summary>
        /// Populates the output file path for the soap client
        /// </summary>
        /// <param name="sourceCodeContext">The source code context</param>
        /// <param name="soapServiceProcessDeclarationNode">The soap service parse tree node</param>
        /// <returns>The output file path for the soap client</returns>
        private static string PopulateOutputFilePath( SourceCodeContext sourceCodeContext, SoapServiceProcessDeclarationNode soapServiceProcessDeclarationNode )
        {
            // Builds the path piece by piece with backslash separators. For OutputPath Out,
            // library Lib, owner Own and name Svc the result is
            // Out\Library\Lib\SoapServiceReference\Own\Client\SvcClient.cs.
            string outputFilePath = string.Format( @"{0}\Library", sourceCodeContext.OutputPath );

            // The library name depends on the build's IsImplementation flag, which is passed to
            // GetLibraryName unchanged.
            string libraryName = soapServiceProcessDeclarationNode.QualifiedNameNode.GetLibraryName( sourceCodeContext.Build.IsImplementation );

            outputFilePath = string.Format( @"{0}\{1}", outputFilePath, libraryName );
            outputFilePath = string.Format( @"{0}\SoapServiceReference", outputFilePath );
            outputFilePath = string.Format( @"{0}\{1}", outputFilePath, soapServiceProcessDeclarationNode.QualifiedNameNode.OwnerName );
            // The file name is the qualified name's Name with a Client suffix, placed in a Client
            // folder under the owner folder.
            outputFilePath = string.Format( @"{0}\Client\{1}Client.cs", outputFilePath, soapServiceProcessDeclarationNode.QualifiedNameNode.Name );

            return outputFilePath;
        }

        /// <summary>
        /// Writes a list of using statements for a soap client
        /// </summary>
        /// <param name="stringWriter">The string writer</param>
        /// <param name="sourceCodeContextCopy">A copy of the source code context</param>
        private static void WriteUsingStatements(
            StringWriter stringWriter,
            SourceCodeContext sourceCodeContextCopy )
        {
            // Each directive is prefixed with as many spaces as the current indentation amount, so
            // the context passed in sets their column.
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "using System;" );
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "using System.Collections.Generic;" );
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "using System.ServiceModel;" );
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "using System.Linq;" );
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "using System.Runtime.Serialization;" );
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "using VelroLor.Core.Common.Model;" );
            // The project name is substituted into the Model and Process namespace directives
            // through the composite-format overload of WriteLine.
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "using {0}.Model;",
                sourceCodeContextCopy.Project.ProjectName );
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "using {0}.Process;",
                sourceCodeContextCopy.Project.ProjectName );
            // A blank line separates the usings from the namespace declaration.
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Writes the internal using section of the class
        /// </summary>
        /// <param name="sourceCodeContext">The source code context</param>
        /// <param name="stringWriter">The string writer</param>
        /// <param name="soapServiceProcessDeclarationNode">The Soap service process declartion node</param>
        private static void WriteInternalUsingSection(
            SourceCodeContext sourceCodeContext,
            StringWriter stringWriter,
            SoapServiceProcessDeclarationNode soapServiceProcessDeclarationNode )
        {
            // GenerateSource text is written with Write as returned, and the following blank line
            // separates it from the interface.
            stringWriter.Write( soapServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.GenerateSource( sourceCodeContext ) );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Writes the service interface
        /// </summary>
        /// <param name="sourceCodeContext">A source code context</param>
        /// <param name="stringWriter">A string writer</param>
        /// <param name="soapServiceProcessDeclarationNode">The soap service process declaration parse tree node</param>
        /// <param name="serviceProcessInputsNode">The service process inputs parse tree node</param>
        /// <param name="outputVariableDeclarationNodes">A list of service outputs variable declaration nodes</param>
        private static void WriteServiceInterface(
            SourceCodeContext sourceCodeContext,
            StringWriter stringWriter,
            SoapServiceProcessDeclarationNode soapServiceProcessDeclarationNode,
            ServiceProcessInputsNode serviceProcessInputsNode,
            List<VariableDeclarationNode> outputVariableDeclarationNodes )
        {
            // The indentation steps below act on the value returned by CreateCopy rather than on
            // the context passed in.
            SourceCodeContext sourceCodeContextCopy = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "/// <summary>" );
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "///  " );
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "/// {0} Service Interface", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceAddressName );
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "///  " );
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "/// </summary>" );
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "public partial interface I{0} {{",
                soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceAddressName );
            sourceCodeContextCopy.IncreaseTab();

            // Action and ReplyAction are placed verbatim into the OperationContract attribute, and
            // the escaped quotes produce quoted string literals in the output.
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "[OperationContract( Action = \"{0}\", ReplyAction = \"{1}\" )]",
                soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceAction, soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceReplyAction );
            // Style and Use are appended after the enum type names, so the generated code compiles
            // only if they are member names of OperationFormatStyle and OperationFormatUse.
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "[XmlSerializerFormat( Style = OperationFormatStyle.{0}, Use = OperationFormatUse.{1} )]",
                soapServiceProcessDeclarationNode.ServiceProcessBodyNode.Style, soapServiceProcessDeclarationNode.ServiceProcessBodyNode.Use );

            // The return type is the first filtered output's service type, wrapped in List<> when
            // it is a list, or void when no outputs remain.
            string returnValue = PopulateReturnValue( outputVariableDeclarationNodes, soapServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes );
            // The parameters are the inputs in order, followed by every output after the first as
            // an out parameter. This matches what the channel method forwards and what the wrapper
            // passes.
            string parameterDeclarations = PopulateParameterDeclarations(
                serviceProcessInputsNode,
                outputVariableDeclarationNodes,
                soapServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes );
            // Emits the method as an interface member ending in a semicolon. With return type int,
            // method Lookup, input string Code and a second output bool Found, this gives int
            // Lookup( string Code, out bool Found );
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "{0} {1}( {2} );",
                returnValue, soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod, parameterDeclarations );

            // Restores the indentation before the closing brace, so it lines up with the interface
            // declaration.
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "}" );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Writes the service client class
        /// </summary>
        /// <param name="sourceCodeContext">A source code context</param>
        /// <param name="stringWriter">A string writer</param>
        /// <param name="soapServiceProcessDeclarationNode">The soap service process declaration parse tree node</param>
        /// <param name="serviceProcessInputsNode">The service process inputs parse tree node</param>
        /// <param name="outputVariableDeclarationNodes">A list of service outputs variable declaration nodes</param>
        private static void WriteServiceClient(
            SourceCodeContext sourceCodeContext,
            StringWriter stringWriter,
            SoapServiceProcessDeclarationNode soapServiceProcessDeclarationNode,
            ServiceProcessInputsNode serviceProcessInputsNode,
            List<VariableDeclarationNode> outputVariableDeclarationNodes )
        {
            SourceCodeContext sourceCodeContextCopy = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "/// <summary>" );
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "///  " );
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "/// {0} Service Client", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceAddressName );
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "///  " );
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "/// </summary>" );
            // The client class is named after the service address name plus Client and is partial.
            // base.Channel in the channel method resolves only if another declaration of this
            // partial class supplies a base type with a Channel member.
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "public partial class {0}Client {{",
                soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceAddressName );
            sourceCodeContextCopy.IncreaseTab();

            // Write the service method
            WriteServiceMethod( stringWriter, sourceCodeContextCopy, soapServiceProcessDeclarationNode, serviceProcessInputsNode, outputVariableDeclarationNodes );

            // Write the channel method
            WriteChannelMethod( stringWriter, sourceCodeContextCopy, soapServiceProcessDeclarationNode, serviceProcessInputsNode, outputVariableDeclarationNodes );

            // Balances the IncreaseTab above before closing the class body.
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "}" );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Writes a service wrapper method for translating process types to interface types
        /// </summary>
        /// <param name="stringWriter">A string writer</param>
        /// <param name="sourceCodeContextCopy">A copy of the source code context</param>
        /// <param name="soapServiceProcessDeclarationNode">The soap service process declaration parse tree node</param>
        /// <param name="serviceProcessInputsNode">The service process inputs parse tree node</param>
        /// <param name="outputVariableDeclarationNodes">A list of service outputs variable declaration nodes</param>
        private static void WriteServiceMethod(
            StringWriter stringWriter,
            SourceCodeContext sourceCodeContextCopy,
            SoapServiceProcessDeclarationNode soapServiceProcessDeclarationNode,
            ServiceProcessInputsNode serviceProcessInputsNode,
            List<VariableDeclarationNode> outputVariableDeclarationNodes )
        {
            // The wrapper takes the process-specific Inputs type and returns the process-specific
            // Outputs type, so callers never see the flat service signature.
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "public {0}Outputs {1}( {0}Inputs inputs ) {{",
                soapServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName, soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
            sourceCodeContextCopy.IncreaseTab();

            // Converts the process inputs into the data-contract inputs class, whose converting
            // constructor calls Initialize to map each field.
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "var serviceInputs = new {0}ServiceInputs( inputs );",
                soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );

            // The argument list reads each input from serviceInputs by its mapped name, then
            // passes each output after the first as an out argument to a local declared just
            // before the call.
            string parameterDeclarations = PopulateServiceInputParameters( serviceProcessInputsNode, outputVariableDeclarationNodes );
            // With at least one output, the call's result is stored in a local named after the
            // first output's mapped name. With none, the call is a bare statement, which matches
            // the void return type chosen by PopulateReturnValue.
            if ( outputVariableDeclarationNodes.Any() )
            {
                VariableDeclarationNode firstOutputVariableDeclaration = outputVariableDeclarationNodes.First();
                // Declares a local for every output after the first, so the out arguments in the
                // call name existing variables. The first output needs none because the var
                // assignment declares it.
                WriteOutVariableDeclarations( sourceCodeContextCopy, stringWriter, outputVariableDeclarationNodes,
                    soapServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes );
                // For method Fetch, input Code and outputs Total, Items, this writes a declaration
                // of Items followed by var Total = Fetch( serviceInputs.Code, out Items );
                stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "var {0} = {1}( {2} );",
                    firstOutputVariableDeclaration.MapToVariableName, soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod, parameterDeclarations );
            }
            else
            {
                stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "{0}( {1} );",
                    soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod, parameterDeclarations );
            }

            // The locals, each named by an output's mapped name, are gathered into the outputs
            // class with object initializer syntax, one property per local.
            if ( outputVariableDeclarationNodes.Any() )
            {
                stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "var serviceOutputs = new {0}ServiceOutputs {{",
                    soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
                sourceCodeContextCopy.IncreaseTab();

                foreach ( var outputVariableDeclarationNode in outputVariableDeclarationNodes )
                {
                    // Property and local share the mapped name, so each line reads like Total =
                    // Total. The last entry also keeps its trailing comma, which C# initializers
                    // accept.
                    stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "{0} = {0},",
                        outputVariableDeclarationNode.MapToVariableName );
                }

                sourceCodeContextCopy.DecreaseTab();
                stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "};" );
            }
            else
            {
                // Without outputs, an empty instance is still created so the Convert call below
                // always has an argument.
                stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "var serviceOutputs = new {0}ServiceOutputs();",
                    soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
            }

            stringWriter.WriteLine();
            // Convert is the static method emitted by WriteServiceOutputs; it translates the
            // service outputs back to the process Outputs type.
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "return {0}ServiceOutputs.Convert( serviceOutputs );",
                soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );

            // Balances the IncreaseTab after the method header; the one inside the initializer
            // branch was already balanced there.
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "}" );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Writes a channel method for calling the service interface client method
        /// </summary>
        /// <param name="stringWriter">A string writer</param>
        /// <param name="sourceCodeContextCopy">A copy of the source code context</param>
        /// <param name="soapServiceProcessDeclarationNode">The soap service process declaration parse tree node</param>
        /// <param name="serviceProcessInputsNode">The service process inputs parse tree node</param>
        /// <param name="outputVariableDeclarationNodes">A list of service outputs variable declaration nodes</param>
        private static void WriteChannelMethod(
            StringWriter stringWriter,
            SourceCodeContext sourceCodeContextCopy,
            SoapServiceProcessDeclarationNode soapServiceProcessDeclarationNode,
            ServiceProcessInputsNode serviceProcessInputsNode,
            List<VariableDeclarationNode> outputVariableDeclarationNodes )
        {
            // Uses the same return type and parameter list as the interface member, so the client
            // method's signature matches the operation it forwards to.
            string returnValue = PopulateReturnValue( outputVariableDeclarationNodes, soapServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes );
            string parameterDeclarations = PopulateParameterDeclarations( 
                serviceProcessInputsNode, 
                outputVariableDeclarationNodes,
                soapServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes );
            // The forwarding arguments repeat the parameter names without types, and each output
            // keeps its out keyword so it passes straight through to the channel call.
            string parameters = PopulateParameters( serviceProcessInputsNode, outputVariableDeclarationNodes );

            // This method shares the wrapper's name and differs in its parameters, so the two are
            // overloads, and the wrapper's call with serviceInputs fields binds here.
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "public {0} {1}( {2} ) {{",
                returnValue, soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod, parameterDeclarations );
            sourceCodeContextCopy.IncreaseTab();

            // A void method cannot return the channel's result, so in that case the forwarding
            // statement omits return. The check compares the generated type text with void.
            if ( returnValue == "void" )
            {
                stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "base.Channel.{0}( {1} );",
                    soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod, parameters );
            }
            else
            {
                stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "return base.Channel.{0}( {1} );",
                    soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod, parameters );
            }

            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "}" );
        }

        /// <summary>
        /// Returns a string representation of service parameter declarations
        /// </summary>
        /// <param name="serviceProcessInputsNode">The service inputs node</param>
        /// <param name="outputVariableDeclarationNodes">The output variable declaration nodes</param>
        /// <param name="usesStatementNodes">A list of uses statement nodes</param>
        /// <returns>A string representation of parameter declarations</returns>
        private static string PopulateParameterDeclarations( ServiceProcessInputsNode serviceProcessInputsNode, List<VariableDeclarationNode> outputVariableDeclarationNodes, List<UsesStatementNode> usesStatementNodes )
        {
            StringWriter stringWriter = new StringWriter();

            // One counter runs across both loops, so a comma goes before every item except the
            // first, whether that item is an input or an out parameter.
            int i = 0;
            foreach ( VariableDeclarationNode variableDeclarationNode in serviceProcessInputsNode.VariableDeclarationsNode.VariableDeclarationNodes )
            {
                if ( i++ > 0 )
                {
                    stringWriter.Write( ", " );
                }

                string variableType = GetServiceVariableType( variableDeclarationNode, usesStatementNodes );
                // A list input is wrapped in List<> around its service element type. The parameter
                // name is the mapped name, which the wrapper and channel argument lists also use.
                stringWriter.Write( variableDeclarationNode.ListDeclarationNode != null ? "List<{0}> {1}" : "{0} {1}", variableType,
                    variableDeclarationNode.MapToVariableName );
            }

            // Skips the first output because it is the return value; the rest follow the inputs as
            // out parameters. For inputs Code, Limit and outputs Total, Items, Count, only Items
            // and Count are appended.
            foreach ( VariableDeclarationNode variableDeclarationNode in outputVariableDeclarationNodes.Skip( 1 ) )
            {
                if ( i++ > 0 )
                {
                    stringWriter.Write( ", " );
                }

                string variableType = GetServiceVariableType( variableDeclarationNode, usesStatementNodes );
                stringWriter.Write( variableDeclarationNode.ListDeclarationNode != null ? "out List<{0}> {1}" : "out {0} {1}", variableType,
                    variableDeclarationNode.MapToVariableName );
            }

            // Returns an empty string when there are no inputs and at most one output, which
            // leaves empty parentheses in the generated signature.
            return stringWriter.ToString();
        }

        /// <summary>
        /// Returns a string representation of service input parameter declarations
        /// </summary>
        /// <param name="serviceProcessInputsNode">The service inputs node</param>
        /// <param name="outputVariableDeclarationNodes">The output variable declaration nodes</param>
        /// <returns>A string representation of parameter declarations</returns>
        private static string PopulateServiceInputParameters( ServiceProcessInputsNode serviceProcessInputsNode, List<VariableDeclarationNode> outputVariableDeclarationNodes )
        {
            StringWriter stringWriter = new StringWriter();

            // Uses the same comma logic and item order as PopulateParameterDeclarations: inputs
            // first, then outputs after the first. The two must stay in step or arguments would
            // bind to the wrong parameters.
            int i = 0;
            foreach ( VariableDeclarationNode variableDeclarationNode in serviceProcessInputsNode.VariableDeclarationsNode.VariableDeclarationNodes )
            {
                if ( i++ > 0 )
                {
                    stringWriter.Write( ", " );
                }

                // Each input is read by mapped name from the serviceInputs local that the wrapper
                // creates.
                stringWriter.Write( "serviceInputs.{0}", variableDeclarationNode.MapToVariableName );
            }
            
            foreach ( VariableDeclarationNode variableDeclarationNode in outputVariableDeclarationNodes.Skip( 1 ) )
            {
                if ( i++ > 0 )
                {
                    stringWriter.Write( ", " );
                }

                // The out arguments name the locals declared by WriteOutVariableDeclarations.
                stringWriter.Write( "out {0}", variableDeclarationNode.MapToVariableName );
            }

            return stringWriter.ToString();
        }

        /// <summary>
        /// Returns a string representation of service parameters
        /// </summary>
        /// <param name="serviceProcessInputsNode">The service inputs node</param>
        /// <param name="outputVariableDeclarationNodes">The output variable declaration nodes</param>
        /// <returns>A string representation of parameter declarations</returns>
        private static string PopulateParameters( ServiceProcessInputsNode serviceProcessInputsNode, List<VariableDeclarationNode> outputVariableDeclarationNodes )
        {
            StringWriter stringWriter = new StringWriter();

            // Produces the channel call's argument list: the channel method's own parameter names
            // in declaration order, with out kept on each output after the first.
            int i = 0;
            foreach ( VariableDeclarationNode variableDeclarationNode in serviceProcessInputsNode.VariableDeclarationsNode.VariableDeclarationNodes )
            {
                if ( i++ > 0 )
                {
                    stringWriter.Write( ", " );
                }

                stringWriter.Write( variableDeclarationNode.MapToVariableName );
            }

            foreach ( VariableDeclarationNode variableDeclarationNode in outputVariableDeclarationNodes.Skip( 1 ) )
            {
                if ( i++ > 0 )
                {
                    stringWriter.Write( ", " );
                }

                stringWriter.Write( "out {0}", variableDeclarationNode.MapToVariableName );
            }

            return stringWriter.ToString();
        }

        /// <summary>
        /// Returns the return value string based on the output variable declaration nodes
        /// </summary>
        /// <param name="outputVariableDeclarationNodes">A list of output variable declaration nodes</param>
        /// <param name="usesStatementNodes">A list of uses statement nodes</param>
        /// <returns>The return value string</returns>
        private static string PopulateReturnValue( List<VariableDeclarationNode> outputVariableDeclarationNodes, List<UsesStatementNode> usesStatementNodes )
        {
            // Defaults to void, the value WriteChannelMethod checks before deciding whether to
            // emit return.
            string returnValue = "void";
            if ( outputVariableDeclarationNodes.Any() )
            {
                VariableDeclarationNode firstOutputVariableDeclaration = outputVariableDeclarationNodes.First();
                // The first output's type is mapped by the same rules as parameters and
                // properties. A list output becomes List<> of that type, so a list of Item, where
                // Item has an Entity uses statement, yields List<ItemServiceModel>.
                returnValue = GetServiceVariableType( firstOutputVariableDeclaration, usesStatementNodes );
                if ( firstOutputVariableDeclaration.ListDeclarationNode != null )
                {
                    returnValue = string.Format( "List<{0}>", returnValue );
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Writes the service variable declarations for the output variables
        /// </summary>
        /// <param name="sourceCodeContext">The source code context</param>
        /// <param name="stringWriter">The string writer</param>
        /// <param name="outputVariableDeclarationNodes">The output variable declaration nodes</param>
        /// <param name="usesStatementNodes">A list of uses statement nodes</param>
        private static void WriteOutVariableDeclarations( 
            SourceCodeContext sourceCodeContext, 
            StringWriter stringWriter, 
            List<VariableDeclarationNode> outputVariableDeclarationNodes, 
            List<UsesStatementNode> usesStatementNodes )
        {
            // No tab change happens here, so the declarations use the caller's current
            // indentation.
            SourceCodeContext sourceCodeContextCopy = sourceCodeContext.CreateCopy();
            // The first output is skipped because the wrapper declares it with var from the call's
            // return value.
            foreach ( var outputVariableDeclarationNode in outputVariableDeclarationNodes.Skip( 1 ) )
            {
                string variableType = GetServiceVariableType( outputVariableDeclarationNode, usesStatementNodes );

                if ( outputVariableDeclarationNode.ListDeclarationNode != null )
                {
                    // The locals are declared without initializers; the out arguments of the
                    // following call assign them before the outputs initializer reads them.
                    stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "List<{0}> {1};",
                        variableType, outputVariableDeclarationNode.MapToVariableName );
                }
                else
                {
                    stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "{0} {1};",
                        variableType, outputVariableDeclarationNode.MapToVariableName );
                }
            }
        }

        /// <summary>
        /// Writes the service inputs model entity class
        /// </summary>
        /// <param name="sourceCodeContext">The source code context</param>
        /// <param name="stringWriter">The string writer</param>
        /// <param name="soapServiceProcessDeclarationNode">The soap service process declaration parse tree node</param>
        /// <param name="serviceProcessInputsNode">The service process inputs parse tree node</param>
        private static void WriteServiceInputs(
            SourceCodeContext sourceCodeContext,
            StringWriter stringWriter,
            SoapServiceProcessDeclarationNode soapServiceProcessDeclarationNode,
            ServiceProcessInputsNode serviceProcessInputsNode )
        {
            SourceCodeContext sourceCodeContextCopy = sourceCodeContext.CreateCopy();
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "/// <summary>" );
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "///" );
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "/// Service Inputs" );
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "///" );
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "/// </summary>" );
            // DataContract on the class, together with DataMember on each property, opts those
            // properties into data-contract serialization.
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "[DataContract]" );
            // The class is named after the service method rather than the process, and it derives
            // from ServiceProcessInputs.
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "public class {0}ServiceInputs : ServiceProcessInputs {{", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
            sourceCodeContextCopy.IncreaseTab();

            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "public {0}ServiceInputs() {{}}", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
            stringWriter.WriteLine();
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "public {0}ServiceInputs( {1}Inputs inputs ) {{",
                soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod, 
                soapServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName );
            sourceCodeContextCopy.IncreaseTab();
            // The converting constructor only delegates to Initialize, which is written after the
            // properties.
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "Initialize( inputs );" );
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "}" );
            stringWriter.WriteLine();

            // Writes one property per input in declaration order, named by mapped name and typed
            // by GetServiceVariableType. These are the names the wrapper reads from serviceInputs.
            foreach ( var inputVariableDeclaration in serviceProcessInputsNode.VariableDeclarationsNode.VariableDeclarationNodes )
            {
                stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "[DataMember]" );
                string variableType = GetServiceVariableType( inputVariableDeclaration, soapServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes );

                if ( inputVariableDeclaration.ListDeclarationNode != null )
                {
                    stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "public List<{0}> {1} {{ get; set; }}",
                        variableType, inputVariableDeclaration.MapToVariableName );
                }
                else
                {
                    stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "public {0} {1} {{ get; set; }}",
                        variableType, inputVariableDeclaration.MapToVariableName );

                }
            }

            stringWriter.WriteLine();
            // Initialize copies each process input, read by its VariableName, into the property
            // with its mapped name, converting where the service type differs.
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "private void Initialize( {0}Inputs inputs ) {{",
                soapServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName );
            sourceCodeContextCopy.IncreaseTab();

            foreach ( var inputVariableDeclaration in serviceProcessInputsNode.VariableDeclarationsNode.VariableDeclarationNodes )
            {
                string variableType = GetServiceVariableType( 
                    inputVariableDeclaration, 
                    soapServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes );
                if ( inputVariableDeclaration.ListDeclarationNode != null )
                {
                    // A list of YesNoQuestion becomes a list of bool by casting each element, and
                    // a null source list stays null.
                    if ( inputVariableDeclaration.ListType == "YesNoQuestion" )
                    {
                        stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "{0} = inputs.{1} == null ? null : inputs.{1}.Select( yesNoQuestion => ( bool )yesNoQuestion ).ToList();",
                            inputVariableDeclaration.MapToVariableName, inputVariableDeclaration.VariableName );
                    }
                    else if ( variableType.EndsWith( "ServiceModel" ) )
                    {
                        // A list of an entity type, whose service type ends in ServiceModel, has
                        // each element wrapped by that type's constructor; null stays null.
                        stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "{0} = inputs.{1} == null ? null : inputs.{1}.Select( entity => new {2}( entity ) ).ToList();",
                            inputVariableDeclaration.MapToVariableName, inputVariableDeclaration.VariableName, variableType );
                    }
                    else
                    {
                        // Any other list is assigned as is, without per-element conversion.
                        stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "{0} = inputs.{1};",
                            inputVariableDeclaration.MapToVariableName, inputVariableDeclaration.VariableName );
                    }
                }
                else if ( variableType.EndsWith( "ServiceModel" ) && inputVariableDeclaration.VariableType != "YesNoQuestion" )
                {
                    // A single entity value is wrapped in a new ServiceModel instance unless it is
                    // null. YesNoQuestion values are kept out of this branch.
                    stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "{0} = inputs.{1} == null ? null : new {2}( inputs.{1} );",
                        inputVariableDeclaration.MapToVariableName, inputVariableDeclaration.VariableName, variableType );
                }
                else
                {
                    // Everything else, including a single YesNoQuestion, is assigned directly with
                    // no cast.
                    stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "{0} = inputs.{1};",
                        inputVariableDeclaration.MapToVariableName, inputVariableDeclaration.VariableName );
                } 
            }

            // Closes Initialize. This DecreaseTab and the next balance the two IncreaseTab calls
            // still open.
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "}" );

            // Closes the class at the indentation of its declaration.
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "}" );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Writes the service outputs model entity class
        /// </summary>
        /// <param name="sourceCodeContext">The source code context</param>
        /// <param name="stringWriter">The string writer</param>
        /// <param name="soapServiceProcessDeclarationNode">The soap service process declaration parse tree node</param>
        /// <param name="outputVariableDeclarationNodes">The service outputs variable declaration nodes</param>
        private static void WriteServiceOutputs(
            SourceCodeContext sourceCodeContext,
            StringWriter stringWriter,
            SoapServiceProcessDeclarationNode soapServiceProcessDeclarationNode,
            List<VariableDeclarationNode> outputVariableDeclarationNodes )
        {
            SourceCodeContext sourceCodeContextCopy = sourceCodeContext.CreateCopy();
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "/// <summary>" );
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "///" );
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "/// Service Outputs" );
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "///" );
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "/// </summary>" );
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "[DataContract]" );
            // Mirrors the inputs class: it derives from ServiceProcessOutputs and is named after
            // the service method.
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "public class {0}ServiceOutputs : ServiceProcessOutputs {{", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
            sourceCodeContextCopy.IncreaseTab();

            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "public {0}ServiceOutputs() {{}}", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
            stringWriter.WriteLine();
            // Property names are the mapped names that the wrapper's initializer assigns, and
            // every filtered output appears here, including the first.
            foreach ( var variableDeclarationNode in outputVariableDeclarationNodes )
            {
                stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "[DataMember]" );
                string variableType = GetServiceVariableType(
                    variableDeclarationNode,
                    soapServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes );
                if ( variableDeclarationNode.ListDeclarationNode != null )
                {
                    stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "public List<{0}> {1} {{ get; set; }}",
                        variableType, variableDeclarationNode.MapToVariableName );
                }
                else
                {
                    stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "public {0} {1} {{ get; set; }}",
                        variableType, variableDeclarationNode.MapToVariableName );
                }
            }

            stringWriter.WriteLine();
            // Convert reverses the mapping in Initialize: the target is each output's VariableName
            // and the source is its mapped name.
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "public static {0}Outputs Convert( {1}ServiceOutputs outputs ) {{",
                soapServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName, soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
            sourceCodeContextCopy.IncreaseTab();
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "return new {0}Outputs {{", soapServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName );
            sourceCodeContextCopy.IncreaseTab();
            foreach ( var variableDeclarationNode in outputVariableDeclarationNodes )
            {
                // Each branch builds one initializer entry without a separator; the separator is
                // decided after the branches.
                string convert;

                string variableType = GetServiceVariableType(
                    variableDeclarationNode,
                    soapServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes );
                if ( variableDeclarationNode.ListDeclarationNode != null )
                {
                    if ( variableDeclarationNode.ListType == "YesNoQuestion" )
                    {
                        // A list of bool is cast back to YesNoQuestion element by element, and
                        // null stays null.
                        convert = string.Format( "{0} = outputs.{1} == null ? null : outputs.{1}.Select( boolean => ( YesNoQuestion )boolean ).ToList()", variableDeclarationNode.VariableName, variableDeclarationNode.MapToVariableName );
                    }
                    else if ( variableType.EndsWith( "ServiceModel" ) )
                    {
                        // An entity list is converted by passing the ServiceModel type's static
                        // Convert to Select as a method group.
                        convert = string.Format( "{0} = outputs.{1} == null ? null : outputs.{1}.Select( {2}.Convert ).ToList()", variableDeclarationNode.VariableName, variableDeclarationNode.MapToVariableName, variableType );
                    }
                    else
                    {
                        convert = string.Format( "{0} = outputs.{1}", variableDeclarationNode.VariableName, variableDeclarationNode.MapToVariableName );
                    }
                }
                else if ( variableType.EndsWith( "ServiceModel" ) && variableDeclarationNode.VariableType != "YesNoQuestion" )
                {
                    // A single entity value is passed to the ServiceModel type's static Convert.
                    convert = string.Format( "{0} = {2}.Convert( outputs.{1} )", variableDeclarationNode.VariableName, variableDeclarationNode.MapToVariableName, variableType );
                }
                else
                {
                    convert = string.Format( "{0} = outputs.{1}", variableDeclarationNode.VariableName, variableDeclarationNode.MapToVariableName );
                }

                // Compares by reference with the last element, so only the final entry omits the
                // comma. For outputs Total, Items this writes Total = outputs.Total, followed by
                // the Items entry with no comma.
                if ( variableDeclarationNode == outputVariableDeclarationNodes.Last() )
                {
                    stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + convert );
                }
                else
                {
                    stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "{0},", convert );
                }
            }

            // Closes the initializer. This and the next two DecreaseTab calls balance the three
            // IncreaseTab calls above: initializer, Convert, class.
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "};" );

            // Closes Convert.
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "}" );

            // Closes the outputs class.
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( new string(' ', sourceCodeContextCopy.CurrentIndentationAmount) + "}" );
        }

        /// <summary>
        /// Gets the service variable type from a variable declaration node
        /// </summary>
        /// <param name="variableDeclarationNode">A variable declaration node</param>
        /// <param name="usesStatementNodes">A list of uses statement nodes</param>
        /// <returns>The service variable type</returns>
        private static string GetServiceVariableType( VariableDeclarationNode variableDeclarationNode, List<UsesStatementNode> usesStatementNodes )
        {
            string variableType;

            // A list is resolved by its element type in ListType and a scalar by VariableType. The
            // caller adds any List<> wrapper.
            if ( variableDeclarationNode.ListDeclarationNode != null )
            {
                // A type counts as an entity when some uses statement of type Entity has a fully
                // qualified name ending in a dot plus that name; such a type maps to its name plus
                // ServiceModel. With an Entity use Shop.Model.Order, Order becomes
                // OrderServiceModel, but rder does not match because the dot is required.
                if ( usesStatementNodes.Exists( usesStatementNode =>
                    usesStatementNode.UsesStatementType == "Entity" &&
                    usesStatementNode.QualifiedNameNode.FullyQualifiedName.EndsWith( "." + variableDeclarationNode.ListType ) )
                    && variableDeclarationNode.ListType != "YesNoQuestion" )
                {
                    variableType = string.Format( "{0}ServiceModel", variableDeclarationNode.ListType );
                }
                else
                {
                    // Non-entity types and YesNoQuestion go through keyword replacement first, and
                    // the replaced name is then mapped by the string overload.
                    variableType = GetServiceVariableType( SyntaxReplacer.PerformKeywordReplacements( variableDeclarationNode.ListType ) );
                }
            }
            else
            {
                if ( usesStatementNodes.Exists( usesStatementNode =>
                    usesStatementNode.UsesStatementType == "Entity" &&
                    usesStatementNode.QualifiedNameNode.FullyQualifiedName.EndsWith( "." + variableDeclarationNode.VariableType ) ) &&
                    variableDeclarationNode.VariableType != "YesNoQuestion" )
                {
                    variableType = string.Format( "{0}ServiceModel", variableDeclarationNode.VariableType );
                }
                else
                {
                    // Scalars follow the same path: keyword replacement, then the string overload.
                    variableType = GetServiceVariableType( SyntaxReplacer.PerformKeywordReplacements( variableDeclarationNode.VariableType ) );
                }
            }

            return variableType;
        }

        /// <summary>
        /// Returns the variable type for a service given its variable type
        /// </summary>
        /// <param name="variableType">A variable type</param>
        /// <returns>The variable type for the service model</returns>
        private static string GetServiceVariableType( string variableType )
        {
            // Maps four names to service-side types and returns any other name unchanged, so an
            // unrecognised type passes through as written.
            switch ( variableType )
            {
                // This bool mapping is why Initialize and Convert cast YesNoQuestion lists to and
                // from bool.
                case "YesNoQuestion": return "bool";
                // The three Nullable names become nullable value types on the service side.
                case "NullableDate": return "DateTime?";
                case "NullableDecimal": return "Decimal?";
                case "NullableInteger": return "int?";
                default: return variableType;
            }
        }
    }
}
