/*
 * Generates the C# source of an ASP.NET Core REST controller for one process declaration and saves
 * it to a file. OutputClass builds a path from the build context and the process's qualified name,
 * has GenerateSource assemble the whole text in memory, then writes it out in one call.
 * GenerateSource emits, in order, the using directives, the namespace, alias directives for entity
 * and model types, a controller class with one action method, and, when some inputs are not
 * carried by the path, headers or query, a body class beside the controller. Indentation comes
 * from a copied SourceCodeContext whose tab level is raised and lowered around each block. Any
 * input named UserHostAddress is left out of every parameter, property and input assignment.
 */
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Process.Node;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VelroLor.Grammar.Process.CSharp.Writer
{
    /// <summary>
    /// Holds only static methods and no fields, so each call works solely from the nodes and
    /// context passed in.
    /// </summary>
    public class RestServiceControllerWriter
    {
        /// <summary>
        /// Entry point: the path is computed first, then the source text, then both are passed to
        /// FileWriter.Write.
        /// </summary>
        public static void OutputClass(
            SourceCodeContext sourceCodeContext,
            ProcessDeclarationNodeBase processDeclarationNodeBase,
            RestServiceEndpointNode restServiceEndpointNode,
            ProcessInputsNode processInputsNode,
            ProcessOutputsNode processOutputsNode )
        {
            string outputFilePath = PopulateOutputFilePath(
                sourceCodeContext,
                processDeclarationNodeBase );

            string source = GenerateSource(
                sourceCodeContext,
                processDeclarationNodeBase,
                restServiceEndpointNode,
                processInputsNode );

            FileWriter.Write( outputFilePath, source );
        }

        /// <summary>
        /// Joins the parts with hard-coded backslashes. For example, OutputPath C:\out, library
        /// name Sales, owner Orders and name Submit give
        /// C:\out\Web\Controllers\Sales\Rest\Orders\SubmitController.cs.
        /// </summary>
        private static string PopulateOutputFilePath(
            SourceCodeContext sourceCodeContext,
            ProcessDeclarationNodeBase processDeclarationNodeBase )
        {
            string outputFilePath = $"{sourceCodeContext.OutputPath}\\Web";

            // The library name depends on the IsImplementation flag of the build, which is passed
            // straight to GetLibraryName.
            string libraryName = processDeclarationNodeBase.ProcessQualifiedNameNode.GetLibraryName(
                sourceCodeContext.Build.IsImplementation );

            outputFilePath = $"{outputFilePath}\\Controllers\\{libraryName}\\Rest";

            outputFilePath = $"{outputFilePath}\\{processDeclarationNodeBase.ProcessQualifiedNameNode.OwnerName}";

            // The file name uses the same Name plus Controller suffix that WriteClassDeclaration
            // gives the generated class.
            return $"{outputFilePath}\\{processDeclarationNodeBase.ProcessQualifiedNameNode.Name}Controller.cs";
        }

        private static string GenerateSource(
            SourceCodeContext sourceCodeContext,
            ProcessDeclarationNodeBase processDeclarationNodeBase,
            RestServiceEndpointNode restServiceEndpointNode,
            ProcessInputsNode processInputsNode )
        {
            // All text is gathered here and returned as one string, so nothing reaches the file
            // until generation has finished.
            StringWriter outputFile = new StringWriter();

            // The tab changes below are made on the object CreateCopy returns, not on the context
            // handed in by the caller.
            SourceCodeContext sourceCodeContextCopy = sourceCodeContext.CreateCopy();

            WriteUsingSection(
                sourceCodeContextCopy,
                outputFile,
                processDeclarationNodeBase );

            WriteNamespace(
                sourceCodeContextCopy,
                outputFile,
                processDeclarationNodeBase );

            // One level in from the namespace brace, for the alias directives and the controller
            // class.
            sourceCodeContextCopy.IncreaseTab();

            WriteInternalUsingSection(
                sourceCodeContextCopy,
                outputFile,
                processDeclarationNodeBase,
                processInputsNode );

            WriteClassDeclaration(
                sourceCodeContextCopy,
                outputFile,
                processDeclarationNodeBase );

            // One more level for members of the controller class.
            sourceCodeContextCopy.IncreaseTab();

            WriteRestServiceMethod(
                sourceCodeContextCopy,
                outputFile,
                processDeclarationNodeBase,
                restServiceEndpointNode,
                processInputsNode );

            sourceCodeContextCopy.DecreaseTab();

            // Closes the controller class at the class indentation level.
            outputFile.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );

            // Written after the controller's closing brace, so the body class is a sibling type in
            // the namespace rather than a member of the controller.
            WriteNestedBodyWrapperClass(
                sourceCodeContextCopy,
                outputFile,
                processDeclarationNodeBase,
                restServiceEndpointNode,
                processInputsNode );

            sourceCodeContextCopy.DecreaseTab();

            // Closes the namespace opened by WriteNamespace.
            outputFile.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );

            return outputFile.ToString();
        }

        /// <summary>
        /// Writes the fixed framework usings for MVC and the Swagger annotations used by the
        /// attributes below. It also writes the service namespace built from the project and owner
        /// names: project Acme and owner Orders give using Acme.Orders.Service;.
        /// </summary>
        private static void WriteUsingSection(
            SourceCodeContext sourceCodeContext,
            TextWriter outputFile,
            ProcessDeclarationNodeBase processDeclarationNodeBase )
        {
            outputFile.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}using System;" );
            outputFile.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}using System.Collections.Generic;" );
            outputFile.WriteLine();

            outputFile.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}using Microsoft.AspNetCore.Mvc;" );
            outputFile.WriteLine();

            outputFile.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}using Swashbuckle.AspNetCore.Annotations;" );
            outputFile.WriteLine();

            outputFile.WriteLine(
              $"using {sourceCodeContext.Project.ProjectName}.{processDeclarationNodeBase.ProcessQualifiedNameNode.OwnerName}.Service;" );

            outputFile.WriteLine();
        }

        private static void WriteNamespace(
            SourceCodeContext sourceCodeContext,
            TextWriter outputFile,
            ProcessDeclarationNodeBase processDeclarationNodeBase )
        {
            // The namespace ends in the owner name, for example Acme.Controllers.Rest.Orders, and
            // its opening brace stays on this line until GenerateSource closes it.
            outputFile.WriteLine(
                $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}namespace {sourceCodeContext.Project.ProjectName}.Controllers.Rest.{processDeclarationNodeBase.ProcessQualifiedNameNode.OwnerName} {{" );
        }

        /// <summary>
        /// Writes alias directives inside the namespace. A uses statement becomes an alias only
        /// when some process input has that entity as its type or as its list element type. Five
        /// model type names are then checked against the inputs separately and aliased to the
        /// project's Service.Model namespace. A blank line follows in every case, even when no
        /// alias was written.
        /// </summary>
        private static void WriteInternalUsingSection(
            SourceCodeContext sourceCodeContext,
            TextWriter outputFile,
            ProcessDeclarationNodeBase processDeclarationNodeBase,
            ProcessInputsNode processInputsNode )
        {
            SourceCodeContext sourceCodeContextCopy = sourceCodeContext.CreateCopy();

            // Fully qualified names already handled, so each entity is considered once however
            // many uses statements name it.
            List<string> writtenUsings = new List<string>();

            foreach ( UsesStatementNode usesStatementNode in processDeclarationNodeBase.ProcessBodyNode.UsesStatementsNode.UsesStatementNodes )
            {
                if ( !writtenUsings.Contains( usesStatementNode.QualifiedNameNode.FullyQualifiedName ) )
                {
                    // The target of the alias depends on the kind of uses statement, which is
                    // passed along with the qualified name.
                    string serviceQualifiedName = usesStatementNode.QualifiedNameNode.GetTypeSpecificServiceQualifiedName(
                        usesStatementNode.UsesStatementType );

                    string entityName = usesStatementNode.QualifiedNameNode.Name;

                    // For example, a uses statement for Customer and an input of type Customer, or
                    // a list of Customer, writes using Customer = followed by the service
                    // qualified name. YesNoQuestion is excluded because GetServiceVariableType
                    // turns that type into bool, so no alias is needed.
                    if (
                        processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes.Exists(
                            variableDeclarationNode => ( variableDeclarationNode.VariableType == entityName ) || ( variableDeclarationNode.ListType == entityName ) )
                        && ( entityName != "YesNoQuestion" ) )
                    {
                        outputFile.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}using {entityName} = {serviceQualifiedName};" );
                    }

                    // The fully qualified name is recorded, matching the check above, so a repeated
                    // uses statement for the same entity is skipped.
                    writtenUsings.Add( usesStatementNode.QualifiedNameNode.FullyQualifiedName );
                }
            }

            // These checks do not depend on the uses statements. Each one writes an alias only if
            // an input's type or list element type matches the name exactly.
            if ( processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes.Exists(
                variableDeclarationNode => ( variableDeclarationNode.VariableType == "NullableCurrency" ) || ( variableDeclarationNode.ListType == "NullableCurrency" ) ) )
            {
                outputFile.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}using NullableCurrency = {sourceCodeContext.Project.ProjectName}.Service.Model.NullableCurrency;" );
            }

            if ( processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes.Exists(
                 variableDeclarationNode => ( variableDeclarationNode.VariableType == "Currency" ) || ( variableDeclarationNode.ListType == "Currency" ) ) )
            {
                outputFile.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}using Currency = {sourceCodeContext.Project.ProjectName}.Service.Model.Currency;" );
            }

            if ( processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes.Exists(
                 variableDeclarationNode => ( variableDeclarationNode.VariableType == "Test" ) || ( variableDeclarationNode.ListType == "Test" ) ) )
            {
                outputFile.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}using Test = {sourceCodeContext.Project.ProjectName}.Service.Model.Test;" );
            }

            if ( processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes.Exists(
                 variableDeclarationNode => ( variableDeclarationNode.VariableType == "ALDENORFile" ) || ( variableDeclarationNode.ListType == "ALDENORFile" ) ) )
            {
                outputFile.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}using ALDENORFile = {sourceCodeContext.Project.ProjectName}.Service.Model.ALDENORFile;" );
            }

            if ( processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes.Exists(
                 variableDeclarationNode => ( variableDeclarationNode.VariableType == "SecuredText" ) || ( variableDeclarationNode.ListType == "SecuredText" ) ) )
            {
                outputFile.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}using SecuredText = {sourceCodeContext.Project.ProjectName}.Service.Model.SecuredText;" );
            }

            outputFile.WriteLine();
        }

        /// <summary>
        /// Produces sets JSON as the response format, and Route supplies the rest/ prefix that is
        /// combined with the template on the action's Http attribute. The class brace is left open
        /// for GenerateSource to close.
        /// </summary>
        private static void WriteClassDeclaration(
            SourceCodeContext sourceCodeContext,
            TextWriter outputFile,
            ProcessDeclarationNodeBase processDeclarationNodeBase )
        {
            outputFile.WriteLine(
                $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}[Produces(\"application/json\")]" );

            outputFile.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}[Route(\"rest/\")]" );
            outputFile.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}[ApiController]" );

            outputFile.WriteLine(
                $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}public class {processDeclarationNodeBase.ProcessQualifiedNameNode.Name}Controller : ControllerBase {{" );
        }

        /// <summary>
        /// Emits the action method. This covers an XML summary, the HTTP verb attribute with the
        /// URI template, a SwaggerOperation with summary and tags, three fixed SwaggerResponse
        /// attributes, then the signature and body.
        /// </summary>
        private static void WriteRestServiceMethod(
            SourceCodeContext sourceCodeContext,
            TextWriter outputFile,
            ProcessDeclarationNodeBase processDeclarationNodeBase,
            RestServiceEndpointNode restServiceEndpointNode,
            ProcessInputsNode processInputsNode )
        {
            outputFile.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
            // The description is used twice: here with double quotes removed for the XML comment
            // text, and below unmodified as the Summary argument, where it stands as a C#
            // expression.
            outputFile.WriteLine(
                $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// {restServiceEndpointNode.DescriptionVariableAssignmentNode.InitializerValueNode.GenerateSource( sourceCodeContext ).Remove( "\"" )}" );

            outputFile.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// </summary>" );

            // The verb is stripped of quotes, lowercased and then passed through ToPascalCase to
            // form the attribute name; for example GET becomes get and then the HttpGet attribute.
            string restServiceType = restServiceEndpointNode.MethodVariableAssignmentNode.InitializerValueNode.GenerateSource( sourceCodeContext ).Remove( "\"" ).ToLower().ToPascalCase();

            // The path from the URI template sits inside the attribute and is added to the
            // controller's rest/ route prefix.
            outputFile.WriteLine(
                $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}[Http{restServiceType}( \"{restServiceEndpointNode.UriTemplateNode.UriPathNode.GenerateSource( sourceCodeContext )}\" )]" );

            outputFile.WriteLine(
                $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}[SwaggerOperation(" );

            // Indents the named arguments one level inside the SwaggerOperation parentheses; the
            // level is restored before the closing parenthesis.
            sourceCodeContext.IncreaseTab();

            outputFile.WriteLine(
                $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}Summary = {restServiceEndpointNode.DescriptionVariableAssignmentNode.InitializerValueNode.GenerateSource( sourceCodeContext )}," );

            // The category value becomes the single element of the Tags array.
            outputFile.WriteLine(
                $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}Tags = new[] {{ {restServiceEndpointNode.CategoryVariableAssignmentNode.InitializerValueNode.GenerateSource( sourceCodeContext )} }}" );

            sourceCodeContext.DecreaseTab();

            outputFile.WriteLine(
                $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )})]" );

            // The same three response descriptions are written for every endpoint, whatever it
            // does.
            outputFile.WriteLine(
                $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}[SwaggerResponse(200, \"Successful request\")]" );

            outputFile.WriteLine(
                $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}[SwaggerResponse(400, \"Bad request\")]" );

            outputFile.WriteLine(
                $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}[SwaggerResponse(500, \"System error\")]" );

            // Write rather than WriteLine, so the parameters follow on the same line. Owner Orders
            // and name Submit give public SubmitServiceOutputs OrdersSubmitProcess( .
            outputFile.Write(
                $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}public {processDeclarationNodeBase.ProcessQualifiedNameNode.Name}ServiceOutputs {processDeclarationNodeBase.ProcessQualifiedNameNode.OwnerName}{processDeclarationNodeBase.ProcessQualifiedNameNode.Name}Process( " );

            // Each parameter ends with a comma and space, which is why isEvent is always written
            // last to close the list.
            WriteInputVariables(
                sourceCodeContext,
                outputFile,
                processDeclarationNodeBase,
                restServiceEndpointNode,
                processInputsNode );

            // For example, the finished signature reads OrdersSubmitProcess( int orderId,
            // [FromHeader] string token, bool isEvent = false ) {.
            outputFile.WriteLine( "bool isEvent = false ) {" );

            // The body is indented by WriteImplementationMethod's own copy of the context, one
            // level deeper than this signature.
            WriteImplementationMethod(
                sourceCodeContext,
                outputFile,
                processDeclarationNodeBase,
                restServiceEndpointNode,
                processInputsNode );

            outputFile.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}}}" );
        }

        /// <summary>
        /// Writes parameters in a fixed order: path parameters, then header inputs, then query
        /// inputs, then at most one body parameter that holds the rest.
        /// </summary>
        private static void WriteInputVariables(
            SourceCodeContext sourceCodeContext,
            TextWriter outputFile,
            ProcessDeclarationNodeBase processDeclarationNodeBase,
            RestServiceEndpointNode restServiceEndpointNode,
            ProcessInputsNode processInputsNode )
        {
            // Counts header and query parameters only; path parameters are accounted for through
            // uriParameterCount below.
            int parameterCount = 0;

            foreach ( string pathParameterName in restServiceEndpointNode.UriTemplateNode.PathParameterNames )
            {
                // A path parameter's type is taken from the process input with the same name;
                // SingleOrDefault throws if more than one input has that name.
                string parameterType = processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes.SingleOrDefault(
                    variableDeclaration => variableDeclaration.VariableNameNode.Name == pathParameterName )?.VariableType;

                outputFile.Write( $"{GetServiceVariableType( parameterType )} {pathParameterName}, " );
            }

            if ( restServiceEndpointNode.ContainsHeaderInputs )
            {
                foreach ( VariableDeclarationNode headerInput in restServiceEndpointNode.HeaderInputsNode.VariableDeclarationsNode.VariableDeclarationNodes )
                {
                    string parameterName = headerInput.VariableNameNode.GenerateSource( sourceCodeContext );

                    outputFile.Write( $"[FromHeader] {GetServiceVariableType( headerInput.VariableType )} {parameterName}, " );

                    parameterCount++;
                }
            }

            if ( restServiceEndpointNode.ContainsQueryInputs )
            {
                foreach ( VariableDeclarationNode queryInput in restServiceEndpointNode.QueryInputsNode.VariableDeclarationsNode.VariableDeclarationNodes )
                {
                    string parameterName = queryInput.VariableNameNode.GenerateSource( sourceCodeContext );

                    outputFile.Write( $"[FromQuery] {GetServiceVariableType( queryInput.VariableType )} {parameterName}, " );

                    parameterCount++;
                }
            }

            // UserHostAddress is left out, matching the filter used when the inputs are assigned
            // and when the body class is built.
            int inputVariableCount = processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes.Count(
                variableDeclarationNode => variableDeclarationNode.VariableNameNode.Name != "UserHostAddress" );

            int uriParameterCount = restServiceEndpointNode.UriTemplateNode.UriParameterNames.Count;

            // A body parameter is added only if some inputs remain. For example, 5 inputs, 1 URI
            // parameter, 1 header and 1 query give 2 < 4, so it is added. With 3 inputs, 1 URI
            // parameter and 2 queries, 2 < 2 is false, so it is not.
            if ( parameterCount < ( inputVariableCount - uriParameterCount ) )
            {
                // The type name, for example OrdersSubmitBody, must match the class from
                // WriteNestedBodyWrapperClass. The camel-cased parameter name, for example
                // ordersSubmitBody, must match the references written in
                // WriteImplementationMethod.
                outputFile.Write( $"[FromBody] {processDeclarationNodeBase.ProcessQualifiedNameNode.OwnerName}{processDeclarationNodeBase.ProcessQualifiedNameNode.Name}Body {processDeclarationNodeBase.ProcessQualifiedNameNode.OwnerName.ToCamelCase()}{processDeclarationNodeBase.ProcessQualifiedNameNode.Name}Body, " );
            }
        }

        /// <summary>
        /// Emits a try block that builds the service process with its Inputs and IsServiceEvent,
        /// starts it and returns its Outputs. The catch block wraps any exception in an
        /// ApplicationException.
        /// </summary>
        private static void WriteImplementationMethod(
            SourceCodeContext sourceCodeContext,
            TextWriter outputFile,
            ProcessDeclarationNodeBase processDeclarationNodeBase,
            RestServiceEndpointNode restServiceEndpointNode,
            ProcessInputsNode processInputsNode )
        {
            // Works on a copy so the extra levels added here do not change the indentation
            // WriteRestServiceMethod uses for the closing brace of the method.
            SourceCodeContext sourceCodeContextCopy = sourceCodeContext.CreateCopy();

            sourceCodeContextCopy.IncreaseTab();

            outputFile.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}try {{" );

            sourceCodeContextCopy.IncreaseTab();

            outputFile.WriteLine(
                $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}var process = new {processDeclarationNodeBase.ProcessQualifiedNameNode.Name}ServiceProcess {{" );

            sourceCodeContextCopy.IncreaseTab();

            List<VariableDeclarationNode> inputVariables = processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes.Where(
                variableDeclarationNode => variableDeclarationNode.VariableNameNode.Name != "UserHostAddress" ).ToList();

            //  Populate the service's inputs
            if ( inputVariables.Any() )
            {
                outputFile.WriteLine(
                    $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}Inputs = new {processDeclarationNodeBase.ProcessQualifiedNameNode.Name}ServiceInputs {{" );

                sourceCodeContextCopy.IncreaseTab();

                // Starts from every input name and removes those carried by the URI, headers or
                // query; whatever is left must be read from the body object.
                List<string> variableDefinitionNames = inputVariables.Select(
                    variableDefinition => variableDefinition.VariableNameNode.Name ).ToList();

                variableDefinitionNames.RemoveAll(
                    variableDefinitionName => restServiceEndpointNode.UriTemplateNode.UriParameterNames.Contains( variableDefinitionName ) );

                if ( restServiceEndpointNode.ContainsHeaderInputs )
                {
                    variableDefinitionNames.RemoveAll(
                        variableDefinitionName => restServiceEndpointNode.HeaderInputsNode.VariableDeclarationsNode.VariableDeclarationNodes.Exists( headerInput => headerInput.VariableNameNode.Name == variableDefinitionName ) );
                }

                if ( restServiceEndpointNode.ContainsQueryInputs )
                {
                    variableDefinitionNames.RemoveAll(
                        variableDefinitionName => restServiceEndpointNode.QueryInputsNode.VariableDeclarationsNode.VariableDeclarationNodes.Exists( queryInput => queryInput.VariableNameNode.Name == variableDefinitionName ) );
                }

                int remainingInputsCount = 0;

                // Every filtered input gets one assignment, either from the body object or from
                // the method parameter of the same name.
                foreach ( VariableDeclarationNode inputVariable in inputVariables )
                {
                    string variableName = inputVariable.VariableNameNode.GenerateSource( sourceCodeContextCopy );

                    if ( variableDefinitionNames.Contains( variableName ) )
                    {
                        // For example, CustomerName = ordersSubmitBody.CustomerName.
                        outputFile.Write( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{variableName} = {processDeclarationNodeBase.ProcessQualifiedNameNode.OwnerName.ToCamelCase()}{processDeclarationNodeBase.ProcessQualifiedNameNode.Name}Body.{variableName}" );
                    }
                    else
                    {
                        // Inputs carried by the URI, headers or query are assigned from the method
                        // parameter of the same name.
                        outputFile.Write( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{variableName} = {variableName}" );
                    }

                    // A comma follows every assignment except the last; with 3 inputs, commas
                    // follow the first two.
                    if ( ++remainingInputsCount != inputVariables.Count )
                    {
                        outputFile.WriteLine( "," );
                    }
                    else
                    {
                        outputFile.WriteLine();
                    }
                }

                sourceCodeContextCopy.DecreaseTab();

                // The comma is needed because IsServiceEvent comes next in the same object
                // initializer.
                outputFile.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}," );
            }
            else
            {
                // With no inputs left after filtering, an empty Inputs object is still created so
                // the initializer has the same shape.
                outputFile.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}Inputs = new {processDeclarationNodeBase.ProcessQualifiedNameNode.Name}ServiceInputs()," );
            }

            // Passes the generated method's isEvent parameter through to the process.
            outputFile.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}IsServiceEvent = isEvent" );

            sourceCodeContextCopy.DecreaseTab();

            outputFile.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}};" );

            // The process runs before its Outputs are read and returned by the next written line.
            outputFile.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}process.StartProcessing();" );
            outputFile.WriteLine();

            outputFile.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}return process.Outputs;" );

            sourceCodeContextCopy.DecreaseTab();

            outputFile.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
            outputFile.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}catch ( Exception exception ) {{" );

            sourceCodeContextCopy.IncreaseTab();

            // The message names the API by owner and process name, for example Error executing
            // OrdersSubmit API, and the original exception is kept as the inner exception.
            outputFile.WriteLine(
                $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}throw new ApplicationException( \"Error executing {processDeclarationNodeBase.ProcessQualifiedNameNode.OwnerName}{processDeclarationNodeBase.ProcessQualifiedNameNode.Name} API\", exception );" );

            sourceCodeContextCopy.DecreaseTab();

            outputFile.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
        }

        /// <summary>
        /// Collects the path, header and query parameter names. If fewer names than filtered inputs
        /// exist, it writes a class with one get/set property for each input not in that list.
        /// Nothing is written when every input arrives through the URL or headers.
        /// </summary>
        private static void WriteNestedBodyWrapperClass(
            SourceCodeContext sourceCodeContextCopy,
            TextWriter outputFile,
            ProcessDeclarationNodeBase processDeclarationNodeBase,
            RestServiceEndpointNode restServiceEndpointNode,
            ProcessInputsNode processInputsNode )
        {
            List<string> urlParameterNames = new List<string>();

            urlParameterNames.AddRange( restServiceEndpointNode.UriTemplateNode.PathParameterNames );

            if ( restServiceEndpointNode.ContainsHeaderInputs )
            {
                urlParameterNames.AddRange(
                    restServiceEndpointNode.HeaderInputsNode.VariableDeclarationsNode.VariableDeclarationNodes.Select( variableDeclaration => variableDeclaration.VariableNameNode.Name ) );
            }

            if ( restServiceEndpointNode.ContainsQueryInputs )
            {
                urlParameterNames.AddRange(
                    restServiceEndpointNode.QueryInputsNode.VariableDeclarationsNode.VariableDeclarationNodes.Select( variableDeclaration => variableDeclaration.VariableNameNode.Name ) );
            }

            if ( urlParameterNames.Count < processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes.Count(
                variableDeclarationNode => variableDeclarationNode.VariableNameNode.Name != "UserHostAddress" ) )
            {
                // Blank line separating the body class from the controller's closing brace.
                outputFile.WriteLine();

                outputFile.WriteLine(
                    $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public class {processDeclarationNodeBase.ProcessQualifiedNameNode.OwnerName}{processDeclarationNodeBase.ProcessQualifiedNameNode.Name}Body {{" );

                sourceCodeContextCopy.IncreaseTab();

                foreach ( VariableDeclarationNode variableDeclaration in processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes.Where(
                    variableDeclarationNode => variableDeclarationNode.VariableNameNode.Name != "UserHostAddress" ) )
                {
                    if ( !urlParameterNames.Contains( variableDeclaration.VariableNameNode.Name ) )
                    {
                        // Property types go through GetServiceVariableType, so an input of type
                        // NullableDate becomes a DateTime? property.
                        outputFile.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public {GetServiceVariableType( variableDeclaration.VariableType )} {variableDeclaration.VariableNameNode.Name} {{ get; set; }} " );
                    }
                }

                sourceCodeContextCopy.DecreaseTab();

                outputFile.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
            }
        }

        /// <summary>
        /// Maps four grammar type names to C# types and passes every other name through unchanged.
        /// For example, NullableInteger gives int?, while Currency stays Currency and resolves
        /// through the alias written by WriteInternalUsingSection.
        /// </summary>
        private static string GetServiceVariableType( string variableType )
        {
            switch ( variableType )
            {
                case "YesNoQuestion":
                    return "bool";

                case "NullableDate":
                    return "DateTime?";

                case "NullableDecimal":
                    return "decimal?";

                case "NullableInteger":
                    return "int?";

                default:
                    return variableType;
            }
        }
    }
}
