/*
 * Generates a C# source file that declares a Ui-prefixed class for one entity and writes it to
 * disk. The class holds static methods that rebuild model instances from lists of UiParameter
 * values. OutputUiModelClassFile builds the target path, asks GenerateSource for the text and
 * hands both to FileWriter.Write. GenerateSource calls the private Write methods in a fixed order
 * on one StringWriter, so the usings, namespace, aliases, class header, six loader methods and
 * closing braces appear in that sequence. Each writer takes a SourceCodeContext, works on its own
 * CreateCopy result, and pads every line with CurrentIndentationAmount spaces, raising and
 * lowering the tab level on that copy as it opens and closes blocks.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Entity.Node;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Entity.CSharp.Writer
{
	/// <summary>
	/// Stateless holder of static generation methods. Only OutputUiModelClassFile is public, and
	/// every other method writes one fragment of the generated file to the TextWriter it is given.
	/// </summary>
	public class UiModelWriter
	{
		#region Public static method

		/// <summary>
		/// Entry point for one entity declaration. The whole file text is built in memory before
		/// FileWriter.Write is called, so nothing is handed to the writer if generation throws part
		/// way.
		/// </summary>
		public static void OutputUiModelClassFile( SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
		{
			// The path uses backslash separators under the output path. For example, OutputPath
			// "out", LibraryFolderName "Core" and entity name "Person" give
			// "out\Library\Core\Model\UiPerson.cs".
			string fileName = string.Format( @"{0}\Library\{1}\Model\Ui{2}.cs", sourceCodeContext.OutputPath, entityDeclarationNode.LibraryFolderName, entityDeclarationNode.EntityQualifiedNameNode.Name );

			string modelClassFileContent = GenerateSource( sourceCodeContext, entityDeclarationNode );

			FileWriter.Write( fileName, modelClassFileContent );
		}

		#endregion

		#region Client methods

		/// <summary>
		/// Assembles the file text in emission order. The opening and closing steps must stay
		/// paired: the namespace and class braces opened by WriteNamespace and
		/// WriteClassDeclaration are closed only by the last two calls.
		/// </summary>
		private static string GenerateSource( SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
		{
			var stringWriter = new StringWriter();

			WriteUsingSection( stringWriter, sourceCodeContext, entityDeclarationNode );
			WriteNamespace( stringWriter, entityDeclarationNode.EntityQualifiedNameNode.Namespace );
			WriteInternalUsingSection( stringWriter, entityDeclarationNode.EntityDeclarationBodyNode.FilteredUsesStatements );
			WriteClassDeclaration( stringWriter, sourceCodeContext, entityDeclarationNode );

			// Method bodies sit two tab levels below the base context, one for the namespace body
			// and one for the class body. Indentation is raised on methodCodeContext rather than
			// on sourceCodeContext, which WriteClassClosingBrace later reads as the base level.
			var methodCodeContext = sourceCodeContext.CreateCopy();
			methodCodeContext.IncreaseTab();
			methodCodeContext.IncreaseTab();
			methodCodeContext.CurrentEntityName = entityDeclarationNode.EntityQualifiedNameNode.Name;

			// The list loaders call the single-parameter loaders, which call the two-parameter
			// overloads by ref. The generated class therefore needs all three, for both the
			// current and the historic variant. The order here only fixes where each one appears
			// in the file.
			WriteLoadListFromUiParametersMethod( stringWriter, methodCodeContext, entityDeclarationNode );
			WriteSingleParameterLoadFromUiParametersMethod( stringWriter, methodCodeContext, entityDeclarationNode );
			WriteTwoParameterLoadFromUiParametersMethod( stringWriter, methodCodeContext, entityDeclarationNode );
			WriteLoadHistoricVersionListFromUiParametersMethod( stringWriter, methodCodeContext, entityDeclarationNode );
			WriteSingleParameterLoadHistoricVersionFromUiParametersMethod( stringWriter, methodCodeContext, entityDeclarationNode );
			WriteTwoParameterLoadHistoricVersionFromUiParametersMethod( stringWriter, methodCodeContext, entityDeclarationNode );

			// Passes the base context, not methodCodeContext, so the class's closing brace lines
			// up with the class header, which is written one tab level in.
			WriteClassClosingBrace( stringWriter, sourceCodeContext );
			WriteNamespaceClosingBrace( stringWriter );

			return stringWriter.ToString();
		}

		#endregion

		#region Write methods

		/// <summary>
		/// Fixed System and core imports come first, then the entity's own Model namespace. The
		/// project's UiModel namespace is imported only when the entity namespace differs from the
		/// project name. The generated class already sits in {namespace}.UiModel, so for an entity
		/// whose namespace equals the project name that import would name its own enclosing
		/// namespace.
		/// </summary>
		private static void WriteUsingSection( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
		{
			cSharpOutput.WriteLine( "using System;" );
			cSharpOutput.WriteLine( "using System.Collections.Generic;" );
			cSharpOutput.WriteLine( "using System.Linq;" );
			cSharpOutput.WriteLine( "using VelroLor.Core.Utility;" );
			cSharpOutput.WriteLine( "using {0}.Model;", entityDeclarationNode.EntityQualifiedNameNode.Namespace );

			if ( entityDeclarationNode.EntityQualifiedNameNode.Namespace != sourceCodeContext.Project.ProjectName )
			{
				cSharpOutput.WriteLine( "using {0}.UiModel;", sourceCodeContext.Project.ProjectName );
			}

			cSharpOutput.WriteLine( "using {0}.Utility;", sourceCodeContext.Project.ProjectName );
			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// Opens the namespace block that WriteNamespaceClosingBrace closes. The brace is doubled
		/// because this WriteLine call formats its argument, and a single brace would be read as
		/// the start of a format item.
		/// </summary>
		private static void WriteNamespace( TextWriter cSharpOutput, string entityNameSpace )
		{
			cSharpOutput.WriteLine( "namespace {0}.UiModel {{", entityNameSpace );
		}

		/// <summary>
		/// Emits alias directives inside the namespace, because this runs after WriteNamespace.
		/// Duplicates are dropped by target: two uses statements that both have
		/// ModelSpecificQualifiedName "App.Model.Address" produce one alias line, named after the
		/// first one's Name. An empty sequence still writes the trailing blank line.
		/// </summary>
		private static void WriteInternalUsingSection( TextWriter cSharpOutput, IEnumerable<UsesStatement> usesStatements )
		{
			var listOfQualifiedNamesAlreadyWritten = new List<string>();

			foreach ( var usesStatement in usesStatements )
			{
				if ( listOfQualifiedNamesAlreadyWritten.Contains( usesStatement.QualifiedName.ModelSpecificQualifiedName ) == false )
				{
					cSharpOutput.WriteLine( "\tusing {0} = {1};", usesStatement.QualifiedName.Name, usesStatement.QualifiedName.ModelSpecificQualifiedName );
					listOfQualifiedNamesAlreadyWritten.Add( usesStatement.QualifiedName.ModelSpecificQualifiedName );
				}
			}

			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// Writes the class header one tab level in. The class is named with a Ui prefix and
		/// derives from the entity's model type: model "App.Model.Person" gives "internal class
		/// UiPerson : App.Model.Person {". The Load and LoadHistoricVersion calls emitted later
		/// carry no qualifier, so they have to resolve from within this class.
		/// </summary>
		private static void WriteClassDeclaration( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
		{
			var currentSourceCodeContext = sourceCodeContext.CreateCopy();
			currentSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "internal class Ui{0} : {1} {{", entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.EntityQualifiedNameNode.ModelSpecificQualifiedName );
		}

		/// <summary>
		/// Emits LoadListFromUiParameters. The emitted method returns null when its argument is
		/// null or empty, and otherwise maps every element through the single-parameter
		/// LoadFromUiParameters. It never returns an empty list: zero items gives null.
		/// </summary>
		private static void WriteLoadListFromUiParametersMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
		{
			var currentSourceCodeContext = sourceCodeContext.CreateCopy();

			string modelEntityName = entityDeclarationNode.EntityQualifiedNameNode.ModelSpecificQualifiedName;

			cSharpOutput.WriteLine();
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "///" );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// \"Rehydrates\" a list of {0} instances from a list of UiParameters", entityDeclarationNode.EntityQualifiedNameNode.Name );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "///" );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\">List of UiParameters containing \"dehydrated\" {0} instances</param>", entityDeclarationNode.EntityQualifiedNameNode.Name );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// <returns>Null or a populated list of {0} instances</returns>", entityDeclarationNode.EntityQualifiedNameNode.Name );
			// Braces are doubled on lines that pass a format argument. Lines written with no
			// argument, such as the if line below, print a single brace as it stands because no
			// formatting takes place.
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "public static List<{0}> LoadListFromUiParameters( List<UiParameter> uiParameters ) {{", modelEntityName );

			// Each IncreaseTab is matched by a DecreaseTab before the closing brace at the same
			// level. The copy therefore ends at the indentation it started with, and the method's
			// final brace lines up with its signature.
			currentSourceCodeContext.IncreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "List<{0}> rehydrated{1}s = null;", modelEntityName, entityDeclarationNode.EntityQualifiedNameNode.Name );

			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "if ( uiParameters != null && uiParameters.Count > 0 ) {" );
			currentSourceCodeContext.IncreaseTab();

			// Each outer element carries the fields of one entity in its own UiParameters
			// property. The result has one entry per element, and an entry can be null when a root
			// entity's element has no "Id".
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "rehydrated{0}s = uiParameters.Select( uiParameter => LoadFromUiParameters( uiParameter.UiParameters ) ).ToList();", entityDeclarationNode.EntityQualifiedNameNode.Name );
			currentSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "}" );

			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "return rehydrated{0}s;", entityDeclarationNode.EntityQualifiedNameNode.Name );

			currentSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "}" );
		}

		/// <summary>
		/// Emits the single-parameter LoadFromUiParameters, which creates a new model instance and
		/// passes it by ref to the two-parameter overload. That overload may replace the reference
		/// with a loaded instance or with null. The returned value is whatever the ref variable
		/// holds afterwards, not necessarily the instance created here.
		/// </summary>
		private static void WriteSingleParameterLoadFromUiParametersMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
		{
			var currentSourceCodeContext = sourceCodeContext.CreateCopy();

			string modelEntityName = entityDeclarationNode.EntityQualifiedNameNode.ModelSpecificQualifiedName;

			cSharpOutput.WriteLine();
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "///" );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// \"Rehydrates\" a {0} instance from a list of UiParameters", entityDeclarationNode.EntityQualifiedNameNode.Name );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "///" );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\">List of UiParameters containing a \"dehydrated\" {0} instance</param>", entityDeclarationNode.EntityQualifiedNameNode.Name );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// <returns>Null or a populated {0} instance</returns>", entityDeclarationNode.EntityQualifiedNameNode.Name );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "public static {0} LoadFromUiParameters( List<UiParameter> uiParameters ) {{", modelEntityName );

			currentSourceCodeContext.IncreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "var rehydrated{0} = new {1}();", entityDeclarationNode.EntityQualifiedNameNode.Name, modelEntityName );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "LoadFromUiParameters( ref rehydrated{0}, uiParameters );", entityDeclarationNode.EntityQualifiedNameNode.Name );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "return rehydrated{0};", entityDeclarationNode.EntityQualifiedNameNode.Name );

			currentSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "}" );
		}

		/// <summary>
		/// Emits the ref overload that does the actual rehydration. It first settles which instance
		/// to fill. If that instance is not null, it then copies field values from the parameters
		/// onto it.
		/// </summary>
		private static void WriteTwoParameterLoadFromUiParametersMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
		{
			var currentSourceCodeContext = sourceCodeContext.CreateCopy();

			string modelEntityName = entityDeclarationNode.EntityQualifiedNameNode.ModelSpecificQualifiedName;

			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "///" );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// \"Rehydrates\" a {0} instance from a list of UiParameters", entityDeclarationNode.EntityQualifiedNameNode.Name );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "///" );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\">List of UiParameters containing a \"dehydrated\" {0} instance</param>", entityDeclarationNode.EntityQualifiedNameNode.Name );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// <returns>Null or a populated {0} instance</returns>", entityDeclarationNode.EntityQualifiedNameNode.Name );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "public static void LoadFromUiParameters( ref {0} rehydrated{1}, List<UiParameter> uiParameters ) {{", modelEntityName, entityDeclarationNode.EntityQualifiedNameNode.Name );

			currentSourceCodeContext.IncreaseTab();

			// A derived entity hands the Id handling to its base entity's generated Ui class. The
			// instance is cast to the base model type, passed by ref to the base loader, and cast
			// back, so the base's own generated code runs before this entity's fields are set.
			if ( entityDeclarationNode.IsADerivedEntity )
			{
				// Turns the base model name into its Ui class name by replacing "Model." with
				// "UiModel.Ui". For example, "App.Model.Party" becomes "App.UiModel.UiParty".
				string baseUiModelQualifiedName = entityDeclarationNode.BaseEntityQualifiedName.ModelSpecificQualifiedName.Replace( "Model.", "UiModel.Ui" );

				// The cast goes through a local because a ref argument must be a variable of
				// exactly the parameter's type. The local instanceCastedTo{base name} gives the
				// base loader a base-typed variable, and the third emitted line copies its value
				// back.
				cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "var instanceCastedTo{0} = ( {1} )rehydrated{2};", entityDeclarationNode.BaseEntityQualifiedName.Name, entityDeclarationNode.BaseEntityQualifiedName.ModelSpecificQualifiedName, entityDeclarationNode.EntityQualifiedNameNode.Name );
				cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "{0}.LoadFromUiParameters( ref instanceCastedTo{1}, uiParameters );", baseUiModelQualifiedName, entityDeclarationNode.BaseEntityQualifiedName.Name );
				cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "rehydrated{0} = ( {1} ) instanceCastedTo{2};", entityDeclarationNode.EntityQualifiedNameNode.Name, modelEntityName, entityDeclarationNode.BaseEntityQualifiedName.Name );
			}
			else
			{
				// A root entity decides the instance from the "Id" parameter. When it is missing,
				// the reference is set to null, so the caller receives null and no fields are
				// copied. When it is present, its string goes to
				// DateTimeAwareCryptographer.DecryptString. A nonzero Id replaces the instance
				// with Load of that Id, while an Id of 0 keeps the instance passed in, so a fresh
				// object gets filled.
				cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "if ( uiParameters.Exists( uiParameter => uiParameter.Name == \"Id\" ) ) {" );
				currentSourceCodeContext.IncreaseTab();

				// The emitted local entityVersionData exists only inside this if block, which is
				// closed before any field block opens. That is why the per-field blocks below can
				// declare a local of the same name without a conflict.
				cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "var entityVersionData = DateTimeAwareCryptographer.DecryptString( UiParameter.GetString( uiParameters, \"Id\" ) );" );
				cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "if ( entityVersionData.Id != 0 ) {" );
				currentSourceCodeContext.IncreaseTab();

				cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "rehydrated{0} = Load( entityVersionData.Id );", entityDeclarationNode.EntityQualifiedNameNode.Name );

				currentSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "}" );

				currentSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "}" );
				cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "else {" );
				currentSourceCodeContext.IncreaseTab();

				cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "rehydrated{0} = null;", entityDeclarationNode.EntityQualifiedNameNode.Name );

				currentSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "}" );
			}

			// Every field assignment sits inside this null check, so a null from the Id step or
			// from a base loader skips all of them.
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "if( rehydrated{0} != null ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name );
			currentSourceCodeContext.IncreaseTab();

			// Walks every declared variable except Id and emits one block per variable, each
			// guarded by an Exists check on the variable's name. A parameter missing from the list
			// leaves that property as it was on the loaded or new instance.
			foreach ( VariableDeclarationNode variableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodesWithoutId )
			{
				cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "if( uiParameters.Exists( uiParameter => uiParameter.Name == \"{0}\" ) ) {{", variableDeclarationNode.VariableName );
				currentSourceCodeContext.IncreaseTab();

				// The assignment is chosen by the data type's short name. For example, a variable
				// Title of type Text gives "rehydratedPerson.Title = UiParameter.GetString(
				// uiParameters, "Title" );".
				switch ( variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name )
				{
					case "Text":
					case "SecuredText":
						cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "rehydrated{0}.{1} = UiParameter.GetString( uiParameters, \"{1}\" );", entityDeclarationNode.EntityQualifiedNameNode.Name, variableDeclarationNode.VariableName );
						break;
					case "ALDENORFile":
						cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "rehydrated{0}.{1} = UiParameter.GetALDENORFile( uiParameters, \"{1}\" );", entityDeclarationNode.EntityQualifiedNameNode.Name, variableDeclarationNode.VariableName );
						break;
					case "Date":
					case "Currency":
					case "NullableCurrency":
					case "Integer":
					case "NullableInteger":
					case "NullableDate":
					case "Decimal":
					case "NullableDecimal":
						{
							// The getter name is built from the type name. An optional Date
							// variable named Born gives UiParameter.GetNullableDate, and a
							// required Integer named Count gives UiParameter.GetInteger. Each type
							// listed above therefore needs a matching UiParameter getter.
							if ( variableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional )
							{
								cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "rehydrated{0}.{1} = UiParameter.GetNullable{2}( uiParameters, \"{1}\" );", entityDeclarationNode.EntityQualifiedNameNode.Name, variableDeclarationNode.VariableName, variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name );
							}
							else
							{
								cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "rehydrated{0}.{1} = UiParameter.Get{2}( uiParameters, \"{1}\" );", entityDeclarationNode.EntityQualifiedNameNode.Name, variableDeclarationNode.VariableName, variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name );
							}
							break;
						}
					default:
						{
							// Any other type name is treated as a reference to another entity. Its
							// parameter string is decrypted the same way as Id, and the property
							// is set from that type's Load. Type names containing "List" get no
							// assignment, so their guarded block is written empty.
							if ( variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name.Contains( "List" ) == false )
							{
								cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "var entityVersionData = DateTimeAwareCryptographer.DecryptString( UiParameter.GetString( uiParameters, \"{0}\" ) );", variableDeclarationNode.VariableName );
								// The referenced type's model-qualified name is used, so the
								// emitted call reaches that model's static Load directly rather
								// than going through its Ui class.
								cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "rehydrated{0}.{1} = {2}.Load( entityVersionData.Id );", entityDeclarationNode.EntityQualifiedNameNode.Name, variableDeclarationNode.VariableName, variableDeclarationNode.VariableDataTypeQualifiedNameNode.ModelSpecificQualifiedName );
							}

							break;
						}
				}

				// Closes the per-variable if block. This DecreaseTab balances the IncreaseTab at
				// the start of the loop body.
				currentSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "}" );
			}

			// These two closings end the null-check block and then the method itself, bringing the
			// copy back to the method's starting level.
			currentSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "}" );

			currentSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "}" );

			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// Emits LoadHistoricVersionListFromUiParameters, the historic counterpart of the list
		/// loader. It follows the same null-for-null-or-empty rule, but each element goes through
		/// LoadHistoricVersionFromUiParameters.
		/// </summary>
		private static void WriteLoadHistoricVersionListFromUiParametersMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
		{
			var currentSourceCodeContext = sourceCodeContext.CreateCopy();

			string modelEntityName = entityDeclarationNode.EntityQualifiedNameNode.ModelSpecificQualifiedName;

			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "///" );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// \"Rehydrates\" a list of {0} instances from a list of UiParameters", entityDeclarationNode.EntityQualifiedNameNode.Name );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "///" );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\">List of UiParameters containing \"dehydrated\" {0} instances</param>", entityDeclarationNode.EntityQualifiedNameNode.Name );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// <returns>Null or a populated list of {0} instances</returns>", entityDeclarationNode.EntityQualifiedNameNode.Name );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "public static List<{0}> LoadHistoricVersionListFromUiParameters( List<UiParameter> uiParameters ) {{", modelEntityName );

			currentSourceCodeContext.IncreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "List<{0}> rehydrated{1}s = null;", modelEntityName, entityDeclarationNode.EntityQualifiedNameNode.Name );

			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "if ( uiParameters != null && uiParameters.Count > 0 ) {" );
			currentSourceCodeContext.IncreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "rehydrated{0}s = uiParameters.Select( uiParameter => LoadHistoricVersionFromUiParameters( uiParameter.UiParameters ) ).ToList();", entityDeclarationNode.EntityQualifiedNameNode.Name );
			currentSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "}" );

			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "return rehydrated{0}s;", entityDeclarationNode.EntityQualifiedNameNode.Name );

			currentSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "}" );
		}

		/// <summary>
		/// Emits the single-parameter historic loader. Like the current-version one, it creates a
		/// new instance and returns whatever the ref overload leaves in the variable.
		/// </summary>
		private static void WriteSingleParameterLoadHistoricVersionFromUiParametersMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
		{
			var currentSourceCodeContext = sourceCodeContext.CreateCopy();

			string modelEntityName = entityDeclarationNode.EntityQualifiedNameNode.ModelSpecificQualifiedName;

			cSharpOutput.WriteLine();
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "///" );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// \"Rehydrates\" a {0} instance from a list of UiParameters", entityDeclarationNode.EntityQualifiedNameNode.Name );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "///" );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\">List of UiParameters containing a \"dehydrated\" {0} instance</param>", entityDeclarationNode.EntityQualifiedNameNode.Name );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// <returns>Null or a populated {0} instance</returns>", entityDeclarationNode.EntityQualifiedNameNode.Name );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "public static {0} LoadHistoricVersionFromUiParameters( List<UiParameter> uiParameters ) {{", modelEntityName );

			currentSourceCodeContext.IncreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "var rehydrated{0} = new {1}();", entityDeclarationNode.EntityQualifiedNameNode.Name, modelEntityName );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "LoadHistoricVersionFromUiParameters( ref rehydrated{0}, uiParameters );", entityDeclarationNode.EntityQualifiedNameNode.Name );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "return rehydrated{0};", entityDeclarationNode.EntityQualifiedNameNode.Name );

			currentSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "}" );
		}

		/// <summary>
		/// Emits the ref overload for historic versions, mirroring
		/// WriteTwoParameterLoadFromUiParametersMethod step for step. The differences are the base
		/// loader it chains to and the lookups. These use LoadHistoricVersion with both the Id and
		/// the SavedDateTime from the decrypted value, for the entity itself and for every
		/// referenced entity.
		/// </summary>
		private static void WriteTwoParameterLoadHistoricVersionFromUiParametersMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
		{
			var currentSourceCodeContext = sourceCodeContext.CreateCopy();

			string modelEntityName = entityDeclarationNode.EntityQualifiedNameNode.ModelSpecificQualifiedName;

			cSharpOutput.WriteLine();
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "///" );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// \"Rehydrates\" a {0} instance from a list of UiParameters", entityDeclarationNode.EntityQualifiedNameNode.Name );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "///" );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\">List of UiParameters containing a \"dehydrated\" {0} instance</param>", entityDeclarationNode.EntityQualifiedNameNode.Name );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// <returns>Null or a populated {0} instance</returns>", entityDeclarationNode.EntityQualifiedNameNode.Name );
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "public static void LoadHistoricVersionFromUiParameters( ref {0} rehydrated{1}, List<UiParameter> uiParameters ) {{", modelEntityName, entityDeclarationNode.EntityQualifiedNameNode.Name );

			currentSourceCodeContext.IncreaseTab();

			// Derived entities chain to the base Ui class's LoadHistoricVersionFromUiParameters.
			// They use the same "Model." to "UiModel.Ui" rename as the current-version writer.
			if ( entityDeclarationNode.IsADerivedEntity )
			{
				string baseUiModelQualifiedName = entityDeclarationNode.BaseEntityQualifiedName.ModelSpecificQualifiedName.Replace( "Model.", "UiModel.Ui" );

				cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "var instanceCastedTo{0} = ( {1} ) rehydrated{2};", entityDeclarationNode.BaseEntityQualifiedName.Name, entityDeclarationNode.BaseEntityQualifiedName.ModelSpecificQualifiedName, entityDeclarationNode.EntityQualifiedNameNode.Name );
				cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "{0}.LoadHistoricVersionFromUiParameters( ref instanceCastedTo{1}, uiParameters );", baseUiModelQualifiedName, entityDeclarationNode.BaseEntityQualifiedName.Name );
				cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "rehydrated{0} = ( {1} ) instanceCastedTo{2};", entityDeclarationNode.EntityQualifiedNameNode.Name, modelEntityName, entityDeclarationNode.BaseEntityQualifiedName.Name );
			}
			else
			{
				// The Id rules match the current-version loader: a missing Id gives null, and an
				// Id of 0 keeps the passed instance. Any other Id loads the version saved at the
				// decrypted SavedDateTime.
				cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "if ( uiParameters.Exists( uiParameter => uiParameter.Name == \"Id\" ) ) {" );
				currentSourceCodeContext.IncreaseTab();

				cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "var entityVersionData = DateTimeAwareCryptographer.DecryptString( UiParameter.GetString( uiParameters, \"Id\" ) );" );
				cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "if ( entityVersionData.Id != 0 ) {" );
				currentSourceCodeContext.IncreaseTab();

				cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "rehydrated{0} = LoadHistoricVersion( entityVersionData.Id, entityVersionData.SavedDateTime );", entityDeclarationNode.EntityQualifiedNameNode.Name );

				currentSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "}" );

				currentSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "}" );
				cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "else {" );
				currentSourceCodeContext.IncreaseTab();

				cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "rehydrated{0} = null;", entityDeclarationNode.EntityQualifiedNameNode.Name );

				currentSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "}" );
			}

			// Field copying is the same as in the current-version writer. A change to the type
			// switch there needs the same change here to keep both loaders consistent.
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "if( rehydrated{0} != null ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name );
			currentSourceCodeContext.IncreaseTab();

			foreach ( VariableDeclarationNode variableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodesWithoutId )
			{
				cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "if( uiParameters.Exists( uiParameter => uiParameter.Name == \"{0}\" ) ) {{", variableDeclarationNode.VariableName );
				currentSourceCodeContext.IncreaseTab();

				switch ( variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name )
				{
					case "Text":
					case "SecuredText":
						cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "rehydrated{0}.{1} = UiParameter.GetString( uiParameters, \"{1}\" );", entityDeclarationNode.EntityQualifiedNameNode.Name, variableDeclarationNode.VariableName );
						break;
					case "ALDENORFile":
						cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "rehydrated{0}.{1} = UiParameter.GetALDENORFile( uiParameters, \"{1}\" );", entityDeclarationNode.EntityQualifiedNameNode.Name, variableDeclarationNode.VariableName );
						break;
					case "Date":
					case "Currency":
					case "NullableCurrency":
					case "Integer":
					case "NullableInteger":
					case "NullableDate":
					case "Decimal":
					case "NullableDecimal":
						{
							if ( variableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional )
							{
								cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "rehydrated{0}.{1} = UiParameter.GetNullable{2}( uiParameters, \"{1}\" );", entityDeclarationNode.EntityQualifiedNameNode.Name, variableDeclarationNode.VariableName, variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name );
							}
							else
							{
								cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "rehydrated{0}.{1} = UiParameter.Get{2}( uiParameters, \"{1}\" );", entityDeclarationNode.EntityQualifiedNameNode.Name, variableDeclarationNode.VariableName, variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name );
							}
							break;
						}
					default:
						{
							// Each referenced entity is loaded at the Id and SavedDateTime
							// decrypted from its own parameter, not at the parent's SavedDateTime.
							if ( variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name.Contains( "List" ) == false )
							{
								cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "var entityVersionData = DateTimeAwareCryptographer.DecryptString( UiParameter.GetString( uiParameters, \"{0}\" ) );", variableDeclarationNode.VariableName );
								cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "rehydrated{0}.{1} = {2}.LoadHistoricVersion( entityVersionData.Id, entityVersionData.SavedDateTime );", entityDeclarationNode.EntityQualifiedNameNode.Name, variableDeclarationNode.VariableName, variableDeclarationNode.VariableDataTypeQualifiedNameNode.ModelSpecificQualifiedName );
							}

							break;
						}
				}

				currentSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "}" );
			}

			currentSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "}" );

			currentSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "}" );
		}

		/// <summary>
		/// Raises the tab once on a copy of the base context, as WriteClassDeclaration does, so
		/// this brace sits at the class header's indentation.
		/// </summary>
		private static void WriteClassClosingBrace( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext )
		{
			var currentSourceCodeContext = sourceCodeContext.CreateCopy();
			currentSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "}" );
		}

		/// <summary>
		/// Closes the namespace block opened by WriteNamespace. It is written without padding
		/// because the namespace line itself has none.
		/// </summary>
		private static void WriteNamespaceClosingBrace( TextWriter cSharpOutput )
		{
			cSharpOutput.WriteLine( "}" );
		}

		#endregion
	}
}
