/*
 * Generates the C# source of a REST-backed service process class and saves it as a .cs file.
 * OutputClass builds the target path with PopulateOutputFilePath, renders the text with
 * WriteClassDefinition, and passes both to FileWriter. WriteClassDefinition writes the sections in
 * order: usings, namespace, class header, properties, constructor, the execute override, then the
 * inputs and outputs classes. The base writer emits most of these sections, while this class emits
 * the execute override that calls a generated client and turns failures into
 * ValidationResultException.
 */
using System.Collections.Generic;
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.ServiceProcess.Node;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Writer {
    public class RenravelRestServiceProcessWriter : RenravelServiceProcessWriter {

        #region Class Route

        /// <summary>
        /// The REST-specific namespace of the qualified name becomes the namespace of the generated
        /// code.
        /// </summary>
        public static void OutputClass( SourceCodeContext sourceCodeContext, RestServiceProcessDeclarationNode restServiceProcessDeclarationNode, List<VariableDeclarationNode> serviceProcessInputs, ServiceProcessOutputsNode serviceProcessOutputsNode ) {
            var outputFilePath = PopulateOutputFilePath( sourceCodeContext, restServiceProcessDeclarationNode );
            var contents =
                WriteClassDefinition( sourceCodeContext, restServiceProcessDeclarationNode, serviceProcessInputs, serviceProcessOutputsNode, restServiceProcessDeclarationNode.QualifiedNameNode.RestServiceReferenceSpecificNamespace );

            FileWriter.Write( outputFilePath, contents );
        }

        /// <summary>
        /// For OutputPath "C:\out", library "Lib", owner "Orders" and process "Create", the result
        /// is "C:\out\Library\Lib\RestServiceReference\Orders\Process\Create.cs"; separators are
        /// hard-coded backslashes.
        /// </summary>
        private static string PopulateOutputFilePath( SourceCodeContext sourceCodeContext, RestServiceProcessDeclarationNode restServiceProcessDeclarationNode ) {

            var output = string.Format( "{0}\\Library", sourceCodeContext.OutputPath );

            // The library folder depends on Build.IsImplementation, so one node can land in
            // different folders for different builds.
            var library = restServiceProcessDeclarationNode.QualifiedNameNode.GetLibraryName( sourceCodeContext.Build.IsImplementation );
            output = string.Format( "{0}\\{1}", output, library );

            output = string.Format( "{0}\\RestServiceReference", output );
            output = string.Format( "{0}\\{1}", output, restServiceProcessDeclarationNode.QualifiedNameNode.OwnerName );

            return string.Format( "{0}\\Process\\{1}.cs", output, restServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName );
        }

        /// <summary>
        /// Returns the whole file text rather than writing it, so it can be used without touching
        /// disk; it accepts the base node type, not only the REST node.
        /// </summary>
        public static string WriteClassDefinition( SourceCodeContext sourceCodeContext, ServiceProcessDeclarationNodeBase serviceProcessDeclarationNodeBase,
            List<VariableDeclarationNode> serviceProcessInputs, ServiceProcessOutputsNode serviceProcessOutputsNode, string serviceReferenceNamespace ) {
            var stringWriter = new StringWriter();
            // All IncreaseTab and DecreaseTab calls below act on the context returned by
            // CreateCopy, not on sourceCodeContext.
            var context = sourceCodeContext.CreateCopy();

            //Class Definition

            // write out using statement
            RenravelServiceProcessWriter.WriteUsingSection( context, stringWriter );

            //Namespace
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "namespace {0} {{", serviceReferenceNamespace );
            // This indent level covers the namespace body and is undone at the final DecreaseTab
            // before the namespace's closing brace.
            context.IncreaseTab();

            //other using statement
            RenravelServiceProcessWriter.WriteInternalUsingSection( context, stringWriter, serviceProcessDeclarationNodeBase );

            //class definition
            RenravelServiceProcessWriter.WriteClassDeclaration( context, stringWriter, serviceProcessDeclarationNodeBase );
            // Class-body indent; it is dropped before the class's closing brace is written.
            context.IncreaseTab();

            //class properties
            RenravelServiceProcessWriter.WriteClassProperties( context, stringWriter, serviceProcessDeclarationNodeBase );

            //Constructor
            RenravelServiceProcessWriter.WriteProcessConstructor( context, stringWriter, serviceProcessDeclarationNodeBase );

            //Execute Process
            WriteExecuteProcess( context, stringWriter, serviceProcessDeclarationNodeBase );

            //end of class
            context.DecreaseTab();
            // Closes the process class, so the inputs and outputs classes written next sit beside
            // it inside the namespace.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            //Additional Classes
            RenravelServiceProcessWriter.WriteInputsClass( context, stringWriter, serviceProcessDeclarationNodeBase, serviceProcessInputs, false );
            RenravelServiceProcessWriter.WriteOutputsClass( context, stringWriter, serviceProcessDeclarationNodeBase, serviceProcessOutputsNode, true );

            // Balances the namespace increase, bringing indentation back to where the namespace
            // line was written.
            context.DecreaseTab();  //end of namespace
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            return stringWriter.ToString();
        }

        /// <summary>
        /// Emits an ExecuteForwardProcessing override; its own context copy keeps the nesting
        /// inside the method from changing the caller's indentation.
        /// </summary>
        protected static void WriteExecuteProcess( SourceCodeContext sourceCodeContext, StringWriter stringWriter, ServiceProcessDeclarationNodeBase serviceProcessDeclarationNodeBase ) {
            var context = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Entry point for Service Processing" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "protected override VelroLorProcess ExecuteForwardProcessing() {" );
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "try {" );
            context.IncreaseTab();

            // With owner "Orders" and ServiceMethod "CreateOrder", this and the next line emit
            // "var OrdersClient = new OrdersClient();" and "Outputs = OrdersClient.CreateOrder(
            // Inputs, IsServiceEvent );".
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var {0}Client = new {0}Client();", serviceProcessDeclarationNodeBase.QualifiedNameNode.OwnerName );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "Outputs = {0}Client.{1}( Inputs, IsServiceEvent );", serviceProcessDeclarationNodeBase.QualifiedNameNode.OwnerName, serviceProcessDeclarationNodeBase.ServiceProcessBodyNode.ServiceMethod );
            // The generated method returns this only when the client's returned validations hold
            // no error; otherwise it throws.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( ValidationResultException.ContainsError( Outputs.Validations ) ) {" );
            context.IncreaseTab();
            // This WriteLine gets no format arguments, so "{0}" is written literally and is filled
            // with Name by the generated string.Format.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "throw new ValidationResultException( string.Format( \"Error processing {0}\", Name ), Outputs.Validations );" );
            context.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return this;" );
            context.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // Catch order matters in the generated code: the exception thrown for validation
            // errors is rethrown as-is instead of being re-wrapped by the general catch, and the
            // compiler rejects a specific catch placed after a catch of Exception.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "catch ( ValidationResultException ) {" );
            context.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "throw;" );
            context.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // Converts a SwaggerException into a validation entry via HandleSwaggerException, then
            // throws with the accumulated validations.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "catch ( SwaggerException swaggerException ) {" );
            context.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "Outputs.Validations.Add( HandleSwaggerException( swaggerException ) );" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "throw new ValidationResultException( string.Format( \"Error processing {0}\", Name ), Outputs.Validations );" );
            context.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // Any other exception gets the same treatment through HandleException, so callers of
            // the generated method see only ValidationResultException.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "catch ( Exception exception ) {" );
            context.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "Outputs.Validations.Add( HandleException( exception ) );" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "throw new ValidationResultException( string.Format( \"Error processing {0}\", Name ), Outputs.Validations );" );
            context.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // Returns to the method's own indent level to close its body.
            context.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
        }

        #endregion
    }
}
