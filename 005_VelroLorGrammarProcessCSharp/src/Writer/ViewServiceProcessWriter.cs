/*
 * Generates the C# source for one view process's service-process class and writes it to disk, but
 * only when the target file does not exist yet. OutputClass builds the path and calls
 * GenerateSource, which fills a StringWriter by calling the writer methods in a fixed order:
 * usings, namespace opening, type aliases, class header, properties, constructor and the
 * ExecuteForwardProcessing override, then the class's closing brace, the Inputs and Outputs
 * data-contract classes, and finally the namespace's closing brace. Indentation is carried by a
 * SourceCodeContext whose tab level each writer raises and lowers in matched pairs.
 * GetServiceVariableType decides how each declared variable is typed on the service side, and
 * every property, alias and conversion the writers emit follows that choice.
 */
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Process.Node;
using VelroLor.Grammar.Common.Extensions;

namespace VelroLor.Grammar.Process.CSharp.Writer
{
    /// <summary>
    /// Has no fields and only static members, so every method works purely through its parameters
    /// and the TextWriter it is given.
    /// </summary>
    public class ViewServiceProcessWriter
    {
        #region Public Static Methods

        /// <summary>
        /// Entry point. The two nodes supply the variables that become the Inputs and Outputs
        /// classes, while the declaration node supplies names, namespaces and uses statements.
        /// </summary>
        public static void OutputClass( SourceCodeContext sourceCodeContext, ViewProcessDeclarationNode viewProcessDeclarationNode, ProcessInputsNode processInputsNode, ProcessOutputsNode processOutputsNode )
        {
            // Path and file name are fixed by the process's qualified name, so each view process
            // maps to exactly one generated file.
            var outputFileName = PopulateOutputFilePath( sourceCodeContext, viewProcessDeclarationNode );

            // An existing file is left untouched. Changes to this generator reach already
            // generated files only after they are deleted.
            if ( !File.Exists( outputFileName ) )
            {
                // Generation runs only on this branch, so nothing is built when the file already
                // exists.
                var source = GenerateSource( sourceCodeContext, viewProcessDeclarationNode, processInputsNode, processOutputsNode );
                // Writes the whole class text in one call once it has been built in memory.
                FileWriter.Write( outputFileName, source );
            }
        }

        #endregion

        #region Private Static Methods

        /// <summary>
        /// Builds Library, then the optional library name, then
        /// View\Service\Process\&lt;group&gt;&lt;owner&gt;\&lt;Name&gt;ServiceProcess.cs under the
        /// output path. For example, output path "out", library "Sales", group "Admin", owner
        /// "Orders" and name "Approve" give
        /// out\Library\Sales\View\Service\Process\AdminOrders\ApproveServiceProcess.cs.
        /// </summary>
        private static string PopulateOutputFilePath( SourceCodeContext sourceCodeContext, ViewProcessDeclarationNode viewProcessDeclarationNode )
        {
            var libraryPath = $"{sourceCodeContext.OutputPath}\\Library";
            // The library name depends on whether the build is an implementation build, so the
            // same process can land in different folders for different builds.
            var libraryName = viewProcessDeclarationNode.ProcessQualifiedNameNode.GetLibraryName( sourceCodeContext.Build.IsImplementation );

            // A null library name drops that folder level entirely rather than adding an empty
            // segment.
            if ( libraryName != null )
                libraryPath = $"{libraryPath}\\{libraryName}";

            libraryPath = $"{libraryPath}\\View\\Service\\Process";
            // Group and owner names are joined with no separator. The same joined pair appears in
            // the generated namespace written by WriteNamespace.
            libraryPath = $"{libraryPath}\\{viewProcessDeclarationNode.ProcessQualifiedNameNode.ViewOwnerGroupName}{viewProcessDeclarationNode.ProcessQualifiedNameNode.OwnerName}";

            // The file name repeats the generated class name "<Name>ServiceProcess", which keeps
            // file and class in step.
            return $"{libraryPath}\\{viewProcessDeclarationNode.ProcessQualifiedNameNode.Name}ServiceProcess.cs";
        }

        /// <summary>
        /// Assembles the file in a fixed order. The brace opened by WriteNamespace is closed at the
        /// end, and the brace opened by WriteClassDeclaration is closed before the Inputs and
        /// Outputs classes are written. As a result, those two classes are siblings of the service
        /// process inside the namespace rather than nested in it.
        /// </summary>
        private static string GenerateSource( SourceCodeContext sourceCodeContext, ViewProcessDeclarationNode viewProcessDeclarationNode, ProcessInputsNode processInputsNode, ProcessOutputsNode processOutputsNode )
        {
            var stringWriter = new StringWriter();
            // Works on a copy so the tab changes below are made on the copy rather than on the
            // caller's context.
            var localSourceCodeContext = sourceCodeContext.CreateCopy();

            // File-level usings are written before the namespace, at the starting indentation.
            WriteUsingSection( localSourceCodeContext, stringWriter, viewProcessDeclarationNode, processInputsNode );
            WriteNamespace( localSourceCodeContext, stringWriter, viewProcessDeclarationNode );
            // One level in for everything inside the namespace, including the alias usings written
            // next.
            localSourceCodeContext.IncreaseTab();

            // Alias usings must come before the class, because the property types and conversions
            // emitted later refer to these alias names.
            WriteInternalUsingSection( localSourceCodeContext, stringWriter, viewProcessDeclarationNode, processInputsNode, processOutputsNode );

            WriteClassDeclaration( localSourceCodeContext, stringWriter, viewProcessDeclarationNode );
            // One more level for the members of the service process class.
            localSourceCodeContext.IncreaseTab();

            WriteClassProperties( localSourceCodeContext, stringWriter, viewProcessDeclarationNode );
            WriteProcessConstructor( localSourceCodeContext, stringWriter, viewProcessDeclarationNode );
            // The override is the last member of the class; the brace written after it closes the
            // class.
            WriteExecuteProcessMethod( localSourceCodeContext, stringWriter, viewProcessDeclarationNode, processInputsNode );

            // Back to namespace level to close the class brace left open by WriteClassDeclaration.
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            // Inputs and Outputs classes are written at namespace level, after the service process
            // class is closed.
            WriteServiceInputs( localSourceCodeContext, stringWriter, viewProcessDeclarationNode, processInputsNode );
            WriteServiceOutputs( localSourceCodeContext, stringWriter, viewProcessDeclarationNode, processOutputsNode );

            // Returns to the starting level for the namespace's closing brace.
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );

            return stringWriter.ToString();
        }

        /// <summary>
        /// Writes the usings that sit outside the namespace. The fixed ones come first, then the
        /// project-level namespaces, then the process's own namespace.
        /// </summary>
        private static void WriteUsingSection( SourceCodeContext sourceCodeContext, TextWriter outputFile, ViewProcessDeclarationNode viewProcessDeclarationNode, ProcessInputsNode processInputsNode )
        {
            outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System;" );
            outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
            outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Linq;" );
            outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Runtime.Serialization;" );

            // The ServiceModel imports are added only when there is a string input whose generated
            // name is UserHostAddress. WriteExecuteProcessMethod checks the same condition before
            // emitting code that uses OperationContext and RemoteEndpointMessageProperty, so both
            // checks must stay in step.
            if ( processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes.Exists( variableDeclarationNode => variableDeclarationNode.VariableType == "string" && variableDeclarationNode.VariableNameNode.GenerateSource( sourceCodeContext ) == "UserHostAddress" ) )
            {
                outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.ServiceModel;" );
                outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.ServiceModel.Channels;" );
            }

            // Blank lines only separate the groups of usings in the generated file.
            outputFile.WriteLine();
            outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Process;" );
            outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Repository;" );
            outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Utility;" );
            outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.CustomException;" );

            outputFile.WriteLine();
            // These lines take no padding, while the fixed usings above are padded with the
            // current indentation.
            outputFile.WriteLine( "using {0}.CustomException;", sourceCodeContext.Project.ProjectName );
            outputFile.WriteLine( "using {0}.Model;", sourceCodeContext.Project.ProjectName );
            outputFile.WriteLine( "using {0}.Process;", sourceCodeContext.Project.ProjectName );
            outputFile.WriteLine( "using {0}.Repository;", sourceCodeContext.Project.ProjectName );
            outputFile.WriteLine( "using {0}.Utility;", sourceCodeContext.Project.ProjectName );
            // Brings in the process's own namespace, where the process class and its Inputs and
            // Outputs types referenced by the generated code are expected to live.
            outputFile.WriteLine( "using {0};", viewProcessDeclarationNode.ProcessQualifiedNameNode.ProcessSpecificNamespace );
            outputFile.WriteLine();
        }

        /// <summary>
        /// Opens the namespace "&lt;Project&gt;.View.&lt;group&gt;&lt;owner&gt;.Service" and leaves
        /// the brace open; the doubled brace in the format string emits a single literal brace.
        /// </summary>
        private static void WriteNamespace( SourceCodeContext sourceCodeContext, TextWriter outputFile, ViewProcessDeclarationNode viewProcessDeclarationNode )
        {
            outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "namespace {0}.View.{1}{2}.Service {{", sourceCodeContext.Project.ProjectName, viewProcessDeclarationNode.ProcessQualifiedNameNode.ViewOwnerGroupName, viewProcessDeclarationNode.ProcessQualifiedNameNode.OwnerName );
        }

        /// <summary>
        /// Writes using-alias directives inside the namespace so that short names, such as
        /// CustomerServiceModel, resolve in the generated properties and conversions.
        /// serviceUsingStatements records names already handled and starts with the
        /// ValidationResult service model, so a uses statement with that full name is skipped.
        /// </summary>
        private static void WriteInternalUsingSection( SourceCodeContext sourceCodeContext, TextWriter outputFile, ViewProcessDeclarationNode viewProcessDeclarationNode, ProcessInputsNode processInputsNode, ProcessOutputsNode processOutputsNode )
        {
            // Indentation for the aliases comes from this copy, taken at namespace level.
            var scopedSourceCodeContext = sourceCodeContext.CreateCopy();
            var serviceUsingStatements = new System.Collections.Generic.List<string>();
            // The ValidationResultServiceModel alias is always written at the end, because the
            // generated catch block builds ValidationResultServiceModel instances whether or not
            // any variable refers to that type.
            var validationResultServiceModelName = string.Format( "{0}.Service.Model.ValidationResult", sourceCodeContext.Project.ProjectName );
            serviceUsingStatements.Add( validationResultServiceModelName );

            var variableDeclarations = new System.Collections.Generic.List<VariableDeclarationNode>();
            // Inputs and outputs are checked together, so an alias is emitted if either side uses
            // the type.
            variableDeclarations.AddRange( processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes );
            variableDeclarations.AddRange( processOutputsNode.OutputVariableDeclarationsNode.VariableDeclarationNodes );

            // Only variables tied to an entity declaration can make a uses statement resolve to
            // its service-model name.
            var entityVariables = variableDeclarations.Where( variableDeclarationNode => variableDeclarationNode.EntityDeclarationNode != null ).ToList();

            // Each uses statement of the process body is considered once, in declaration order.
            foreach ( var usesStatementNode in viewProcessDeclarationNode.ProcessBodyNode.UsesStatementsNode.UsesStatementNodes )
            {
                // Skips a uses statement whose full name is already in the list, which avoids
                // writing the same alias twice.
                if ( serviceUsingStatements.Contains( usesStatementNode.QualifiedNameNode.FullyQualifiedName ) ) continue;

                var entityName = usesStatementNode.QualifiedNameNode.Name;
                string fullyQualifiedName;

                // Special handling for YesNoQuestion's list references, since YesNoQuestion isn't a type
                if ( entityName == "YesNoQuestion" || usesStatementNode.UsesStatementType == "QueryService" )
                    fullyQualifiedName = usesStatementNode.QualifiedNameNode.ModelSpecificQualifiedName;
                else if ( entityVariables.Exists( entityVariableDeclarationNode => entityVariableDeclarationNode.VariableType == entityName || entityVariableDeclarationNode.ListType == entityName ) )
                {
                    // Entity types get the service-model qualified name, and the alias gains a
                    // ServiceModel suffix. A used entity Customer held by a variable becomes
                    // "using CustomerServiceModel = <service model name>;", matching the
                    // "CustomerServiceModel" type that GetServiceVariableType gives that variable.
                    fullyQualifiedName = usesStatementNode.QualifiedNameNode.ServiceModelSpecificQualifiedName;
                    entityName = $"{entityName}ServiceModel";
                }
                else
                    fullyQualifiedName = usesStatementNode.QualifiedNameNode.ModelSpecificQualifiedName;

                // The alias is written only if some variable declares the used name as its type or
                // list type. The check uses the unsuffixed name, so a uses statement that no
                // variable refers to produces no line.
                if ( variableDeclarations.Exists( variableDeclarationNode => variableDeclarationNode.VariableType == usesStatementNode.QualifiedNameNode.Name || variableDeclarationNode.ListType == usesStatementNode.QualifiedNameNode.Name ) )
                {
                    outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "using {0} = {1};", entityName, fullyQualifiedName );
                }

                // The resolved name is recorded even when no alias line was written.
                serviceUsingStatements.Add( fullyQualifiedName );
            }

            // Fixed aliases for the built-in types that GetServiceVariableType maps to
            // "<type>ServiceModel". Each is written only when some variable uses that type
            // directly or as a list element, so the generated property types resolve.
            if ( variableDeclarations.Exists( variableDeclaration => variableDeclaration.VariableType == "NullableCurrency" || variableDeclaration.ListType == "NullableCurrency" ) )
                outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "using NullableCurrencyServiceModel = {0}.Service.Model.NullableCurrency;", sourceCodeContext.Project.ProjectName );

            if ( variableDeclarations.Exists( variableDeclaration => variableDeclaration.VariableType == "Currency" || variableDeclaration.ListType == "Currency" ) )
                outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "using CurrencyServiceModel = {0}.Service.Model.Currency;", sourceCodeContext.Project.ProjectName );

            if ( variableDeclarations.Exists( variableDeclaration => variableDeclaration.VariableType == "Test" || variableDeclaration.ListType == "Test" ) )
                outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "using TestServiceModel = {0}.Service.Model.Test;", sourceCodeContext.Project.ProjectName );

            if ( variableDeclarations.Exists( variableDeclaration => variableDeclaration.VariableType == "ALDENORFile" || variableDeclaration.ListType == "ALDENORFile" ) )
                outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "using ALDENORFileServiceModel = {0}.Service.Model.ALDENORFile;", sourceCodeContext.Project.ProjectName );

            if ( variableDeclarations.Exists( variableDeclaration => variableDeclaration.VariableType == "SecuredText" || variableDeclaration.ListType == "SecuredText" ) )
                outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "using SecuredTextServiceModel = {0}.Service.Model.SecuredText;", sourceCodeContext.Project.ProjectName );

            // Written at the end of the alias block, unconditionally.
            outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "using ValidationResultServiceModel = {0};", validationResultServiceModelName );
            outputFile.WriteLine();
        }

        /// <summary>
        /// Writes the doc comment and the class header "public class &lt;Name&gt;ServiceProcess :
        /// &lt;Project&gt;ServiceProcess" and leaves the opening brace for GenerateSource to close.
        /// For project "Shop" and name "Approve", the header is "public class ApproveServiceProcess
        /// : ShopServiceProcess".
        /// </summary>
        private static void WriteClassDeclaration( SourceCodeContext sourceCodeContext, StringWriter stringWriter, ViewProcessDeclarationNode viewProcessDeclarationNode )
        {
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// Class housing the logic for {0}Service", viewProcessDeclarationNode.ProcessQualifiedNameNode.Name );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The doubled brace in the format string emits the single opening brace of the class.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public class {0}ServiceProcess : {1}ServiceProcess {{", viewProcessDeclarationNode.ProcessQualifiedNameNode.Name, sourceCodeContext.Project.ProjectName );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Emits typed Inputs and Outputs properties and the IsServiceEvent flag that
        /// ExecuteForwardProcessing branches on. The new modifier hides any inherited member with
        /// the same name.
        /// </summary>
        private static void WriteClassProperties( SourceCodeContext sourceCodeContext, StringWriter stringWriter, ViewProcessDeclarationNode viewProcessDeclarationNode )
        {
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// Service process inputs" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // In the format string, "{{ get; set; }}" produces "{ get; set; }", and {0} is the
            // process name.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public new {0}ServiceInputs Inputs {{ get; set; }}", viewProcessDeclarationNode.ProcessQualifiedNameNode.Name );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// Service process outputs" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public new {0}ServiceOutputs Outputs {{ get; set; }}", viewProcessDeclarationNode.ProcessQualifiedNameNode.Name );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// Determines if the service will be called as an event" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The format argument is not referenced by the format string, so the property line is
            // written exactly as shown.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public bool IsServiceEvent {{ get; set; }}", viewProcessDeclarationNode.ProcessQualifiedNameNode.ProcessSpecificName );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Emits the parameterless constructor, which names the process and creates empty Inputs
        /// and Outputs objects. As a result, Inputs is never null when the generated
        /// ExecuteForwardProcessing converts it unless a caller replaces it.
        /// </summary>
        private static void WriteProcessConstructor( SourceCodeContext sourceCodeContext, StringWriter stringWriter, ViewProcessDeclarationNode viewProcessDeclarationNode )
        {
            var scopedSourceCodeContext = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "/// Default parameter-less constructor" );
            stringWriter.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The constructor body is written one level deeper on the scoped copy, which is
            // lowered again before its closing brace.
            stringWriter.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "public {0}ServiceProcess() {{", viewProcessDeclarationNode.ProcessQualifiedNameNode.Name );
            scopedSourceCodeContext.IncreaseTab();
            // The Name value is the class name in quotes, for example "ApproveServiceProcess".
            stringWriter.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "Name = \"{0}ServiceProcess\";", viewProcessDeclarationNode.ProcessQualifiedNameNode.Name );
            stringWriter.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "Inputs = new {0}ServiceInputs();", viewProcessDeclarationNode.ProcessQualifiedNameNode.Name );
            stringWriter.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "Outputs = new {0}ServiceOutputs();", viewProcessDeclarationNode.ProcessQualifiedNameNode.Name );
            scopedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Emits the "&lt;Name&gt;ServiceInputs" data contract, with one DataMember property per
        /// input, plus a static Convert that builds the process's own Inputs object. Property types
        /// come from GetServiceVariableType, and Convert maps each property back with the matching
        /// conversion.
        /// </summary>
        private static void WriteServiceInputs( SourceCodeContext sourceCodeContext, TextWriter outputFile, ViewProcessDeclarationNode viewProcessDeclarationNode, ProcessInputsNode processInputsNode )
        {
            var scopedSourceCodeContext = sourceCodeContext.CreateCopy();

            // ReSharper disable once TooManyChainedReferences
            var inputVariableDeclarations = processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes.Where( variableDeclarationNode => variableDeclarationNode.VariableNameNode.Name != "UserHostAddress" ).ToList();
            // Uses statements of type QueryService keep their plain names as property types in
            // GetServiceVariableType.
            var queryServiceUsingStatements = viewProcessDeclarationNode.ProcessBodyNode.UsesStatementsNode.UsesStatementNodes.Where( usesStatementNode => usesStatementNode.UsesStatementType == "QueryService" ).ToList();

            outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "/// Service Inputs" );
            outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "[DataContract]" );
            outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "public class {0}ServiceInputs : ServiceProcessInputs {{", viewProcessDeclarationNode.ProcessQualifiedNameNode.Name );
            scopedSourceCodeContext.IncreaseTab();
            // The explicit parameterless constructor has an empty body.
            outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "public {0}ServiceInputs() {{}}", viewProcessDeclarationNode.ProcessQualifiedNameNode.Name );
            outputFile.WriteLine();


            // The UserHostAddress input has already been filtered out by name, so it never becomes
            // a serialized member; it is filled in from the endpoint at execution time instead.
            foreach ( var inputVariableDeclarationNode in inputVariableDeclarations )
            {
                outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "[DataMember]" );

                var variableName = inputVariableDeclarationNode.VariableNameNode.GenerateSource( scopedSourceCodeContext );
                // The same type is recomputed in the Convert loop below, so a property's declared
                // type and its conversion always agree.
                var variableType = GetServiceVariableType( inputVariableDeclarationNode, queryServiceUsingStatements );

                // List inputs become List<T> of the element's service type; all other inputs
                // become plain properties.
                if ( inputVariableDeclarationNode.IsList )
                    outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "public List<{0}> {1} {{ get; set; }}", variableType, variableName );
                else
                    outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "public {0} {1} {{ get; set; }}", variableType, variableName );

                outputFile.WriteLine();
            }

            // Convert turns service inputs into "<ProcessSpecificName>Inputs", the type the
            // generated execute method passes to the process.
            outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "public static {0}Inputs Convert( {1}ServiceInputs inputs ) {{", viewProcessDeclarationNode.ProcessQualifiedNameNode.ProcessSpecificName, viewProcessDeclarationNode.ProcessQualifiedNameNode.Name );
            scopedSourceCodeContext.IncreaseTab();
            outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "return new {0}Inputs {{", viewProcessDeclarationNode.ProcessQualifiedNameNode.ProcessSpecificName );
            scopedSourceCodeContext.IncreaseTab();

            // Counts the entries written so that every initializer entry except the last ends with
            // a comma.
            var variableCount = 0;

            foreach ( var inputVariableDeclarationNode in inputVariableDeclarations )
            {
                var variableName = inputVariableDeclarationNode.VariableNameNode.GenerateSource( scopedSourceCodeContext );
                var variableType = GetServiceVariableType( inputVariableDeclarationNode, queryServiceUsingStatements );

                string mapping;
                // Lists are mapped element by element, and a null list stays null in the generated
                // expression. YesNoQuestion elements are cast from bool, entity and service-model
                // elements go through "<type>.Convert", and anything else is assigned as it is.
                if ( inputVariableDeclarationNode.IsList )
                {
                    if ( inputVariableDeclarationNode.ListType == "YesNoQuestion" )
                        mapping = $"{variableName} = inputs.{variableName} == null ? null : inputs.{variableName}.Select( boolean => ( YesNoQuestion )boolean ).ToList()";
                    else if ( inputVariableDeclarationNode.EntityDeclarationNode != null )
                        mapping = $"{variableName} = inputs.{variableName} == null ? null : inputs.{variableName}.Select( {variableType}.Convert ).ToList()";
                    else if ( variableType.EndsWith( "ServiceModel" ) )
                        mapping = $"{variableName} = inputs.{variableName} == null ? null : inputs.{variableName}.Select( {variableType}.Convert ).ToList()";
                    else
                        mapping = $"{variableName} = inputs.{variableName}";
                }
                else
                {
                    // For a single value, an entity (other than YesNoQuestion) or any type ending
                    // in ServiceModel is mapped with "<type>.Convert( inputs.<name> )". Other
                    // values, including YesNoQuestion typed as bool, are assigned directly.
                    if ( inputVariableDeclarationNode.EntityDeclarationNode != null && inputVariableDeclarationNode.VariableType != "YesNoQuestion" )
                        mapping= $"{variableName} = {variableType}.Convert( inputs.{variableName} )";
                    else if ( variableType.EndsWith( "ServiceModel" ) )
                        mapping= $"{variableName} = {variableType}.Convert( inputs.{variableName} )";
                    else
                        mapping= $"{variableName} = inputs.{variableName}";
                }

                // The pre-increment compares the running count with the total. With three inputs,
                // entries one and two get a trailing comma and the third does not; with no inputs,
                // the initializer is empty.
                if ( ++variableCount != inputVariableDeclarations.Count )
                    outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "{0},", mapping);
                else
                    outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + mapping );
            }

            // Three levels are closed here: the initializer, the Convert method and the Inputs
            // class, matching the three raises above.
            scopedSourceCodeContext.DecreaseTab();
            outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "};" );
            scopedSourceCodeContext.DecreaseTab();
            outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            scopedSourceCodeContext.DecreaseTab();
            outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            outputFile.WriteLine();
        }

        /// <summary>
        /// Emits the "&lt;Name&gt;ServiceOutputs" data contract. Its constructor takes the
        /// process's Outputs and fills every property through a private Initialize method. Unlike
        /// inputs, every output variable is included.
        /// </summary>
        private static void WriteServiceOutputs( SourceCodeContext sourceCodeContext, TextWriter outputFile, ViewProcessDeclarationNode viewProcessDeclarationNode, ProcessOutputsNode processOutputsNode )
        {
            var scopedSourceCodeContext = sourceCodeContext.CreateCopy();

            outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "/// Service Outputs" );
            outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "[DataContract]" );
            outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "public class {0}ServiceOutputs : ServiceProcessOutputs {{", viewProcessDeclarationNode.ProcessQualifiedNameNode.Name );
            scopedSourceCodeContext.IncreaseTab();
            outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "public {0}ServiceOutputs() {{}}", viewProcessDeclarationNode.ProcessQualifiedNameNode.Name );
            outputFile.WriteLine();
            // This constructor is what the generated execute method calls to wrap the process
            // outputs.
            outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "public {0}ServiceOutputs( {1}Outputs outputs ) {{", viewProcessDeclarationNode.ProcessQualifiedNameNode.Name, viewProcessDeclarationNode.ProcessQualifiedNameNode.ProcessSpecificName );
            scopedSourceCodeContext.IncreaseTab();
            // Initialize is emitted further down, after the properties.
            outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "Initialize( outputs );" );
            scopedSourceCodeContext.DecreaseTab();
            outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            outputFile.WriteLine();

            // This is the same QueryService filter as the one in WriteServiceInputs, so types on
            // both sides are resolved the same way.
            var queryServiceUsingStatements = viewProcessDeclarationNode.ProcessBodyNode.UsesStatementsNode.UsesStatementNodes.Where( usesStatementNode => usesStatementNode.UsesStatementType == "QueryService" ).ToList();
            // One DataMember property per output, typed by GetServiceVariableType.
            foreach ( var outputVariableDeclarationNode in processOutputsNode.OutputVariableDeclarationsNode.VariableDeclarationNodes )
            {
                outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "[DataMember]" );

                var variableName = outputVariableDeclarationNode.VariableNameNode.GenerateSource(scopedSourceCodeContext);
                var variableType = GetServiceVariableType( outputVariableDeclarationNode, queryServiceUsingStatements );


                if ( outputVariableDeclarationNode.IsList )
                    outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "public List<{0}> {1} {{ get; set; }}", variableType, variableName );
                else
                    outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "public {0} {1} {{ get; set; }}", variableType, variableName );

                outputFile.WriteLine();
            }

            outputFile.WriteLine();
            // Initialize reverses the input mapping. Values go from the process outputs into
            // service types by constructing the service model from each entity, rather than by
            // calling Convert.
            outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "private void Initialize( {0}Outputs outputs ) {{", viewProcessDeclarationNode.ProcessQualifiedNameNode.ProcessSpecificName );
            scopedSourceCodeContext.IncreaseTab();

            foreach ( var outputVariableDeclarationNode in processOutputsNode.OutputVariableDeclarationsNode.VariableDeclarationNodes )
            {
                var variableName = outputVariableDeclarationNode.VariableNameNode.GenerateSource( scopedSourceCodeContext );
                var variableType = GetServiceVariableType(outputVariableDeclarationNode, queryServiceUsingStatements);

                if ( outputVariableDeclarationNode.IsList )
                {
                    // In a list of YesNoQuestion, each element is cast to bool. For entity and
                    // service-model lists, each element is wrapped with "new <type>( entity )". A
                    // null source list stays null.
                    if ( outputVariableDeclarationNode.ListType == "YesNoQuestion" )
                        outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "{0} = outputs.{0} == null ? null : outputs.{0}.Select( yesNoQuestion => ( bool )yesNoQuestion ).ToList();", variableName, variableType );
                    else if ( outputVariableDeclarationNode.EntityDeclarationNode != null )
                        outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "{0} = outputs.{0} == null ? null : outputs.{0}.Select( entity => new {1}( entity ) ).ToList();", variableName, variableType );
                    else if ( variableType.EndsWith("ServiceModel") )
                        outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "{0} = outputs.{0} == null ? null : outputs.{0}.Select( entity => new {1}( entity ) ).ToList();", variableName, variableType );
                    else
                        outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "{0} = outputs.{0};", variableName );
                }
                else
                {
                    // A single entity or service-model value is wrapped only when it is not null;
                    // otherwise the property is set to null. Every other output is copied
                    // directly.
                    if ( outputVariableDeclarationNode.EntityDeclarationNode != null && outputVariableDeclarationNode.VariableType != "YesNoQuestion" )
                        outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "{0} = outputs.{0} == null ? null : new {1}( outputs.{0} );", variableName, variableType );
                    else if ( variableType.EndsWith("ServiceModel") )
                        outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "{0} = outputs.{0} == null ? null : new {1}( outputs.{0} );", variableName, variableType );
                    else
                        outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "{0} = outputs.{0};", variableName );
                }
            }

            // Closes Initialize and then the Outputs class. That is three lowerings in total,
            // counting the one after the constructor, matching the three raises.
            scopedSourceCodeContext.DecreaseTab();
            outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            scopedSourceCodeContext.DecreaseTab();
            outputFile.WriteLine( "".PadLeft( scopedSourceCodeContext.CurrentIndentationAmount ) + "}" );
        }

        /// <summary>
        /// Chooses the service-side type for a variable, using the element type for lists. The
        /// checks run in order. An entity other than YesNoQuestion becomes
        /// "&lt;type&gt;ServiceModel". A name that matches a QueryService uses statement is kept as
        /// written. Anything else goes through keyword replacement and the string overload.
        /// </summary>
        private static string GetServiceVariableType( VariableDeclarationNode variableDeclarationNode, System.Collections.Generic.List<UsesStatementNode> queryServiceUsingStatements )
        {
            string variableType;

            if ( variableDeclarationNode.IsList )
            {
                // YesNoQuestion is excluded from the entity rule, so it falls through to the
                // switch and becomes bool rather than YesNoQuestionServiceModel.
                if ( variableDeclarationNode.EntityDeclarationNode != null && variableDeclarationNode.ListType != "YesNoQuestion" )
                    variableType = $"{variableDeclarationNode.ListType}ServiceModel";
                else if ( queryServiceUsingStatements.Exists( queryServiceUsingStatement => queryServiceUsingStatement.QualifiedNameNode.Name == variableDeclarationNode.ListType ) )
                    variableType = $"{variableDeclarationNode.ListType}";
                else
                    variableType = GetServiceVariableType( SyntaxReplacer.PerformKeywordReplacements( variableDeclarationNode.ListType ) );
            }
            else
            {
                // This is the same sequence as for lists, applied to the variable's own type. For
                // example, an entity type Customer becomes CustomerServiceModel.
                if ( variableDeclarationNode.EntityDeclarationNode != null && variableDeclarationNode.VariableType != "YesNoQuestion" )
                    variableType = $"{variableDeclarationNode.VariableType}ServiceModel";
                else if ( queryServiceUsingStatements.Exists( queryServiceUsingStatement => queryServiceUsingStatement.QualifiedNameNode.Name == variableDeclarationNode.VariableType ) )
                    variableType = $"{variableDeclarationNode.VariableType}";
                else
                    variableType = GetServiceVariableType( SyntaxReplacer.PerformKeywordReplacements( variableDeclarationNode.VariableType ) );
            }

            // The result is used as written in property declarations and conversion expressions,
            // so it has to name a type that the usings and aliases make visible.
            return variableType;
        }

        /// <summary>
        /// Maps the result of keyword replacement to the type used in the service contract. Any
        /// name not listed is returned unchanged.
        /// </summary>
        private static string GetServiceVariableType( string variableType )
        {
            switch ( variableType )
            {
                // YesNoQuestion is carried as bool on the service side, which is why the
                // conversions cast between the two.
                case "YesNoQuestion":
                    return "bool";
                case "NullableDate":
                    return "DateTime?";
                case "NullableDecimal":
                    return "Decimal?";
                case "NullableInteger":
                    return "int?";
                // These names resolve through the alias directives that WriteInternalUsingSection
                // writes for them. For example, Currency becomes CurrencyServiceModel.
                case "NullableCurrency":
                case "Currency":
                case "Test":
                case "ALDENORFile":
                case "SecuredText":
                case "ValidationResult":
                    return $"{variableType}ServiceModel";
                default:
                    return variableType;
            }
        }

        /// <summary>
        /// Emits the ExecuteForwardProcessing override. It converts the service inputs, runs the
        /// process either as an unregistered view event or directly, wraps its outputs, turns
        /// validation failures into outputs that carry validations, wraps any other exception, and
        /// always emits cleanup in a finally block.
        /// </summary>
        private static void WriteExecuteProcessMethod( SourceCodeContext sourceCodeContext, TextWriter outputFile, ViewProcessDeclarationNode viewProcessDeclarationNode, ProcessInputsNode processInputsNode )
        {
            // Everything below raises and lowers indentation on this copy, in matched pairs.
            var sourceCodeContextCopy = sourceCodeContext.CreateCopy();

            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// {0} Service Implementation", sourceCodeContextCopy.ProcessName );
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "protected override VelroLorProcess ExecuteForwardProcessing() {" );
            sourceCodeContextCopy.IncreaseTab();

            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "try {" );
            sourceCodeContextCopy.IncreaseTab();

            // The process inputs are built first; both execution branches below use this local.
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var inputs = {0}ServiceInputs.Convert( Inputs );", viewProcessDeclarationNode.ProcessQualifiedNameNode.Name );

            // The address is read from the incoming message's remote endpoint and placed on the
            // converted inputs. This matches the ServiceModel usings added by WriteUsingSection
            // under the same condition.
            if ( processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes.Exists( variableDeclarationNode => variableDeclarationNode.VariableType == "string" && variableDeclarationNode.VariableNameNode.GenerateSource(sourceCodeContextCopy) == "UserHostAddress" ) )
            {
                outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var messageProperties = OperationContext.Current.IncomingMessageProperties;" );
                outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var endpointProperty = messageProperties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;" );
                outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "inputs.UserHostAddress = endpointProperty.Address;" );
            }

            // Both branches of the generated if/else end by setting RepositoryStatus and wrapping
            // the process outputs.
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "if ( IsServiceEvent ) {" );
            sourceCodeContextCopy.IncreaseTab();

            // The identity type's qualified name is chosen by its model type. The generated code
            // calls LoadSystemIdentityUser on the DataTransfer-specific name when the model type
            // is DataTransfer, and on the model-specific name otherwise.
            if ( sourceCodeContextCopy.IdentityToken.ModelType == "DataTransfer" )
                outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var user = {0}.LoadSystemIdentityUser();", sourceCodeContextCopy.IdentityToken.QualifiedName.DataTransferSpecificQualifiedName);
            else
                outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var user = {0}.LoadSystemIdentityUser();", sourceCodeContextCopy.IdentityToken.QualifiedName.ModelSpecificQualifiedName);

            // This is the unfiltered input list, so UserHostAddress, when declared, is passed by
            // name with the address set above.
            var inputVariableDeclarations = processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes;
            // With no inputs, an empty collection is constructed instead of an empty initializer.
            if ( inputVariableDeclarations.Any() )
            {
                outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var processInputCollection =  new NameValuePairInputCollection {" );
                sourceCodeContextCopy.IncreaseTab();

                var variableCount = 0;

                foreach ( var inputVariableDeclarationNode in inputVariableDeclarations )
                {
                    var variableName = inputVariableDeclarationNode.VariableNameNode.GenerateSource(sourceCodeContextCopy);

                    // The same trailing-comma rule applies: for inputs A and B, the entries are {
                    // "A", inputs.A }, and then { "B", inputs.B } without a comma.
                    if ( ++variableCount != inputVariableDeclarations.Count )
                        outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{{ \"{0}\", inputs.{0} }},", variableName );
                    else
                        outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{{ \"{0}\", inputs.{0} }}", variableName );
                }

                sourceCodeContextCopy.DecreaseTab();
                outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "};" );
            }
            else
                outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var processInputCollection =  new NameValuePairInputCollection();" );

            // The event is named by the process-specific qualified name, and its result is cast to
            // the process class so that its Outputs can be read.
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var businessProcess = ({0}) EventProcess.ExecuteUnregisteredViewEvent( \"{1}\", user, processInputCollection );", sourceCodeContextCopy.ProcessName, viewProcessDeclarationNode.ProcessQualifiedNameNode.ProcessSpecificQualifiedName );
            // Emitted after the process has run and before its outputs are wrapped, in both
            // branches.
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "RepositoryStatus.SetToQueriesNotAllowed();" );
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "Outputs = new {0}ServiceOutputs( businessProcess.Outputs );", viewProcessDeclarationNode.ProcessQualifiedNameNode.Name );
            sourceCodeContextCopy.DecreaseTab();
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "else {" );
            sourceCodeContextCopy.IncreaseTab();

            // A local variable name derived from the process name is used for the directly
            // constructed process.
            var processVariableName = sourceCodeContextCopy.ProcessName.ToCamelCase();

            // The non-event path constructs the process with the converted inputs and starts it in
            // place, without a user or event dispatch.
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var {0} = new {1} {{", processVariableName, sourceCodeContextCopy.ProcessName );
            sourceCodeContextCopy.IncreaseTab();
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "Inputs = inputs" );
            sourceCodeContextCopy.DecreaseTab();
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "};" );
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0}.StartProcessing();", processVariableName );
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "RepositoryStatus.SetToQueriesNotAllowed();" );
            // This line wraps the outputs through the ServiceOutputs constructor emitted by
            // WriteServiceOutputs.
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "Outputs = new {0}ServiceOutputs( {1}.Outputs );", viewProcessDeclarationNode.ProcessQualifiedNameNode.Name, processVariableName );
            sourceCodeContextCopy.DecreaseTab();
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
            outputFile.WriteLine();
            // The success path returns the service process itself, and the validation catch below
            // does the same.
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "return this;" );
            sourceCodeContextCopy.DecreaseTab();
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" ); // End of try block

            // Validation failures are logged and returned as outputs that hold only the
            // validations. Other output values keep their defaults.
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "catch ( ValidationResultException validationResultException ) {" );
            sourceCodeContextCopy.IncreaseTab();

            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0}Logger.LogValidationResults( validationResultException.Validations );", sourceCodeContextCopy.Project.ProjectName );
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "Outputs = new {0}ServiceOutputs {{", viewProcessDeclarationNode.ProcessQualifiedNameNode.Name );
            sourceCodeContextCopy.IncreaseTab();
            // Relies on the ValidationResultServiceModel alias that WriteInternalUsingSection
            // always writes.
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "Validations = validationResultException.Validations.Select( validation => new ValidationResultServiceModel( validation ) ).ToList()" );
            sourceCodeContextCopy.DecreaseTab();
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "};" );
            outputFile.WriteLine();
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "return this;" );

            sourceCodeContextCopy.DecreaseTab();
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" ); // End of catch ( ValidationResultException validationResultException ) block

            // Any other exception is rethrown wrapped, with a message naming the process and the
            // original exception as the inner one.
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "catch ( Exception exception ) {" );
            sourceCodeContextCopy.IncreaseTab();
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "throw new ALDENORException( \"Error executing {0}\", exception );", sourceCodeContextCopy.ProcessName );
            sourceCodeContextCopy.DecreaseTab();
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" ); // End of catch ( Exception exception ) block

            // The emitted finally block runs on every exit from the generated try, including the
            // rethrow, and issues the three cleanup calls below.
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "finally {" );
            sourceCodeContextCopy.IncreaseTab();

            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "EntityRepository.ResetDbContext();" );
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "HistoryCloneManager.FlushCloneInstances();" );
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "ALDENORFileRepository.FlushFilesToRollback();" );

            sourceCodeContextCopy.DecreaseTab();
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" ); // End of finally block

            sourceCodeContextCopy.DecreaseTab();
            // Closes the generated method, bringing indentation back to the class-member level it
            // started from.
            outputFile.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
        }

        #endregion
    }
}
