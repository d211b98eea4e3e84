/*
 * Generates the C# source of a REST client for one service process from parsed grammar nodes, and
 * writes that source to a file under the output path. WriteClassDefinition emits, inside the
 * process's namespace, a partial interface and a partial client class named after the owner, then
 * the process's serializable service inputs and service outputs classes. All writers append to one
 * StringWriter and indent through a SourceCodeContext. A writer that opens its own block works on
 * a copy of the context; writers that are handed a shared context pair each IncreaseTab with a
 * DecreaseTab. The generated Execute method builds the URL from path, query and security inputs,
 * attaches JSON, form or multipart content and headers, and sends the request. It then
 * deserializes the first non-Validations output from a 200 response.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http.Headers;
using System.Text;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.ServiceProcess.Node;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Writer
{
	
	/// <summary>
	/// Static writer with no state of its own. Every method receives the same StringWriter and a
	/// SourceCodeContext, so the text comes out in call order, and the indentation of each line is
	/// whatever the context holds when that line is written.
	/// </summary>
	public class RestClientMethodWriter
	{
		/// <summary>
		/// Produces and saves one generated file. It first derives the destination path, then
		/// builds the whole source text in memory through WriteClassDefinition, and only then hands
		/// both to FileWriter.Write; if generation throws, FileWriter.Write is never reached.
		/// </summary>
		public static void OutputClass( SourceCodeContext sourceCodeContext, RestServiceProcessDeclarationNode restServiceProcessDeclarationNode, RestServiceProcessInputsNode restServiceProcessInputsNode, ServiceProcessOutputsNode serviceProcessOutputsNode, RestSecurityParametersNode restSecurityParametersNode )
		{
			var outputFilePath = PopulateOutputFilePath( sourceCodeContext, restServiceProcessDeclarationNode );
			var source = WriteClassDefinition( sourceCodeContext, restServiceProcessDeclarationNode, restServiceProcessInputsNode, serviceProcessOutputsNode, restSecurityParametersNode );
			
			FileWriter.Write( outputFilePath, source );
		}

		/// <summary>
		/// Builds the complete file text and returns it without writing anything to disk. The order
		/// of the calls below is the order of the emitted code: usings, namespace, the grammar's
		/// uses, interface, client class, service inputs class, service outputs class and the
		/// closing brace.
		/// </summary>
		public static string WriteClassDefinition( SourceCodeContext sourceCodeContext, RestServiceProcessDeclarationNode restServiceProcessDeclarationNode, RestServiceProcessInputsNode restServiceProcessInputsNode, ServiceProcessOutputsNode serviceProcessOutputsNode, RestSecurityParametersNode restSecurityParametersNode )
		{
			var stringWriter = new StringWriter();

			// Works on a copy so that the namespace-level IncreaseTab below does not leak into the
			// caller's context. The copy starts from whatever indentation the caller's context
			// already holds.
			var sourceCodeContextCopy = sourceCodeContext.CreateCopy();

			WriteUsingStatements( sourceCodeContextCopy, stringWriter );

			// The doubled braces in the format string produce one literal "{" after the name, so a
			// namespace value N yields the line "namespace N {".
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "namespace {0} {{", restServiceProcessDeclarationNode.QualifiedNameNode.RestServiceReferenceSpecificNamespace );
			// Everything written between here and the matching DecreaseTab sits one tab deeper, as
			// the namespace body.
			sourceCodeContextCopy.IncreaseTab();

			// The grammar's own uses statements are emitted inside the namespace, after the fixed
			// usings, at the indented level.
			WriteInternalUsingSection( sourceCodeContextCopy, stringWriter, restServiceProcessDeclarationNode );
			
			WriteServiceInterface( sourceCodeContextCopy, stringWriter, restServiceProcessDeclarationNode );
			// The client class is written before the inputs and outputs classes it refers to. C#
			// does not depend on declaration order, so this order only shapes the layout of the
			// file.
			WriteServiceClient( sourceCodeContextCopy, stringWriter, restServiceProcessDeclarationNode, restServiceProcessInputsNode, serviceProcessOutputsNode, restSecurityParametersNode );
			WriteServiceInputs( sourceCodeContextCopy, stringWriter, restServiceProcessDeclarationNode, restServiceProcessInputsNode );
			WriteServiceOutputs( sourceCodeContextCopy, stringWriter, restServiceProcessDeclarationNode, serviceProcessOutputsNode );

			// Undoes the namespace indent so that the closing brace lines up with the namespace
			// line.
			sourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

			return stringWriter.ToString();
		}

		/// <summary>
		/// Builds the path as
		/// OutputPath\Library\&lt;library&gt;\RestServiceReference\&lt;owner&gt;\Client\&lt;name&gt;Client.cs,
		/// with backslash separators hard-coded. For example, OutputPath C:\out, library L, owner O
		/// and name P give C:\out\Library\L\RestServiceReference\O\Client\PClient.cs. The file is
		/// named after the process name, while the generated class is named after the owner.
		/// </summary>
		static string PopulateOutputFilePath( SourceCodeContext sourceCodeContext, RestServiceProcessDeclarationNode restServiceProcessDeclarationNode )
		{
			var libraryPath = string.Format( "{0}\\Library", sourceCodeContext.OutputPath );
			// The library name depends on whether the build is an implementation build, so one
			// declaration can land in different folders for the two kinds of build.
			var libraryName = restServiceProcessDeclarationNode.QualifiedNameNode.GetLibraryName( sourceCodeContext.Build.IsImplementation );

			var ownerPath = string.Format( "{0}\\{1}", libraryPath, libraryName );
			var restServiceReferencePath = string.Format( "{0}\\RestServiceReference", ownerPath );
			var clientPath = string.Format( "{0}\\{1}", restServiceReferencePath, restServiceProcessDeclarationNode.QualifiedNameNode.OwnerName );

			return string.Format( "{0}\\Client\\{1}Client.cs", clientPath, restServiceProcessDeclarationNode.QualifiedNameNode.Name );
		}

		/// <summary>
		/// Writes a fixed set of framework and core namespaces, then six namespaces under the
		/// current project's name, then a blank line. The generated client code uses HttpClient,
		/// Task and the DataContract attributes from these namespaces.
		/// </summary>
		static void WriteUsingStatements( SourceCodeContext sourceCodeContext, StringWriter stringWriter )
		{
			stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System;" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Globalization;" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.IO;" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Linq;" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Net.Http;" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Net.Http.Headers;" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Runtime.Serialization;" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Text;" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Threading.Tasks;" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Common.Model;" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.CustomException;" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Model;" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Utility;" );
			// The {0} is filled with the project name, so a project named P gets the line "using
			// P.CustomException;".
			stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}.CustomException;", sourceCodeContext.Project.ProjectName );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}.Model;", sourceCodeContext.Project.ProjectName );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}.Process;", sourceCodeContext.Project.ProjectName );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}.RestServiceReference;", sourceCodeContext.Project.ProjectName );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}.Security;", sourceCodeContext.Project.ProjectName );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}.Utility;", sourceCodeContext.Project.ProjectName );
			stringWriter.WriteLine();
		}

		/// <summary>
		/// Emits whatever source the process's uses-statements node generates for the indented
		/// context, followed by a blank line that separates it from the interface. Write adds no
		/// line break of its own, so any line breaks inside that block come from GenerateSource.
		/// </summary>
		static void WriteInternalUsingSection( SourceCodeContext sourceCodeContext, StringWriter stringWriter, RestServiceProcessDeclarationNode restServiceProcessDeclarationNode )
		{
			stringWriter.Write( restServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.GenerateSource( sourceCodeContext ) );
			stringWriter.WriteLine();
		}

		/// <summary>
		/// Declares a partial interface I&lt;owner&gt; with a synchronous and an asynchronous
		/// signature for this process's service method. Because the interface is partial, the
		/// declarations from separate generated files of the same owner can merge into one
		/// interface.
		/// </summary>
		static void WriteServiceInterface( SourceCodeContext sourceCodeContext, StringWriter stringWriter, RestServiceProcessDeclarationNode restServiceProcessDeclarationNode )
		{
			// A local copy keeps the indent of the interface members inside this method.
			var sourceCodeContextCopy = sourceCodeContext.CreateCopy();

			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///  " );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// {0} Service Interface", restServiceProcessDeclarationNode.QualifiedNameNode.OwnerName );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///  " );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
			// The doubled brace emits a literal "{", so owner O gives "public partial interface IO
			// {".
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public partial interface I{0} {{", restServiceProcessDeclarationNode.QualifiedNameNode.OwnerName );

			sourceCodeContextCopy.IncreaseTab();

			// With process-specific name S and service method M, this emits "SOutputs M( SInputs
			// inputs );". The Async line wraps the same output type in Task and appends Async to
			// the method name, matching the bodies written by WriteSynchronousMethod and
			// WriteAsynchronousMethod.
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0}Outputs {1}( {0}Inputs inputs );", restServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName, restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "Task<{0}Outputs> {1}Async( {0}Inputs inputs );", restServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName, restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );

			sourceCodeContextCopy.DecreaseTab();

			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
			stringWriter.WriteLine();
		}

		/// <summary>
		/// Emits the partial &lt;owner&gt;Client class. It holds this process's public synchronous
		/// and asynchronous methods, the Execute method that performs the HTTP call and, when there
		/// are several content inputs, the request-wrapper struct. The three method writers receive
		/// this method's copy directly rather than their own copy, so each must hand the context
		/// back at the indentation it found.
		/// </summary>
		static void WriteServiceClient( SourceCodeContext sourceCodeContext, StringWriter stringWriter, RestServiceProcessDeclarationNode restServiceProcessDeclarationNode, RestServiceProcessInputsNode restServiceProcessInputsNode, ServiceProcessOutputsNode serviceProcessOutputsNode, RestSecurityParametersNode restSecurityParametersNode )
		{
			var sourceCodeContextCopy = sourceCodeContext.CreateCopy();

			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///  " );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// {0} Service Client", restServiceProcessDeclarationNode.QualifiedNameNode.OwnerName );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///  " );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public partial class {0}Client {{", restServiceProcessDeclarationNode.QualifiedNameNode.OwnerName );

			sourceCodeContextCopy.IncreaseTab();
			stringWriter.WriteLine();

			WriteSynchronousMethod( stringWriter, restServiceProcessDeclarationNode, sourceCodeContextCopy );
			WriteAsynchronousMethod( stringWriter, restServiceProcessDeclarationNode, sourceCodeContextCopy );
			WriteExecuteMethod( stringWriter, restServiceProcessDeclarationNode, restServiceProcessInputsNode, serviceProcessOutputsNode, restSecurityParametersNode, sourceCodeContextCopy );
			// The wrapper struct is emitted only for two or more content inputs. Its name and
			// members must match what WriteContentInputs assigns inside Execute.
			WriteRequestWrapper( sourceCodeContextCopy, stringWriter, restServiceProcessDeclarationNode, restServiceProcessInputsNode.ServiceProcessContentInputsNode );

			sourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
			stringWriter.WriteLine();
		}

		/// <summary>
		/// Emits a blocking method that runs the async variant through Task.Run and waits on
		/// Result. Because Result wraps any failure in an AggregateException, the generated catch
		/// block unwraps it: it rethrows the single inner exception when there is exactly one, and
		/// otherwise rethrows the aggregate.
		/// </summary>
		static void WriteSynchronousMethod( StringWriter stringWriter, RestServiceProcessDeclarationNode restServiceProcessDeclarationNode, SourceCodeContext sourceCodeContextCopy )
		{
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///  " );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// {0} Synchronous Service", restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///  " );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public {0}Outputs {1}( {0}Inputs inputs ) {{", restServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName, restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
			// Each IncreaseTab in this method is matched by a DecreaseTab before it returns,
			// because the context belongs to WriteServiceClient and the next writer reuses it.
			sourceCodeContextCopy.IncreaseTab();

			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "try {" );
			sourceCodeContextCopy.IncreaseTab();
			// Task.Run starts the async call on a thread-pool thread, so its awaits do not capture
			// the synchronization context of the thread that is blocked on Result.
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "return Task.Run( () => {0}Async( inputs ) ).Result;", restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
			sourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "catch ( AggregateException aggregateException ) {" );
			sourceCodeContextCopy.IncreaseTab();
			// Only a one-element aggregate is unwrapped. With two or more inner exceptions, the
			// bare throw keeps the whole aggregate so that none of them is dropped.
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "if ( aggregateException.InnerExceptions.Count == 1 ) {" );
			sourceCodeContextCopy.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "throw aggregateException.InnerExceptions.First();" );
			sourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "throw;" );
			sourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

			sourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
			stringWriter.WriteLine();
		}

		/// <summary>
		/// Emits the public async method. It converts the caller's inputs into the service inputs
		/// type, awaits the Execute method, and converts the service outputs back into the caller's
		/// outputs type. The service types are named after the service method and the caller-facing
		/// types after the process-specific name, so the two prefixes in these templates can
		/// differ.
		/// </summary>
		static void WriteAsynchronousMethod( StringWriter stringWriter, RestServiceProcessDeclarationNode restServiceProcessDeclarationNode, SourceCodeContext sourceCodeContextCopy )
		{
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///  " );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// {0} Asynchronous Service", restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///  " );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public async Task<{0}Outputs> {1}Async( {0}Inputs inputs ) {{", restServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName, restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
			sourceCodeContextCopy.IncreaseTab();

			// Depends on the constructor emitted by WriteServiceInputs, which takes the process
			// inputs and copies them through Initialize.
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var serviceInputs = new {0}ServiceInputs( inputs );", restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var serviceOutputs = await Execute{0}Async( serviceInputs );", restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
			// Depends on the static Convert emitted by WriteServiceOutputs, which maps the service
			// properties back to the caller's property names.
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "return {0}ServiceOutputs.Convert( serviceOutputs );", restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );

			sourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
			stringWriter.WriteLine();
		}

		/// <summary>
		/// For each path input, emits a null check that throws, followed by the code that puts the
		/// value into the URL template. Path inputs are therefore mandatory at run time: a null
		/// value stops the call before the HttpClient is created. The context is the one shared by
		/// Execute, so tabs go up and down in pairs.
		/// </summary>
		static void WritePathInputs(StringWriter stringWriter, RestServiceProcessInputsNode restServiceProcessInputsNode, SourceCodeContext sourceCodeContext)
		{
			foreach ( var variableDeclarationNode in restServiceProcessInputsNode.ServiceProcessPathInputsNode.VariableDeclarationsNode.VariableDeclarationNodes )
			{
				stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "if ( inputs.{0} == null ) {{", variableDeclarationNode.VariableName );
				sourceCodeContext.IncreaseTab();
				// The message names the mapped name, which is the placeholder used in the URL, not
				// the property name on the inputs.
				stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "throw new ApplicationException( \"Path parameter is missing: {0}\" );", variableDeclarationNode.MapToVariableName );
				sourceCodeContext.DecreaseTab();
				stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );

				WritePathConverter( sourceCodeContext, stringWriter, variableDeclarationNode.VariableName, variableDeclarationNode.MapToVariableName, variableDeclarationNode.VariableType, variableDeclarationNode.MapToVariableType );
			}
		}

		/// <summary>
		/// Emits the replacement of a "{name}" placeholder in the URL builder; the format "{{{0}}}"
		/// wraps the mapped name in literal braces. For mapped name id and variable Id, the plain
		/// case writes urlStringBuilder.Replace( "{id}", JsonUriStringConverter.Convert( inputs.Id
		/// ) ). The currency cases bracket the call with AddConverter and RemoveConverter, and they
		/// also pass this, the client on which the converter was just registered.
		/// </summary>
		static void WritePathConverter( SourceCodeContext sourceCodeContext, StringWriter stringWriter, string variableName, string mapToVariableName, string variableType, string mapToVariableType )
		{
			// The currency branches apply only when the declared and mapped types differ. A
			// Currency input mapped to Currency or Currency? takes the plain branch, with no
			// converter.
			if( variableType == "Currency" && mapToVariableType != "Currency" && mapToVariableType != "Currency?" )
			{
				stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "AddConverter( CurrencyJsonConverter );" );
				stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "urlStringBuilder.Replace( \"{{{0}}}\", JsonUriStringConverter.Convert( inputs.{1}, this ) );", mapToVariableName, variableName );
				stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "RemoveConverter( CurrencyJsonConverter );" );
			}
			else if( variableType == "Currency?" && mapToVariableType != "Currency" && mapToVariableType != "Currency?" )
			{
				stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "AddConverter( NullableCurrencyJsonConverter );" );
				stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "urlStringBuilder.Replace( \"{{{0}}}\", JsonUriStringConverter.Convert( inputs.{1}, this ) );", mapToVariableName, variableName );
				stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "RemoveConverter( NullableCurrencyJsonConverter );" );
			}
			else
			{
				stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "urlStringBuilder.Replace( \"{{{0}}}\", JsonUriStringConverter.Convert( inputs.{1} ) );", mapToVariableName, variableName );
			}
		}

		/// <summary>
		/// Emits a null check for each query input that skips absent values, so a null input adds
		/// nothing to the query string. A list input loops over its elements and adds one pair per
		/// element, repeating the key: mapped name ids with two elements appends
		/// ids=&lt;first&gt;&amp;ids=&lt;second&gt;&amp;. Every pair ends with "&amp;"; the
		/// Length-- emitted by WriteExecuteMethod later trims the last one.
		/// </summary>
		static void WriteQueryInputs( SourceCodeContext sourceCodeContext, StringWriter stringWriter, ServiceProcessInputsNode serviceProcessQueryInputsNode )
		{
			foreach( var variableDeclarationNode in serviceProcessQueryInputsNode.VariableDeclarationsNode.VariableDeclarationNodes )
			{
				stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "if ( inputs.{0} != null ) {{", variableDeclarationNode.VariableName );
				sourceCodeContext.IncreaseTab();

				if( variableDeclarationNode.ListDeclarationNode != null )
				{
					// The loop variable reuses the input's name. This compiles because the
					// collection is reached through inputs., and isInput is false below so the
					// element is referenced by that bare name.
					stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "foreach ( var {0} in inputs.{0} ) {{", variableDeclarationNode.VariableName );
					sourceCodeContext.IncreaseTab();
					// For lists, the element types ListType and MapToListType decide the currency
					// handling, not the list's own types.
					WriteQueryConverter( sourceCodeContext, stringWriter, variableDeclarationNode.VariableName, variableDeclarationNode.MapToVariableName, variableDeclarationNode.ListType, variableDeclarationNode.MapToListType, false );
					sourceCodeContext.DecreaseTab();
					stringWriter.WriteLine("".PadLeft( sourceCodeContext.CurrentIndentationAmount )+ "}");
				}
				else
				{
					WriteQueryConverter( sourceCodeContext, stringWriter, variableDeclarationNode.VariableName, variableDeclarationNode.MapToVariableName, variableDeclarationNode.VariableType, variableDeclarationNode.MapToVariableType, true );
				}

				sourceCodeContext.DecreaseTab();
				stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
			}
		}

		/// <summary>
		/// Emits one name=value&amp; append to the URL builder. isInput chooses whether the value
		/// is read as inputs.&lt;name&gt; (a scalar) or as the bare loop variable (a list element).
		/// The currency rules are the same as in WritePathConverter: a Currency or Currency? value
		/// whose mapped type is not a currency type is converted with the matching converter
		/// registered around the call.
		/// </summary>
		static void WriteQueryConverter( SourceCodeContext sourceCodeContext, StringWriter stringWriter, string variableName, string mapToVariableName, string variableType, string mapToVariableType, bool isInput )
		{
			string input = isInput ? "inputs." : string.Empty;

			if ( variableType == "Currency" && mapToVariableType != "Currency" && mapToVariableType != "Currency?" )
			{
				stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "AddConverter( CurrencyJsonConverter );" );
				stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "urlStringBuilder.Append( \"{0}=\" ).Append( JsonUriStringConverter.Convert( {1}{2}, this ) ).Append( \"&\" );", mapToVariableName, input, variableName );
				stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "RemoveConverter( CurrencyJsonConverter );" );
			}
			else if ( variableType == "Currency?" && mapToVariableType != "Currency" && mapToVariableType != "Currency?" )
			{
				stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "AddConverter( NullableCurrencyJsonConverter );" );
				stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "urlStringBuilder.Append( \"{0}=\" ).Append( JsonUriStringConverter.Convert( {1}{2}, this ) ).Append( \"&\" );", mapToVariableName, input, variableName );
				stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "RemoveConverter( NullableCurrencyJsonConverter );" );
			}
			else
			{
				stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "urlStringBuilder.Append( \"{0}=\" ).Append( JsonUriStringConverter.Convert( {1}{2} ) ).Append( \"&\" );", mapToVariableName, input, variableName );
			}
		}

		/// <summary>
		/// Emits the JSON request body when the process has content inputs; with none, it writes
		/// nothing. A single content input is serialized on its own, so the body is that value's
		/// JSON. Two or more inputs are copied into a &lt;name&gt;RequestWrapper struct and the
		/// wrapper is serialized, so the body is an object with one member per input.
		/// </summary>
		static void WriteContentInputs( SourceCodeContext sourceCodeContextCopy, StringWriter stringWriter, RestServiceProcessDeclarationNode restServiceProcessDeclarationNode, ServiceProcessInputsNode serviceProcessContentInputsNode )
		{
			if ( serviceProcessContentInputsNode.VariableDeclarationsNode.VariableDeclarationNodes.Any() )
			{
				if ( serviceProcessContentInputsNode.VariableDeclarationsNode.VariableDeclarationNodes.Count == 1 )
				{
					var variableDeclarationNode = serviceProcessContentInputsNode.VariableDeclarationsNode.VariableDeclarationNodes.First();
					// The single value goes through WriteSerialization, which adds the currency
					// converter around this line when the types call for it. The wrapper branch
					// below writes its serialization line directly.
					var serializationText = string.Format( "var stringContent = new StringContent( JsonUtility.SerializeObject( this, inputs.{0} ) );", variableDeclarationNode.VariableName );

					WriteSerialization( sourceCodeContextCopy, stringWriter, variableDeclarationNode, serializationText );
				}
				else
				{
					stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var requestWrapper = new {0}RequestWrapper {{", restServiceProcessDeclarationNode.QualifiedNameNode.Name );
					sourceCodeContextCopy.IncreaseTab();

					// Counter that leaves the trailing comma off the last initializer line. With
					// three inputs the pre-increment yields 1, 2 and 3; only 3 equals Count, so
					// the first two lines end with "," and the third does not.
					var variableDeclarationIndex = 0;

					foreach ( var variableDeclarationNode in serviceProcessContentInputsNode.VariableDeclarationsNode.VariableDeclarationNodes )
					{
						if ( ++variableDeclarationIndex == serviceProcessContentInputsNode.VariableDeclarationsNode.VariableDeclarationNodes.Count )
						{
							stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0} = inputs.{0}", variableDeclarationNode.VariableName );
						}
						else
						{
							stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0} = inputs.{0},", variableDeclarationNode.VariableName );
						}
					}

					sourceCodeContextCopy.DecreaseTab();
					stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "};" );

					stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var stringContent = new StringContent( JsonUtility.SerializeObject( this, requestWrapper ) );" );
				}

				// Written after either branch, so the single value and the wrapper are both sent
				// as application/json. A new StringContent already carries a text/plain content
				// type header, so ContentType is not null when MediaType is set here.
				stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "stringContent.Headers.ContentType.MediaType = \"application/json\";" );
				// The line refers to httpRequestMessage, which is why WriteExecuteMethod calls
				// this writer inside the generated using block for the request.
				stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "httpRequestMessage.Content = stringContent;" );
			}
		}

		/// <summary>
		/// Picks the encoding for the process's form inputs. If any input, scalar or list, is a
		/// MediaFile, every form input goes into multipart/form-data; otherwise all of them go into
		/// application/x-www-form-urlencoded. With no form inputs, nothing is written.
		/// </summary>
		static void WriteFormInputs( SourceCodeContext sourceCodeContextCopy, StringWriter stringWriter, ServiceProcessInputsNode serviceProcessInputsNode )
		{
			if ( serviceProcessInputsNode.VariableDeclarationsNode.VariableDeclarationNodes.Any() )
			{
				if ( serviceProcessInputsNode.VariableDeclarationsNode.VariableDeclarationNodes.Exists( variableDeclarationNode => variableDeclarationNode.ListType == "MediaFile" || variableDeclarationNode.VariableType == "MediaFile" ) )
				{
					WriteFormInputsContainingMediaFile( sourceCodeContextCopy, stringWriter, serviceProcessInputsNode.VariableDeclarationsNode.VariableDeclarationNodes );
				}
				else
				{
					WriteFormInputs( sourceCodeContextCopy, stringWriter, serviceProcessInputsNode.VariableDeclarationsNode.VariableDeclarationNodes );
				}
			}
		}

		/// <summary>
		/// Emits a list of key/value pairs: one pair for each non-null scalar and one pair for each
		/// element of a non-null list, each value converted with ConvertToString. The request
		/// content is then set to FormUrlEncodedContent of that list. Null inputs are skipped, so a
		/// field missing from the inputs is left out of the form rather than sent empty.
		/// </summary>
		static void WriteFormInputs( SourceCodeContext sourceCodeContextCopy, StringWriter stringWriter, List<VariableDeclarationNode> variableDeclarationNodes )
		{
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var keyValues = new List<KeyValuePair<string, string>>();" );

			foreach ( var variableDeclarationNode in variableDeclarationNodes )
			{
				stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "if( inputs.{0} != null ){{", variableDeclarationNode.VariableName );
				sourceCodeContextCopy.IncreaseTab();

				if( variableDeclarationNode.ListDeclarationNode != null )
				{
					stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "foreach ( var {0} in inputs.{0} ) {{", variableDeclarationNode.VariableName );
					sourceCodeContextCopy.IncreaseTab();
					// Inside the loop the element is addressed by the loop variable, which reuses
					// the input's name, so this template has no inputs. prefix.
					stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "keyValues.Add( new KeyValuePair<string, string>( \"{0}\", {1}.ConvertToString() ) );", variableDeclarationNode.MapToVariableName, variableDeclarationNode.VariableName );
					sourceCodeContextCopy.DecreaseTab();
					stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
				}
				else
				{
					stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "keyValues.Add( new KeyValuePair<string, string>( \"{0}\", inputs.{1}.ConvertToString() ) );", variableDeclarationNode.MapToVariableName, variableDeclarationNode.VariableName );
				}

				sourceCodeContextCopy.DecreaseTab();
				stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
			}

			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "httpRequestMessage.Content = new FormUrlEncodedContent( keyValues );" );
		}

		/// <summary>
		/// Emits a MultipartFormDataContent and adds every form input to it. MediaFile values
		/// become stream parts built from their base64 content; other values become StringContent
		/// parts under the mapped name. List inputs are checked for null and added element by
		/// element, and a file whose Content is null is skipped. The generated bytes, memoryStream
		/// and fileStreamContent locals sit inside their own if blocks, so several file inputs can
		/// reuse those names in one method.
		/// </summary>
		static void WriteFormInputsContainingMediaFile( SourceCodeContext sourceCodeContextCopy, StringWriter stringWriter, List<VariableDeclarationNode> variableDeclarationNodes )
		{
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var multipartFormDataContent = new MultipartFormDataContent();" );

			foreach ( var variableDeclarationNode in variableDeclarationNodes )
			{
				if ( variableDeclarationNode.ListDeclarationNode != null )
				{
					stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "if( inputs.{0} != null ){{", variableDeclarationNode.VariableName );
					sourceCodeContextCopy.IncreaseTab();

					stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "foreach ( var {0} in inputs.{0} ) {{", variableDeclarationNode.VariableName );
					sourceCodeContextCopy.IncreaseTab();

					// Inside a list the element type is ListType, but VariableType is checked as
					// well, matching the test WriteFormInputs uses to choose multipart.
					if ( variableDeclarationNode.ListType == "MediaFile" || variableDeclarationNode.VariableType == "MediaFile" )
					{
						stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "if( {0}.Content != null ){{", variableDeclarationNode.VariableName );
						sourceCodeContextCopy.IncreaseTab();

						// Convert.FromBase64String throws a FormatException at run time when
						// Base64Content is not valid base64. Nothing in the generated Execute
						// method catches it, so the exception propagates to the caller.
						stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var bytes = Convert.FromBase64String( {0}.Content.Base64Content );", variableDeclarationNode.VariableName );
						stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var memoryStream = new MemoryStream( bytes );" );
						stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var fileStreamContent = new StreamContent( memoryStream );" );

						// The part keeps StreamContent's default headers unless a non-empty
						// ContentType is supplied. MediaTypeHeaderValue.Parse throws a
						// FormatException for a malformed value.
						stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "if ( !string.IsNullOrEmpty( {0}.ContentType ) ) {{", variableDeclarationNode.VariableName );
						sourceCodeContextCopy.IncreaseTab();
						stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "fileStreamContent.Headers.ContentType = MediaTypeHeaderValue.Parse( {0}.ContentType );", variableDeclarationNode.VariableName );
						sourceCodeContextCopy.DecreaseTab();
						stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

						// The part's form name is the mapped name, and its file name falls back to
						// the mapped name when FileName is null. For mapped name photo and a null
						// FileName, both names are photo.
						stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "multipartFormDataContent.Add( fileStreamContent, \"{0}\", {1}.FileName ?? \"{0}\" );", variableDeclarationNode.MapToVariableName, variableDeclarationNode.VariableName );

						sourceCodeContextCopy.DecreaseTab();
						stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
					}
					else
					{
						stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "multipartFormDataContent.Add( new StringContent( {0}.ConvertToString() ), \"{1}\" );", variableDeclarationNode.VariableName, variableDeclarationNode.MapToVariableName );
					}

					sourceCodeContextCopy.DecreaseTab();
					stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

					sourceCodeContextCopy.DecreaseTab();
					stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
				}
				else if ( variableDeclarationNode.ListType == "MediaFile" || variableDeclarationNode.VariableType == "MediaFile" )
				{
					// A scalar file needs both the input and its Content to be non-null; otherwise
					// the part is left out.
					stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "if( inputs.{0} != null && inputs.{0}.Content != null ){{", variableDeclarationNode.VariableName );
					sourceCodeContextCopy.IncreaseTab();

					stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var bytes = Convert.FromBase64String( inputs.{0}.Content.Base64Content );", variableDeclarationNode.VariableName );
					stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var memoryStream = new MemoryStream( bytes );" );
					stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var fileStreamContent = new StreamContent( memoryStream );" );

					stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "if ( !string.IsNullOrEmpty( inputs.{0}.ContentType ) ) {{", variableDeclarationNode.VariableName );
					sourceCodeContextCopy.IncreaseTab();
					stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "fileStreamContent.Headers.ContentType = MediaTypeHeaderValue.Parse( inputs.{0}.ContentType );", variableDeclarationNode.VariableName );
					sourceCodeContextCopy.DecreaseTab();
					stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

					stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "multipartFormDataContent.Add( fileStreamContent, \"{0}\", inputs.{1}.FileName ?? \"{0}\" );", variableDeclarationNode.MapToVariableName, variableDeclarationNode.VariableName );

					sourceCodeContextCopy.DecreaseTab();
					stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
				}
				else
				{
					stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "multipartFormDataContent.Add( new StringContent( inputs.{0}.ConvertToString() ), \"{1}\" );", variableDeclarationNode.VariableName, variableDeclarationNode.MapToVariableName );
				}
			}

			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "httpRequestMessage.Content = multipartFormDataContent;" );
		}

		/// <summary>
		/// Emits the struct that WriteContentInputs instantiates when there are two or more content
		/// inputs. The Count &gt; 1 test must stay in step with that method's single-input branch,
		/// or the generated code will reference a missing type or carry an unused one. Each member
		/// is named after the input and carries a JsonPropertyName attribute with the mapped name.
		/// The JSON keys therefore follow the mapped names, while the initializer uses the input
		/// names.
		/// </summary>
		static void WriteRequestWrapper( SourceCodeContext sourceCodeContext, StringWriter stringWriter, RestServiceProcessDeclarationNode restServiceProcessDeclarationNode, ServiceProcessInputsNode serviceProcessContentInputsNode )
		{
			if( serviceProcessContentInputsNode.VariableDeclarationsNode.VariableDeclarationNodes.Count > 1 )
			{
				// A copy, so the indentation of the struct body does not change
				// WriteServiceClient's context.
				var sourceCodeContextCopy = sourceCodeContext.CreateCopy();

				stringWriter.WriteLine();
				stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "struct {0}RequestWrapper {{", restServiceProcessDeclarationNode.QualifiedNameNode.Name );
				sourceCodeContextCopy.IncreaseTab();

				foreach ( var variableDeclarationNode in serviceProcessContentInputsNode.VariableDeclarationsNode.VariableDeclarationNodes )
				{
					// The member type is the service type, so an entity becomes its ServiceModel.
					// This matches the type of the ServiceInputs property that Execute assigns
					// into the member.
					var serviceVariableType = GetServiceVariableType( variableDeclarationNode, restServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes );
					
					stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "[JsonPropertyName( \"{0}\" )]", variableDeclarationNode.MapToVariableName );

					if ( variableDeclarationNode.ListDeclarationNode != null )
					{
						stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public List<{0}> {1} {{ get; set; }}", serviceVariableType, variableDeclarationNode.VariableName );
					}
					else
					{
						stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public {0} {1} {{ get; set; }}", serviceVariableType, variableDeclarationNode.VariableName );
					}
				}

				sourceCodeContextCopy.DecreaseTab();
				stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );	
			}			
		}

		/// <summary>
		/// Emits the [DataContract] class &lt;method&gt;ServiceInputs, derived from
		/// ServiceProcessInputs, which Execute receives as inputs. It has a parameterless
		/// constructor and a constructor that copies from the caller's &lt;process&gt;Inputs
		/// through a private Initialize. It also has one [DataMember] property per input, typed
		/// with the service type and named with the input's own name rather than its mapped name.
		/// </summary>
		static void WriteServiceInputs( SourceCodeContext sourceCodeContext, StringWriter stringWriter, RestServiceProcessDeclarationNode restServiceProcessDeclarationNode, RestServiceProcessInputsNode restServiceProcessInputsNode )
		{
			var sourceCodeContextCopy = sourceCodeContext.CreateCopy();

			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// Service Inputs" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "[DataContract]" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public class {0}ServiceInputs : ServiceProcessInputs {{", restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
			sourceCodeContextCopy.IncreaseTab();

			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public {0}ServiceInputs() {{}}", restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
			stringWriter.WriteLine();

			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public {0}ServiceInputs( {1}Inputs inputs ) {{", restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod, restServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName );
			sourceCodeContextCopy.IncreaseTab();

			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "Initialize( inputs );");
			
			sourceCodeContextCopy.DecreaseTab();			
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
			stringWriter.WriteLine();

			// Each property type is computed from the uses statements in the same way as in
			// Initialize below, so each declaration and its assignment use the same type.
			foreach ( var variableDeclarationNode in restServiceProcessInputsNode.VariableDeclarationNodes )
			{
				stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "[DataMember]" );

				var serviceVariableType = GetServiceVariableType( variableDeclarationNode, restServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes );

				if ( variableDeclarationNode.ListDeclarationNode != null )
				{
					stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public List<{0}> {1} {{ get; set; }}", serviceVariableType, variableDeclarationNode.VariableName );
				}
				else
				{
					stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public {0} {1} {{ get; set; }}", serviceVariableType, variableDeclarationNode.VariableName );
				}
			}

			stringWriter.WriteLine();
			// Maps each caller input onto its service property. Lists of YesNoQuestion are cast to
			// bool element by element; lists of entity types are projected through new
			// <Type>ServiceModel( entity ), and single entities are wrapped the same way.
			// Everything else is assigned directly. A null list or null entity stays null instead
			// of being projected.
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "private void Initialize( {0}Inputs inputs ) {{", restServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName );
			sourceCodeContextCopy.IncreaseTab();

			foreach ( var variableDeclarationNode in restServiceProcessInputsNode.VariableDeclarationNodes )
			{
				var serviceVariableType = GetServiceVariableType( variableDeclarationNode, restServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes );

				if ( variableDeclarationNode.ListDeclarationNode != null )
				{				
					// For a YesNoQuestion list input X, this emits X = inputs.X == null ? null :
					// inputs.X.Select( yesNoQuestion => ( bool )yesNoQuestion ).ToList();.
					if ( variableDeclarationNode.ListType == "YesNoQuestion" )
					{
						stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0} = inputs.{0} == null ? null : inputs.{0}.Select( yesNoQuestion => ( bool )yesNoQuestion ).ToList();", variableDeclarationNode.VariableName );
					}
					else if( serviceVariableType.EndsWith( "ServiceModel" ) )
					{
						// For an entity list of Order, the service type is OrderServiceModel, so
						// each element is passed to that type's constructor.
						stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0} = inputs.{0} == null ? null : inputs.{0}.Select( entity => new {1}( entity ) ).ToList();", variableDeclarationNode.VariableName, serviceVariableType );
					}
					else
					{
						stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0} = inputs.{0};", variableDeclarationNode.VariableName );
					}
				}
				else
				{
					if ( serviceVariableType.EndsWith( "ServiceModel" ) && variableDeclarationNode.VariableType != "YesNoQuestion" )
					{
						stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0} = inputs.{0} == null ? null : new {1}( inputs.{0} );", variableDeclarationNode.VariableName, serviceVariableType );
					}
					else
					{
						stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0} = inputs.{0};", variableDeclarationNode.VariableName );
					}
				}
			}

			sourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

			sourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

			stringWriter.WriteLine();
		}

		/// <summary>
		/// Emits the [DataContract] class &lt;method&gt;ServiceOutputs, which Execute fills from
		/// the response, and its static Convert, which turns it into the caller's
		/// &lt;process&gt;Outputs. Properties here use the mapped names, the names the response is
		/// deserialized into; Convert assigns them to the caller's property names. An output named
		/// Validations is left out of both the properties and the conversion.
		/// </summary>
		static void WriteServiceOutputs( SourceCodeContext sourceCodeContext, StringWriter stringWriter, RestServiceProcessDeclarationNode restServiceProcessDeclarationNode, ServiceProcessOutputsNode serviceProcessOutputsNode )
		{
			var sourceCodeContextCopy = sourceCodeContext.CreateCopy();
			// WriteResponseStatuses applies the same filter, so the output it picks for the
			// response body is the first one in this list.
			var variableDeclarationNodes = serviceProcessOutputsNode.VariableDeclarationsNode.VariableDeclarationNodes.Where( variableDeclarationNode => variableDeclarationNode.VariableName != "Validations" ).ToList();

			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// Service Outputs" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "[DataContract]" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public class {0}ServiceOutputs : ServiceProcessOutputs {{", restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
			sourceCodeContextCopy.IncreaseTab();

			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public {0}ServiceOutputs() {{}}", restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
			stringWriter.WriteLine();

			foreach ( var variableDeclarationNode in variableDeclarationNodes )
			{
				stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "[DataMember]" );

				var serviceVariableType = GetServiceVariableType( variableDeclarationNode, restServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes );

				if ( variableDeclarationNode.ListDeclarationNode != null )
				{
					stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public List<{0}> {1} {{ get; set; }}", serviceVariableType, variableDeclarationNode.MapToVariableName );
				}
				else
				{
					stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public {0} {1} {{ get; set; }}", serviceVariableType, variableDeclarationNode.MapToVariableName );
				}
			}

			stringWriter.WriteLine();
			// Convert is static and takes the service outputs, which is how
			// WriteAsynchronousMethod calls it on the class name.
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public static {0}Outputs Convert( {1}ServiceOutputs outputs ) {{", restServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName, restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
			sourceCodeContextCopy.IncreaseTab();
			
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "return new {0}Outputs {{", restServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName );
			sourceCodeContextCopy.IncreaseTab();
			
			// Each assignment has the caller property name on the left and the service property on
			// the right. For caller name Total and mapped name total, the plain case is "Total =
			// outputs.total".
			foreach ( var variableDeclarationNode in variableDeclarationNodes )
			{
				var assignmentString = string.Empty;
				var serviceVariableType = GetServiceVariableType( variableDeclarationNode, restServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes );

				if ( variableDeclarationNode.ListDeclarationNode != null )
				{
					if ( variableDeclarationNode.ListType == "YesNoQuestion" )
					{
						// YesNoQuestion lists come back as bool lists and are cast back element by
						// element; a null list stays null.
						assignmentString = string.Format( "{0} = outputs.{1} == null ? null : outputs.{1}.Select( boolean => ( YesNoQuestion )boolean ).ToList()", variableDeclarationNode.VariableName, variableDeclarationNode.MapToVariableName );
					}
					else if( serviceVariableType.EndsWith("ServiceModel"))
					{
						// The method group <Type>ServiceModel.Convert is passed to Select, so the
						// generated code requires that service model to have a static Convert
						// taking one element.
						assignmentString = string.Format( "{0} = outputs.{1} == null ? null : outputs.{1}.Select( {2}.Convert ).ToList()", variableDeclarationNode.VariableName, variableDeclarationNode.MapToVariableName, serviceVariableType );
					}
					else
					{
						assignmentString = string.Format( "{0} = outputs.{1}", variableDeclarationNode.VariableName, variableDeclarationNode.MapToVariableName );
					}
				}
				else
				{
					if ( serviceVariableType.EndsWith( "ServiceModel" ) && variableDeclarationNode.VariableType != "YesNoQuestion" )
					{
						// Unlike the list case, a single entity is passed to Convert without a
						// null test, so null handling is left to that Convert.
						assignmentString = string.Format( "{0} = {2}.Convert( outputs.{1} )", variableDeclarationNode.VariableName, variableDeclarationNode.MapToVariableName, serviceVariableType );
					}
					else
					{
						assignmentString = string.Format( "{0} = outputs.{1}", variableDeclarationNode.VariableName, variableDeclarationNode.MapToVariableName );
					}
				}

				// Compares each node with Last() by reference to drop the comma on the final
				// initializer line. With an empty list the loop writes nothing and the object
				// initializer is empty.
				if ( variableDeclarationNode == variableDeclarationNodes.Last() )
				{
					stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + assignmentString );
				}
				else
				{
					stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0},", assignmentString );
				}
			}

			// Three closes, in order: the object initializer, the Convert method and the class.
			sourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "};" );

			sourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

			sourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
		}

		/// <summary>
		/// Emits the handling of the status code string read in Execute. For 200 with at least one
		/// output, the first non-Validations output is deserialized from the body into
		/// outputs.&lt;mapped name&gt;. Any failure there is rethrown as a SwaggerException
		/// carrying the status, body and headers. 204 falls through and leaves the outputs as
		/// constructed, while every other code throws; "201", for example, fails both comparisons.
		/// With no outputs, 200 gets an empty block so that the else-if still follows an if.
		/// </summary>
		static void WriteResponseStatuses( SourceCodeContext sourceCodeContextCopy, StringWriter stringWriter, RestServiceProcessDeclarationNode restServiceProcessDeclarationNode, ServiceProcessOutputsNode serviceProcessOutputsNode )
		{
			var variableDeclarationNodes = serviceProcessOutputsNode.VariableDeclarationsNode.VariableDeclarationNodes.Where( variableDeclarationNode => variableDeclarationNode.VariableName != "Validations" ).ToList();

			if ( variableDeclarationNodes.Any() )
			{
				stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "if ( statusCode == \"200\" ) {" );
				sourceCodeContextCopy.IncreaseTab();

				stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "try {" );
				sourceCodeContextCopy.IncreaseTab();

				// Only this first output, after filtering, is filled from the body; any further
				// outputs keep their default values.
				var variableDeclarationNode = variableDeclarationNodes.First();

				var variableType = GetServiceVariableType( variableDeclarationNode, restServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes );
				string serializationLine, primitiveVariableTypeCasing;

				// Chooses the deserializer. DateTime, Decimal, int and string use named helpers
				// such as DeserializeInteger, or DeserializeIntegers for lists. bool is read as
				// YesNoQuestion, and any other type uses DeserializeObject<T> or
				// DeserializeObjects<T>. A type such as int? is not in the primitive table, so it
				// uses DeserializeObject<int?>.
				var isPrimitiveType = TryGetPrimitiveType( variableType, out primitiveVariableTypeCasing );

				// bool is excluded here so that bool lists skip the generic branch and reach the
				// YesNoQuestion branch below.
				if ( variableDeclarationNode.ListDeclarationNode != null && !isPrimitiveType && variableType != "bool" )
				{
					serializationLine = string.Format( "outputs.{0} = JsonUtility.DeserializeObjects<{1}>( this, responseData );", variableDeclarationNode.MapToVariableName, variableType );
				}
				else if( variableDeclarationNode.ListDeclarationNode != null && isPrimitiveType )
				{
					serializationLine = string.Format( "outputs.{0} = JsonUtility.Deserialize{1}s( this, responseData );", variableDeclarationNode.MapToVariableName, primitiveVariableTypeCasing );
				}
				else if ( isPrimitiveType )
				{
					serializationLine = string.Format( "outputs.{0} = JsonUtility.Deserialize{1}( this, responseData );", variableDeclarationNode.MapToVariableName, primitiveVariableTypeCasing );
				}
				else if ( variableDeclarationNode.ListDeclarationNode != null && variableType == "bool" )
				{
					serializationLine = string.Format( "outputs.{0} = JsonUtility.DeserializeObjects<YesNoQuestion>( this, responseData ).Select( yesNoQuestion => ( bool )yesNoQuestion ).ToList();", variableDeclarationNode.MapToVariableName );
				}
				else if ( variableType == "bool" )
				{
					// The value is deserialized as YesNoQuestion and assigned to a bool property,
					// so the generated code needs a conversion from YesNoQuestion to bool.
					serializationLine = string.Format( "outputs.{0} = JsonUtility.DeserializeObject<YesNoQuestion>( this, responseData );", variableDeclarationNode.MapToVariableName );
				}
                else
                {
					serializationLine = string.Format( "outputs.{0} = JsonUtility.DeserializeObject<{1}>( this, responseData );", variableDeclarationNode.MapToVariableName, variableType );
				}

				// As with request bodies, WriteSerialization wraps the line with the currency
				// converter when the output's types call for it.
				WriteSerialization( sourceCodeContextCopy, stringWriter, variableDeclarationNode, serializationLine );

				sourceCodeContextCopy.DecreaseTab();
				stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
				
				stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "catch ( Exception exception ) {" );
				sourceCodeContextCopy.IncreaseTab();
				stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "throw new SwaggerException( \"Could not deserialize the response body.\", statusCode, responseData, headerDictionary, exception );" );
				sourceCodeContextCopy.DecreaseTab();
				stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

				sourceCodeContextCopy.DecreaseTab();
				stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
			}
			else
			{
				stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "if ( statusCode == \"200\" ) {}" );
			}

			// Written in both cases so that the chain is complete: 204 matches neither branch, and
			// any other non-200 code throws.
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "else if ( statusCode != \"200\" && statusCode != \"204\" ) {" );
			sourceCodeContextCopy.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "throw new SwaggerException( \"The HTTP status code of the response was not expected (\" + statusCode + \").\", statusCode, responseData, headerDictionary, null );" );
			sourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
		}

		/// <summary>
		/// Maps a service type name to the suffix of a JsonUtility helper: "int" gives "Integer",
		/// "string" gives "String", and DateTime and Decimal keep their names. The match is exact
		/// and case-sensitive, so "Int32" or "decimal" return false and leave primitiveType null.
		/// </summary>
		static bool TryGetPrimitiveType(string variableType, out string primitiveType)
		{
			primitiveType = null;

			switch( variableType )
			{
				case "DateTime":
					primitiveType = "DateTime";
					return true;
				case "Decimal":
					primitiveType = "Decimal";
					return true;
				case "int":
					primitiveType = "Integer";
					return true;
				case "string":
					primitiveType = "String";
					return true;
				default:
					return false;

			}
		}

		/// <summary>
		/// Writes a given serialize or deserialize line. When the value is a Currency or Currency?
		/// whose mapped type is not a currency type, the line is bracketed by AddConverter and
		/// RemoveConverter. For lists the element types decide, so a list of Currency mapped to a
		/// list of Decimal gets the CurrencyJsonConverter lines around the call. The converter is
		/// removed right after the line, so it only affects this value.
		/// </summary>
		static void WriteSerialization( SourceCodeContext sourceCodeContext, StringWriter stringWriter, VariableDeclarationNode variableDeclarationNode, string serializationLine )
		{
			string variableType;
			string mapToVariableType;

			if ( variableDeclarationNode.ListDeclarationNode == null )
			{
				variableType = variableDeclarationNode.VariableType;
				mapToVariableType = variableDeclarationNode.MapToVariableType;
			}
			else
			{
				variableType = variableDeclarationNode.ListType;
				mapToVariableType = variableDeclarationNode.MapToListType;
			}

			if ( variableType == "Currency" && mapToVariableType != "Currency" && mapToVariableType != "Currency?" )
			{
				stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "AddConverter( CurrencyJsonConverter );" );
				stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + serializationLine );
				stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "RemoveConverter( CurrencyJsonConverter );" );
			}
			else if ( variableType == "Currency?" && mapToVariableType != "Currency" && mapToVariableType != "Currency?" )
			{
				stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "AddConverter( NullableCurrencyJsonConverter );" );
				stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + serializationLine );
				stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "RemoveConverter( NullableCurrencyJsonConverter );" );
			}
			else
			{
				stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + serializationLine );
			}
		}
		
		/// <summary>
		/// Returns the type a value has in the service classes. A scalar or list element whose type
		/// matches an Entity uses statement becomes &lt;Type&gt;ServiceModel; any other type goes
		/// through the keyword replacements and then the name table below. A match needs the fully
		/// qualified name to end with "." plus the type, so a use of A.B.Order matches Order but a
		/// use of A.B.SubOrder does not. For lists the element type is returned, and callers add
		/// List&lt;&gt;.
		/// </summary>
		static string GetServiceVariableType( VariableDeclarationNode variableDeclarationNode, List<UsesStatementNode> usesStatementNodes )
		{
			string serviceVariableType;

			if ( variableDeclarationNode.ListDeclarationNode != null )
			{
				// YesNoQuestion is kept out of the ServiceModel branch even if an entity by that
				// name is used; it goes through the keyword replacement and the table instead.
				if ( usesStatementNodes.Exists( usesStatementNode => usesStatementNode.UsesStatementType == "Entity" && usesStatementNode.QualifiedNameNode.FullyQualifiedName.EndsWith( "." + variableDeclarationNode.ListType ) ) && variableDeclarationNode.ListType != "YesNoQuestion" )
				{
					serviceVariableType = string.Format( "{0}ServiceModel", variableDeclarationNode.ListType );
				}
				else
				{
					serviceVariableType = GetServiceVariableType( SyntaxReplacer.PerformKeywordReplacements( variableDeclarationNode.ListType ) );
				}
			}
			else
			{
				if ( usesStatementNodes.Exists( usesStatementNode => usesStatementNode.UsesStatementType == "Entity" && usesStatementNode.QualifiedNameNode.FullyQualifiedName.EndsWith( "." + variableDeclarationNode.VariableType ) ) && variableDeclarationNode.VariableType != "YesNoQuestion" )
				{
					serviceVariableType = string.Format( "{0}ServiceModel", variableDeclarationNode.VariableType );
				}
				else
				{
					serviceVariableType = GetServiceVariableType( SyntaxReplacer.PerformKeywordReplacements( variableDeclarationNode.VariableType ) );
				}
			}

			return serviceVariableType;
		}

		/// <summary>
		/// Translates a few grammar type names into C# types. Any name the table does not list is
		/// returned unchanged, so it is emitted exactly as it reads after keyword replacement.
		/// </summary>
		static string GetServiceVariableType( string variableType )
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
		/// Emits Execute&lt;method&gt;Async, which performs the HTTP call and returns the filled
		/// service outputs. The URL is finished before any client exists: base URL, then "/" plus
		/// the path and a "?", then path substitutions, query pairs and query API keys, and finally
		/// one trailing character is dropped. The request then receives content, headers, method,
		/// Accept and security headers, and is sent. WriteResponseStatuses handles the response.
		/// The writers called here share this context, so each returns with its indentation
		/// unchanged.
		/// </summary>
		static void WriteExecuteMethod( StringWriter stringWriter, RestServiceProcessDeclarationNode restServiceProcessDeclarationNode, RestServiceProcessInputsNode restServiceProcessInputsNode, ServiceProcessOutputsNode serviceProcessOutputsNode, RestSecurityParametersNode restSecurityParametersNode, SourceCodeContext sourceCodeContextCopy )
		{
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///  " );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// Execute Service", restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///  " );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public async Task<{0}ServiceOutputs> Execute{1}Async( {0}ServiceInputs inputs ) {{", restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod, restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
			sourceCodeContextCopy.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var outputs = new {0}ServiceOutputs();", restServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
			stringWriter.WriteLine();

			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "// Build url" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var urlStringBuilder = new StringBuilder();" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "urlStringBuilder.Append( GetBaseUrl( \"{0}\" ) );", restServiceProcessDeclarationNode.ServiceProcessBodyNode.BaseUrlConfiguration );
			// The "?" is always appended, and the query writers add name=value& pairs after it.
			// Placeholders in Path stay literal here; the path-input code that follows replaces
			// them.
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "urlStringBuilder.Append( \"/{0}\" ).Append( \"?\" );", restServiceProcessDeclarationNode.ServiceProcessBodyNode.Path );

			WritePathInputs( stringWriter, restServiceProcessInputsNode, sourceCodeContextCopy );
			WriteQueryInputs( sourceCodeContextCopy, stringWriter, restServiceProcessInputsNode.ServiceProcessQueryInputsNode );
			WriteSecurityQueryInputs( sourceCodeContextCopy, stringWriter, restServiceProcessDeclarationNode.QualifiedNameNode.OwnerName, restSecurityParametersNode );

			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "urlStringBuilder.Length--;" );
			stringWriter.WriteLine();

			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "// Create client" );
			// The client and the request are disposed when the generated method leaves these
			// blocks, including when it throws.
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using ( var httpClient = new HttpClient() ) {" );
			sourceCodeContextCopy.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using ( var httpRequestMessage = new HttpRequestMessage() ) {" );
			sourceCodeContextCopy.IncreaseTab();
			
			// The content and form writers emit code that uses httpRequestMessage, so these calls
			// must stay inside this using block.
			WriteContentInputs( sourceCodeContextCopy, stringWriter, restServiceProcessDeclarationNode, restServiceProcessInputsNode.ServiceProcessContentInputsNode );
			WriteFormInputs( sourceCodeContextCopy, stringWriter, restServiceProcessInputsNode.ServiceProcessFormInputsNode );

			foreach( var variableDeclarationNode in restServiceProcessInputsNode.ServiceProcessHeaderInputsNode.VariableDeclarationsNode.VariableDeclarationNodes )
			{
				// Header inputs are formatted with the invariant culture, so numbers and dates do
				// not depend on the machine's locale. A null input passes null as the header
				// value.
				stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "httpRequestMessage.Headers.TryAddWithoutValidation( \"{0}\", inputs.{1} != null ? Convert.ToString( inputs.{1}, CultureInfo.InvariantCulture ) : null );", variableDeclarationNode.MapToVariableName, variableDeclarationNode.VariableName );
			}

			// The grammar's method name is upper-cased, so get becomes GET.
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "httpRequestMessage.Method = new HttpMethod( \"{0}\" );", restServiceProcessDeclarationNode.ServiceProcessBodyNode.HttpMethod.ToUpper() );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "httpRequestMessage.Headers.Accept.Add( new MediaTypeWithQualityHeaderValue( \"application/json\" ) );" );
			// Security headers are added after the Accept header. The URI set next is already
			// complete, since all query parts were appended earlier.
			WriteSecurityHeaderInputs( sourceCodeContextCopy, stringWriter, restServiceProcessDeclarationNode.QualifiedNameNode.OwnerName, restSecurityParametersNode );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "httpRequestMessage.RequestUri = new Uri( urlStringBuilder.ToString() );" );
			stringWriter.WriteLine();

			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "// Get response" );
			// ResponseHeadersRead lets SendAsync return as soon as the headers arrive. The body is
			// read afterwards with ReadAsStringAsync, still inside this using.
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using ( var httpResponseMessage = await httpClient.SendAsync( httpRequestMessage, HttpCompletionOption.ResponseHeadersRead ) ) {" );
			sourceCodeContextCopy.IncreaseTab();
			// Response headers are copied first, and content headers are then written through the
			// indexer. A content header with the same key therefore replaces the earlier entry
			// instead of throwing as Add would.
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var headerDictionary = httpResponseMessage.Headers.ToDictionary( headerItem => headerItem.Key, headerItem => headerItem.Value );" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "foreach ( var headerItem in httpResponseMessage.Content.Headers ) {" );
			sourceCodeContextCopy.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "headerDictionary[headerItem.Key] = headerItem.Value;" );
			sourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
			// The numeric status is turned into a string such as "200" or "404", which is what the
			// comparisons in WriteResponseStatuses test.
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var statusCode = ( ( int )httpResponseMessage.StatusCode ).ToString();" );
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var responseData = await httpResponseMessage.Content.ReadAsStringAsync();" );

			WriteResponseStatuses( sourceCodeContextCopy, stringWriter, restServiceProcessDeclarationNode, serviceProcessOutputsNode );

			// Closes, in order, the response using, the request using and the client using.
			// outputs is returned only after all three have been disposed.
			sourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
			sourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

			sourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +"}" );
			stringWriter.WriteLine();

			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "return outputs;" );
			sourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
		}

		/// <summary>
		/// Emits a lookup for each API key parameter located in Query, calling
		/// TryGetApiKeySecurityDto with the owner name and the parameter name. When the lookup
		/// succeeds, the DTO's ParameterName and ApiKey are appended as a query pair ending in
		/// "&amp;"; when it fails, nothing is added. The local variable is named with the
		/// camel-cased parameter name.
		/// </summary>
		static void WriteSecurityQueryInputs( SourceCodeContext sourceCodeContextCopy, StringWriter stringWriter, string serviceClientName, RestSecurityParametersNode restSecurityParametersNode )
		{
			foreach( var apiKeySecurityParameter in restSecurityParametersNode.ApiKeySecurityParametersNode.RestSecurityVariableDeclarationsNode.RestSecurityVariableDeclarations.Where( apiKeySecurityParameter => apiKeySecurityParameter.ParameterLocation == "Query" ) )
			{
				var securityDtoName = apiKeySecurityParameter.Name.ToCamelCase();

				stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "ApiKeySecurityDto {0};", securityDtoName );
				stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "if ( TryGetApiKeySecurityDto( \"{0}\", \"{1}\", out {2} ) ) {{", serviceClientName, apiKeySecurityParameter.Name, securityDtoName );
				sourceCodeContextCopy.IncreaseTab();
				stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "urlStringBuilder.Append( {0}.ParameterName ).Append( \"=\" ).Append( JsonUriStringConverter.Convert( {0}.ApiKey ) ).Append( \"&\" );", securityDtoName );
				sourceCodeContextCopy.DecreaseTab();
				stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
			}
		}

		/// <summary>
		/// Emits header credentials. Each API key parameter located in Header becomes a header
		/// named by the looked-up ParameterName, and each basic security parameter becomes an
		/// Authorization header holding the string from TryGetBasicSecurityString. A failed lookup
		/// adds nothing. Parameters whose location is neither Query nor Header are written by
		/// neither this method nor WriteSecurityQueryInputs.
		/// </summary>
		static void WriteSecurityHeaderInputs( SourceCodeContext sourceCodeContextCopy, StringWriter stringWriter, string serviceClientName, RestSecurityParametersNode restSecurityParametersNode )
		{
			foreach ( var apiKeySecurityParameter in restSecurityParametersNode.ApiKeySecurityParametersNode.RestSecurityVariableDeclarationsNode.RestSecurityVariableDeclarations.Where( apiKeySecurityParameter => apiKeySecurityParameter.ParameterLocation == "Header" ) )
			{
				var securityDtoName = apiKeySecurityParameter.Name.ToCamelCase();

				stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "ApiKeySecurityDto {0};", securityDtoName );
				stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "if ( TryGetApiKeySecurityDto( \"{0}\", \"{1}\", out {2} ) ) {{", serviceClientName, apiKeySecurityParameter.Name, securityDtoName );
				sourceCodeContextCopy.IncreaseTab();
				stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "httpRequestMessage.Headers.TryAddWithoutValidation( {0}.ParameterName, {0}.ApiKey );", securityDtoName );
				sourceCodeContextCopy.DecreaseTab();
				stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
			}

			foreach ( var basicSecurityParameter in restSecurityParametersNode.BasicSecurityParametersNode.RestSecurityVariableDeclarationsNode.RestSecurityVariableDeclarations )
			{
				var basicStringName = basicSecurityParameter.Name.ToCamelCase();

				stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "string {0};", basicStringName );
				stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "if ( TryGetBasicSecurityString( \"{0}\", \"{1}\", out {2} ) ) {{", serviceClientName, basicSecurityParameter.Name, basicStringName );
				sourceCodeContextCopy.IncreaseTab();
				// TryAddWithoutValidation adds the returned string as-is, without header parsing.
				// This code neither builds nor encodes that value.
				stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "httpRequestMessage.Headers.TryAddWithoutValidation( \"Authorization\", {0} );", basicStringName );
				sourceCodeContextCopy.DecreaseTab();
				stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
			}
		}
	}
}
