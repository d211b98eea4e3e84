/*
 * Generates one C# source file for a view process that has a REST endpoint, declaring a WCF
 * operation contract and its implementation, and writes it under the output path. OutputClass
 * builds the target path, then GenerateSource assembles the whole text in a StringWriter by
 * calling the section writers in file order: usings, namespace, type aliases, the partial service
 * interface, and then the partial service class. Each writer works on a copy of the source code
 * context, so its tab changes shape only its own output. The interface and the implementation
 * share one parameter list from PopulateParameterDeclarations, which declares URI path values as
 * strings that the implementation body converts back to their declared types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Writer
{
    /// <summary>
    /// Has only static methods and no fields, so output for one process carries no state into the
    /// next call.
    /// </summary>
    public class ViewRestServiceContractWriter
    {
        /// <summary>
        /// The source is built completely in memory before FileWriter.Write runs, so an exception
        /// thrown while generating, such as an unsupported path parameter type, stops the call
        /// before any file is written.
        /// </summary>
        public static void OutputClass( SourceCodeContext sourceCodeContext, ViewProcessDeclarationNode viewProcessDeclarationNode, RestServiceEndpointNode restServiceEndpointNode, ProcessInputsNode processInputsNode, ProcessOutputsNode processOutputsNode )
        {
            var outputFilePath = PopulateOutputFilePath( sourceCodeContext, viewProcessDeclarationNode );
            var source = GenerateSource( sourceCodeContext, viewProcessDeclarationNode, restServiceEndpointNode, processInputsNode );
            FileWriter.Write( outputFilePath, source );
        }

        /// <summary>
        /// Builds the path with backslash separators. For example, output path C:\out, library
        /// Core, group Sales, owner Order and name Place give
        /// C:\out\Library\Core\View\Service\RestService\SalesOrder\PlaceServiceContract.cs. The
        /// library segment depends on whether the build is an implementation build.
        /// </summary>
        private static string PopulateOutputFilePath( SourceCodeContext sourceCodeContext, ViewProcessDeclarationNode viewProcessDeclarationNode )
        {
            var outputFilePath = $"{sourceCodeContext.OutputPath}\\Library";
            var libraryName = viewProcessDeclarationNode.ProcessQualifiedNameNode.GetLibraryName( sourceCodeContext.Build.IsImplementation );
            outputFilePath = $"{outputFilePath}\\{libraryName}";
            outputFilePath = $"{outputFilePath}\\View\\Service\\RestService";
            outputFilePath = $"{outputFilePath}\\{viewProcessDeclarationNode.ProcessQualifiedNameNode.ViewOwnerGroupName}{viewProcessDeclarationNode.ProcessQualifiedNameNode.OwnerName}";
            outputFilePath = $"{outputFilePath}\\{viewProcessDeclarationNode.ProcessQualifiedNameNode.Name}ServiceContract.cs";
            return outputFilePath;
        }
        
        private static string GenerateSource( SourceCodeContext sourceCodeContext, ViewProcessDeclarationNode viewProcessDeclarationNode, RestServiceEndpointNode restServiceEndpointNode, ProcessInputsNode processInputsNode )
        {
            var outputFile = new StringWriter();
            // Works on a copy so that the IncreaseTab and DecreaseTab calls below do not change
            // the indentation of the caller's context.
            var childSourceCodeContext = sourceCodeContext.CreateCopy();
            WriteUsingSection( childSourceCodeContext, outputFile, viewProcessDeclarationNode );
            WriteNamespace( childSourceCodeContext, outputFile );
            // Everything written until the matching DecreaseTab sits inside the namespace block,
            // one tab deeper.
            childSourceCodeContext.IncreaseTab();
            WriteInternalUsingSection( childSourceCodeContext, outputFile, viewProcessDeclarationNode, processInputsNode );
            WriteServiceInterface( childSourceCodeContext, outputFile, viewProcessDeclarationNode, restServiceEndpointNode, processInputsNode );
            WriteServiceImplementation( childSourceCodeContext, outputFile, viewProcessDeclarationNode, restServiceEndpointNode, processInputsNode );
            childSourceCodeContext.DecreaseTab();
            // Closes the namespace block opened by WriteNamespace, at the indentation of the
            // context passed in.
            outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
            return outputFile.ToString();
        }

        /// <summary>
        /// Writes the fixed framework usings, the SwaggerWcf attribute namespace, and the view
        /// service namespace that holds the generated ServiceInputs, ServiceOutputs and
        /// ServiceProcess types.
        /// </summary>
        private static void WriteUsingSection( SourceCodeContext sourceCodeContext, TextWriter outputFile, ViewProcessDeclarationNode viewProcessDeclarationNode )
        {
            outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System;" );
            outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
            outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Net;" );
            outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.ServiceModel;" );
            outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.ServiceModel.Web;" );
            outputFile.WriteLine();
            outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using SwaggerWcf.Attributes;" );
            outputFile.WriteLine();
            // For project Shop, group Sales and owner Order this writes "using
            // Shop.View.SalesOrder.Service;".
            outputFile.WriteLine( "using {0}.View.{1}{2}.Service;", sourceCodeContext.Project.ProjectName, viewProcessDeclarationNode.ProcessQualifiedNameNode.ViewOwnerGroupName, viewProcessDeclarationNode.ProcessQualifiedNameNode.OwnerName );
            outputFile.WriteLine();
        }

        private static void WriteNamespace( SourceCodeContext sourceCodeContext, TextWriter outputFile )
        {
            // The doubled brace is an escape in the composite format string, so the output ends in
            // a single "{" that opens the namespace.
            outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "namespace {0}.RestService {{", sourceCodeContext.Project.ProjectName );
        }

        /// <summary>
        /// Writes using aliases inside the namespace for entity types that the process inputs refer
        /// to, so the bare type names in the generated parameter list resolve to their service
        /// types.
        /// </summary>
        private static void WriteInternalUsingSection( SourceCodeContext sourceCodeContext, TextWriter outputFile, ViewProcessDeclarationNode viewProcessDeclarationNode, ProcessInputsNode processInputsNode )
        {
            var childSourceCodeContext = sourceCodeContext.CreateCopy();
            var usingStatementValues = new List<string>();
            // Goes through the process's uses statements in declaration order.
            foreach ( var usingStatement in viewProcessDeclarationNode.ProcessBodyNode.UsesStatementsNode.UsesStatementNodes )
            {
                // Skips a uses statement whose fully qualified name is already in the list; the
                // list is filled below with service qualified names.
                if ( usingStatementValues.Contains( usingStatement.QualifiedNameNode.FullyQualifiedName ) )
                    continue;
                var serviceName = usingStatement.QualifiedNameNode.GetTypeSpecificServiceQualifiedName( usingStatement.UsesStatementType );
                var entityName = usingStatement.QualifiedNameNode.Name;
                // An alias is written only when at least one input variable has this entity as its
                // type or list element type. YesNoQuestion is left out because
                // GetServiceVariableType maps it to bool.
                if ( processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes.Exists( variableDeclarationNode => variableDeclarationNode.VariableType == entityName || variableDeclarationNode.ListType == entityName ) && entityName != "YesNoQuestion" )
                {
                    // For entity Customer this writes "using Customer = " followed by the service
                    // qualified name resolved for that uses statement type.
                    outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "using {0} = {1};", entityName, serviceName );
                }
                usingStatementValues.Add( serviceName );
            }
            // The five built-in model types below are aliased to the project's Service.Model
            // namespace, each only when some input uses it as its type or list element type, and
            // they are written in this fixed order after the entity aliases.
            if ( processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes.Exists( variableDeclaration => variableDeclaration.VariableType == "NullableCurrency" || variableDeclaration.ListType == "NullableCurrency" ) )
            {
                outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "using NullableCurrency = {0}.Service.Model.NullableCurrency;", sourceCodeContext.Project.ProjectName );
            }
            if ( processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes.Exists( variableDeclaration => variableDeclaration.VariableType == "Currency" || variableDeclaration.ListType == "Currency" ) )
            {
                outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "using Currency = {0}.Service.Model.Currency;", sourceCodeContext.Project.ProjectName );
            }
            if ( processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes.Exists( variableDeclaration => variableDeclaration.VariableType == "Test" || variableDeclaration.ListType == "Test" ) )
            {
                outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "using Test = {0}.Service.Model.Test;", sourceCodeContext.Project.ProjectName );
            }
            if ( processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes.Exists( variableDeclaration => variableDeclaration.VariableType == "ALDENORFile" || variableDeclaration.ListType == "ALDENORFile" ) )
            {
                outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "using ALDENORFile = {0}.Service.Model.ALDENORFile;", sourceCodeContext.Project.ProjectName );
            }
            if ( processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes.Exists( variableDeclaration => variableDeclaration.VariableType == "SecuredText" || variableDeclaration.ListType == "SecuredText" ) )
            {
                outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "using SecuredText = {0}.Service.Model.SecuredText;", sourceCodeContext.Project.ProjectName );
            }
            // Blank line separating the alias block from the interface that follows.
            outputFile.WriteLine();
        }

        /// <summary>
        /// Writes the partial I{Project}Service interface holding one operation for this process,
        /// with the Swagger path, content type and WebInvoke attributes.
        /// </summary>
        private static void WriteServiceInterface( SourceCodeContext sourceCodeContext, TextWriter outputFile, ViewProcessDeclarationNode viewProcessDeclarationNode, RestServiceEndpointNode restServiceEndpointNode, ProcessInputsNode processInputsNode )
        {
            var childSourceCodeContext = sourceCodeContext.CreateCopy();
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "///" );
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "/// {0} Service Contract", sourceCodeContext.Project.ProjectName );
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "///" );
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The interface is partial, so each generated process file can add its own operation
            // to the same interface.
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "public partial interface I{0}Service {{", sourceCodeContext.Project.ProjectName );
            childSourceCodeContext.IncreaseTab();
            outputFile.WriteLine();
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "///" );
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "/// {0}{1} {2} Operation Contract", viewProcessDeclarationNode.ProcessQualifiedNameNode.ViewOwnerGroupName, viewProcessDeclarationNode.ProcessQualifiedNameNode.OwnerName, viewProcessDeclarationNode.ProcessQualifiedNameNode.Name );
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "///" );
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "[OperationContract]" );
            // The title and description come from the endpoint node's generated source and are
            // inserted into the attribute unquoted, while the third argument is quoted here.
            var uriTitle = restServiceEndpointNode.TitleVariableAssignmentNode.InitializerValueNode.GenerateSource( childSourceCodeContext );
            var uriDescription = restServiceEndpointNode.DescriptionVariableAssignmentNode.InitializerValueNode.GenerateSource( childSourceCodeContext );
            // For group Sales, owner Order and process specific name Place, the third argument is
            // "SalesOrder_Place".
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "[SwaggerWcfPath( {0}, {1}, \"{2}{3}_{4}\" )]", uriTitle, uriDescription, viewProcessDeclarationNode.ProcessQualifiedNameNode.ViewOwnerGroupName, viewProcessDeclarationNode.ProcessQualifiedNameNode.OwnerName, viewProcessDeclarationNode.ProcessQualifiedNameNode.ProcessSpecificName );
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "[SwaggerWcfContentTypes( new[] {\"application/json\"}, new[] {\"application/json\"} )]" );
            // The HTTP method and URI template are also inserted as generated by their nodes.
            var invokeMethod = restServiceEndpointNode.MethodVariableAssignmentNode.InitializerValueNode.GenerateSource( childSourceCodeContext );
            var uriTemplate = restServiceEndpointNode.UriTemplateNode.GenerateSource( childSourceCodeContext );
            // Counts the input names, other than UserHostAddress, that do not appear in the URI
            // template; Except compares them as a set. With inputs Id, Name and Amount and Id in
            // the template, Name and Amount remain, the count is 2 and the wrapped request style
            // is used. With one or none remaining, the shorter WebInvoke without BodyStyle is
            // written.
            if ( processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes.Where( variableDeclarationNode => variableDeclarationNode.VariableNameNode.Name != "UserHostAddress" ).Select( variableDeclarationNode => variableDeclarationNode.VariableNameNode.Name ).Except( restServiceEndpointNode.UriTemplateNode.UriParameterNames ).Count() > 1 )
            {
                outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "[WebInvoke( Method = {0}, UriTemplate = {1}, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json )]", invokeMethod, uriTemplate );
            }
            else
            {
                outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "[WebInvoke( Method = {0}, UriTemplate = {1}, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json )]", invokeMethod, uriTemplate );
            }
            // The implementation method calls the same method with the same nodes, so both
            // signatures come out identical.
            var parameterDeclarations = PopulateParameterDeclarations( childSourceCodeContext, restServiceEndpointNode, processInputsNode );
            // For name Place, group Sales, owner Order and specific name Place this declares
            // "PlaceServiceOutputs SalesOrderPlace( ... );".
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "{0}ServiceOutputs {1}{2}{3}( {4} );", viewProcessDeclarationNode.ProcessQualifiedNameNode.Name, viewProcessDeclarationNode.ProcessQualifiedNameNode.ViewOwnerGroupName, viewProcessDeclarationNode.ProcessQualifiedNameNode.OwnerName, viewProcessDeclarationNode.ProcessQualifiedNameNode.ProcessSpecificName, parameterDeclarations );
            childSourceCodeContext.DecreaseTab();
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "}" );
            outputFile.WriteLine();
        }

        /// <summary>
        /// Writes the partial {Project}Service class, declared partial so each process file adds
        /// its own method to the one class.
        /// </summary>
        private static void WriteServiceImplementation( SourceCodeContext sourceCodeContext, TextWriter outputFile, ViewProcessDeclarationNode viewProcessDeclarationNode, RestServiceEndpointNode restServiceEndpointNode, ProcessInputsNode processInputsNode )
        {
            var childSourceCodeContext = sourceCodeContext.CreateCopy();
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "///" );
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "/// {0} Service Implementation", sourceCodeContext.Project.ProjectName );
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "///" );
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "public partial class {0}Service {{", sourceCodeContext.Project.ProjectName );
            childSourceCodeContext.IncreaseTab();
            outputFile.WriteLine();
            WriteImplementationMethod( childSourceCodeContext, outputFile, viewProcessDeclarationNode, restServiceEndpointNode, processInputsNode );
            childSourceCodeContext.DecreaseTab();
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "}" );
        }

        /// <summary>
        /// Writes the service method: Swagger tag and response attributes, then a body that fills a
        /// ServiceProcess with the inputs, runs it and returns its outputs, setting a 500 status if
        /// anything throws.
        /// </summary>
        private static void WriteImplementationMethod( SourceCodeContext sourceCodeContext, TextWriter outputFile, ViewProcessDeclarationNode viewProcessDeclarationNode, RestServiceEndpointNode restServiceEndpointNode, ProcessInputsNode processInputsNode )
        {
            var childSourceCodeContext = sourceCodeContext.CreateCopy();
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "///" );
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "/// {0}{1} {2} Service Implementation", viewProcessDeclarationNode.ProcessQualifiedNameNode.ViewOwnerGroupName, viewProcessDeclarationNode.ProcessQualifiedNameNode.OwnerName, viewProcessDeclarationNode.ProcessQualifiedNameNode.Name );
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "///" );
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The category node's generated source goes into SwaggerWcfTag as given.
            var categoryName = restServiceEndpointNode.CategoryVariableAssignmentNode.InitializerValueNode.GenerateSource( childSourceCodeContext );
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "[SwaggerWcfTag( {0} )]", categoryName );
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "[SwaggerWcfResponse( HttpStatusCode.OK, \"Successful request\" )]" );
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "[SwaggerWcfResponse( HttpStatusCode.BadRequest, \"Bad request\", true )]" );
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "[SwaggerWcfResponse( HttpStatusCode.InternalServerError, \"System error\", true )]" );
            // Same parameter list as the interface method, so the method matches the operation
            // declared there.
            var parameterDeclarations = PopulateParameterDeclarations( childSourceCodeContext, restServiceEndpointNode, processInputsNode );
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "public {0}ServiceOutputs {1}{2}{3}( {4} ) {{", viewProcessDeclarationNode.ProcessQualifiedNameNode.Name, viewProcessDeclarationNode.ProcessQualifiedNameNode.ViewOwnerGroupName, viewProcessDeclarationNode.ProcessQualifiedNameNode.OwnerName, viewProcessDeclarationNode.ProcessQualifiedNameNode.ProcessSpecificName, parameterDeclarations );
            childSourceCodeContext.IncreaseTab();
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "try {" );
            childSourceCodeContext.IncreaseTab();
            // Opens an object initializer for the process; its Inputs and IsServiceEvent
            // properties are assigned below.
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "var process = new {0}ServiceProcess {{", viewProcessDeclarationNode.ProcessQualifiedNameNode.Name );
            childSourceCodeContext.IncreaseTab();
            // UserHostAddress is left out here as it is in the parameter list, so each property
            // assigned below has a matching method parameter.
            var inputVariableDeclarationNodes = processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes.Where( variableDeclarationNode => variableDeclarationNode.VariableNameNode.Name != "UserHostAddress" ).ToList();
            if ( inputVariableDeclarationNodes.Any() )
            {
                // Nested object initializer with one property per input, each assigned from the
                // parameter of the same generated name.
                outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "Inputs = new {0}ServiceInputs {{", viewProcessDeclarationNode.ProcessQualifiedNameNode.Name );
                childSourceCodeContext.IncreaseTab();
                var propertyCount = 0;
                foreach ( var variableDeclarationNode in inputVariableDeclarationNodes )
                {
                    var variableName = variableDeclarationNode.VariableNameNode.GenerateSource( childSourceCodeContext );
                    var variableType = variableDeclarationNode.VariableType;
                    // Path parameters are declared as string in the signature, so their values are
                    // converted back to the declared type here; other inputs already have their
                    // service type and are assigned directly.
                    if ( restServiceEndpointNode.UriTemplateNode.PathParameterNames.Contains( variableName ) )
                    {
                        switch ( variableType )
                        {
                            case "DateTime":
                            case "NullableDate":
                                // For a NullableDate input named Due this writes "Due =
                                // Convert.ToDateTime( Due )".
                                outputFile.Write( "{0}{1} = Convert.ToDateTime( {1} )", "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ), variableName );
                                break;
                            case "int":
                            case "NullableInteger":
                                outputFile.Write( "{0}{1} = Convert.ToInt32( {1} )", "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ), variableName );
                                break;
                            case "Decimal":
                            case "NullableDecimal":
                                outputFile.Write( "{0}{1} = Convert.ToDecimal( {1} )", "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ), variableName );
                                break;
                            case "YesNoQuestion":
                                outputFile.Write( "{0}{1} = Convert.ToBoolean( {1} )", "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ), variableName );
                                break;
                            default:
                                // A path parameter of type string, or of any type without a case
                                // here, is assigned as it stands; PopulateParameterDeclarations
                                // has already thrown for path parameter types it does not list.
                                outputFile.Write( "{0}{1} = {1}", "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ), variableName );
                                break;
                        }
                    }
                    else
                    {
                        outputFile.Write( "{0}{1} = {1}", "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ), variableName );
                    }
                    // Puts a comma after every property but the last. With three inputs, the first
                    // two end in "," and the third ends with a plain line break.
                    if ( ++propertyCount != inputVariableDeclarationNodes.Count )
                    {
                        outputFile.WriteLine( "," );
                    }
                    else
                    {
                        outputFile.WriteLine();
                    }
                }
                childSourceCodeContext.DecreaseTab();
                // Closes the Inputs initializer; the trailing comma separates it from
                // IsServiceEvent.
                outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "}," );
            }
            else
            {
                // With no inputs left after filtering, Inputs is still set, to an empty
                // ServiceInputs instance.
                outputFile.WriteLine( $"{"".PadLeft( childSourceCodeContext.CurrentIndentationAmount )}Inputs = new {viewProcessDeclarationNode.ProcessQualifiedNameNode.Name}ServiceInputs()," );
            }
            // Carries the isEvent parameter, which PopulateParameterDeclarations always adds with
            // a default of false, into the process.
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "IsServiceEvent = isEvent" );
            childSourceCodeContext.DecreaseTab();
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "};" );
            // The process is run before its Outputs are read and returned.
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "process.StartProcessing();" );
            outputFile.WriteLine();
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "return process.Outputs;" );
            childSourceCodeContext.DecreaseTab();
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "}" );
            // The catch sets the outgoing HTTP status to InternalServerError on the current web
            // operation context and then rethrows the exception.
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "catch ( Exception exception ) {" );
            childSourceCodeContext.IncreaseTab();
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "var webOperationContext = WebOperationContext.Current;" );
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "webOperationContext.OutgoingResponse.StatusCode = HttpStatusCode.InternalServerError;" );
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "throw exception;" );
            childSourceCodeContext.DecreaseTab();
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "}" );
            childSourceCodeContext.DecreaseTab();
            outputFile.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "}" );
        }

        /// <summary>
        /// Builds the comma-separated parameter list shared by the interface and the
        /// implementation. Inputs other than UserHostAddress come first, then URI parameters, and
        /// bool isEvent = false is always last. With inputs Name as string, Amount as
        /// NullableDecimal and Id as int in the path, the result is "string Name, Decimal? Amount,
        /// [SwaggerWcfParameter( ParameterType = typeof( int ) )] string Id, bool isEvent = false".
        /// </summary>
        private static string PopulateParameterDeclarations( SourceCodeContext sourceCodeContext, RestServiceEndpointNode restServiceEndpointNode, ProcessInputsNode processInputsNode )
        {
            var parameterDeclarationWriter = new StringWriter();
            var parameterDeclarationCount = 0;
            // The order is materialised once so that the count and separators below follow a fixed
            // sequence.
            foreach ( var variableDeclarationNode in GetOrderedVariableDeclarations( sourceCodeContext, restServiceEndpointNode.UriTemplateNode.UriParameterNames, processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes.Where( variableDeclarationNode => variableDeclarationNode.VariableNameNode.Name != "UserHostAddress" ) ).ToList() )
            {
                // The counter is incremented before the path parameter branch uses continue, so
                // path parameters also count, and every parameter after the first is preceded by
                // ", ".
                if ( ++parameterDeclarationCount != 1 )
                {
                    parameterDeclarationWriter.Write( ", " );
                }
                var variableName = variableDeclarationNode.VariableNameNode.GenerateSource( sourceCodeContext );
                // Path parameters are declared as string, and for non-string types the
                // SwaggerWcfParameter attribute records the declared type for the Swagger
                // description.
                if ( restServiceEndpointNode.UriTemplateNode.PathParameterNames.Contains( variableName ) )
                {
                    switch ( variableDeclarationNode.VariableType )
                    {
                        case "string":
                            parameterDeclarationWriter.Write( "string {0}", variableName );
                            // Continue skips the list and scalar branches below, which are only
                            // for parameters outside the path.
                            continue;
                        case "DateTime":
                            parameterDeclarationWriter.Write( "[SwaggerWcfParameter( ParameterType = typeof( DateTime ) )] string {0}", variableName );
                            continue;
                        case "int":
                            parameterDeclarationWriter.Write( "[SwaggerWcfParameter( ParameterType = typeof( int ) )] string {0}", variableName );
                            continue;
                        case "Decimal":
                            parameterDeclarationWriter.Write( "[SwaggerWcfParameter( ParameterType = typeof( decimal ) )] string {0}", variableName );
                            continue;
                        case "NullableDate":
                            parameterDeclarationWriter.Write( "[SwaggerWcfParameter( ParameterType = typeof( DateTime? ) )] string {0}", variableName );
                            continue;
                        case "NullableDecimal":
                            parameterDeclarationWriter.Write( "[SwaggerWcfParameter( ParameterType = typeof( decimal? ) )] string {0}", variableName );
                            continue;
                        case "NullableInteger":
                            parameterDeclarationWriter.Write( "[SwaggerWcfParameter( ParameterType = typeof( int? ) )] string {0}", variableName );
                            continue;
                        case "YesNoQuestion":
                            parameterDeclarationWriter.Write( "[SwaggerWcfParameter( ParameterType = typeof( bool ) )] string {0}", variableName );
                            continue;
                        default:
                            // Any other declared type in a path segment ends generation with an
                            // ApplicationException, before any file is written.
                            throw new ApplicationException( "Type not supported for rest path parameter" );
                    }
                }
                // List inputs become List<T>, where the element type first passes through the
                // keyword replacements and then the same service type mapping as scalars.
                if ( variableDeclarationNode.IsList )
                {
                    var variableType = GetServiceVariableType( SyntaxReplacer.PerformKeywordReplacements( variableDeclarationNode.ListType ) );
                    parameterDeclarationWriter.Write( "List<{0}> {1}", variableType, variableName );
                }
                else
                {
                    var variableType = GetServiceVariableType( variableDeclarationNode.VariableType );
                    parameterDeclarationWriter.Write( "{0} {1}", variableType, variableName );
                }
            }
            // Adds the separator only when at least one input parameter was written, so a process
            // without inputs gets just "bool isEvent = false".
            if ( parameterDeclarationCount > 0 )
            {
                parameterDeclarationWriter.Write( ", " );
            }
            parameterDeclarationWriter.Write( "bool isEvent = false" );
            return parameterDeclarationWriter.ToString();
        }

        /// <summary>
        /// Splits the declarations into those whose generated name is not a URI parameter and those
        /// whose name is, keeping the input order within each group, and returns the first group
        /// followed by the second. For inputs Id, Name and Date with Id and Date in the URI, the
        /// result is Name, Id, Date.
        /// </summary>
        private static IEnumerable< VariableDeclarationNode > GetOrderedVariableDeclarations( SourceCodeContext sourceCodeContext, List< string > uriParameterNames, IEnumerable< VariableDeclarationNode > variableDeclarationNodes )
        {
            var orderedVariableDeclarationNodes = new List< VariableDeclarationNode >();
            var pathVariableDeclarationNodes = new List< VariableDeclarationNode >();
            foreach ( var variableDeclarationNode in variableDeclarationNodes )
            {
                var variableName = variableDeclarationNode.VariableNameNode.GenerateSource( sourceCodeContext );
                // Matching uses the generated variable name, the same text the parameter list and
                // the URI template comparisons use.
                if ( uriParameterNames.Contains( variableName ) )
                {
                    pathVariableDeclarationNodes.Add( variableDeclarationNode );
                }
                else
                {
                    orderedVariableDeclarationNodes.Add( variableDeclarationNode );
                }
            }
            // URI parameters are appended after all the others.
            orderedVariableDeclarationNodes.AddRange( pathVariableDeclarationNodes );
            return orderedVariableDeclarationNodes;
        }

        /// <summary>
        /// Maps grammar type names to C# service types: YesNoQuestion to bool and the three
        /// nullable grammar types to nullable value types.
        /// </summary>
        private static string GetServiceVariableType( string variableType )
        {
            switch( variableType )
            {
                case "YesNoQuestion":
                    return "bool";
                case "NullableDate":
                    return "DateTime?";
                case "NullableDecimal":
                    return "Decimal?";
                case "NullableInteger":
                    return "int?";
                // Any other name is returned unchanged, for example string, int or an entity name
                // that relies on an alias from WriteInternalUsingSection; Decimal resolves through
                // the generated using System.
                default:
                    return variableType;
            }
        }
    }
}
