/*
 * Generates the C# source of a service wrapper class for one declared process and writes it to
 * disk, skipping any file that already exists. OutputClass builds the target path and, only when
 * no file is there, calls GenerateSource. GenerateSource writes into an in-memory StringWriter in
 * a fixed order: system and project usings, then the namespace, aliases, the service process
 * class, and its ServiceInputs and ServiceOutputs classes. The helpers share one SourceCodeContext
 * copy whose tab level they raise and lower, so a helper that opens a block leaves the indentation
 * raised until a later WriteCloseBrace lowers it. GetServiceVariableType maps grammar types to
 * service types, and the alias, property and conversion writers all depend on that mapping.
 */
namespace VelroLor.Grammar.Process.CSharp.Writer {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Common;
    using Common.CodeContext;
    using Common.Extensions;
    using Common.Utility;
    using global::VelroLor.Grammar.Process.Node;

    /// <summary>
    /// Class used to output a Service References Source.
    /// </summary>
    public class ServiceProcessWriter {
        #region Methods

        /// <summary>
        /// Methods to output to CSharp Service
        /// </summary>
        /// <param name="sourceCodeContext"> the source code context </param>
        /// <param name="processDeclarationNodeBase"> the processDeclarationNodeBase </param>
        /// <param name="processInputsNode"> the processInputsNode </param>
        /// <param name="processOutputsNode"> the processOutputsNode </param>
        public static void OutputClass( SourceCodeContext sourceCodeContext,
                                        ProcessDeclarationNodeBase processDeclarationNodeBase,
                                        ProcessInputsNode processInputsNode,
                                        ProcessOutputsNode processOutputsNode ) {
            // Computes the full .cs path first because the existence check and the write both need
            // it.
            var outputFilesPath = PopulateOutputFilePath( sourceCodeContext, processDeclarationNodeBase );
            // An existing file is never overwritten or merged, and generation is skipped entirely
            // for it. Changes to this writer only reach a process whose generated file has been
            // removed from the output folder.
            if ( !File.Exists( outputFilesPath ) ) {
                // The whole class text is built as one string before anything touches the disk, so
                // a failure during generation leaves no partial file behind.
                var source = GenerateSource( sourceCodeContext, processDeclarationNodeBase, processInputsNode, processOutputsNode );
                FileWriter.Write( outputFilesPath, source );
            }
        }

        /// <summary>
        /// Method used to populate the output path directories.
        /// </summary>
        /// <param name="processDeclarationNodeBase"> the processDeclarationNodeBase. </param>
        protected static string PopulateOutputFilePath( SourceCodeContext sourceCodeContext, ProcessDeclarationNodeBase processDeclarationNodeBase ) {
            // The path is built from hard-coded backslash separators. For example, OutputPath
            // "C:\Out", library "Lib", owner "Sales" and name "Order" give
            // "C:\Out\Library\Lib\Service\Process\Sales\OrderServiceProcess.cs".
            var outputFile = $"{sourceCodeContext.OutputPath}\\Library";
            // The library folder depends on the build's IsImplementation flag, so the same process
            // can land under a different library folder depending on how the build is configured.
            var libraryName = processDeclarationNodeBase.ProcessQualifiedNameNode.GetLibraryName( sourceCodeContext.Build.IsImplementation );
            outputFile = $"{outputFile}\\{libraryName}";
            outputFile = $"{outputFile}\\Service\\Process";
            outputFile = $"{outputFile}\\{processDeclarationNodeBase.ProcessQualifiedNameNode.OwnerName}";
            // The file name suffix "ServiceProcess.cs" matches the class name that
            // WriteClassDeclaration emits, {Name}ServiceProcess.
            return $"{outputFile}\\{processDeclarationNodeBase.ProcessQualifiedNameNode.Name}ServiceProcess.cs";
        }

        /// <summary>
        /// Method used to write the using statements from the system section
        /// </summary>
        /// <param name="sourceCodeContext"> the source code context </param>
        /// <param name="outputFile"> the output file. </param>
        /// <param name="processDeclarationNodeBase"> the processDeclarationNodeBase. </param>
        /// <param name="processInputsNode"> the input variable declarations node. </param>
        protected static void WriteSystemUsingSection( SourceCodeContext sourceCodeContext, TextWriter outputFile, ProcessDeclarationNodeBase processDeclarationNodeBase, ProcessInputsNode processInputsNode) {
            // Calling PadLeft(n) on an empty string yields n spaces, which is how every generated
            // line in this writer is indented to the context's current level.
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}using System;" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}using System.Collections.Generic;" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}using System.Linq;" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}using System.Runtime.Serialization;" );
            // The WCF usings are added only when some input is a string whose generated name is
            // "UserHostAddress". This test must stay identical to the one in WriteConvertInputs,
            // because that method emits OperationContext and RemoteEndpointMessageProperty code
            // that needs these namespaces.
            if (processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes.Exists( variableDeclarationNode => variableDeclarationNode.VariableType == "string" && variableDeclarationNode.VariableNameNode.GenerateSource( sourceCodeContext ) == "UserHostAddress" )) {
                outputFile.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}using System.ServiceModel;" );
                outputFile.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}using System.ServiceModel.Channels;" );
            }
            // Blank lines separate the System, VelroLor.Core and ProtoBuf groups in the generated
            // file.
            outputFile.WriteLine();
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}using VelroLor.Core.Process;" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}using VelroLor.Core.Repository;" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}using VelroLor.Core.Utility;" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}using VelroLor.Core.CustomException;" );
            outputFile.WriteLine();
            // The CompatibilityLevel attributes that WriteServiceInputs and WriteServiceOutputs
            // put on Decimal members rely on this ProtoBuf import.
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}using ProtoBuf;" );
            outputFile.WriteLine();

        }

        /// <summary>
        /// Method used to write the project using statements
        /// </summary>
        /// <param name="sourceCodeContext">the source code context.</param>
        /// <param name="outputFile"> the output file. </param>
        /// <param name="processDeclarationNodeBase"> the processDeclarationNodeBase. </param>
        static void WriteProjectUsingStatments( SourceCodeContext sourceCodeContext, TextWriter outputFile, ProcessDeclarationNodeBase processDeclarationNodeBase ) {
            // These usings are written with no padding because they sit before the namespace
            // declaration. They pull in the project's CustomException, Factory, Model, Process,
            // Repository and Utility namespaces.
            outputFile.WriteLine( $"using {sourceCodeContext.Project.ProjectName}.CustomException;" );
            outputFile.WriteLine( $"using {sourceCodeContext.Project.ProjectName}.Factory;" );
            outputFile.WriteLine( $"using {sourceCodeContext.Project.ProjectName}.Model;" );
            outputFile.WriteLine( $"using {sourceCodeContext.Project.ProjectName}.Process;" );
            outputFile.WriteLine( $"using {sourceCodeContext.Project.ProjectName}.Repository;" );
            outputFile.WriteLine( $"using {sourceCodeContext.Project.ProjectName}.Utility;" );
            // Brings in the process's own namespace, so the generated code can name the process
            // type and its Inputs and Outputs types without qualification.
            outputFile.WriteLine( $"using {processDeclarationNodeBase.ProcessQualifiedNameNode.ProcessSpecificNamespace};" );
            outputFile.WriteLine();
        }

        /// <summary>
        /// Method used to write the namespace section
        /// </summary>
        /// <param name="sourceCodeContext"> the source code context. </param>
        /// <param name="outputFile"> the output file. </param>
        /// <param name="processDeclarationNodeBase"> the processDeclarationNodeBase. </param>
        protected static void WriteNamespace( SourceCodeContext sourceCodeContext, TextWriter outputFile, ProcessDeclarationNodeBase processDeclarationNodeBase ) {
            // Opens the generated namespace {ProjectName}.{OwnerName}.Service, leaving the brace
            // open. GenerateSource writes the matching closing brace as its last line.
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}namespace {sourceCodeContext.Project.ProjectName}.{processDeclarationNodeBase.ProcessQualifiedNameNode.OwnerName}.Service {{" );
        }

        /// <summary>
        /// Method used to write the internal using statements
        /// </summary>
        /// <param name="sourceCodeContext"> the source code context. </param>
        /// <param name="outputFile"> the output file. </param>
        /// <param name="processDeclarationNodeBase"> the processDeclarationNodeBase. </param>
        /// <param name="processInputsNode"> The inputs node </param>
        /// <param name="processOutputsNode"> The Ouputs Node </param>
        protected static void WriteInternalUsingSection( SourceCodeContext sourceCodeContext, TextWriter outputFile, ProcessDeclarationNodeBase processDeclarationNodeBase, ProcessInputsNode processInputsNode, ProcessOutputsNode processOutputsNode ) {
            // A copy is taken even though this method never changes the tab level, so the caller's
            // context is left untouched either way.
            var sourceCodeContextCopy = sourceCodeContext.CreateCopy();
            // Holds the qualified names that have already been handled. It starts with the
            // ValidationResult model path because that alias is always written at the end of this
            // method and must not be emitted twice.
            var validationResultAdded = new List<string>();
            var validationResultModel = $"{sourceCodeContext.Project.ProjectName}.Service.Model.ValidationResult";
            validationResultAdded.Add( validationResultModel );
            //// Usings for Services.
            var variableDeclarations = new List<VariableDeclarationNode>();
            // Inputs and outputs are pooled, so an alias is written when a type is used on either
            // side of the service.
            variableDeclarations.AddRange( processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes );
            variableDeclarations.AddRange( processOutputsNode.OutputVariableDeclarationsNode.VariableDeclarationNodes );
            // Each uses statement of the process body is considered in declaration order. The skip
            // test compares its FullyQualifiedName against the names collected so far.
            foreach ( var usesStatementNode in processDeclarationNodeBase.ProcessBodyNode.UsesStatementsNode.UsesStatementNodes ) {
                if ( !validationResultAdded.Contains( usesStatementNode.QualifiedNameNode.FullyQualifiedName ) ) {
                    // Need to use Service.Model Alias. Alias is the full qualified usings namespace +"ServiceModel" so we can use it as a variableType.
                    // Example using VelroLor.Service.Model.ValidationResult = ValidationResultServiceModel
                    var serviceUsing = usesStatementNode.QualifiedNameNode.Name;
                    string usingStatementQualifiedName;

                    // YesNoQuestion and QueryService types keep their plain name as the alias and
                    // point at the model-specific name. Every other type gets a "ServiceModel"
                    // suffix and points at the service-model name. This mirrors
                    // GetServiceVariableType, which leaves query-service names unchanged and
                    // suffixes entity names, so property types and aliases line up.
                    if (serviceUsing == "YesNoQuestion" || usesStatementNode.UsesStatementType == "QueryService") {
                        usingStatementQualifiedName = usesStatementNode.QualifiedNameNode.ModelSpecificQualifiedName;
                    } else {
                        usingStatementQualifiedName = usesStatementNode.QualifiedNameNode.ServiceModelSpecificQualifiedName;
                        serviceUsing = $"{serviceUsing}ServiceModel";
                    }

                    // The alias is written only if some input or output has this type as its
                    // VariableType or ListType. For example, a uses statement for Customer
                    // together with an output List of Customer emits "using CustomerServiceModel =
                    // <service-model qualified name>;", while a uses statement no variable refers
                    // to emits nothing.
                    if ( variableDeclarations.Exists( variableDeclarationNode => variableDeclarationNode.VariableType == usesStatementNode.QualifiedNameNode.Name || variableDeclarationNode.ListType == usesStatementNode.QualifiedNameNode.Name ) ) {
                        outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}using {serviceUsing} = {usingStatementQualifiedName};" );
                    }
                    // The chosen qualified name is recorded whether or not an alias line was
                    // written.
                    validationResultAdded.Add( usingStatementQualifiedName );
                }
            }

            // Additional usings as needed when new types are added
            if ( variableDeclarations.Exists( variableDeclaration => variableDeclaration.VariableType == "NullableCurrency" ||
                                                                        variableDeclaration.ListType == "NullableCurrency" ) ) {
                outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}using NullableCurrencyServiceModel = {sourceCodeContext.Project.ProjectName}.Service.Model.NullableCurrency;" );
            }

            if ( variableDeclarations.Exists( variableDeclaration => variableDeclaration.VariableType == "Currency" ||
                                                                        variableDeclaration.ListType == "Currency" ) ) {
                outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}using CurrencyServiceModel = {sourceCodeContext.Project.ProjectName}.Service.Model.Currency;" );
            }

            if ( variableDeclarations.Exists( variableDeclaration => variableDeclaration.VariableType == "Test" ||
                                                                        variableDeclaration.ListType == "Test" ) ) {
                outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}using TestServiceModel = {sourceCodeContext.Project.ProjectName}.Service.Model.Test;" );
            }

            if ( variableDeclarations.Exists( variableDeclaration => variableDeclaration.VariableType == "ALDENORFile" ||
                                                                        variableDeclaration.ListType == "ALDENORFile" ) ) {
                outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}using ALDENORFileServiceModel = {sourceCodeContext.Project.ProjectName}.Service.Model.ALDENORFile;" );
            }

            if ( variableDeclarations.Exists( variableDeclaration => variableDeclaration.VariableType == "SecuredText" ||
                                                                        variableDeclaration.ListType == "SecuredText" ) ) {
                outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}using SecuredTextServiceModel = {sourceCodeContext.Project.ProjectName}.Service.Model.SecuredText;" );
            }

            // The ValidationResultServiceModel alias is written unconditionally because the
            // generated catch block for ValidationResultException always builds
            // ValidationResultServiceModel instances.
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}using ValidationResultServiceModel = {validationResultModel};" );
            outputFile.WriteLine();
        }

        /// <summary>
        /// Method used to write the class declaration
        /// </summary>
        /// <param name="sourceCodeContext"> the source code context. </param>
        /// <param name="stringWriter"> the string writer. </param>
        /// <param name="processDeclarationNodeBase"> the processDeclarationNodeBase. </param>
        protected static void WriteClassDeclaration( SourceCodeContext sourceCodeContext, StringWriter stringWriter, ProcessDeclarationNodeBase processDeclarationNodeBase ) {
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// Class housing the logic for {processDeclarationNodeBase.ProcessQualifiedNameNode.Name}Service" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// </summary>" );
            // The generated class derives from a base named after the project,
            // {ProjectName}ServiceProcess, whose members it hides and overrides below.
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}public class {processDeclarationNodeBase.ProcessQualifiedNameNode.Name}ServiceProcess : {sourceCodeContext.Project.ProjectName}ServiceProcess {{" );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Method used to write the class properties
        /// </summary>
        /// <param name="sourceCodeContext"> the source code context. </param>
        /// <param name="stringWriter"> the string writer. </param>
        /// <param name="processDeclarationNodeBase"> the processDeclarationNodeBase. </param>
        protected static void WriteClassProperties( SourceCodeContext sourceCodeContext, StringWriter stringWriter, ProcessDeclarationNodeBase processDeclarationNodeBase ) {
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// Service process inputs" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// </summary>" );
            // The generated properties use "new" to hide the base class's Inputs and Outputs with
            // the process-specific service types. The generated constructor and the Execute code
            // assign these typed properties.
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}public new {processDeclarationNodeBase.ProcessQualifiedNameNode.Name}ServiceInputs Inputs {{ get; set; }}" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// Service process outputs" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// </summary>" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}public new {processDeclarationNodeBase.ProcessQualifiedNameNode.Name}ServiceOutputs Outputs {{ get; set; }}" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// Determines if the service will be called as an event" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// </summary>" );
            // IsServiceEvent selects the branch in the generated ExecuteForwardProcessing. When
            // true, the process runs through EventProcess with a system identity user; otherwise
            // it is constructed and started directly.
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}public bool IsServiceEvent {{ get; set; }}" );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Method used to write the Process constructor
        /// </summary>
        /// <param name="sourceCodeContext"> the source code context. </param>
        /// <param name="stringWriter"> the string writer. </param>
        /// <param name="processDeclarationNodeBase"> the processDeclarationNodeBase. </param>
        protected static void WriteProcessConstructor( SourceCodeContext sourceCodeContext, StringWriter stringWriter, ProcessDeclarationNodeBase processDeclarationNodeBase ) {
            // The constructor body is indented one level deeper on a private copy, so the caller's
            // tab level is unchanged when this returns.
            var sourceCodeContextCopy = sourceCodeContext.CreateCopy();
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// <summary>" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// Default parameter-less constructor" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// </summary>" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public {processDeclarationNodeBase.ProcessQualifiedNameNode.Name}ServiceProcess() {{" );
            sourceCodeContextCopy.IncreaseTab();
            // Sets the generated instance's Name to "{Name}ServiceProcess" and creates empty typed
            // Inputs and Outputs, so a freshly constructed service never has null Inputs or
            // Outputs.
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}Name = \"{processDeclarationNodeBase.ProcessQualifiedNameNode.Name}ServiceProcess\";" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}Inputs = new {processDeclarationNodeBase.ProcessQualifiedNameNode.Name}ServiceInputs();" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}Outputs = new {processDeclarationNodeBase.ProcessQualifiedNameNode.Name}ServiceOutputs();" );
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Method used to write the execute process declaration.
        /// </summary>
        /// <param name="outputFile">the output file.</param>
        /// <param name="sourceCodeContextCopy">the copy of the source code context.</param>
        protected static void WriteExecuteProcessDeclaration(TextWriter outputFile, SourceCodeContext sourceCodeContextCopy) {
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// <summary>" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// {sourceCodeContextCopy.ProcessName} Service Implementation" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// </summary>" );
            // Opens the ExecuteForwardProcessing override and raises the shared context's tab
            // without closing it. The final WriteCloseBrace in WriteExecuteProcessMethod closes
            // this method and lowers the tab again.
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}protected override VelroLorProcess ExecuteForwardProcessing() {{" );
            sourceCodeContextCopy.IncreaseTab();
        }

        /// <summary>
        /// Method used to write the try section.
        /// </summary>
        /// <param name="outputFile"> the output file. </param>
        /// <param name="sourceCodeContextCopy">the copy of the source code context.</param>
        protected static void WriteTry( TextWriter outputFile, SourceCodeContext sourceCodeContextCopy ) {
            // Leaves the "try {" open with the tab raised. WriteCloseBrace closes it after
            // WriteBehaviorProcessing, and the catch and finally blocks follow at the lowered
            // level.
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}try {{" );
            sourceCodeContextCopy.IncreaseTab();
        }

        /// <summary>
        /// Method used to write convert inputs.
        /// </summary>
        /// <param name="outputFile"> the output file. </param>
        /// <param name="processDeclarationNodeBase"> The process declaration node. </param>
        /// <param name="processInputsNode"> the inputs node. </param>
        /// <param name="sourceCodeContextCopy">the copy of the source code context.</param>
        protected static void WriteConvertInputs( TextWriter outputFile, ProcessDeclarationNodeBase processDeclarationNodeBase, ProcessInputsNode processInputsNode, SourceCodeContext sourceCodeContextCopy ) {
            // Declares the generated local "inputs" by converting the service inputs to the
            // process inputs. Later helpers emit code that reads this local, so this step must
            // come before them.
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}var inputs = {processDeclarationNodeBase.ProcessQualifiedNameNode.Name}ServiceInputs.Convert( Inputs );" );
            // When a string input named UserHostAddress exists, the generated code fills it from
            // the caller's remote endpoint address through the WCF operation context.
            // WriteServiceInputs drops this input from the service contract, so it is never
            // supplied by the client.
            if (processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes.Exists( variableDeclarationNode => variableDeclarationNode.VariableType == "string" && variableDeclarationNode.VariableNameNode.GenerateSource( sourceCodeContextCopy ) == "UserHostAddress" )) {
                outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}var messageProperties = OperationContext.Current.IncomingMessageProperties;" );
                outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}var endpointProperty = messageProperties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;" );
                outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}inputs.UserHostAddress = endpointProperty.Address;" );
            }
        }

        /// <summary>
        /// Method used to write event processing.
        /// </summary>
        /// <param name="outputFile"> the output file. </param>
        /// <param name="sourceCodeContextCopy">the copy of the source code context.</param>
        protected static void WriteEventProcessing( TextWriter outputFile, SourceCodeContext sourceCodeContextCopy ) {
            // Opens "if ( IsServiceEvent ) {" and leaves it open with the tab raised. The first
            // WriteCloseBrace after WriteServiceOutputsAssignment closes it, and
            // WriteBehaviorProcessing then writes the else branch.
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}if ( IsServiceEvent ) {{" );
            sourceCodeContextCopy.IncreaseTab();
            // The identity token's model type selects which qualified name hosts
            // LoadSystemIdentityUser: the data-transfer name for "DataTransfer", otherwise the
            // model name. Either way the generated local is "user", which
            // WriteServiceOutputsAssignment uses.
            if ( sourceCodeContextCopy.IdentityToken.ModelType == "DataTransfer" ) {
                outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}var user = {sourceCodeContextCopy.IdentityToken.QualifiedName.DataTransferSpecificQualifiedName}.LoadSystemIdentityUser();" );
            }
            else {
                outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}var user = {sourceCodeContextCopy.IdentityToken.QualifiedName.ModelSpecificQualifiedName}.LoadSystemIdentityUser();" );
            }
        }

        /// <summary>
        /// Method used to write building of the process input collection.
        /// </summary>
        /// <param name="outputFile"> the output file. </param>
        /// <param name="processInputsNode"> the inputs node. </param>
        /// <param name="sourceCodeContextCopy">the copy of the source code context.</param>
        protected static void WriteBuildInputsCollection( TextWriter outputFile, ProcessInputsNode processInputsNode, SourceCodeContext sourceCodeContextCopy ) {
            var inputVariableDeclarationNodes = processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes;
            // With inputs, a collection initializer pairs each input name with its value from the
            // converted "inputs" local. With none, a plain constructor call is written so
            // "processInputCollection" is still declared for WriteServiceOutputsAssignment.
            if ( inputVariableDeclarationNodes.Any() ) {
                outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}var processInputCollection =  new NameValuePairInputCollection {{" );
                sourceCodeContextCopy.IncreaseTab();

                var index = 0;
                foreach ( var variableDeclarationNode in inputVariableDeclarationNodes ) {
                    var name = variableDeclarationNode.VariableNameNode.GenerateSource( sourceCodeContextCopy );
                    // The index is incremented before comparing it with the count, so every entry
                    // but the last gets a trailing comma. For inputs A and B this writes "{ "A",
                    // inputs.A }," and then "{ "B", inputs.B }". UserHostAddress is included here,
                    // unlike in the service inputs class.
                    if ( ( index = index + 1 ) != inputVariableDeclarationNodes.Count ) {
                        outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{{ \"{name}\", inputs.{name} }}," );
                    }
                    else {
                        outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{{ \"{name}\", inputs.{name} }}" );
                    }
                }

                sourceCodeContextCopy.DecreaseTab();
                outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}};" );
            }
            else {
                outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}var processInputCollection =  new NameValuePairInputCollection();" );
            }
        }

        /// <summary>
        /// Method used to write the business process section.
        /// </summary>
        /// <param name="outputFile"> the output file. </param>
        /// <param name="processDeclarationNodeBase"> the process declaration node. </param>
        /// <param name="sourceCodeContextCopy">the copy of the source code context.</param>
        protected static void WriteBehaviorProcessing( TextWriter outputFile, ProcessDeclarationNodeBase processDeclarationNodeBase, SourceCodeContext sourceCodeContextCopy ) {
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}else {{" );
            sourceCodeContextCopy.IncreaseTab();

            // The local holding the process instance is named by camel-casing the process name, so
            // it is distinct from the process type name used in the "new" expression.
            var processVariable = sourceCodeContextCopy.ProcessName.ToCamelCase();

            // Emits the else branch of the event test: construct the process with the converted
            // inputs, start it, switch the repository to queries-not-allowed, then wrap the
            // process outputs in the service outputs type.
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}var {processVariable} = new {sourceCodeContextCopy.ProcessName} {{" );
            sourceCodeContextCopy.IncreaseTab();
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}Inputs = inputs" );
            sourceCodeContextCopy.DecreaseTab();
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}};" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{processVariable}.StartProcessing();" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}RepositoryStatus.SetToQueriesNotAllowed();" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}Outputs = new {processDeclarationNodeBase.ProcessQualifiedNameNode.Name}ServiceOutputs( {processVariable}.Outputs );" );
            sourceCodeContextCopy.DecreaseTab();
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
            outputFile.WriteLine();
            // "return this;" is written after the else block closes, at try-body level, so it runs
            // after both the event and the direct branch.
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}return this;" );
        }

        /// <summary>
        /// Method used to write the process assignments when process is executed without a BPE Transaction.
        /// </summary>    
        /// <param name="sourceCodeContextCopy">the source code context copy.</param>
        /// <param name="outputFile">the output file.</param>
        /// <param name="processDeclarationNodeBase">the processDeclarationNodeBase.</param>
        private static void WriteServiceOutputsAssignment( SourceCodeContext sourceCodeContextCopy, TextWriter outputFile, ProcessDeclarationNodeBase processDeclarationNodeBase ) {
            // The event branch runs the process by its process-specific qualified name through
            // EventProcess.ExecuteUnregistered and casts the result to the process type. It relies
            // on the "user" and "processInputCollection" locals emitted earlier inside the same if
            // block, so it must be written after WriteEventProcessing and
            // WriteBuildInputsCollection.
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}var businessProcess = ({sourceCodeContextCopy.ProcessName}) EventProcess.ExecuteUnregistered( \"{processDeclarationNodeBase.ProcessQualifiedNameNode.ProcessSpecificQualifiedName}\", user, processInputCollection );" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}RepositoryStatus.SetToQueriesNotAllowed();" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}Outputs = new {processDeclarationNodeBase.ProcessQualifiedNameNode.Name}ServiceOutputs( businessProcess.Outputs );" );
        }

        /// <summary>
        /// Method used to write the catch exception section.
        /// </summary>
        /// <param name="outputFile"> the output file. </param>
        /// <param name="processDeclarationNodeBase"> the declaration node base. </param>
        /// <param name="sourceCodeContextCopy">the copy of the source code context.</param>
        protected static void WriteExecuteProcessCatch( TextWriter outputFile, ProcessDeclarationNodeBase processDeclarationNodeBase, SourceCodeContext sourceCodeContextCopy ) {
            // The ValidationResultException catch must come before the general Exception catch,
            // because C# rejects a catch clause that follows one for a base exception type.
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}catch ( ValidationResultException validationResultException ) {{" );
            sourceCodeContextCopy.IncreaseTab();
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{sourceCodeContextCopy.Project.ProjectName}Logger.LogValidationResults( validationResultException.Validations );" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}Outputs = new {processDeclarationNodeBase.ProcessQualifiedNameNode.Name}ServiceOutputs {{" );
            sourceCodeContextCopy.IncreaseTab();
            // On validation failure the generated code logs the validations through the project
            // logger and returns service outputs that carry only the validations, each wrapped
            // through the ValidationResultServiceModel alias.
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}Validations = validationResultException.Validations.Select( validation => new ValidationResultServiceModel( validation ) ).ToList()" );
            sourceCodeContextCopy.DecreaseTab();
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}};" );
            outputFile.WriteLine();
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}return this;" );
            sourceCodeContextCopy.DecreaseTab();
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
            // Any other exception is wrapped in an ALDENORException whose message names the
            // process, with the original kept as the inner exception.
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}catch ( Exception exception ) {{" );
            sourceCodeContextCopy.IncreaseTab();
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}throw new ALDENORException( \"Error executing {sourceCodeContextCopy.ProcessName}\", exception );" );
            sourceCodeContextCopy.DecreaseTab();
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
        }

        /// <summary>
        /// Method used to write the forward execution finally statement
        /// </summary>
        /// <param name="outputFile">the output file.</param>
        /// <param name="sourceCodeContextCopy">the copy of the source code context.</param>
        protected static void WriteExecuteProcessFinally(TextWriter outputFile, SourceCodeContext sourceCodeContextCopy) {
            // The generated finally block runs on success, on handled validation failure and on
            // rethrow. It blocks repository queries, resets the DbContext and flushes history
            // clones, rollback files and initialized service models, so no per-call state carries
            // over to the next call.
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}finally {{" );
            sourceCodeContextCopy.IncreaseTab();
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}RepositoryStatus.SetToQueriesNotAllowed();");
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}EntityRepository.ResetDbContext();" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}HistoryCloneManager.FlushCloneInstances();" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}ALDENORFileRepository.FlushFilesToRollback();" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}ServiceModelFactory.FlushInitializedModels();" );
            sourceCodeContextCopy.DecreaseTab();
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
        }

        /// <summary>
        /// Method used to write the close brace.
        /// </summary>
        /// <param name="outputFile"> the output file. </param>
        /// <param name="sourceCodeContextCopy"> the source code header copy. </param>
        protected static void WriteCloseBrace( TextWriter outputFile, SourceCodeContext sourceCodeContextCopy ) {
            // The tab is lowered before writing, so the brace lines up with the statement that
            // opened the block whose helper raised the tab.
            sourceCodeContextCopy.DecreaseTab();
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
        }

        /// <summary>
        /// Method used to write the inner class service inputs
        /// </summary>
        /// <param name="sourceCodeContext"> the source code context. </param>
        /// <param name="outputFile"> the output file. </param>
        /// <param name="processDeclarationNodeBase"> the process declaration node base. </param>
        /// <param name="processInputsNode"> The process Input Node Base </param>
        protected static void WriteServiceInputs(SourceCodeContext sourceCodeContext, TextWriter outputFile, ProcessDeclarationNodeBase processDeclarationNodeBase, ProcessInputsNode processInputsNode) {
            // Works on a private copy so the class body indentation does not leak back to
            // GenerateSource. The class is written at the caller's level, which is namespace-body
            // level, making it a sibling of the service process class rather than a nested class.
            var sourceCodeContextCopy = sourceCodeContext.CreateCopy();

            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// <summary>" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// Service Inputs" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// </summary>" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}[DataContract]" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public class {processDeclarationNodeBase.ProcessQualifiedNameNode.Name}ServiceInputs : ServiceProcessInputs {{" );
            sourceCodeContextCopy.IncreaseTab();
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public {processDeclarationNodeBase.ProcessQualifiedNameNode.Name}ServiceInputs() {{}}" );
            outputFile.WriteLine();

            // UserHostAddress is filtered out by its raw Name here, so it is neither a contract
            // member nor assigned in Convert. The generated Execute code sets it from the remote
            // endpoint instead.
            var processInputDeclarations = processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes.Where(variableDeclarationNode => variableDeclarationNode.VariableNameNode.Name != "UserHostAddress").ToList();
            // Only QueryService uses statements are passed to the type mapping, because those are
            // the types whose plain name is used as the service type.
            var queryServiceUsingStatements = processDeclarationNodeBase.ProcessBodyNode.UsesStatementsNode.UsesStatementNodes.Where( usesStatementNode => usesStatementNode.UsesStatementType == "QueryService" ).ToList();

            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// <summary>" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// Gets or sets a value indicating whether the input is from event or not." );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// </summary>" );
            // IsEvent takes DataMember order 1, so the declared inputs are numbered from 2 in
            // declaration order. Reordering or inserting inputs changes the order numbers that
            // serialized clients see.
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}[DataMember( Order = 1 )]" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public bool IsEvent {{ get; set; }}" );
            outputFile.WriteLine();

            var dataMembereOrderValue = 2;

            foreach ( var variableDeclarationNode in processInputDeclarations ) {
                var variableType = GetServiceVariableType( variableDeclarationNode, queryServiceUsingStatements );
                // Any mapped type name containing "Decimal" gets the CompatibilityLevel Level240
                // attribute. For example, inputs Amount of type Decimal and Code of type string
                // produce Amount with order 2 and the attribute, and Code with order 3 without it.
                // NullableDecimal maps to "Decimal?" and also matches.
                if (variableType.Contains( "Decimal" )) {
                    outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}[DataMember( Order = {dataMembereOrderValue} ), CompatibilityLevel( CompatibilityLevel.Level240 )]" );
                }
                else {
                    outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}[DataMember( Order = {dataMembereOrderValue} )]" );
                }
                var variableNameValue = variableDeclarationNode.VariableNameNode.GenerateSource( sourceCodeContextCopy );
                // A list declaration becomes a List of the mapped element type. The element type
                // is mapped from ListType rather than VariableType.
                if ( variableDeclarationNode.IsList ) {
                    outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public List<{variableType}> {variableNameValue} {{ get; set; }}" );
                }
                else {
                    outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public {variableType} {variableNameValue} {{ get; set; }}" );
                }
                outputFile.WriteLine();
                dataMembereOrderValue++;
            }

            // Emits a static Convert method that builds the process-specific inputs object from
            // the service inputs. WriteConvertInputs calls it in the generated Execute method.
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public static {processDeclarationNodeBase.ProcessQualifiedNameNode.ProcessSpecificName}Inputs Convert( {processDeclarationNodeBase.ProcessQualifiedNameNode.Name}ServiceInputs inputs ) {{" );
            sourceCodeContextCopy.IncreaseTab();
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}return new {processDeclarationNodeBase.ProcessQualifiedNameNode.ProcessSpecificName}Inputs {{" );
            sourceCodeContextCopy.IncreaseTab();

            var index = 0;

            foreach (var variableDeclarationNode in processInputDeclarations) {
                string processInputAssignment;
                var variableNameValue = variableDeclarationNode.VariableNameNode.GenerateSource( sourceCodeContextCopy );
                var variableType = GetServiceVariableType( variableDeclarationNode, queryServiceUsingStatements );

                // List rules: a YesNoQuestion list is cast back element by element from bool;
                // entity and ServiceModel lists go through the element type's static Convert; any
                // other list is assigned as is. Each converting form keeps null as null instead of
                // calling Select on it.
                if (variableDeclarationNode.IsList) {
                    if (variableDeclarationNode.ListType == "YesNoQuestion") {
                        processInputAssignment = $"{variableNameValue} = inputs.{variableNameValue} == null ? null : inputs.{variableNameValue}.Select( boolean => ( YesNoQuestion )boolean ).ToList()";
                    }
                    else if ( variableDeclarationNode.EntityDeclarationNode != null ) {
                        processInputAssignment = $"{variableNameValue} = inputs.{variableNameValue} == null ? null : inputs.{variableNameValue}.Select( {variableType}.Convert ).ToList()";
                    }
                    else if ( variableType.EndsWith( "ServiceModel" ) ) {
                        processInputAssignment = $"{variableNameValue} = inputs.{variableNameValue} == null ? null : inputs.{variableNameValue}.Select( {variableType}.Convert ).ToList()";
                    }
                    else {
                        processInputAssignment = $"{variableNameValue} = inputs.{variableNameValue}";
                    }
                }
                else {
                    // Single values of an entity type, other than YesNoQuestion, or of a type
                    // mapped to a ServiceModel name go through {Type}.Convert. Other values, such
                    // as int or DateTime?, are copied directly.
                    if ((variableDeclarationNode.EntityDeclarationNode != null) && (variableDeclarationNode.VariableType) != "YesNoQuestion") {
                        processInputAssignment = $"{variableNameValue} = {variableType}.Convert( inputs.{variableNameValue} )";
                    }
                    else if ( variableType.EndsWith( "ServiceModel" ) ) {
                        processInputAssignment = $"{variableNameValue} = {variableType}.Convert( inputs.{variableNameValue} )";
                    }
                    else {
                        processInputAssignment = $"{variableNameValue} = inputs.{variableNameValue}";
                    }
                }

                // Same trailing-comma rule as the input collection: the counter is incremented
                // first, so only the last initializer entry has no comma. If every input was
                // UserHostAddress, the initializer is empty.
                if ( ( index = index + 1 ) != processInputDeclarations.Count ) {
                    outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{processInputAssignment}," );
                }
                else {
                    outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{processInputAssignment}" );
                }
            }
            // Three decreases close the object initializer, the Convert method and the
            // ServiceInputs class, undoing the three increases above in reverse order.
            sourceCodeContextCopy.DecreaseTab();
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}};" ); // Closing for return new ProcessInputs Class
            sourceCodeContextCopy.DecreaseTab();
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" ); // Closing for Convert Function
            sourceCodeContextCopy.DecreaseTab();
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" ); // Closing for Class Service Inputs
            outputFile.WriteLine();
        }

        /// <summary>
        /// Chooses the service-side type name for a declaration, looking at ListType for lists and
        /// VariableType otherwise. Entity types other than YesNoQuestion get "ServiceModel"
        /// appended, for example Customer becomes CustomerServiceModel. Names matching a
        /// QueryService uses statement stay unchanged. Everything else goes through SyntaxReplacer
        /// keyword replacement and then the string overload.
        /// </summary>
        static string GetServiceVariableType( VariableDeclarationNode variableDeclarationNode, List<UsesStatementNode> queryServiceUsingStatements )
        {
            string variableType;

            if (variableDeclarationNode.IsList) {
                // The YesNoQuestion exclusion sends YesNoQuestion down to the string overload,
                // which maps it to bool, even when it has an entity declaration.
                if ((variableDeclarationNode.EntityDeclarationNode != null) && (variableDeclarationNode.ListType) != "YesNoQuestion") {
                    variableType = $"{variableDeclarationNode.ListType}ServiceModel";
                }
                else if ( queryServiceUsingStatements.Exists( queryServiceUsingStatement => queryServiceUsingStatement.QualifiedNameNode.Name == variableDeclarationNode.ListType ) ) {
                    variableType = $"{variableDeclarationNode.ListType}";
                }
                else {
                    variableType = GetServiceVariableType( SyntaxReplacer.PerformKeywordReplacements( variableDeclarationNode.ListType ) );
                }
            }
            else {
                if ((variableDeclarationNode.EntityDeclarationNode != null) && (variableDeclarationNode.VariableType) != "YesNoQuestion") {
                    variableType = $"{variableDeclarationNode.VariableType}ServiceModel";
                }
                else if ( queryServiceUsingStatements.Exists( queryServiceUsingStatement => queryServiceUsingStatement.QualifiedNameNode.Name == variableDeclarationNode.VariableType ) ) {
                    variableType = $"{variableDeclarationNode.VariableType}";
                }
                else {
                    variableType = GetServiceVariableType( SyntaxReplacer.PerformKeywordReplacements( variableDeclarationNode.VariableType ) );
                }
            }
            return variableType;
        }

        /// <summary>
        /// Maps grammar type names to service types: YesNoQuestion becomes bool, NullableDate
        /// becomes DateTime?, NullableDecimal becomes Decimal? and NullableInteger becomes int?.
        /// DateTime, Decimal, int and string pass through unchanged.
        /// </summary>
        static string GetServiceVariableType(string variableType)
        {
            switch( variableType ) {
                case "YesNoQuestion":
                    return "bool";
                case "NullableDate":
                    return "DateTime?";
                case "NullableDecimal":
                    return "Decimal?";
                case "NullableInteger":
                    return "int?";
                case "DateTime":
                case "Decimal":
                case "int":
                case "string":
                    return variableType;
                // Every other name gets the ServiceModel suffix. For example, Currency becomes
                // CurrencyServiceModel, which resolves only through the alias
                // WriteInternalUsingSection writes. A type added here needs a matching alias or a
                // real type with that name in the generated file's scope.
                default:
                    return $"{variableType}ServiceModel";
            }
        }

        /// <summary>
        /// Method used to write the inner class service outputs
        /// </summary>
        /// <param name="sourceCodeContext"> the source code context. </param>
        /// <param name="outputFile"> the output file. </param>
        /// <param name="processDeclarationNodeBase"> the process declaration node base. </param>
        /// <param name="processOutputsNode"> the Process output node </param>
        protected static void WriteServiceOutputs( SourceCodeContext sourceCodeContext, TextWriter outputFile, ProcessDeclarationNodeBase processDeclarationNodeBase, ProcessOutputsNode processOutputsNode ) {
            // A private copy keeps this class's indentation separate from GenerateSource. Like the
            // inputs class, it is written at namespace-body level as a sibling class.
            var sourceCodeContextCopy = sourceCodeContext.CreateCopy();

            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// <summary>" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// Service Outputs" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// </summary>" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}[DataContract]" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public class {processDeclarationNodeBase.ProcessQualifiedNameNode.Name}ServiceOutputs : ServiceProcessOutputs {{" );
            sourceCodeContextCopy.IncreaseTab();
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public {processDeclarationNodeBase.ProcessQualifiedNameNode.Name}ServiceOutputs() {{}}" );
            outputFile.WriteLine();
            // The second constructor takes the process-specific outputs and copies them through
            // Initialize. The generated Execute code uses it in both the event and the direct
            // branch.
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public {processDeclarationNodeBase.ProcessQualifiedNameNode.Name}ServiceOutputs( {processDeclarationNodeBase.ProcessQualifiedNameNode.ProcessSpecificName}Outputs outputs ) {{" );
            sourceCodeContextCopy.IncreaseTab();
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}Initialize( outputs );" );
            sourceCodeContextCopy.DecreaseTab();
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
            outputFile.WriteLine();

            var queryServiceUsingStatements = processDeclarationNodeBase.ProcessBodyNode.UsesStatementsNode.UsesStatementNodes.Where( usesStatementNode => usesStatementNode.UsesStatementType == "QueryService" ).ToList();

            // Output members are numbered from 1 because, unlike the inputs class, no IsEvent
            // member comes first. UserHostAddress is not filtered here.
            var dataMembereOrderValue = 1;

            foreach ( var variableDeclarationNode in processOutputsNode.OutputVariableDeclarationsNode.VariableDeclarationNodes ) {
                var variableType = GetServiceVariableType( variableDeclarationNode, queryServiceUsingStatements );

                if (variableType.Contains( "Decimal" )) {
                    outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}[DataMember( Order = {dataMembereOrderValue} ), CompatibilityLevel( CompatibilityLevel.Level240 )]" );
                }
                else {
                    outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}[DataMember( Order = {dataMembereOrderValue} )]" );
                }

                var variableNameValue = variableDeclarationNode.VariableNameNode.GenerateSource( sourceCodeContextCopy );
                if ( variableDeclarationNode.IsList ) {
                    outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public List<{variableType}> {variableNameValue} {{ get; set; }}" );
                }
                else {
                    outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public {variableType} {variableNameValue} {{ get; set; }}" );
                }
                outputFile.WriteLine();
                dataMembereOrderValue++;
            }

            // Initialize mirrors Convert in the opposite direction: each declared output is copied
            // from the process outputs, using the same type mapping so property types and
            // conversions agree.
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}private void Initialize( {processDeclarationNodeBase.ProcessQualifiedNameNode.ProcessSpecificName}Outputs outputs ) {{" );
            sourceCodeContextCopy.IncreaseTab();
            foreach ( var variableDeclarationNode in processOutputsNode.OutputVariableDeclarationsNode.VariableDeclarationNodes ) {
                var variableNameValue = variableDeclarationNode.VariableNameNode.GenerateSource( sourceCodeContextCopy );
                var variableType = GetServiceVariableType( variableDeclarationNode, queryServiceUsingStatements );
                if (variableDeclarationNode.IsList) {
                    // A YesNoQuestion list is cast to bool element by element. Entity and
                    // ServiceModel lists construct a new service type per element, and other lists
                    // are shared by reference. Null lists stay null.
                    if (variableDeclarationNode.ListType == "YesNoQuestion") {
                        outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{variableNameValue} = outputs.{variableNameValue} == null ? null : outputs.{variableNameValue}.Select( yesNoQuestion => ( bool )yesNoQuestion ).ToList();" );
                    }
                    else if ( variableDeclarationNode.EntityDeclarationNode != null ) {
                        outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{variableNameValue} = outputs.{variableNameValue} == null ? null : outputs.{variableNameValue}.Select( entity => new {variableType}( entity ) ).ToList();" );
                    }
                    else if ( variableType.EndsWith( "ServiceModel" ) ) {
                        outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{variableNameValue} = outputs.{variableNameValue} == null ? null : outputs.{variableNameValue}.Select( entity => new {variableType}( entity ) ).ToList();" );
                    }
                    else {
                        outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{variableNameValue} = outputs.{variableNameValue};" );
                    }
                }
                else {
                    // A single entity or ServiceModel value is wrapped by calling the service
                    // type's constructor, guarded so a null process output stays null. Primitive
                    // values are assigned directly.
                    if ((variableDeclarationNode.EntityDeclarationNode != null) && (variableDeclarationNode.VariableType) != "YesNoQuestion") {
                        outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{variableNameValue} = outputs.{variableNameValue} == null ? null : new {variableType}( outputs.{variableNameValue} );" );
                    }
                    else if ( variableType.EndsWith( "ServiceModel" ) ) {
                        outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{variableNameValue} = outputs.{variableNameValue} == null ? null : new {variableType}( outputs.{variableNameValue} );" );
                    }
                    else {
                        outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{variableNameValue} = outputs.{variableNameValue};" );
                    }
                }
            }
            // The first decrease closes Initialize and the second closes the ServiceOutputs class.
            // No blank line follows, because GenerateSource writes the namespace's closing brace
            // next.
            sourceCodeContextCopy.DecreaseTab();
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
            sourceCodeContextCopy.DecreaseTab();
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
        }
        #endregion

        #region Methods
        /// <summary>
        /// Method writing the string for the class creation.
        /// </summary>
        /// <param name="processDeclarationNodeBase"> the process declaration node</param>
        /// <param name="sourceCodeContext"> the source code context. </param>
        private static string GenerateSource( SourceCodeContext sourceCodeContext, ProcessDeclarationNodeBase processDeclarationNodeBase, ProcessInputsNode processInputsNode, ProcessOutputsNode processOutputsNode ) {
            // The generated class is assembled in memory and only returned as text. Writing it to
            // disk is left to OutputClass.
            var classTextWriter = new StringWriter();

            // All indentation changes below happen on this copy, so the caller's context keeps its
            // tab level.
            var sourceCodeContextCopy = sourceCodeContext.CreateCopy();

            WriteSystemUsingSection( sourceCodeContextCopy, classTextWriter, processDeclarationNodeBase, processInputsNode);
            // The project usings receive the original context; they ignore indentation, so this
            // makes no difference to the output.
            WriteProjectUsingStatments( sourceCodeContext, classTextWriter, processDeclarationNodeBase);
            WriteNamespace( sourceCodeContextCopy, classTextWriter, processDeclarationNodeBase);

            // Raised once for the namespace body, which holds the aliases and all three generated
            // classes.
            sourceCodeContextCopy.IncreaseTab();
            WriteInternalUsingSection( sourceCodeContextCopy, classTextWriter, processDeclarationNodeBase, processInputsNode, processOutputsNode );
            WriteClassDeclaration( sourceCodeContextCopy, classTextWriter, processDeclarationNodeBase );
            // Raised again for the service process class body and lowered before its closing
            // brace. WriteExecuteProcessMethod works on its own copy, so the tab changes it makes
            // while opening and closing blocks do not leak back here.
            sourceCodeContextCopy.IncreaseTab();
            WriteClassProperties( sourceCodeContextCopy, classTextWriter, processDeclarationNodeBase );
            WriteProcessConstructor( sourceCodeContextCopy, classTextWriter, processDeclarationNodeBase );
            WriteExecuteProcessMethod( sourceCodeContextCopy, classTextWriter, processDeclarationNodeBase, processInputsNode );
            sourceCodeContextCopy.DecreaseTab();

            // Closes the service process class before the inputs and outputs classes are written,
            // so they end up as separate classes in the namespace.
            classTextWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
            classTextWriter.WriteLine();

            WriteServiceInputs( sourceCodeContextCopy, classTextWriter, processDeclarationNodeBase, processInputsNode );
            WriteServiceOutputs( sourceCodeContextCopy, classTextWriter, processDeclarationNodeBase, processOutputsNode );

            // Lowers back to the namespace's level and closes the namespace opened by
            // WriteNamespace.
            sourceCodeContextCopy.DecreaseTab();
            classTextWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );

            return classTextWriter.ToString();
        }

        /// <summary>
        /// Method used to write the execute process method.
        /// </summary>
        /// <param name="sourceCodeContext"> the source code context. </param>
        /// <param name="outputFile"> the output file. </param>
        /// <param name="processDeclarationNodeBase"> the processDeclarationNodeBase. </param>
        /// <param name="processInputsNode"> the input variable declaration node. </param>
        static void WriteExecuteProcessMethod(SourceCodeContext sourceCodeContext, TextWriter outputFile, ProcessDeclarationNodeBase processDeclarationNodeBase, ProcessInputsNode processInputsNode) {
            // Every helper below mutates this one copy, so their call order is fixed. The
            // declaration, try and event helpers each leave a block open; the three
            // WriteCloseBrace calls close the if, the try and the method in turn.
            // WriteBehaviorProcessing supplies the else block and the return between the second
            // and third closes.
            var sourceCodeContextCopy = sourceCodeContext.CreateCopy();
            WriteExecuteProcessDeclaration(outputFile, sourceCodeContextCopy);
            WriteTry( outputFile, sourceCodeContextCopy );
            // The order also follows the generated locals: "inputs" is declared before the event
            // branch uses it, and "user" and "processInputCollection" are declared before
            // WriteServiceOutputsAssignment refers to them.
            WriteConvertInputs( outputFile, processDeclarationNodeBase, processInputsNode, sourceCodeContextCopy );
            WriteEventProcessing( outputFile, sourceCodeContextCopy );
            WriteBuildInputsCollection( outputFile, processInputsNode, sourceCodeContextCopy );
            WriteServiceOutputsAssignment( sourceCodeContextCopy, outputFile, processDeclarationNodeBase );
            WriteCloseBrace( outputFile, sourceCodeContextCopy );
            WriteBehaviorProcessing( outputFile, processDeclarationNodeBase, sourceCodeContextCopy );
            WriteCloseBrace( outputFile, sourceCodeContextCopy );
            // The catch and finally helpers open and close their own blocks, so they run at the
            // level left after the try's closing brace. They must come after that close and before
            // the method's final one.
            WriteExecuteProcessCatch( outputFile, processDeclarationNodeBase, sourceCodeContextCopy );
            WriteExecuteProcessFinally( outputFile, sourceCodeContextCopy);
            WriteCloseBrace( outputFile, sourceCodeContextCopy );
        }
        #endregion
    }
}
