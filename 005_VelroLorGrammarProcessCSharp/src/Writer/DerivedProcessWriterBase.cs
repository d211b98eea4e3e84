/*
 * Emits the C# source of a derived business process as one string: fixed and project-based usings,
 * a namespace, alias usings from the process's uses statements, a process class deriving from the
 * base process, and sibling Inputs and Outputs classes deriving from the base process's Inputs and
 * Outputs classes. GenerateSource calls the other static writers in a fixed order, and each
 * appends lines to the same TextWriter. Indentation is carried by a SourceCodeContext. Most
 * writers change tabs only on the context that CreateCopy returns, while WriteClassProperties
 * changes the context it is given and restores it itself. The generated members use `new` to hide
 * the base Inputs and Outputs with typed properties that cast the base values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Process.Node;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.CSharp.Writer {
	/// <summary>
	/// Holds only static writers. The emitted code depends on SourceCodeContext.ProcessName
	/// appearing the same way in the class header, the constructor, the typed properties and the
	/// Inputs/Outputs class names, so those pieces compile together.
	/// </summary>
	public class DerivedProcessWriterBase : ProcessWriterBase {

		/// <summary>
		/// Builds the whole file in memory and returns it. The caller's context goes only to
		/// WriteUsingSection, which reads its Project. All tab changes are made on the context
		/// returned by CreateCopy.
		/// </summary>
		public static string GenerateSource( SourceCodeContext sourceCodeContext 
			, DerivedProcessDeclarationNode derivedProcessDeclarationNode
			, ProcessInputsNode processInputsNode
			, ProcessOutputsNode processOutputsNode) {
			StringWriter cSharpOutput = new StringWriter(); 
			SourceCodeContext localSourceCodeContext = sourceCodeContext.CreateCopy();

			//Write Process Usings
			WriteUsingSection( sourceCodeContext, cSharpOutput );
			// The namespace line is written at column zero. Its closing brace is the bare one
			// written at the end of this method.
			WriteNamespace( cSharpOutput, derivedProcessDeclarationNode.ProcessQualifiedNameNode.ProcessSpecificNamespace );
			// Adds one tab for everything inside the namespace, so the alias usings and the class
			// header are indented once.
			localSourceCodeContext.IncreaseTab();

			// Alias usings go inside the namespace, after its opening brace and before the process
			// class.
			WriteInternalUsingSection( localSourceCodeContext, cSharpOutput, derivedProcessDeclarationNode.ProcessBodyNode.UsesStatementsNode.UsesStatementNodes );
			// The class derives from the base process's process-specific qualified name. Only its
			// opening brace is written here; the matching brace is written after StoreOutputs.
			WriteClassDefinition( localSourceCodeContext, cSharpOutput, derivedProcessDeclarationNode.BaseProcessQualifiedNameNode.ProcessSpecificQualifiedName );
			// Adds a second tab for class members.
			localSourceCodeContext.IncreaseTab();

			// Writes the typed Inputs/Outputs properties that the generated constructor and
			// StoreOutputs assign through.
			WriteClassProperties( localSourceCodeContext, cSharpOutput );
			WriteProcessConstructor( localSourceCodeContext, cSharpOutput, derivedProcessDeclarationNode );

			//Write out Process Body
			cSharpOutput.WriteLine( derivedProcessDeclarationNode.GenerateSource( localSourceCodeContext ) );

			// This static list is shared across calls and is checked only after the body has been
			// generated, so any entries added during that generation are counted. When the list is
			// empty, no create methods are emitted.
			if( ProcessDeclarationNode.JoinDataLookupMethodCallNodes.Count > 0 ) {
				cSharpOutput.WriteLine( ProcessDeclarationWriter.WriteCreateMethods( ) );
			}

			WriteGetOutputXmlMethod( localSourceCodeContext, cSharpOutput );
			WriteStoreOutputsMethod( localSourceCodeContext, cSharpOutput );
			// Returns to namespace level to close the process class. The Inputs and Outputs
			// classes that follow are therefore siblings of the process class, not nested in it.
			localSourceCodeContext.DecreaseTab();
			// Padding an empty string to the indentation amount yields that many spaces before the
			// brace.
			cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();

			WriteInputsClass( localSourceCodeContext, cSharpOutput, derivedProcessDeclarationNode, processInputsNode, derivedProcessDeclarationNode.BaseProcessQualifiedNameNode.ProcessSpecificQualifiedName );
			WriteOutputsClass( localSourceCodeContext, cSharpOutput, derivedProcessDeclarationNode, processOutputsNode, derivedProcessDeclarationNode.BaseProcessQualifiedNameNode.ProcessSpecificQualifiedName );

			// The brace below closes the namespace opened by WriteNamespace. It is written
			// unpadded, so this DecreaseTab only keeps the context's tab count balanced.
			localSourceCodeContext.DecreaseTab();
			//Close up the class
			cSharpOutput.WriteLine( "}" );

			// The result holds every line appended by the writers above, in call order.
			return cSharpOutput.ToString();
		}

		/// <summary>
		/// Generated StoreOutputs assigns the typed Outputs property to base.Outputs and then calls
		/// the base implementation. Both lines sit one tab inside the method header.
		/// </summary>
		protected static void WriteStoreOutputsMethod( SourceCodeContext sourceCodeContext, TextWriter outputFile ) {
			SourceCodeContext localSourceCodeContext = sourceCodeContext.CreateCopy();

			//Store the outputs
			outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// Store business process outputs" );
			outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "internal override void StoreOutputs()  {" );
			localSourceCodeContext.IncreaseTab();
			outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "base.Outputs = Outputs;" );
			outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "base.StoreOutputs();" );
			localSourceCodeContext.DecreaseTab();
			outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );

		}

		/// <summary>
		/// Generated GetOutputXml returns Outputs.ToString(), which resolves to the ToString
		/// override that WriteOutputsClass emits for the typed outputs class.
		/// </summary>
		protected static void WriteGetOutputXmlMethod( SourceCodeContext sourceCodeContext, TextWriter outputFile ) {
			SourceCodeContext localSourceCodeContext = sourceCodeContext.CreateCopy();

			//Return the xml
			outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "internal override string GetOutputXml() {" );
			localSourceCodeContext.IncreaseTab();

			outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return Outputs.ToString();" );
			localSourceCodeContext.DecreaseTab();
			outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
			outputFile.WriteLine();
		}

		/// <summary>
		/// Emits {ProcessName}Outputs deriving from {base}Outputs, with one hiding property per
		/// declared output, an optional constructor, and a ToString override that renders every
		/// output between &lt;Outputs&gt; and &lt;/Outputs&gt;. Properties are written at the
		/// header's own indentation. The tab added before the constructor puts the constructor and
		/// ToString one level deeper. The two final DecreaseTab calls bring the class's closing
		/// brace back to the header level.
		/// </summary>
		protected static void WriteOutputsClass( SourceCodeContext sourceCodeContext, TextWriter outputFile, DerivedProcessDeclarationNode derivedProcessDeclarationNode, ProcessOutputsNode processOutputsNode, string baseProcessName ) {
			SourceCodeContext localSourceCodeContext = sourceCodeContext.CreateCopy();

			//Write the outputs class
			outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public class {0}Outputs : {1}Outputs {{", localSourceCodeContext.ProcessName, baseProcessName );

			//Write the properties
			foreach( VariableDeclarationNode variableDeclarationNode in processOutputsNode.OutputVariableDeclarationsNode.VariableDeclarationNodes ) {
				// Example: an output Total of type Currency gives `public new Currency Total {`,
				// then `get { return (Currency)base.Total; }` and `set { base.Total = value; }`.
				// The doubled braces are string.Format escapes for literal braces.
				string outputText = string.Format( "public new {0} {1} {{", variableDeclarationNode.VariableType,
					variableDeclarationNode.VariableNameNode.GenerateSource( localSourceCodeContext ) );
				// Keyword replacement runs on the declaration line before it is written. The get
				// and set lines are formatted separately from the raw type and name.
				outputText = SyntaxReplacer.PerformKeywordReplacements( outputText );
				outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + outputText );
				localSourceCodeContext.IncreaseTab();
				outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "get {{ return ({0})base.{1}; }}",
					variableDeclarationNode.VariableType,
					variableDeclarationNode.VariableNameNode.GenerateSource( localSourceCodeContext ) );
				outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "set {{ base.{0} = value; }}",
					variableDeclarationNode.VariableNameNode.GenerateSource( localSourceCodeContext ) );
				localSourceCodeContext.DecreaseTab();
				outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
			}
			outputFile.WriteLine();

			//Write the constructor
			localSourceCodeContext.IncreaseTab();
			// Only these five type names get an explicit `new` in the generated constructor.
			// Outputs of any other type are not assigned there.
			List<VariableDeclarationNode> variableDeclarationNodes = processOutputsNode.OutputVariableDeclarationsNode.VariableDeclarationNodes
				.Where( variableDeclarationNode => variableDeclarationNode.VariableType == "Currency" || variableDeclarationNode.VariableType == "NullableCurrency"
															|| variableDeclarationNode.VariableType == "NullableDate" || variableDeclarationNode.VariableType == "NullableDecimal"
															|| variableDeclarationNode.VariableType == "NullableInteger" ).ToList( );
			// When none of those types is present, no constructor is written, and the generated
			// class keeps C#'s implicit parameterless constructor.
			if( variableDeclarationNodes.Count > 0 ) {
				outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public {0}Outputs() {{",
					localSourceCodeContext.ProcessName );
				localSourceCodeContext.IncreaseTab();
				foreach( VariableDeclarationNode variableDeclarationNode in variableDeclarationNodes ) {
					// Example: Total of type Currency yields `Total = new Currency();`, after
					// keyword replacement.
					string constructorText = string.Format( "{0} = new {1}();",
						variableDeclarationNode.VariableNameNode.GenerateSource( localSourceCodeContext ), variableDeclarationNode.VariableType );
					constructorText = SyntaxReplacer.PerformKeywordReplacements( constructorText );
					outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + constructorText );
				}
				localSourceCodeContext.DecreaseTab();
				outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
				outputFile.WriteLine();
			}

			//Write the ToString method
			outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public override string ToString() {" );
			localSourceCodeContext.IncreaseTab();
			// The generated ToString builds its text line by line in a StringWriter. It relies on
			// the System.IO using that WriteUsingSection emits.
			outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "var xmlStringWriter = new StringWriter();" );
			outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "xmlStringWriter.WriteLine( \"<Outputs>\" );" );
			foreach( VariableDeclarationNode variableDeclarationNode in processOutputsNode.OutputVariableDeclarationsNode.VariableDeclarationNodes ) {
				// List outputs get a null-guarded wrapper element and a loop over their items.
				// Other outputs get a single line each.
				if( variableDeclarationNode.IsList )
				{
					// The name is read through an as-cast to QualifiedNameNode, which gives null
					// for any other node type. List outputs must therefore be named by a
					// QualifiedNameNode. The generated null check skips the whole wrapper element
					// when the list is null.
					outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "if ( {0} != null ) {{",
						(variableDeclarationNode.VariableNameNode as QualifiedNameNode).FullyQualifiedName );
					localSourceCodeContext.IncreaseTab();
					outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "xmlStringWriter.WriteLine( \"<{0}>\" );",
						(variableDeclarationNode.VariableNameNode as QualifiedNameNode).FullyQualifiedName );
					outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "foreach ( var item in {0} ) {{",
						(variableDeclarationNode.VariableNameNode as QualifiedNameNode).FullyQualifiedName );
					localSourceCodeContext.IncreaseTab();
					// The switch is on the element type, not the variable type. Items of these
					// known scalar types are wrapped in an element named after the type.
					switch( variableDeclarationNode.ListType ) {
						case "string" : 
						case "Currency" : 
						case "int" : 
						case "Decimal" : 
						case "DateTime": 
						case "NullableCurrency": 
						case "NullableDate": 
						case "NullableDecimal": 
						case "NullableInteger":
							// Example: a list Ids of int items yields xmlStringWriter.WriteLine(
							// "<int>{0}</int>", item); inside a foreach, between the <Ids> and
							// </Ids> lines. The escaped {{0}} comes out as {0} for the generated
							// call.
							outputFile.WriteLine( "".PadLeft(localSourceCodeContext.CurrentIndentationAmount ) + "xmlStringWriter.WriteLine( \"<{0}>{{0}}</{0}>\", item);",
								variableDeclarationNode.ListType );
							break;
						default:
							// No format arguments are passed here, so the braces in {0} are
							// written literally. The generated call prints each item through its
							// own ToString, with no wrapper element.
							outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "xmlStringWriter.WriteLine( \"{0}\", item );" );
							break;
					}
					localSourceCodeContext.DecreaseTab();
					outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
					// Closes the wrapper element inside the null check, so a non-null but empty
					// list still yields an open and a close tag.
					outputFile.WriteLine( "".PadLeft(localSourceCodeContext.CurrentIndentationAmount ) + "xmlStringWriter.WriteLine( \"</{0}>\" );"
						, ( variableDeclarationNode.VariableNameNode as QualifiedNameNode ).FullyQualifiedName );
					localSourceCodeContext.DecreaseTab();
					outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
				}
				else
				{
					// Non-list outputs switch on the variable type, using the same known type
					// names as the list branch.
					switch( variableDeclarationNode.VariableType ) {
						case "string" : 
						case "Currency" : 
						case "int" : 
						case "Decimal" : 
						case "DateTime": 
						case "NullableCurrency": 
						case "NullableDate": 
						case "NullableDecimal": 
						case "NullableInteger":
							// The same {0} fills both the tag and the argument. For example, Total
							// gives xmlStringWriter.WriteLine( "<Total>{0}</Total>", Total );.
							outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "xmlStringWriter.WriteLine( \"<{0}>{{0}}</{0}>\", {0} );",
							variableDeclarationNode.VariableNameNode.GenerateSource( localSourceCodeContext ) );
							break;
						default:
							// Other types are written bare, so no element tag is added around
							// them. For example, Customer gives xmlStringWriter.WriteLine( "{0}",
							// Customer );.
							outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "xmlStringWriter.WriteLine( \"{{0}}\", {0} );",
							variableDeclarationNode.VariableNameNode.GenerateSource( localSourceCodeContext ) );
							break;
					}
				}
			}
			// The closing root tag is written after every output, so the generated result always
			// starts with <Outputs> and ends with </Outputs>, even when there are no outputs.
			outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "xmlStringWriter.WriteLine( \"</Outputs>\" );" );
			outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return xmlStringWriter.ToString();" );
			localSourceCodeContext.DecreaseTab();
			outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
			// Undoes the tab added before the constructor, so the class brace lines up with the
			// class header.
			localSourceCodeContext.DecreaseTab();
			outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
		}

		/// <summary>
		/// Emits {ProcessName}Inputs deriving from {base}Inputs, with one hiding property per
		/// declared input in the same declaration, get and set shape as the outputs class. Unlike
		/// the outputs class, it has no constructor or ToString, and its properties are indented
		/// one tab inside the header.
		/// </summary>
		protected static void WriteInputsClass(SourceCodeContext sourceCodeContext, TextWriter outputFile, 
			DerivedProcessDeclarationNode derivedProcessDeclarationNode, ProcessInputsNode processInputsNode, string baseProcessName ) {
			SourceCodeContext localSourceCodeContext = sourceCodeContext.CreateCopy();

			//Write the inputs class
			outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public class {0}Inputs : {1}Inputs {{", localSourceCodeContext.ProcessName, baseProcessName );

			//Write the properties
			localSourceCodeContext.IncreaseTab();
			foreach( VariableDeclarationNode variableDeclarationNode in processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes ) {
				// Example: an input Count of type int gives `public new int Count {`, with keyword
				// replacement applied to this declaration line.
				string outputText = string.Format( "public new {0} {1} {{", variableDeclarationNode.VariableType, variableDeclarationNode.VariableNameNode.GenerateSource( localSourceCodeContext ) );
				outputText = SyntaxReplacer.PerformKeywordReplacements( outputText );
				outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + outputText );
				localSourceCodeContext.IncreaseTab();
				// The getter casts the base value to the declared type, so a base value of an
				// incompatible type makes the generated getter throw InvalidCastException at run
				// time.
				outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "get {{ return ({0})base.{1}; }}", variableDeclarationNode.VariableType,
					variableDeclarationNode.VariableNameNode.GenerateSource( localSourceCodeContext ) );
				outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "set {{ base.{0} = value; }}", variableDeclarationNode.VariableNameNode.GenerateSource( localSourceCodeContext ) );
				localSourceCodeContext.DecreaseTab();
				outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
			}
			outputFile.WriteLine();

			// Returns to the header level so the class's closing brace lines up with the header.
			localSourceCodeContext.DecreaseTab();
			outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
			outputFile.WriteLine();
		}

		/// <summary>
		/// The generated parameterless constructor sets Name to the process-specific qualified name
		/// and creates the typed Inputs and Outputs objects. The class names it uses match those
		/// written by WriteInputsClass and WriteOutputsClass. The assignments go through the hiding
		/// properties, whose setters store into base.
		/// </summary>
		protected static void WriteProcessConstructor( SourceCodeContext sourceCodeContext, TextWriter outputFile, DerivedProcessDeclarationNode derivedProcessDeclarationNode ) {
			SourceCodeContext localSourceCodeContext = sourceCodeContext.CreateCopy();

			outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "//" );
			outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "// Default parameter-less constructor" );
			outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "//" );
			outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public {0}() {{", localSourceCodeContext.ProcessName );
			localSourceCodeContext.IncreaseTab();
			outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "Name = \"{0}\";", derivedProcessDeclarationNode.ProcessQualifiedNameNode.ProcessSpecificQualifiedName );
			outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "Inputs = new {0}Inputs();", localSourceCodeContext.ProcessName );
			outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "Outputs = new {0}Outputs();", localSourceCodeContext.ProcessName );
			localSourceCodeContext.DecreaseTab();
			outputFile.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
			outputFile.WriteLine();
		}

		/// <summary>
		/// Works directly on the caller's context rather than a copy. Each IncreaseTab is matched
		/// by a DecreaseTab, so the indentation is unchanged on return.
		/// </summary>
		protected static void WriteClassProperties( SourceCodeContext sourceCodeContext, TextWriter outputFile ) {
			outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "// Declare member variables" );
			outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public new {0}Inputs Inputs {{", sourceCodeContext.ProcessName );
			sourceCodeContext.IncreaseTab();
			// The typed getter casts base.Inputs to the derived inputs class. A base value of
			// another class would make it throw InvalidCastException at run time.
			outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "get {{ return ( {0}Inputs )base.Inputs; }}", sourceCodeContext.ProcessName );
			outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "set { base.Inputs = value; }" );
			sourceCodeContext.DecreaseTab();
			outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
			outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public new {0}Outputs Outputs{{", sourceCodeContext.ProcessName );
			sourceCodeContext.IncreaseTab();
			outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "get {{ return ( {0}Outputs )base.Outputs; }}", sourceCodeContext.ProcessName );
			outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "set { base.Outputs = value; }" );
			sourceCodeContext.DecreaseTab();
			outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );

			outputFile.WriteLine();
		}

		/// <summary>
		/// Writes only the comment block and the class header with its opening brace.
		/// GenerateSource writes the closing brace after the members.
		/// </summary>
		protected static void WriteClassDefinition( SourceCodeContext sourceCodeContext, TextWriter outputFile, string baseProcessName ) {
			outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "//" );
			outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "// Class housing the logic for {0}", sourceCodeContext.ProcessName );
			outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "//" );
			outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public class {0} : {1} {{", sourceCodeContext.ProcessName, baseProcessName );
		}

		/// <summary>
		/// The namespace line is unindented and is closed by the bare brace at the end of
		/// GenerateSource.
		/// </summary>
		protected static void WriteNamespace( TextWriter outputFile, string processNamespace ) {
			outputFile.WriteLine( "namespace {0} {{", processNamespace );
		}

		/// <summary>
		/// These usings come before the namespace and are unindented. The context supplies only
		/// Project, which drives the provided-name and project-specific lines.
		/// </summary>
		protected static void WriteUsingSection( SourceCodeContext sourceCodeContext, TextWriter outputFile ) {
			outputFile.WriteLine( "using System;" );
			outputFile.WriteLine( "using System.Collections;" );
			outputFile.WriteLine( "using System.IO;" );
			outputFile.WriteLine( "using System.Linq;" );
			outputFile.WriteLine( "using System.Xml;" );
			outputFile.WriteLine( "using System.Xml.Serialization;" );
			outputFile.WriteLine( "using System.Transactions;" );
			outputFile.WriteLine( "using System.Collections.Generic;" );
			outputFile.WriteLine();
			outputFile.WriteLine( "using Configuration;" );
			outputFile.WriteLine();

			outputFile.WriteLine( "using VelroLor.Core.Common.Model;" );
			outputFile.WriteLine( "using VelroLor.Core.CustomException;" );
			outputFile.WriteLine( "using VelroLor.Core.Event;" );
			outputFile.WriteLine( "using VelroLor.Core.Model;" );
			outputFile.WriteLine( "using VelroLor.Core.Process;" );
			outputFile.WriteLine( "using VelroLor.Core.Utility;" );
			outputFile.WriteLine( "using VelroLor.Data;" );
			outputFile.WriteLine();

			// Seeded with the two core namespaces so that provided names from them emit no using.
			// After that, the list records each Namespace already handled, so only the first
			// qualified name per Namespace emits a using.
			List<string> renravelCoreNamespaces = new List<string>() { "VelroLor.Core.Common", "VelroLor.Core" };
			foreach( QualifiedName qualifiedName in sourceCodeContext.Project.RenravelProvidedQualifiedNames) {
				if( !renravelCoreNamespaces.Contains( qualifiedName.Namespace ) ) {
					// The check is on Namespace, but the emitted using is ModelSpecificNamespace.
					// Two names sharing a Namespace therefore yield one using, even if their
					// model-specific namespaces differ.
					outputFile.WriteLine( "using {0};", qualifiedName.ModelSpecificNamespace );
					renravelCoreNamespaces.Add( qualifiedName.Namespace );
				}
			}

			outputFile.WriteLine();
			// The CustomException using is written for every project, with no check against the
			// list.
			outputFile.WriteLine( "using {0}.CustomException;", sourceCodeContext.Project.ProjectName );
			// The Model using is skipped when the project name is already in the list, either as a
			// seeded core namespace or as a Namespace recorded in the loop. For example, a project
			// named VelroLor.Core gets no second VelroLor.Core.Model line here.
			if( !renravelCoreNamespaces.Contains( sourceCodeContext.Project.ProjectName ) ) {
				outputFile.WriteLine( "using {0}.Model;", sourceCodeContext.Project.ProjectName );
			}

            outputFile.WriteLine("using {0}.UiModel;", sourceCodeContext.Project.ProjectName);

            outputFile.WriteLine("using {0}.Process;", sourceCodeContext.Project.ProjectName);
			outputFile.WriteLine( "using {0}.Utility;", sourceCodeContext.Project.ProjectName );
			outputFile.WriteLine();
		}

		/// <summary>
		/// Emits alias usings of the form using Name = TypeSpecificQualifiedName; at the current
		/// indentation. They are keyed by each node's FullyQualifiedName, so a repeated uses
		/// statement produces one alias. The alias target depends on the statement's
		/// UsesStatementType.
		/// </summary>
		protected static void WriteInternalUsingSection( SourceCodeContext sourceCodeContext, TextWriter cSharpOutput, IEnumerable<UsesStatementNode> usesStatementNodes ) {
			List<string> namespacesAdded = new List<string>();
			foreach( UsesStatementNode usesStatementNode in usesStatementNodes ) {
				if( !namespacesAdded.Contains( usesStatementNode.QualifiedNameNode.FullyQualifiedName ) ) {
					cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0} = {1};", usesStatementNode.QualifiedNameNode.Name,
						usesStatementNode.QualifiedNameNode.GetTypeSpecificQualifiedName( usesStatementNode.UsesStatementType ) );
					namespacesAdded.Add( usesStatementNode.QualifiedNameNode.FullyQualifiedName );
				}
			}
			// The blank line is written even when there are no uses statements.
			cSharpOutput.WriteLine();
		}
	}
}
