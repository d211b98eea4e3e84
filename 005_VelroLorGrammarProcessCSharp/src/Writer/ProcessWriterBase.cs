/*
 * Emits the C# source for one process class from a parsed process definition, writing it line by
 * line into a StringWriter. GenerateSource writes the using directives and opens the namespace,
 * then hands off to WriteClassBody. WriteClassBody writes the process class and its members, then
 * the companion Inputs and Outputs classes, and closes the namespace. Most writers indent each
 * line with CurrentIndentationAmount spaces taken from a SourceCodeContext, raising or lowering
 * that amount with IncreaseTab and DecreaseTab around nested blocks. Several emitted members call
 * each other by name, so the filters and order used by different writers must stay in step.
 */
namespace VelroLor.Grammar.Process.CSharp.Writer {
	#region Using Directives

	using System.Collections.Generic;
	using System.IO;
	using System.Linq;

	using VelroLor.Grammar.Common;
	using VelroLor.Grammar.Common.Extensions;
	using global::VelroLor.Grammar.Process.Node;

	#endregion

	public class ProcessWriterBase {

		/// <summary>
		/// Static, so one list is shared by every caller in the process rather than held per
		/// writer. As a static auto-property it starts out null until FlushGeneratedProcessList or
		/// a setter assigns it.
		/// </summary>
		public static List<string> GeneratedProcesses { get; set; }

		/// <summary>
		/// Replaces the shared list with a new empty one instead of clearing it, so any reference
		/// obtained earlier keeps its old contents.
		/// </summary>
		public static void FlushGeneratedProcessList( ) => GeneratedProcesses = new List<string>( );

		/// <summary>
		/// Builds the complete text of one generated file: using directives at column zero, the
		/// namespace line, then the class body one indentation level in. Returns the accumulated
		/// StringWriter text; nothing is written to disk here.
		/// </summary>
		protected static string GenerateSource( SourceCodeContext sourceCodeContext, ProcessDefinitionNodeBase processDefinitionNodeBase ) {
			var stringWriter = new StringWriter( );
			// The writers below adjust indentation on this object returned by CreateCopy rather
			// than on the context passed in.
			var classContext = sourceCodeContext.CreateCopy( );

			WriteUsingSection( classContext, stringWriter );
			// Opens the namespace brace; the matching closing brace is written at the very end of
			// WriteClassBody, so both calls must run for the output to balance.
			WriteNamespace( stringWriter, processDefinitionNodeBase.ProcessDeclarationNode.ProcessQualifiedNameNode.ProcessSpecificNamespace );

			// Everything after the namespace line sits one level deeper, which is the indentation
			// WriteClassBody starts from.
			classContext.IncreaseTab( );

			WriteClassBody( classContext, stringWriter, processDefinitionNodeBase );

			return stringWriter.ToString( );
		}

		/// <summary>
		/// Writes the alias using directives, the process class with its members, and the Inputs
		/// and Outputs classes. The order matters: the class brace is closed before the Inputs and
		/// Outputs classes so they are emitted as sibling classes in the namespace, and the
		/// namespace brace is closed last.
		/// </summary>
		protected static void WriteClassBody( SourceCodeContext sourceCodeContext, StringWriter stringWriter,
			ProcessDefinitionNodeBase processDefinitionNodeBase ) {
			var classContext = sourceCodeContext.CreateCopy( );

			// Alias directives are written inside the namespace, before the class header, at the
			// namespace indentation.
			WriteInternalUsingSection( classContext, stringWriter, processDefinitionNodeBase.ProcessDeclarationNode.ProcessBodyNode.UsesStatementsNode.UsesStatementNodes );
			// Opens the class brace that is closed further down once all members are written.
			WriteClassDefinition( classContext, stringWriter );

			classContext.IncreaseTab( );

			// The flag is true only when the reversal definition declares outputs; it decides
			// whether a ReversalOutputs property is emitted.
			WriteClassProperties( classContext, stringWriter, processDefinitionNodeBase.ReversalProcessDefinitionNode.ProcessOutputsNode != null );
			WriteProcessConstructor( classContext, stringWriter, processDefinitionNodeBase.ProcessDeclarationNode );
			WriteExecuteProcessMethod( classContext, stringWriter );

			// The process declaration node writes its own generated body here, at the class-member
			// indentation.
			stringWriter.WriteLine( processDefinitionNodeBase.ProcessDeclarationNode.GenerateSource( classContext ) );

			// JoinDataLookupMethodCallNodes is read through the type, so it is static state shared
			// by all declarations rather than belonging to this one; the create methods are only
			// written when it has entries.
			if ( ProcessDeclarationNode.JoinDataLookupMethodCallNodes.Count > 0 ) {
				stringWriter.WriteLine( ProcessDeclarationWriter.WriteCreateMethods( ) );
			}

			stringWriter.Write( processDefinitionNodeBase.RedoProcessDefinitionNode.GenerateSource( classContext ) );
			stringWriter.Write( processDefinitionNodeBase.ReversalProcessDefinitionNode.GenerateSource( classContext ) );

			// The generated InitializeInputs, InitializeInputsFromXml, DeserializeInputsXml and
			// CreateInputCollectionFromXml members call each other; member order inside a C# class
			// does not matter, so CreateInputCollectionFromXml may come after its callers.
			WriteInitializeInputsMethod( classContext, stringWriter, processDefinitionNodeBase.ProcessInputsNode );
			WriteInitializeInputsFromXmlMethod( classContext, stringWriter );
			WriteDeserializeInputsXmlMethod( classContext, stringWriter );
			WriteCreateInputCollectionFromXmlMethod( classContext, stringWriter, processDefinitionNodeBase.ProcessInputsNode );
			WriteGetOutputXmlMethod( classContext, stringWriter );
			WriteStoreOutputsMethod( classContext, stringWriter, processDefinitionNodeBase.ProcessDeclarationNode, processDefinitionNodeBase.ProcessOutputsNode );
			WriteRemoveDeletedEntitiesMethod( classContext, stringWriter );

			// Returns to the namespace level before closing the class brace, so the closing brace
			// lines up with the class header.
			classContext.DecreaseTab( );

			stringWriter.WriteLine( string.Empty.PadLeft( classContext.CurrentIndentationAmount ) + "}" );
			stringWriter.WriteLine( );

			// Written after the class closes, so the Inputs and Outputs classes are top-level
			// types in the namespace, named after the process.
			WriteInputsClass( classContext, stringWriter, processDefinitionNodeBase.ProcessInputsNode );
			WriteOutputsClass( classContext, stringWriter, processDefinitionNodeBase.ProcessOutputsNode );

			// The reversal outputs class is written only when the reversal definition has outputs,
			// matching the condition used for the ReversalOutputs property.
			if ( processDefinitionNodeBase.ReversalProcessDefinitionNode.ProcessOutputsNode != null ) {
				stringWriter.Write( processDefinitionNodeBase.ReversalProcessDefinitionNode.ProcessOutputsNode.GenerateSource( sourceCodeContext ) );
			}

			classContext.DecreaseTab( );

			// Closes the namespace opened in GenerateSource; it is written without padding, at
			// column zero.
			stringWriter.WriteLine( "}" );
		}

		/// <summary>
		/// The doubled brace in the format string produces a single literal opening brace after the
		/// namespace name.
		/// </summary>
		protected static void WriteNamespace( TextWriter outputFile, string processNamespace ) => outputFile.WriteLine( "namespace {0} {{", processNamespace );

		/// <summary>
		/// Writes fixed framework and platform using directives, then directives derived from the
		/// project's provided qualified names and from the project name, all at column zero.
		/// </summary>
		protected static void WriteUsingSection( SourceCodeContext sourceCodeContext, TextWriter outputFile ) {
			outputFile.WriteLine( "using System;" );
			outputFile.WriteLine( "using System.Collections;" );
			outputFile.WriteLine( "using System.IO;" );
			outputFile.WriteLine( "using System.Linq;" );
			outputFile.WriteLine( "using System.Text;" );
			outputFile.WriteLine( "using System.Xml;" );
			outputFile.WriteLine( "using System.Xml.Serialization;" );
			outputFile.WriteLine( "using System.Transactions;" );
			outputFile.WriteLine( "using System.Collections.Generic;" );
			outputFile.WriteLine( );
			outputFile.WriteLine( "using Configuration;" );
			outputFile.WriteLine( );
			outputFile.WriteLine( "using VelroLor.Core.Common.Model;" );
			outputFile.WriteLine( "using VelroLor.Core.Configuration;" );
			outputFile.WriteLine( "using VelroLor.Core.CustomException;" );
			outputFile.WriteLine( "using VelroLor.Core.Model;" );
			outputFile.WriteLine( "using VelroLor.Core.Event;" );
			outputFile.WriteLine( "using VelroLor.Core.Repository;" );
			outputFile.WriteLine( "using VelroLor.Core.Process;" );
			outputFile.WriteLine( "using VelroLor.Core.Utility;" );
			outputFile.WriteLine( "using VelroLor.Data;" );
			outputFile.WriteLine( );

			// Seeded with two namespaces so that provided names in either of them produce no
			// directive; the list then tracks namespaces already handled.
			var usingList = new List<string>( ) { "VelroLor.Core.Common", "VelroLor.Core" };

			// Deduplicates on Namespace but writes ModelSpecificNamespace, so two provided names
			// with the same Namespace yield only the first one's directive.
			foreach ( var qualifiedName in sourceCodeContext.Project.RenravelProvidedQualifiedNames ) {
				if ( !usingList.Contains( qualifiedName.Namespace ) ) {
					outputFile.WriteLine( "using {0};", qualifiedName.ModelSpecificNamespace );
					usingList.Add( qualifiedName.Namespace );
				}
			}

			outputFile.WriteLine( );
			outputFile.WriteLine( "using {0}.CustomException;", sourceCodeContext.Project.ProjectName );

			// The Model directive for the project is skipped only if the project name itself was
			// recorded in usingList by the loop above.
			if ( !usingList.Contains( sourceCodeContext.Project.ProjectName ) ) {
				outputFile.WriteLine( "using {0}.Model;", sourceCodeContext.Project.ProjectName );
			}

			outputFile.WriteLine( "using {0}.UiModel;", sourceCodeContext.Project.ProjectName );
			outputFile.WriteLine( "using {0}.Process;", sourceCodeContext.Project.ProjectName );
			outputFile.WriteLine( "using {0}.Repository;", sourceCodeContext.Project.ProjectName );
			outputFile.WriteLine( "using {0}.Utility;", sourceCodeContext.Project.ProjectName );
			outputFile.WriteLine( );
		}

		/// <summary>
		/// Writes the generated StoreOutputs override. Its emitted body runs in a read-committed
		/// transaction scope. A registration with id zero is inserted first. When no validation is
		/// an error that has not been overridden, the body deletes removed children, clones and
		/// stores entity outputs, reloads the registration, removes deleted entities and marks it
		/// complete. It always stamps the end time, updates the registration and stores validations
		/// before completing the scope.
		/// </summary>
		static void WriteStoreOutputsMethod( SourceCodeContext sourceCodeContext, TextWriter outputFile, ProcessDeclarationNode processDeclarationNode, ProcessOutputsNode processOutputsNode ) {
			var methodContext = sourceCodeContext.CreateCopy( );

			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "/// <summary>" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "/// Store business process outputs" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "/// </summary>" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "internal override void StoreOutputs() {" );

			methodContext.IncreaseTab( );

			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "var transactionOptions = new TransactionOptions {" );

			// Two increases then one decrease put the option property lines two levels below the
			// variable line and the closing "};" one level below; the second decrease returns to
			// the method-body level for the using statement.
			methodContext.IncreaseTab( );
			methodContext.IncreaseTab( );

			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "Timeout = TimeSpan.Zero," );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted" );

			methodContext.DecreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "};" );

			methodContext.DecreaseTab( );
			outputFile.WriteLine( );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + @"using ( var transactionScope = new TransactionScope( TransactionScopeOption.Required, transactionOptions ) ) {" );

			methodContext.IncreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "try {" );

			methodContext.IncreaseTab( );
			// Inserting a registration whose id is zero before anything else gives the later Store
			// and StoreList calls, which receive Inputs.EventRegistration, a stored registration
			// to refer to.
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "if ( Inputs.EventRegistration.EventRegistrationId == 0 ) {" );

			methodContext.IncreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "Inputs.EventRegistration = EventRegistration.Insert( Inputs.EventRegistration );" );

			methodContext.DecreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "}" );
			// The generated save block runs only when no validation has IsError set while
			// IsOverridden is false; warnings and overridden errors do not block it.
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "if ( !Outputs.Validations.Exists( validation => validation.IsError && !validation.IsOverridden ) ) {" );

			methodContext.IncreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "// Delete any relationship list members that have been removed." );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "DeletedChildrenManager.DeleteChildren( Inputs.EventRegistration );" );
			outputFile.WriteLine( );

			// Only outputs that carry an entity declaration are considered for cloning and
			// storing; this is the same filter WriteOutputsClass uses to decide whether
			// CloneEntities exists, so the emitted call below always has a method to bind to.
			var entityList = processOutputsNode.OutputVariableDeclarationsNode.VariableDeclarationNodes.Where( variableDeclarationNode => variableDeclarationNode.EntityDeclarationNode != null ).ToList( );

			if ( entityList.Count > 0 ) {
				outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "// Clone output entities prior to saving to ensure entity framework does not overwrite changes." );
				outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "Outputs.CloneEntities();" );
				outputFile.WriteLine( );

				foreach ( var variableDeclarationNode in entityList ) {
					// Outputs typed EventDetail or List<EventDetail> are never stored here; the
					// same two types are skipped when cloning.
					if ( variableDeclarationNode.VariableType != "EventDetail" && variableDeclarationNode.VariableType != "List<EventDetail>" ) {
						var variableName = variableDeclarationNode.VariableNameNode.GenerateSource( methodContext );

						// A single entity is an output type that is not a known Renravel type, not
						// a list and not nullable. The null check lets unset outputs pass without
						// a call.
						if ( !RenravelType.IsKnownType( variableDeclarationNode.VariableType ) && !variableDeclarationNode.VariableType.StartsWith( "List<" ) && !variableDeclarationNode.VariableType.Contains( "Nullable" ) ) {
							outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "if ( Outputs.{0} != null ) {{", variableName );

							methodContext.IncreaseTab( );

							outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "Outputs.{0}.Store( Inputs.EventRegistration );", variableName );

							methodContext.DecreaseTab( );

							outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "}" );
						}
						else if ( variableDeclarationNode.VariableType.StartsWith( "List<" ) && !RenravelType.IsKnownType( variableDeclarationNode.VariableType.Remove( "List<" ).Remove( ">" ) ) && !methodContext.EntityClassification.ReadOnlyEntities.Exists( readOnlyEntity => readOnlyEntity.Name == variableDeclarationNode.VariableType.Remove( "List<" ).Remove( ">" ) ) ) {
							// The emitted guard skips both null and empty lists, so StoreList is
							// only called with at least one element.
							outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "if ( Outputs.{0} != null && Outputs.{0}.Any() ) {{", variableName );

							methodContext.IncreaseTab( );

							outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "EntityRepository.StoreList( Outputs.{0}, Inputs.EventRegistration );", variableName );

							methodContext.DecreaseTab( );

							outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "}" );
						}
					}
				}
			}

			outputFile.WriteLine( );
			// After storing, the registration is reloaded by id, then deleted entities are removed
			// and the reloaded registration is marked complete; all of this stays inside the
			// validation guard.
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "Inputs.EventRegistration = EventRegistration.Load( Inputs.EventRegistration.EventRegistrationId );" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "RemoveDeletedEntities();" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "Inputs.EventRegistration.IsComplete = true;" );

			// Each process line whose statement is an ExecuteEventMethodCallNode of type
			// UpdateInputs with a qualified name adds one EventRegistration.Update call naming
			// that event. For any other statement the as-cast gives null, the null-conditional
			// comparison is false and nothing is written.
			foreach ( var processLineNode in processDeclarationNode.ProcessBodyNode.BlockBodyNode.ProcessLineNodes ) {
				var executeEventMethodCallNode = processLineNode.ProcessStatementNode as ExecuteEventMethodCallNode;

				if ( executeEventMethodCallNode?.EventMethodType == "UpdateInputs" && executeEventMethodCallNode.EventQualifiedNameNode != null ) {
					outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "EventRegistration.Update( {0} );", executeEventMethodCallNode.EventQualifiedNameNode.FullyQualifiedName );
				}
			}

			// Closes the validation guard; the lines that follow are emitted at try-block level,
			// so they run whether or not the save was skipped.
			methodContext.DecreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "}" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "Inputs.EventRegistration.ExecutionEndTime = DateTime.Now;" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "EventRegistration.Update( Inputs.EventRegistration );" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "ValidationResult.Store( Outputs.Validations, Inputs.EventRegistration );" );
			// Complete is the last statement in the try, so an exception in any earlier generated
			// step leaves the scope incomplete and the transaction is not committed when the scope
			// is disposed.
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "transactionScope.Complete();" );
			outputFile.WriteLine( );

			methodContext.DecreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "}" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + @"catch ( Exception exception ) {" );

			methodContext.IncreaseTab( );
			// The process name is substituted now, at generation time, into the message of the
			// ApplicationException that wraps the original exception as its inner exception.
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + @"throw new ApplicationException( ""Error storing outputs of {0}."", exception );", sourceCodeContext.ProcessName );

			methodContext.DecreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "}" );

			methodContext.DecreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "}" );

			methodContext.DecreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "}" );
			outputFile.WriteLine( );
		}

		/// <summary>
		/// Writes the private RemoveDeletedEntities method, which calls Delete with the current
		/// registration on each member of Outputs.DeletedEntities; StoreOutputs calls it after
		/// reloading the registration.
		/// </summary>
		static void WriteRemoveDeletedEntitiesMethod( SourceCodeContext sourceCodeContext, TextWriter outputFile ) {
			var methodContext = sourceCodeContext.CreateCopy( );

			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "/// <summary>" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "/// Delete entities" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "/// </summary>" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "private void RemoveDeletedEntities() {" );

			methodContext.IncreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "foreach ( var deletedEntity in Outputs.DeletedEntities ) {" );

			methodContext.IncreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "deletedEntity.Delete( Inputs.EventRegistration );" );

			methodContext.DecreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "}" );

			methodContext.DecreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "}" );
			outputFile.WriteLine( );
		}

		/// <summary>
		/// Writes the InitializeInputs override that copies each declared input from a
		/// NameValuePairInputCollection onto Inputs, choosing a typed Extract helper by the
		/// declared type, and finally attaches the event registration.
		/// </summary>
		static void WriteInitializeInputsMethod( SourceCodeContext sourceCodeContext, TextWriter outputFile, ProcessInputsNode processInputsNode ) {
			var methodContext = sourceCodeContext.CreateCopy( );

			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "/// <summary>" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "/// Initialize business process inputs" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "/// </summary>" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "internal override void InitializeInputs( NameValuePairInputCollection processInputCollection, EventRegistration eventRegistration ) {" );

			methodContext.IncreaseTab( );

			foreach ( var variableDeclaration in processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes ) {
				// The generated name is used both as the property name and as the lookup key; for
				// an input named Amount of type "Decimal" the emitted line is Inputs.Amount =
				// ExtractDecimalInput( processInputCollection, "Amount" );.
				var inputValue = variableDeclaration.VariableNameNode.GenerateSource( methodContext );
				string inputVariableValue;

				switch ( variableDeclaration.VariableType ) {
					case "string":
						inputVariableValue = string.Format( @"Inputs.{0} = ExtractStringInput( processInputCollection, ""{0}"" );", inputValue );
						break;
					case "DateTime":
						inputVariableValue = string.Format( @"Inputs.{0} = ExtractDateInput( processInputCollection, ""{0}"" );", inputValue );
						break;
					// The "?" spelling and the Nullable... name both map to the same nullable
					// helper.
					case "DateTime?":
					case "NullableDate":
						inputVariableValue = string.Format( @"Inputs.{0} = ExtractNullableDateInput( processInputCollection, ""{0}"" );", inputValue );
						break;
					case "Decimal":
						inputVariableValue = string.Format( @"Inputs.{0} = ExtractDecimalInput( processInputCollection, ""{0}"" );", inputValue );
						break;
					case "Decimal?":
					case "NullableDecimal":
						inputVariableValue = string.Format( @"Inputs.{0} = ExtractNullableDecimalInput( processInputCollection, ""{0}"" );", inputValue );
						break;
					case "int":
						inputVariableValue = string.Format( @"Inputs.{0} = ExtractIntegerInput( processInputCollection, ""{0}"" );", inputValue );
						break;
					case "int?":
					case "NullableInteger":
						inputVariableValue = string.Format( @"Inputs.{0} = ExtractNullableIntegerInput( processInputCollection, ""{0}"" );", inputValue );
						break;
					case "SecuredText":
						inputVariableValue = string.Format( @"Inputs.{0} = ExtractSecuredTextInput( processInputCollection, ""{0}"" );", inputValue );
						break;
					default:
						// Any type not listed, such as an entity or a list, is read by key and
						// cast: a "Customer" input named Buyer becomes Inputs.Buyer = ( Customer
						// )processInputCollection["Buyer"];.
						inputVariableValue = string.Format( @"Inputs.{0} = ( {1} )processInputCollection[""{0}""];", inputValue, variableDeclaration.VariableType );
						break;
				}

				outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + inputVariableValue );
			}

			// Assigned after all inputs, so the registration passed by the caller replaces
			// whatever the collection could have supplied.
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "Inputs.EventRegistration = eventRegistration;" );

			methodContext.DecreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "}" );
			outputFile.WriteLine( );
		}

		/// <summary>
		/// Writes the private helper that parses the input XML and builds the
		/// NameValuePairInputCollection used by both XML entry points. A null XML string leaves the
		/// document empty, so the emitted root lookup yields null and each value is extracted from
		/// a null root.
		/// </summary>
		static void WriteCreateInputCollectionFromXmlMethod( SourceCodeContext sourceCodeContext, TextWriter outputFile, ProcessInputsNode processInputsNode ) {
			var methodContext = sourceCodeContext.CreateCopy( );

			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "private NameValuePairInputCollection CreateInputCollectionFromXml( string processInputCollectionXml ) {" );

			methodContext.IncreaseTab( );
			// The emitted document sets XmlResolver to null, so loading the input text does not
			// resolve external resources.
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "var processInputCollectionXmlDocument = new XmlDocument { XmlResolver = null };" );
			outputFile.WriteLine( );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "if ( processInputCollectionXml != null ) {" );

			methodContext.IncreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "try {" );

			methodContext.IncreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "processInputCollectionXmlDocument.LoadXml( processInputCollectionXml );" );

			methodContext.DecreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "}" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + @"catch ( XmlException exception ) {" );

			methodContext.IncreaseTab( );
			// This WriteLine gets no format arguments, so {0} and Name are written verbatim and
			// the generated code formats the message with the process Name at run time.
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + @"throw new ApplicationException( string.Format( ""Unable to parse Inputs XML for process {0}."", Name ), exception );" );

			methodContext.DecreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "}" );

			methodContext.DecreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "}" );
			outputFile.WriteLine( );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "var processInputCollection = new NameValuePairInputCollection();" );
			outputFile.WriteLine( );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + @"var root = processInputCollectionXmlDocument.SelectSingleNode( ""Inputs"" );" );

			foreach ( var variableDeclaration in processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes ) {
				var inputValue = variableDeclaration.VariableNameNode.GenerateSource( methodContext );
				// Splitting on angle brackets separates a list from its element: "List<int>" gives
				// "List", "int" and an empty part, so variableType is "int" and listType is
				// "List"; a plain "Decimal" gives one part and listType stays empty.
				var typeParts = variableDeclaration.VariableType.Split( '<', '>' );
				var variableType = string.Empty;
				var listType = string.Empty;

				if ( typeParts[0] == "List" ) {
					variableType = typeParts[1];
					listType = "List";
				}
				else {
					variableType = typeParts[0];
				}

				switch ( variableType ) {
					case "int":
					case "string":
					case "DateTime":
					case "Decimal":
						// listType is spliced into the helper name, so "List<int>" emits
						// ExtractListXmlElementValue( root, "name", "int" ) and a plain "int"
						// emits ExtractXmlElementValue.
						outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + @"processInputCollection.Add( ""{0}"", Extract{2}XmlElementValue( root, ""{0}"", ""{1}"") );", inputValue, variableType, listType );
						break;
					case "DateTime?":
					case "NullableDate":
						// The three nullable cases emit the same call shape, passing the declared
						// type text, for example "NullableDate", as the last argument.
						outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + @"processInputCollection.Add( ""{0}"", Extract{2}NullableXmlElementValue( root, ""{0}"", ""{1}"") );", inputValue, variableType, listType );
						break;
					case "Decimal?":
					case "NullableDecimal":
						outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + @"processInputCollection.Add( ""{0}"", Extract{2}NullableXmlElementValue( root, ""{0}"", ""{1}"") );", inputValue, variableType, listType );
						break;
					case "int?":
					case "NullableInteger":
						outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + @"processInputCollection.Add( ""{0}"", Extract{2}NullableXmlElementValue( root, ""{0}"", ""{1}"") );", inputValue, variableType, listType );
						break;
					default:
						// Read-only entities load through the generic
						// ReadOnlyEntity.LoadFromXmlNode and ignore listType; other types call a
						// static loader on the type itself, so "List<Order>" emits
						// Order.LoadListFromXmlNode and "Order" emits Order.LoadFromXmlNode. In
						// both forms a null root passes null instead of selecting a child.
						if ( methodContext.EntityClassification.ReadOnlyEntities.Exists( readOnlyEntity => readOnlyEntity.Name == variableType ) ) {
							outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + @"processInputCollection.Add( ""{0}"", ReadOnlyEntity.LoadFromXmlNode<{1}>( root == null ? null : root.SelectSingleNode( ""{0}"" ) ) );", inputValue, variableType );
						}
						else {
							outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + @"processInputCollection.Add( ""{0}"", {1}.Load{2}FromXmlNode( root == null ? null : root.SelectSingleNode( ""{0}"" ) ) );", inputValue, variableType, listType );
						}
						break;
				}
			}

			outputFile.WriteLine( );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "return processInputCollection;" );

			methodContext.DecreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "}" );
			outputFile.WriteLine( );
		}

		/// <summary>
		/// Writes the InitializeInputs overload taking XML, which converts the XML with
		/// CreateInputCollectionFromXml and delegates to the collection overload.
		/// </summary>
		static void WriteInitializeInputsFromXmlMethod( SourceCodeContext sourceCodeContext, TextWriter outputFile ) {
			var methodContext = sourceCodeContext.CreateCopy( );

			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "/// <summary>" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "/// Initialize business process inputs" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "/// </summary>" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "internal override void InitializeInputs( string processInputCollectionXml, EventRegistration eventRegistration ) {" );

			methodContext.IncreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "InitializeInputs( CreateInputCollectionFromXml( processInputCollectionXml ), eventRegistration );" );

			methodContext.DecreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "}" );
			outputFile.WriteLine( );
		}

		/// <summary>
		/// Writes the DeserializeInputsXml override, which returns the collection built by
		/// CreateInputCollectionFromXml without assigning any inputs.
		/// </summary>
		static void WriteDeserializeInputsXmlMethod( SourceCodeContext sourceCodeContext, TextWriter outputFile ) {
			var methodContext = sourceCodeContext.CreateCopy( );

			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "/// <summary>" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "/// Initializes Name-Value collection from InputsXml of business process" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "/// </summary>" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "internal override NameValuePairInputCollection DeserializeInputsXml( string processInputCollectionXml ) {" );

			methodContext.IncreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "return CreateInputCollectionFromXml( processInputCollectionXml );" );

			methodContext.DecreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "}" );
			outputFile.WriteLine( );
		}

		/// <summary>
		/// The generated GetOutputXml returns Outputs.ToString(), which is the XML-building
		/// override written by WriteOutputsClass.
		/// </summary>
		static void WriteGetOutputXmlMethod( SourceCodeContext sourceCodeContext, TextWriter outputFile ) {
			var methodContext = sourceCodeContext.CreateCopy( );

			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "/// <summary>" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "/// Retrieve output xml" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "/// </summary>" );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "internal override string GetOutputXml() {" );

			methodContext.IncreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "return Outputs.ToString();" );

			methodContext.DecreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "}" );
			outputFile.WriteLine( );
		}

		/// <summary>
		/// Writes the outputs class: one auto-property per declared output, a constructor, a
		/// ToString override that renders the outputs as XML, and CloneEntities when any output has
		/// an entity declaration.
		/// </summary>
		static void WriteOutputsClass( SourceCodeContext sourceCodeContext, TextWriter outputFile, ProcessOutputsNode processOutputsNode ) {
			var outputContext = sourceCodeContext.CreateCopy( );

			outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "/// <summary>" );
			outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "/// Business process outputs" );
			outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "/// </summary>" );
			outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "public class {0}Outputs : BusinessProcessOutputs {{", outputContext.ProcessName );

			outputContext.IncreaseTab( );

			if ( processOutputsNode.OutputVariableDeclarationsNode.VariableDeclarationNodes.Count > 0 ) {
				foreach ( var outputVariableDefinition in processOutputsNode.OutputVariableDeclarationsNode.VariableDeclarationNodes ) {
					// Each property line is built from the declared type and name and then passed
					// through SyntaxReplacer.PerformKeywordReplacements before it is written.
					var definition = @"public " + outputVariableDefinition.VariableType + " " + outputVariableDefinition.VariableNameNode.GenerateSource( outputContext ) + " { get; set; }";
					definition = SyntaxReplacer.PerformKeywordReplacements( definition );
					outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + definition );
				}
			}

			outputFile.WriteLine( );
			outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "/// <summary>" );
			outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "/// Default parameter-less constructor" );
			outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "/// </summary>" );
			outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "public {0}Outputs() {{", outputContext.ProcessName );

			outputContext.IncreaseTab( );

			if ( processOutputsNode.OutputVariableDeclarationsNode.VariableDeclarationNodes.Count > 0 ) {
				// The constructor instantiates only outputs typed Currency, NullableCurrency,
				// NullableDate, NullableDecimal or NullableInteger; other outputs keep their
				// default values.
				foreach ( var variableDeclarationNode in processOutputsNode.OutputVariableDeclarationsNode.VariableDeclarationNodes.Where( variableDeclarationNode => variableDeclarationNode.VariableType == "Currency" || variableDeclarationNode.VariableType == "NullableCurrency" || variableDeclarationNode.VariableType == "NullableDate" || variableDeclarationNode.VariableType == "NullableDecimal" || variableDeclarationNode.VariableType == "NullableInteger" ) ) {
					var definition = variableDeclarationNode.VariableNameNode.GenerateSource( outputContext ) + " = new " + variableDeclarationNode.VariableType + "();";
					definition = SyntaxReplacer.PerformKeywordReplacements( definition );
					outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + definition );
				}
			}

			// DeletedEntities is always initialised, so the generated RemoveDeletedEntities can
			// enumerate it even when nothing was deleted.
			outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "DeletedEntities = new List<BaseEntity>();" );

			outputContext.DecreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "}" );
			outputFile.WriteLine( );
			outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "/// <summary>" );
			outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "/// ToString override" );
			outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "/// </summary>" );
			outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "public override string ToString() {" );

			outputContext.IncreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "var xmlStringWriter = new StringWriter();" );
			outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + @"xmlStringWriter.WriteLine( ""<Outputs>"" );" );

			foreach ( var variableDeclarationNode in processOutputsNode.OutputVariableDeclarationsNode.VariableDeclarationNodes ) {
				// A list output is wrapped in a null check and an element named after the
				// variable, with one line per item inside it.
				if ( variableDeclarationNode.IsList ) {
					outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "if ( {0} != null ) {{", variableDeclarationNode.VariableNameNode.FullyQualifiedName );

					outputContext.IncreaseTab( );
					outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + @"xmlStringWriter.WriteLine( ""<{0}>"" );", variableDeclarationNode.VariableNameNode.FullyQualifiedName );
					outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "foreach ( var item in {0} ) {{", variableDeclarationNode.VariableNameNode.FullyQualifiedName );

					outputContext.IncreaseTab( );

					switch ( variableDeclarationNode.ListType ) {
						case "string":
						case "DateTime":
						case "int":
						case "Decimal":
						case "Currency":
						case "NullableCurrency":
						case "NullableDate":
						case "NullableDecimal":
						case "NullableInteger":
							// The doubled braces survive formatting as a placeholder, so a list of
							// int emits xmlStringWriter.WriteLine( "<int>{0}</int>", item);,
							// tagging each item with its type name.
							outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + @"xmlStringWriter.WriteLine( ""<{0}>{{0}}</{0}>"", item);", variableDeclarationNode.ListType );
							break;
						default:
							// No format arguments are passed here, so the text including {0} is
							// written verbatim and each item is rendered through its own string
							// conversion with no tag.
							outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + @"xmlStringWriter.WriteLine( ""{0}"", item );" );
							break;
					}

					outputContext.DecreaseTab( );
					outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "}" );
					outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + @"xmlStringWriter.WriteLine( ""</{0}>"" );", variableDeclarationNode.VariableNameNode.FullyQualifiedName );

					outputContext.DecreaseTab( );
					outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "}" );
				}
				else {
					switch ( variableDeclarationNode.VariableType ) {
						case "string":
						case "DateTime":
						case "int":
						case "Decimal":
						case "Currency":
						case "NullableCurrency":
						case "NullableDate":
						case "NullableDecimal":
						case "NullableInteger":
							// Scalar values are tagged with the variable name: an output Total
							// emits xmlStringWriter.WriteLine( "<Total>{0}</Total>", Total );,
							// while other types fall to the untagged form below.
							outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + @"xmlStringWriter.WriteLine( ""<{0}>{{0}}</{0}>"", {0} );", variableDeclarationNode.VariableNameNode.GenerateSource( outputContext ) );
							break;
						default:
							outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + @"xmlStringWriter.WriteLine( ""{{0}}"", {0} );", variableDeclarationNode.VariableNameNode.GenerateSource( outputContext ) );
							break;
					}
				}
			}

			outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + @"xmlStringWriter.WriteLine( ""</Outputs>"" );" );
			outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "return xmlStringWriter.ToString();" );

			outputContext.DecreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "}" );

			// The same entity filter as in WriteStoreOutputsMethod decides whether CloneEntities
			// is written, which keeps the emitted call and method together.
			var entityList = processOutputsNode.OutputVariableDeclarationsNode.VariableDeclarationNodes.Where( variableDeclarationNode => variableDeclarationNode.EntityDeclarationNode != null ).ToList( );

			if ( entityList.Count > 0 ) {
				outputFile.WriteLine( );
				outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "/// <summary>" );
				outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "///" );
				outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "/// Clone output entities prior to saving to ensure entity framework does not overwrite changes." );
				outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "///" );
				outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "/// </summary>" );
				outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "internal void CloneEntities() {" );

				outputContext.IncreaseTab( );
				outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + @"using ( var historyCloneManager = new HistoryCloneManager() ) {" );

				outputContext.IncreaseTab( );
				// The emitted code saves the clone-tracking flag, disables tracking while cloning
				// and restores the saved value at the end, all inside a using block for the
				// HistoryCloneManager.
				outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "var isTrackingClone = CloneManager.IsTrackingClones;" );
				outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "CloneManager.DisableCloneTracking();" );

				foreach ( var variableDeclarationNode in entityList ) {
					if ( variableDeclarationNode.VariableType != "EventDetail" && variableDeclarationNode.VariableType != "List<EventDetail>" ) {
						var variableName = variableDeclarationNode.VariableNameNode.GenerateSource( outputContext );

						// These branch conditions repeat those in WriteStoreOutputsMethod, so
						// exactly the outputs that are stored are the ones replaced by clones;
						// single entities use CloneInstance and lists use CloneInstancesList.
						if ( !RenravelType.IsKnownType( variableDeclarationNode.VariableType ) && !variableDeclarationNode.VariableType.StartsWith( "List<" ) && !variableDeclarationNode.VariableType.Contains( "Nullable" ) ) {
							outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "{0} = historyCloneManager.CloneInstance( {0} );", variableName );
						}
						else if ( variableDeclarationNode.VariableType.StartsWith( "List<" ) && !RenravelType.IsKnownType( variableDeclarationNode.VariableType.Remove( "List<" ).Remove( ">" ) ) && !outputContext.EntityClassification.ReadOnlyEntities.Exists( readOnlyEntity => readOnlyEntity.Name == variableDeclarationNode.VariableType.Remove( "List<" ).Remove( ">" ) ) ) {
							outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "{0} = historyCloneManager.CloneInstancesList( {0} );", variableName );
						}
					}
				}

				outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "CloneManager.IsTrackingClones = isTrackingClone;" );

				outputContext.DecreaseTab( );
				outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "}" );

				outputContext.DecreaseTab( );
				outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "}" );
			}

			outputContext.DecreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( outputContext.CurrentIndentationAmount ) + "}" );
		}

		/// <summary>
		/// Writes the inputs class with one auto-property per declared input and, only when some
		/// input type contains "Null", a constructor that instantiates those inputs.
		/// </summary>
		static void WriteInputsClass( SourceCodeContext sourceCodeContext, TextWriter outputFile, ProcessInputsNode processInputsNode ) {
			var inputContext = sourceCodeContext.CreateCopy( );

			outputFile.WriteLine( string.Empty.PadLeft( inputContext.CurrentIndentationAmount ) + "/// <summary>" );
			outputFile.WriteLine( string.Empty.PadLeft( inputContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( string.Empty.PadLeft( inputContext.CurrentIndentationAmount ) + "/// Business process inputs" );
			outputFile.WriteLine( string.Empty.PadLeft( inputContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( string.Empty.PadLeft( inputContext.CurrentIndentationAmount ) + "/// </summary>" );
			outputFile.WriteLine( string.Empty.PadLeft( inputContext.CurrentIndentationAmount ) + "public class {0}Inputs : BusinessProcessInputs {{", inputContext.ProcessName );

			inputContext.IncreaseTab( );

			foreach ( var variableDeclarationNode in processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes ) {
				var definition = @"public " + variableDeclarationNode.VariableType + " " + variableDeclarationNode.VariableNameNode.GenerateSource( inputContext ) + " { get; set; }";
				definition = SyntaxReplacer.PerformKeywordReplacements( definition );
				outputFile.WriteLine( string.Empty.PadLeft( inputContext.CurrentIndentationAmount ) + definition );
			}

			outputFile.WriteLine( );

			// The substring test matches names such as NullableDate or NullableInteger but not
			// "DateTime?", so inputs declared with the question-mark form are not instantiated
			// here.
			if ( processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes.Where( variableDeclaration => variableDeclaration.VariableType.Contains( "Null" ) ).Any( ) ) {
				outputFile.WriteLine( string.Empty.PadLeft( inputContext.CurrentIndentationAmount ) + "/// <summary>" );
				outputFile.WriteLine( string.Empty.PadLeft( inputContext.CurrentIndentationAmount ) + "///" );
				outputFile.WriteLine( string.Empty.PadLeft( inputContext.CurrentIndentationAmount ) + "/// Default parameter-less constructor" );
				outputFile.WriteLine( string.Empty.PadLeft( inputContext.CurrentIndentationAmount ) + "///" );
				outputFile.WriteLine( string.Empty.PadLeft( inputContext.CurrentIndentationAmount ) + "/// </summary>" );
				outputFile.WriteLine( string.Empty.PadLeft( inputContext.CurrentIndentationAmount ) + "public {0}Inputs() {{", inputContext.ProcessName );

				inputContext.IncreaseTab( );

				foreach ( var variableDeclarationNode in processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes.Where( variableDeclaration => variableDeclaration.VariableType.Contains( "Null" ) ) ) {
					// An input Due of type NullableDate emits Due = new NullableDate();.
					outputFile.WriteLine( string.Empty.PadLeft( inputContext.CurrentIndentationAmount ) + "{0} = new {1}();", variableDeclarationNode.VariableNameNode.GenerateSource( inputContext ), variableDeclarationNode.VariableType );
				}

				inputContext.DecreaseTab( );

				outputFile.WriteLine( string.Empty.PadLeft( inputContext.CurrentIndentationAmount ) + "}" );
				outputFile.WriteLine( );
			}

			inputContext.DecreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( inputContext.CurrentIndentationAmount ) + "}" );
			outputFile.WriteLine( );
		}

		/// <summary>
		/// Writes the parameterless process constructor that sets Name to the process-specific
		/// qualified name and creates fresh Inputs and Outputs instances of the generated companion
		/// classes.
		/// </summary>
		static void WriteProcessConstructor( SourceCodeContext sourceCodeContext, TextWriter outputFile, ProcessDeclarationNode processDeclarationNode ) {
			var constructorContext = sourceCodeContext.CreateCopy( );

			outputFile.WriteLine( string.Empty.PadLeft( constructorContext.CurrentIndentationAmount ) + "/// <summary>" );
			outputFile.WriteLine( string.Empty.PadLeft( constructorContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( string.Empty.PadLeft( constructorContext.CurrentIndentationAmount ) + "/// Default parameter-less constructor" );
			outputFile.WriteLine( string.Empty.PadLeft( constructorContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( string.Empty.PadLeft( constructorContext.CurrentIndentationAmount ) + "/// </summary>" );
			outputFile.WriteLine( string.Empty.PadLeft( constructorContext.CurrentIndentationAmount ) + "public {0}() {{", constructorContext.ProcessName );

			constructorContext.IncreaseTab( );

			outputFile.WriteLine( string.Empty.PadLeft( constructorContext.CurrentIndentationAmount ) + "Name = \"{0}\";", processDeclarationNode.ProcessQualifiedNameNode.ProcessSpecificQualifiedName );
			outputFile.WriteLine( string.Empty.PadLeft( constructorContext.CurrentIndentationAmount ) + "Inputs = new {0}Inputs();", constructorContext.ProcessName );
			outputFile.WriteLine( string.Empty.PadLeft( constructorContext.CurrentIndentationAmount ) + "Outputs = new {0}Outputs();", constructorContext.ProcessName );

			constructorContext.DecreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( constructorContext.CurrentIndentationAmount ) + "}" );
			outputFile.WriteLine( );
		}

		/// <summary>
		/// Writes the typed Inputs and Outputs properties that hide the base members with new and
		/// cast base.Inputs and base.Outputs to the generated classes. Indentation is changed on
		/// the passed context itself, with each IncreaseTab paired with a DecreaseTab so it ends
		/// where it began.
		/// </summary>
		static void WriteClassProperties( SourceCodeContext sourceCodeContext, TextWriter outputFile, bool requiresReversalOutputs ) {
			outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// Business process inputs" );
			outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public new {0}Inputs Inputs {{", sourceCodeContext.ProcessName );

			sourceCodeContext.IncreaseTab( );

			outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "get {{ return ( {0}Inputs )base.Inputs; }}", sourceCodeContext.ProcessName );
			outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "set { base.Inputs = value; }" );

			sourceCodeContext.DecreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
			outputFile.WriteLine( );
			outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// Business process outputs" );
			outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public new {0}Outputs Outputs {{", sourceCodeContext.ProcessName );

			sourceCodeContext.IncreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "get {{ return ( {0}Outputs )base.Outputs; }}", sourceCodeContext.ProcessName );
			outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "set { base.Outputs = value; }" );

			sourceCodeContext.DecreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
			outputFile.WriteLine( );

			// The ReversalOutputs property is emitted only when requiresReversalOutputs is true,
			// matching the reversal outputs class written at the end of WriteClassBody.
			if ( requiresReversalOutputs ) {
				outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
				outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
				outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// Reversal process outputs" );
				outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
				outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
				outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public new {0}ReversalOutputs ReversalOutputs {{ get; set; }}", sourceCodeContext.ProcessName );
				outputFile.WriteLine( );
			}
		}

		/// <summary>
		/// Opens the class header; its base type comes from GetProcessSpecificName applied to the
		/// project name, and the brace it opens is closed in WriteClassBody.
		/// </summary>
		static void WriteClassDefinition( SourceCodeContext sourceCodeContext, TextWriter outputFile ) {
			outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// Class housing the logic for {0}", sourceCodeContext.ProcessName );
			outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public class {0} : {1} {{", sourceCodeContext.ProcessName, sourceCodeContext.Project.ProjectName.GetProcessSpecificName( ) );
		}

		/// <summary>
		/// Writes one alias directive per uses statement, aliasing the node's Name to its
		/// type-specific qualified name. Duplicates are detected by FullyQualifiedName, so a
		/// repeated statement is written once, while two different full names sharing the same Name
		/// both produce a directive.
		/// </summary>
		static void WriteInternalUsingSection( SourceCodeContext sourceCodeContext, TextWriter cSharpOutput, IEnumerable<UsesStatementNode> usesStatementNodes ) {
			var usingList = new List<string>( );

			foreach ( var usesStatementNode in usesStatementNodes ) {
				if ( !usingList.Contains( usesStatementNode.QualifiedNameNode.FullyQualifiedName ) ) {
					cSharpOutput.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0} = {1};", usesStatementNode.QualifiedNameNode.Name, usesStatementNode.QualifiedNameNode.GetTypeSpecificQualifiedName( usesStatementNode.UsesStatementType ) );

					usingList.Add( usesStatementNode.QualifiedNameNode.FullyQualifiedName );
				}
			}

			cSharpOutput.WriteLine( );
		}

		/// <summary>
		/// Writes the ExecuteProcess override. The emitted body passes Inputs.EventRegistration to
		/// the base method rather than its executingEventRegistration parameter. Indentation is
		/// raised and lowered on the passed context in matching pairs.
		/// </summary>
		static void WriteExecuteProcessMethod( SourceCodeContext sourceCodeContext, TextWriter outputFile ) {
			outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// Entry point for event processing" );
			outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "protected override VelroLorProcess ExecuteProcess( ALDENOREventRegistration executingEventRegistration ) {" );

			sourceCodeContext.IncreaseTab( );

			outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "return base.ExecuteProcess( Inputs.EventRegistration );" );

			sourceCodeContext.DecreaseTab( );
			outputFile.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
			outputFile.WriteLine( );
		}
	}
}
