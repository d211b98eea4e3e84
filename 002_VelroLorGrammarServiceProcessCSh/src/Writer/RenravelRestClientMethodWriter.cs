/*
 * Generates the C# source of a REST service client for one service-process declaration and writes
 * it to a file under the output path. WriteClassDefinition emits, in a fixed order, the using
 * directives, a namespace block, the declaration's own uses statements, a partial interface, a
 * partial client class, a service inputs class and a service outputs class. The client's Execute
 * method is assembled from smaller writers that add path, query, content and header inputs,
 * followed by response handling. Every writer appends to one StringWriter and indents from a
 * SourceCodeContext copy. Each IncreaseTab has a matching DecreaseTab, so the next writer starts
 * at the indentation it expects.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.ServiceProcess.Node;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Writer
{
  /// <summary>
  /// Stateless static generator. Every method takes the parsed declaration nodes and appends text
  /// to the caller's StringWriter, so the order of calls decides the order of members in the
  /// generated file.
  /// </summary>
  public class RenravelRestClientMethodWriter
  {
    #region Public Methods

    /// <summary>
    /// Builds the file path and the full source from the same declaration node, then hands both to
    /// FileWriter.Write. The source text is finished before anything is written.
    /// </summary>
    public static void OutputClass( SourceCodeContext sourceCodeContext, RestServiceProcessDeclarationNode restServiceProcessDeclarationNode,
      RestServiceProcessInputsNode restServiceProcessInputsNode, ServiceProcessOutputsNode serviceProcessOutputsNode )
    {
      var outputFilePath = PopulateOutputFilePath( sourceCodeContext, restServiceProcessDeclarationNode );
      var sourceOutput = WriteClassDefinition( sourceCodeContext, restServiceProcessDeclarationNode, restServiceProcessInputsNode, serviceProcessOutputsNode );
      FileWriter.Write( outputFilePath, sourceOutput );
    }

    /// <summary>
    /// Returns the whole generated file as a string, with no file I/O, so callers can inspect or
    /// test the text directly. The namespace opened here is closed at the end only after the tab
    /// level has been decreased back to the starting indentation.
    /// </summary>
    public static string WriteClassDefinition( SourceCodeContext sourceCodeContext, RestServiceProcessDeclarationNode restServiceProcessDeclarationNode, RestServiceProcessInputsNode restServiceProcessInputsNode, ServiceProcessOutputsNode serviceProcessOutputsNode )
    {
      // Accumulates every generated line in memory; its ToString at the end is the method's
      // result.
      var stringWriter = new StringWriter();

      // Copy source code context and indent to the appropriate level
      var sourceCodeContextCopy = sourceCodeContext.CreateCopy();
      // Using directives go before the namespace line at the copy's starting indentation, since
      // they are written before the first IncreaseTab.
      WriteUsingStatements( sourceCodeContextCopy, stringWriter );
      // The doubled braces in the interpolated string produce one literal '{' that opens the
      // generated namespace.
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}namespace {restServiceProcessDeclarationNode.QualifiedNameNode.RestServiceReferenceSpecificNamespace} {{" );
      sourceCodeContextCopy.IncreaseTab();
      // Runs inside the namespace, after the tab increase, so the declaration's uses statements
      // and the ValidationResultServiceModel alias are scoped to this namespace.
      WriteInternalUsingSection( sourceCodeContextCopy, stringWriter, restServiceProcessDeclarationNode );
      WriteServiceInterface( sourceCodeContextCopy, stringWriter, restServiceProcessDeclarationNode );
      // The client is written before the inputs and outputs classes, but C# resolves types
      // declared later in the same namespace, so the order only affects layout.
      WriteServiceClient( sourceCodeContextCopy, stringWriter, restServiceProcessDeclarationNode, restServiceProcessInputsNode );
      WriteServiceInputs( sourceCodeContextCopy, stringWriter, restServiceProcessDeclarationNode, restServiceProcessInputsNode );
      WriteServiceOutputs( sourceCodeContextCopy, stringWriter, restServiceProcessDeclarationNode, serviceProcessOutputsNode );
      // This DecreaseTab balances the IncreaseTab above, so the closing brace lines up with the
      // namespace keyword.
      sourceCodeContextCopy.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );

      // Output source
      return stringWriter.ToString();
    }

    #endregion

    #region Non-Public Methods

    /// <summary>
    /// Builds a Windows-style path by appending segments. For example, OutputPath "C:\out", library
    /// "Lib", owner "Orders" and name "GetOrder" give
    /// "C:\out\Library\Lib\RestServiceReference\Orders\Client\GetOrderClient.cs".
    /// </summary>
    private static string PopulateOutputFilePath( SourceCodeContext sourceCodeContext, RestServiceProcessDeclarationNode restServiceProcessDeclarationNode )
    {
      // Setup output path
      var fileName = string.Format( "{0}\\Library", sourceCodeContext.OutputPath );

      // The IsImplementation flag of the build decides which library name the qualified name node
      // returns, and so which library folder the client lands in.
      var libraryName = restServiceProcessDeclarationNode.QualifiedNameNode.GetLibraryName( sourceCodeContext.Build.IsImplementation );
      fileName = string.Format( "{0}\\{1}", fileName, libraryName );

      // Populate API reference folder
      fileName = string.Format( "{0}\\RestServiceReference", fileName );

      // Populate service folder
      fileName = string.Format( "{0}\\{1}", fileName, restServiceProcessDeclarationNode.QualifiedNameNode.OwnerName );

      // Populate file name
      return string.Format( @"{0}\Client\{1}Client.cs", fileName, restServiceProcessDeclarationNode.QualifiedNameNode.Name );
    }

    /// <summary>
    /// Writes the fixed set of namespace imports that the generated client needs, for HTTP,
    /// serialization, tasks and the core and project libraries, at the context's current
    /// indentation.
    /// </summary>
    private static void WriteUsingStatements( SourceCodeContext sourceCodeContext, StringWriter stringWriter )
    {
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}using System;" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}using System.Collections.Generic;" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}using System.Globalization;" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}using System.Linq;" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}using System.Net.Http;" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}using System.Net.Http.Headers;" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}using System.Runtime.Serialization;" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}using System.Text;" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}using System.Threading.Tasks;" );
      // The preprocessor lines are written without indentation, and they make the generated file
      // import Newtonsoft.Json when built for NET472 and System.Text.Json.Serialization when built
      // for NET5_0.
      stringWriter.WriteLine( "#if NET472" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}using Newtonsoft.Json;" );
      stringWriter.WriteLine( "#elif NET5_0" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}using System.Text.Json.Serialization;" );
      stringWriter.WriteLine( "#endif" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}using VelroLor.Core.Common.Model;" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}using VelroLor.Core.CustomException;" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}using VelroLor.Core.Model;" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}using VelroLor.Core.Utility;" );
      // These four imports are derived from the project name, so the generated file depends on
      // namespaces of the project that is currently being built.
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}using {sourceCodeContext.Project.ProjectName}.CustomException;" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}using {sourceCodeContext.Project.ProjectName}.Model;" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}using {sourceCodeContext.Project.ProjectName}.Process;" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}using {sourceCodeContext.Project.ProjectName}.RestServiceReference;" );
      stringWriter.WriteLine();
    }

    /// <summary>
    /// Writes the namespace-scoped usings: first whatever source the declaration's uses statements
    /// produce, then an alias that the outputs class relies on.
    /// </summary>
    private static void WriteInternalUsingSection( SourceCodeContext sourceCodeContext, StringWriter stringWriter,
      RestServiceProcessDeclarationNode restServiceProcessDeclarationNode )
    {
      // Uses Write rather than WriteLine, so any line breaks have to come from the generated
      // uses-statement source itself.
      stringWriter.Write( restServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.GenerateSource( sourceCodeContext ) );
      // The alias lets generated code use "ValidationResultServiceModel", the name
      // GetServiceVariableType builds for ValidationResult, and point it at the project's
      // Service.Model.ValidationResult type.
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}using ValidationResultServiceModel = {sourceCodeContext.Project.ProjectName}.Service.Model.ValidationResult;" );
      stringWriter.WriteLine();
    }

    /// <summary>
    /// Emits an interface for the owner that declares a synchronous and an asynchronous form of the
    /// service method; the client class implements the same pair of signatures.
    /// </summary>
    private static void WriteServiceInterface( SourceCodeContext sourceCodeContext, StringWriter stringWriter,
      RestServiceProcessDeclarationNode restServiceProcessDeclarationNode )
    {
      var sourceCodeContextCopy = sourceCodeContext.CreateCopy();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// <summary>" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///  " );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// {restServiceProcessDeclarationNode.QualifiedNameNode.OwnerName} Service Interface" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///  " );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// </summary>" );
      // Declared partial, so several generated process files with the same owner can each add
      // methods to a single I{OwnerName} interface.
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public partial interface I{restServiceProcessDeclarationNode.QualifiedNameNode.OwnerName} {{" );
      sourceCodeContextCopy.IncreaseTab();
      // For example, ProcessSpecificName "GetOrder" and ServiceMethod "Fetch" give
      // "GetOrderOutputs Fetch( GetOrderInputs inputs, bool isEvent );", and the next line gives
      // "Task<GetOrderOutputs> FetchAsync( ... )".
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{restServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName}Outputs {restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod}( {restServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName}Inputs inputs, bool isEvent );" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}Task<{restServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName}Outputs> {restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod}Async( {restServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName}Inputs inputs, bool isEvent );" );
      sourceCodeContextCopy.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
      stringWriter.WriteLine();
    }

    /// <summary>
    /// Emits the partial client class. All four member writers share one context copy, so each of
    /// them must leave the indentation level where it found it.
    /// </summary>
    private static void WriteServiceClient( SourceCodeContext sourceCodeContext, StringWriter stringWriter,
      RestServiceProcessDeclarationNode restServiceProcessDeclarationNode, RestServiceProcessInputsNode restServiceProcessInputsNode )
    {
      var sourceCodeContextCopy = sourceCodeContext.CreateCopy();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// <summary>" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///  " );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// {restServiceProcessDeclarationNode.QualifiedNameNode.OwnerName} Service Client" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///  " );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// </summary>" );
      // Partial, so client files for different processes of the same owner merge into one
      // {OwnerName}Client class.
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public partial class {restServiceProcessDeclarationNode.QualifiedNameNode.OwnerName}Client {{" );
      sourceCodeContextCopy.IncreaseTab();
      stringWriter.WriteLine();
      // The synchronous method calls the asynchronous one, which calls
      // Execute{ServiceMethod}Async. All three are written into the same class, so the names they
      // use must match the ones written below.
      WriteSynchronousMethod( stringWriter, restServiceProcessDeclarationNode, sourceCodeContextCopy );
      WriteAsynchronousMethod( stringWriter, restServiceProcessDeclarationNode, sourceCodeContextCopy );
      WriteExecuteMethod( stringWriter, restServiceProcessDeclarationNode, restServiceProcessInputsNode, sourceCodeContextCopy );
      // Writes the RequestWrapper struct only when there are several content inputs, the same case
      // in which WriteContentInputs emits code that constructs it.
      WriteRequestWrapper( sourceCodeContextCopy, stringWriter, restServiceProcessDeclarationNode, restServiceProcessInputsNode.ServiceProcessContentInputsNode );
      sourceCodeContextCopy.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
      stringWriter.WriteLine();
    }

    /// <summary>
    /// Emits a blocking wrapper around the async method. The generated code returns its result and
    /// unwraps task exceptions so callers see the exception that was thrown.
    /// </summary>
    private static void WriteSynchronousMethod( StringWriter stringWriter, RestServiceProcessDeclarationNode restServiceProcessDeclarationNode, SourceCodeContext sourceCodeContextCopy )
    {
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// <summary>" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///  " );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// {restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod} Synchronous Service" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///  " );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// </summary>" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public {restServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName}Outputs {restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod}( {restServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName}Inputs inputs, bool isEvent ) {{" );
      sourceCodeContextCopy.IncreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}try {{" );
      sourceCodeContextCopy.IncreaseTab();
      // Task.Run starts the async method on a thread-pool thread, so its continuations do not need
      // the caller's synchronization context while .Result blocks. Any failure then arrives
      // wrapped in an AggregateException.
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}return Task.Run( () => {restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod}Async( inputs, isEvent ) ).Result;" );
      sourceCodeContextCopy.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}catch ( AggregateException aggregateException ) {{" );
      sourceCodeContextCopy.IncreaseTab();
      // When exactly one inner exception exists, the generated code throws it directly, so callers
      // can catch the original type, such as SwaggerException, instead of AggregateException.
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}if ( aggregateException.InnerExceptions.Count == 1 ) {{" );
      sourceCodeContextCopy.IncreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}throw aggregateException.InnerExceptions.First();" );
      sourceCodeContextCopy.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
      // With zero or several inner exceptions, the AggregateException itself is rethrown
      // unchanged.
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}throw;" );
      sourceCodeContextCopy.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
      sourceCodeContextCopy.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
      stringWriter.WriteLine();
    }

    /// <summary>
    /// Emits the async method, which converts the process inputs into service inputs, runs the HTTP
    /// call and converts the service outputs back into process outputs.
    /// </summary>
    private static void WriteAsynchronousMethod( StringWriter stringWriter, RestServiceProcessDeclarationNode restServiceProcessDeclarationNode, SourceCodeContext sourceCodeContextCopy )
    {
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// <summary>" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///  " );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// {restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod} Asynchronous Service" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///  " );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// </summary>" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public async Task<{restServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName}Outputs> {restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod}Async( {restServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName}Inputs inputs, bool isEvent ) {{" );
      sourceCodeContextCopy.IncreaseTab();
      // The generated ServiceInputs constructor copies each process input into the wire-named
      // properties, as written by WriteServiceInputs.
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}var serviceInputs = new {restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod}ServiceInputs( inputs );" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}var serviceOutputs = await Execute{restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod}Async( serviceInputs, isEvent );" );
      // If Execute returns null, Convert receives an empty ServiceOutputs object instead, so the
      // generated Convert never dereferences a null outputs argument.
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}return {restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod}ServiceOutputs.Convert( serviceOutputs ?? new {restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod}ServiceOutputs() );" );
      sourceCodeContextCopy.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
      stringWriter.WriteLine();
    }

    /// <summary>
    /// For each path input, emits a null check that throws ApplicationException naming the missing
    /// parameter, followed by code that substitutes the value into the URL.
    /// </summary>
    private static void WritePathInputs( StringWriter stringWriter, RestServiceProcessInputsNode restServiceProcessInputsNode, SourceCodeContext sourceCodeContext )
    {
      // Path Inputs
      foreach ( var variableDeclarationNode in restServiceProcessInputsNode.ServiceProcessPathInputsNode.VariableDeclarationsNode.VariableDeclarationNodes )
      {
        // The check is emitted for every path input regardless of type, so the generated
        // comparison with null relies on the input property being a type that can be compared with
        // null.
        stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}if ( inputs.{variableDeclarationNode.MapToVariableName} == null ) {{" );
        sourceCodeContext.IncreaseTab();
        stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}throw new ApplicationException( \"Path parameter is missing: {variableDeclarationNode.MapToVariableName}\" );" );
        sourceCodeContext.DecreaseTab();
        stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}}}" );

        // The declared type and the mapped type together decide whether the substitution needs a
        // currency converter.
        WritePathConverter( sourceCodeContext, stringWriter, variableDeclarationNode.MapToVariableName, variableDeclarationNode.VariableType, variableDeclarationNode.MapToVariableType );
      }
    }

    /// <summary>
    /// Emits a urlStringBuilder.Replace of the "{name}" placeholder. A currency converter is
    /// registered around the call only when a Currency or Currency? value maps to a type that is
    /// not a currency type.
    /// </summary>
    private static void WritePathConverter( SourceCodeContext sourceCodeContext, StringWriter stringWriter, string mapToVariableName, string variableType, string mapToVariableType )
    {
      // For example, VariableType "Currency" with MapToVariableType "decimal" takes this branch,
      // while a mapped type of "Currency" or "Currency?" falls through to the plain conversion.
      if ( variableType == "Currency" && mapToVariableType != "Currency" && mapToVariableType != "Currency?" )
      {
        stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}AddConverter( CurrencyJsonConverter );" );
        // The triple braces in the interpolated string produce a literal placeholder; for name
        // "orderId" the generated code replaces "{orderId}" in the URL. The extra "this" argument
        // passes the client to the converter, so the converter added just before it can be used.
        stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}urlStringBuilder.Replace( \"{{{mapToVariableName}}}\", JsonUriStringConverter.Convert( inputs.{mapToVariableName}, this ) );" );
        stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}RemoveConverter( CurrencyJsonConverter );" );
      }
      else if ( variableType == "Currency?" && mapToVariableType != "Currency" && mapToVariableType != "Currency?" )
      {
        stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}AddConverter( NullableCurrencyJsonConverter );" );
        stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}urlStringBuilder.Replace( \"{{{mapToVariableName}}}\", JsonUriStringConverter.Convert( inputs.{mapToVariableName}, this ) );" );
        stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}RemoveConverter( NullableCurrencyJsonConverter );" );
      }
      else
      {
        // Without a converter, the value is converted with the one-argument overload and the
        // client is not passed in.
        stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}urlStringBuilder.Replace( \"{{{mapToVariableName}}}\", JsonUriStringConverter.Convert( inputs.{mapToVariableName} ) );" );
      }
    }

    /// <summary>
    /// Emits code that appends "name=value&amp;" pairs after the "?" that Execute already wrote.
    /// The trailing "&amp;" is trimmed later by Execute.
    /// </summary>
    private static void WriteQueryInputs( SourceCodeContext sourceCodeContext, StringWriter stringWriter, ServiceProcessInputsNode serviceProcessQueryInputsNode )
    {
      // isEvent is always appended first and has no null check, so the query string always
      // contains at least one pair and one trailing "&".
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}urlStringBuilder.Append( \"isEvent=\" ).Append( JsonUriStringConverter.Convert( isEvent ) ).Append( \"&\" );" );

      foreach ( var variableDeclarationNode in serviceProcessQueryInputsNode.VariableDeclarationsNode.VariableDeclarationNodes )
      {
        // Null query inputs are skipped completely, so they add neither a name nor an "=".
        stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}if ( inputs.{variableDeclarationNode.MapToVariableName} != null ) {{" );
        sourceCodeContext.IncreaseTab();
        // A list input is emitted as a loop, so each element repeats the parameter name. For
        // example, ids [1,2] gives "ids=1&ids=2&".
        if ( variableDeclarationNode.ListDeclarationNode != null )
        {
          // The loop variable has the same name as the input property. Because isInput is false
          // below, the conversion refers to this loop variable and not to inputs.{name}.
          stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}foreach ( var {variableDeclarationNode.MapToVariableName} in inputs.{variableDeclarationNode.MapToVariableName} ) {{" );
          sourceCodeContext.IncreaseTab();
          WriteQueryConverter( sourceCodeContext, stringWriter, variableDeclarationNode.MapToVariableName, variableDeclarationNode.ListType, variableDeclarationNode.MapToListType, false );
          sourceCodeContext.DecreaseTab();
          stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}}}" );
        }
        else
        {
          // isInput true makes the conversion read the value through "inputs.".
          WriteQueryConverter( sourceCodeContext, stringWriter, variableDeclarationNode.MapToVariableName, variableDeclarationNode.VariableType, variableDeclarationNode.MapToVariableType, true );
        }
        sourceCodeContext.DecreaseTab();
        stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}}}" );
      }
    }

    /// <summary>
    /// Same currency-converter rule as WritePathConverter, but the generated code appends
    /// "name=value&amp;" to the URL instead of replacing a placeholder.
    /// </summary>
    private static void WriteQueryConverter( SourceCodeContext sourceCodeContext, StringWriter stringWriter,
      string mapToVariableName, string variableType, string mapToVariableType, bool isInput )
    {
      // Chooses between the property on inputs and the loop variable emitted by WriteQueryInputs
      // for list elements.
      var variablePath = isInput ? "inputs." : string.Empty;

      if ( variableType == "Currency" && mapToVariableType != "Currency" && mapToVariableType != "Currency?" )
      {
        stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}AddConverter( CurrencyJsonConverter );" );
        // For name "amount" the generated line appends "amount=", the converted value and "&"; the
        // converter is removed again right after this one append.
        stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}urlStringBuilder.Append( \"{mapToVariableName}=\" ).Append( JsonUriStringConverter.Convert( {variablePath}{mapToVariableName}, this ) ).Append( \"&\" );" );
        stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}RemoveConverter( CurrencyJsonConverter );" );
      }
      else if ( variableType == "Currency?" && mapToVariableType != "Currency" && mapToVariableType != "Currency?" )
      {
        stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}AddConverter( NullableCurrencyJsonConverter );" );
        stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}urlStringBuilder.Append( \"{mapToVariableName}=\" ).Append( JsonUriStringConverter.Convert( {variablePath}{mapToVariableName}, this ) ).Append( \"&\" );" );
        stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}RemoveConverter( NullableCurrencyJsonConverter );" );
      }
      else
      {
        stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}urlStringBuilder.Append( \"{mapToVariableName}=\" ).Append( JsonUriStringConverter.Convert( {variablePath}{mapToVariableName} ) ).Append( \"&\" );" );
      }
    }

    /// <summary>
    /// Emits the request body. With no content inputs, nothing is written and the generated request
    /// carries no content.
    /// </summary>
    private static void WriteContentInputs( SourceCodeContext sourceCodeContextCopy, StringWriter stringWriter,
      RestServiceProcessDeclarationNode restServiceProcessDeclarationNode, ServiceProcessInputsNode serviceProcessContentInputsNode )
    {
      // Content Inputs
      if ( serviceProcessContentInputsNode.VariableDeclarationsNode.VariableDeclarationNodes.Any() )
      {
        // A single content input is serialized on its own as the body, with no wrapper object
        // around it.
        if ( serviceProcessContentInputsNode.VariableDeclarationsNode.VariableDeclarationNodes.Count == 1 )
        {
          var variableDeclarationNode = serviceProcessContentInputsNode.VariableDeclarationsNode.VariableDeclarationNodes.First();

          stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}var stringContent = new StringContent( JsonUtility.SerializeObject( this, inputs.{variableDeclarationNode.MapToVariableName} ) );" );
        }
        else
        {
          // With several content inputs, emits an object initializer for the private
          // RequestWrapper struct that WriteRequestWrapper writes under the same condition.
          stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}var requestWrapper = new {restServiceProcessDeclarationNode.QualifiedNameNode.Name}RequestWrapper {{" );
          sourceCodeContextCopy.IncreaseTab();

          var currentVariableCount = 0;

          foreach ( var contentInput in serviceProcessContentInputsNode.VariableDeclarationsNode.VariableDeclarationNodes )
          {
            // The pre-increment counts inputs from 1, so only the last one matches Count and has
            // no comma. With three inputs the lines end in ",", "," and nothing.
            if ( ++currentVariableCount == serviceProcessContentInputsNode.VariableDeclarationsNode.VariableDeclarationNodes.Count )
            {
              stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{contentInput.MapToVariableName} = inputs.{contentInput.MapToVariableName}" );
            }
            else
            {
              stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{contentInput.MapToVariableName} = inputs.{contentInput.MapToVariableName}," );
            }
          }

          // Closes the initializer with "};" one level out, balancing the IncreaseTab made after
          // its opening line.
          sourceCodeContextCopy.DecreaseTab();
          stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}};" );

          stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}var stringContent = new StringContent( JsonUtility.SerializeObject( this, requestWrapper ) );" );
        }

        // The body is labeled as JSON after it is created, and both body paths end at these same
        // two lines.
        stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}stringContent.Headers.ContentType.MediaType = \"application/json\";" );
        stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}httpRequestMessage.Content = stringContent;" );
      }
    }

    /// <summary>
    /// Emits a private struct with one property per content input, used as the JSON body when a
    /// request has more than one content input.
    /// </summary>
    private static void WriteRequestWrapper( SourceCodeContext sourceCodeContext, StringWriter stringWriter,
      RestServiceProcessDeclarationNode restServiceProcessDeclarationNode, ServiceProcessInputsNode serviceProcessContentInputsNode )
    {
      // Must stay in step with the Count check in WriteContentInputs; if they differed, the
      // generated code would use a struct that was not emitted, or emit one that is never used.
      if ( serviceProcessContentInputsNode.VariableDeclarationsNode.VariableDeclarationNodes.Count > 1 )
      {
        stringWriter.WriteLine();
        var sourceCodeContextCopy = sourceCodeContext.CreateCopy();
        stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}private struct {restServiceProcessDeclarationNode.QualifiedNameNode.Name}RequestWrapper {{" );
        sourceCodeContextCopy.IncreaseTab();

        foreach ( var contentInput in serviceProcessContentInputsNode.VariableDeclarationsNode.VariableDeclarationNodes )
        {
          // Gives each property the service-side type name, for example an entity "Customer"
          // becomes "CustomerServiceModel".
          var contentType = GetServiceVariableType( contentInput, restServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes );

          // The JSON member name is set to the mapped variable name, so the serialized body keys
          // match the names that the service expects.
          stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}[JsonPropertyName( \"{contentInput.MapToVariableName}\" )]" );
          if ( contentInput.ListDeclarationNode != null )
          {
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public List<{contentType}> {contentInput.MapToVariableName} {{ get; set; }}" );
          }
          else
          {
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public {contentType} {contentInput.MapToVariableName} {{ get; set; }}" );
          }
        }

        sourceCodeContextCopy.DecreaseTab();
        stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
      }
    }

    /// <summary>
    /// Emits the status handling inside the response block: 200 deserializes the body into outputs,
    /// 204 leaves the empty outputs in place, and any other status throws.
    /// </summary>
    private static void WriteResponseStatuses( SourceCodeContext sourceCodeContextCopy, StringWriter stringWriter, RestServiceProcessDeclarationNode restServiceProcessDeclarationNode )
    {
      // Output is only set when status code is 200
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}if ( statusCode == \"200\" ) {{" );
      sourceCodeContextCopy.IncreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}try {{" );
      sourceCodeContextCopy.IncreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}outputs = JsonUtility.DeserializeOutputs<{restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod}ServiceOutputs>( this, responseData );" );
      sourceCodeContextCopy.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}catch ( Exception exception ) {{" );
      sourceCodeContextCopy.IncreaseTab();
      // A deserialization failure is rethrown as SwaggerException carrying the status, the raw
      // body, the headers and the original exception.
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}throw new SwaggerException( \"Could not deserialize the response body.\", statusCode, responseData, headerDictionary, exception );" );
      sourceCodeContextCopy.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
      sourceCodeContextCopy.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );

      // The extra "200" comparison can never matter here because 200 was already handled, so in
      // effect only non-200, non-204 codes throw; 204 returns the default outputs.
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}else if ( statusCode != \"200\" && statusCode != \"204\" ) {{" );
      sourceCodeContextCopy.IncreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}throw new SwaggerException( \"The HTTP status code of the response was not expected (\" + statusCode + \").\", statusCode, responseData, headerDictionary, null );" );
      sourceCodeContextCopy.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
    }

    /// <summary>
    /// Emits the DataContract class sent to the service. Its constructor takes the process inputs
    /// and maps each one from its process name to its wire name and service type.
    /// </summary>
    private static void WriteServiceInputs( SourceCodeContext sourceCodeContext, StringWriter stringWriter,
      RestServiceProcessDeclarationNode restServiceProcessDeclarationNode, RestServiceProcessInputsNode restServiceProcessInputsNode )
    {
      var sourceCodeContextCopy = sourceCodeContext.CreateCopy();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// <summary>" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// Service Inputs" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// </summary>" );
      // DataContract and DataMember mark what the generated class exposes to data-contract
      // serialization.
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}[DataContract]" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public class {restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod}ServiceInputs : ServiceProcessInputs {{" );
      sourceCodeContextCopy.IncreaseTab();
      // The parameterless constructor stays available, so the class can be created without process
      // inputs, for example by a serializer.
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public {restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod}ServiceInputs() {{}}" );
      stringWriter.WriteLine();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public {restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod}ServiceInputs( {restServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName}Inputs inputs ) {{" );
      sourceCodeContextCopy.IncreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}Initialize( inputs );" );
      sourceCodeContextCopy.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
      stringWriter.WriteLine();

      // Properties use MapToVariableName and service types, while Initialize reads the
      // process-side VariableName, so the two names may differ per variable.
      foreach ( var variableDeclarationNode in restServiceProcessInputsNode.VariableDeclarationNodes )
      {
        stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}[DataMember]" );
        // A list declaration keeps its element type in ListType; here it becomes a List of the
        // converted service type.
        var serviceModelName = GetServiceVariableType( variableDeclarationNode, restServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes );
        if ( variableDeclarationNode.ListDeclarationNode != null )
        {
          stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public List<{serviceModelName}> {variableDeclarationNode.MapToVariableName} {{ get; set; }}" );
        }
        else
        {
          stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public {serviceModelName} {variableDeclarationNode.MapToVariableName} {{ get; set; }}" );
        }
      }

      stringWriter.WriteLine();
      // Initialize fills each wire property from the matching process input, choosing the
      // conversion from the declaration and the resolved service type.
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}private void Initialize( {restServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName}Inputs inputs ) {{" );
      sourceCodeContextCopy.IncreaseTab();

      foreach ( var variableDeclarationNode in restServiceProcessInputsNode.VariableDeclarationNodes )
      {
        var serviceModelName = GetServiceVariableType( variableDeclarationNode, restServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes );

        if ( variableDeclarationNode.ListDeclarationNode != null )
        {
          // YesNoQuestion lists are cast element by element to bool, matching the List<bool>
          // property that GetServiceVariableType produces for them. A null list stays null.
          if ( variableDeclarationNode.ListType == "YesNoQuestion" )
          {
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{variableDeclarationNode.MapToVariableName} = inputs.{variableDeclarationNode.VariableName} == null ? null : inputs.{variableDeclarationNode.VariableName}.Select( yesNoQuestion => ( bool )yesNoQuestion ).ToList();" );
          }
          else if ( serviceModelName.EndsWith( "ServiceModel" ) )
          {
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{variableDeclarationNode.MapToVariableName} = inputs.{variableDeclarationNode.VariableName} == null ? null : inputs.{variableDeclarationNode.VariableName}.Select( entity => new {serviceModelName}( entity ) ).ToList();" );
          }
          else
          {
            // Any other list is assigned directly, so both objects refer to the same list
            // instance.
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{variableDeclarationNode.MapToVariableName} = inputs.{variableDeclarationNode.VariableName};" );
          }
        }
        else if ( serviceModelName.EndsWith( "ServiceModel" ) && variableDeclarationNode.VariableType != "YesNoQuestion" )
        {
          stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{variableDeclarationNode.MapToVariableName} = inputs.{variableDeclarationNode.VariableName} == null ? null : new {serviceModelName}( inputs.{variableDeclarationNode.VariableName} );" );
        }
        else
        {
          stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{variableDeclarationNode.MapToVariableName} = inputs.{variableDeclarationNode.VariableName};" );
        }
      }

      sourceCodeContextCopy.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
      sourceCodeContextCopy.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
      stringWriter.WriteLine();
    }

    /// <summary>
    /// Emits the service outputs class that is deserialized from the response, together with a
    /// static Convert that maps it back to the process outputs type.
    /// </summary>
    private static void WriteServiceOutputs( SourceCodeContext sourceCodeContext, StringWriter stringWriter, RestServiceProcessDeclarationNode restServiceProcessDeclarationNode, ServiceProcessOutputsNode serviceProcessOutputsNode )
    {
      var sourceCodeContextCopy = sourceCodeContext.CreateCopy();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// <summary>" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// Service Outputs" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// </summary>" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}[DataContract]" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public class {restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod}ServiceOutputs : ServiceProcessOutputs {{" );
      sourceCodeContextCopy.IncreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public {restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod}ServiceOutputs() {{" );
      sourceCodeContextCopy.IncreaseTab();
      // The constructor starts Validations as an empty list, so an outputs object that has not
      // been deserialized, such as one returned after a 204, still has a list there.
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}Validations = new List<ValidationResultServiceModel>();" );
      sourceCodeContextCopy.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
      stringWriter.WriteLine();

      // Same property-generation rule as the inputs class: mapped names, service types, and a List
      // wrapper for list declarations.
      foreach ( var variableDeclarationNode in serviceProcessOutputsNode.VariableDeclarationsNode.VariableDeclarationNodes )
      {
        stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}[DataMember]" );
        var serviceModelName = GetServiceVariableType( variableDeclarationNode, restServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes );
        if ( variableDeclarationNode.ListDeclarationNode != null )
        {
          stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public List<{serviceModelName}> {variableDeclarationNode.MapToVariableName} {{ get; set; }}" );
        }
        else
        {
          stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public {serviceModelName} {variableDeclarationNode.MapToVariableName} {{ get; set; }}" );
        }
      }

      stringWriter.WriteLine();
      // Convert reverses the Initialize mapping: process names get the values of the wire-named
      // properties, converted back from the service types.
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public static {restServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName}Outputs Convert( {restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod}ServiceOutputs outputs ) {{" );
      sourceCodeContextCopy.IncreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}return new {restServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName}Outputs {{" );
      sourceCodeContextCopy.IncreaseTab();
      foreach ( var variableDeclarationNode in serviceProcessOutputsNode.VariableDeclarationsNode.VariableDeclarationNodes )
      {
        string propertyString;

        var serviceModelName = GetServiceVariableType( variableDeclarationNode, restServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes );
        if ( variableDeclarationNode.ListDeclarationNode != null )
        {
          if ( variableDeclarationNode.ListType == "YesNoQuestion" )
          {
            // A bool list is cast back to YesNoQuestion element by element. A null list stays
            // null.
            propertyString = $"{variableDeclarationNode.VariableName} = outputs.{variableDeclarationNode.MapToVariableName} == null ? null : outputs.{variableDeclarationNode.MapToVariableName}.Select( boolean => ( YesNoQuestion )boolean ).ToList()";
          }
          else if ( serviceModelName.EndsWith( "ServiceModel" ) )
          {
            // Uses the ServiceModel's static Convert as a method group for each element. A null
            // list stays null.
            propertyString = $"{variableDeclarationNode.VariableName} = outputs.{variableDeclarationNode.MapToVariableName} == null ? null : outputs.{variableDeclarationNode.MapToVariableName}.Select( {serviceModelName}.Convert ).ToList()";
          }
          else
          {
            propertyString = $"{variableDeclarationNode.VariableName} = outputs.{variableDeclarationNode.MapToVariableName}";
          }
        }
        else if ( serviceModelName.EndsWith( "ServiceModel" ) && variableDeclarationNode.VariableType != "YesNoQuestion" )
        {
          // Unlike the list case, the single value is passed to Convert without a null check, so a
          // null value reaches Convert.
          propertyString = $"{variableDeclarationNode.VariableName} = {serviceModelName}.Convert( outputs.{variableDeclarationNode.MapToVariableName} )";
        }
        else
        {
          propertyString = $"{variableDeclarationNode.VariableName} = outputs.{variableDeclarationNode.MapToVariableName}";
        }

        // Compares against Last() to leave the comma off the final initializer entry. With no
        // outputs, the generated initializer is just "{ };".
        if ( variableDeclarationNode == serviceProcessOutputsNode.VariableDeclarationsNode.VariableDeclarationNodes.Last() )
        {
          stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{propertyString}" );
        }
        else
        {
          stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{propertyString}," );
        }
      }

      // Three DecreaseTab calls close, in order, the object initializer, the Convert method and
      // the class, each written at its own indentation.
      sourceCodeContextCopy.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}};" );
      sourceCodeContextCopy.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
      sourceCodeContextCopy.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
    }

    /// <summary>
    /// Resolves the C# type for a variable in the generated service classes; for lists it resolves
    /// the element type taken from ListType.
    /// </summary>
    private static string GetServiceVariableType( VariableDeclarationNode variableDeclarationNode, List<UsesStatementNode> usesStatementNodes )
    {
      string serviceModelName;

      if ( variableDeclarationNode.ListDeclarationNode != null )
      {
        // A type becomes {Type}ServiceModel when an "Entity" uses statement's fully qualified name
        // ends with ".{Type}", or when the type is ValidationResult, and never for YesNoQuestion.
        // For example, entity "Sales.Model.Customer" with type "Customer" gives
        // "CustomerServiceModel".
        if ( ( usesStatementNodes.Exists( usesStatementNode => usesStatementNode.UsesStatementType == "Entity" && usesStatementNode.QualifiedNameNode.FullyQualifiedName.EndsWith( $".{variableDeclarationNode.ListType}" ) ) ||
          variableDeclarationNode.ListType == "ValidationResult" ) && variableDeclarationNode.ListType != "YesNoQuestion" )
        {
          serviceModelName = $"{variableDeclarationNode.ListType}ServiceModel";
        }
        else
        {
          // Types that are not entities go through the keyword replacement and then through the
          // fixed mappings in the string overload.
          serviceModelName = GetServiceVariableType( SyntaxReplacer.PerformKeywordReplacements( variableDeclarationNode.ListType ) );
        }
      }
      else
      {
        if ( ( usesStatementNodes.Exists( usesStatementNode => usesStatementNode.UsesStatementType == "Entity" && usesStatementNode.QualifiedNameNode.FullyQualifiedName.EndsWith( $".{variableDeclarationNode.VariableType}" ) ) ||
          variableDeclarationNode.VariableType == "ValidationResult" ) && variableDeclarationNode.VariableType != "YesNoQuestion" )
        {
          serviceModelName = $"{variableDeclarationNode.VariableType}ServiceModel";
        }
        else
        {
          serviceModelName = GetServiceVariableType( SyntaxReplacer.PerformKeywordReplacements( variableDeclarationNode.VariableType ) );
        }
      }

      return serviceModelName;
    }

    /// <summary>
    /// Maps grammar type names to C# types; for example "NullableInteger" becomes "int?". Any name
    /// not listed is returned as it is.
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
          return "Decimal?";
        case "NullableInteger":
          return "int?";
        default:
          return variableType;
      }
    }

    /// <summary>
    /// Emits the method that performs the HTTP call. It builds the URL from the base URL, the path
    /// and the query, sets the body and headers, sends the request, and applies the status rules to
    /// fill the outputs.
    /// </summary>
    private static void WriteExecuteMethod( StringWriter stringWriter, RestServiceProcessDeclarationNode restServiceProcessDeclarationNode, RestServiceProcessInputsNode restServiceProcessInputsNode, SourceCodeContext sourceCodeContextCopy )
    {
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// <summary>" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///  " );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// Execute Service" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///  " );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// </summary>" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public async Task<{restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod}ServiceOutputs> Execute{restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod}Async( {restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod}ServiceInputs inputs, bool isEvent ) {{" );
      sourceCodeContextCopy.IncreaseTab();

      // Setup output
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}var outputs = new {restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod}ServiceOutputs();" );
      stringWriter.WriteLine();

      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}// Build url" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}var urlStringBuilder = new StringBuilder();" );
      // The base URL is looked up at run time with the configuration key taken from the
      // declaration.
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}urlStringBuilder.Append( GetBaseUrl( \"{restServiceProcessDeclarationNode.ServiceProcessBodyNode.BaseUrlConfiguration}\" ) );" );
      // The path is appended with its "{name}" placeholders still in place, then "?" starts the
      // query.
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}urlStringBuilder.Append( \"/{restServiceProcessDeclarationNode.ServiceProcessBodyNode.Path}\" ).Append( \"?\" );" );

      // Path Inputs
      WritePathInputs( stringWriter, restServiceProcessInputsNode, sourceCodeContextCopy );

      // Query Inputs
      WriteQueryInputs( sourceCodeContextCopy, stringWriter, restServiceProcessInputsNode.ServiceProcessQueryInputsNode );
      // Path placeholders are replaced before any query value is appended, so query text is never
      // scanned by Replace. Length-- drops the trailing "&" that isEvent always provides, so for
      // example ".../orders/{id}?isEvent=false&" becomes ".../orders/5?isEvent=false".
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}urlStringBuilder.Length--;" );
      stringWriter.WriteLine();

      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}// Create client" );
      // The generated code creates a new HttpClient and request message for each call and disposes
      // them when the using blocks end.
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}using ( var httpClient = new HttpClient() ) {{" );
      sourceCodeContextCopy.IncreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}using ( var httpRequestMessage = new HttpRequestMessage() ) {{" );
      sourceCodeContextCopy.IncreaseTab();

      // Write Content Inputs
      WriteContentInputs( sourceCodeContextCopy, stringWriter, restServiceProcessDeclarationNode, restServiceProcessInputsNode.ServiceProcessContentInputsNode );

      // Write Header Inputs
      foreach ( var headerInput in restServiceProcessInputsNode.ServiceProcessHeaderInputsNode.VariableDeclarationsNode.VariableDeclarationNodes )
      {
        // Each header input is added without header validation and formatted with the invariant
        // culture; a null input adds the header name with a null value.
        stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}httpRequestMessage.Headers.TryAddWithoutValidation( \"{headerInput.MapToVariableName}\", inputs.{headerInput.MapToVariableName} != null ? Convert.ToString( inputs.{headerInput.MapToVariableName}, CultureInfo.InvariantCulture ) : null );" );
      }

      // The HTTP method from the declaration is upper-cased, for example "get" becomes "GET".
      stringWriter.WriteLine( string.Concat(
        $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}httpRequestMessage.Method = new HttpMethod( \"{restServiceProcessDeclarationNode.ServiceProcessBodyNode.HttpMethod.ToUpper()}\" );" ) );
      // The request asks for a JSON response, which is the format the 200 branch deserializes.
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}httpRequestMessage.Headers.Accept.Add( new MediaTypeWithQualityHeaderValue( \"application/json\" ) );" );
      // The URI is created only after the path and query are complete.
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}httpRequestMessage.RequestUri = new Uri( urlStringBuilder.ToString() );" );
      stringWriter.WriteLine();

      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}// Get response" );
      // ResponseHeadersRead lets SendAsync return once the headers have arrived; the body is read
      // separately below with ReadAsStringAsync.
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}using ( var httpResponseMessage = await httpClient.SendAsync( httpRequestMessage, HttpCompletionOption.ResponseHeadersRead ) ) {{" );
      sourceCodeContextCopy.IncreaseTab();
      // Response headers and content headers are merged into one dictionary; when a key is present
      // in both, the content header's value overwrites the response header's.
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}var headerDictionary = httpResponseMessage.Headers.ToDictionary( headerItem => headerItem.Key, headerItem => headerItem.Value );" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}foreach ( var headerItem in httpResponseMessage.Content.Headers ) {{" );
      sourceCodeContextCopy.IncreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}headerDictionary[headerItem.Key] = headerItem.Value;" );
      sourceCodeContextCopy.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );

      // The numeric status code is turned into text, for example 404 becomes "404", which is the
      // form the status checks compare against.
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}var statusCode = ( ( int )httpResponseMessage.StatusCode ).ToString();" );
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}var responseData = await httpResponseMessage.Content.ReadAsStringAsync();" );

      // The status handling is emitted inside the response using-block, so responseData,
      // statusCode and headerDictionary are in scope there.
      WriteResponseStatuses( sourceCodeContextCopy, stringWriter, restServiceProcessDeclarationNode );

      // Three DecreaseTab calls close, in order, the response, request and client using-blocks.
      sourceCodeContextCopy.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
      sourceCodeContextCopy.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
      sourceCodeContextCopy.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );

      // Write outputs
      stringWriter.WriteLine();
      // The return sits outside the using-blocks, after the HTTP objects have been disposed.
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}return outputs;" );
      sourceCodeContextCopy.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
    }

    #endregion
  }
}
