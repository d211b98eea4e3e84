/*
 * Generates the C# source of an Entity Framework mapping class for an entity's history table, then
 * writes it to a path built from the output folder, the library folder and the entity name.
 * OutputHistoryMapClassFile builds the path, gets the text from GenerateSource and hands both to
 * FileWriter. GenerateSource appends to one StringWriter in a fixed order: usings, namespace
 * opener, class opener, the BuildMap method, then the class and namespace closing braces, so the
 * braces in the output stay balanced. BuildMap is filled by a chain of writers, and each one emits
 * modelBuilder.Entity<Model.XHistory>() statements for one kind of declared variable or fixed
 * member. Indentation comes from SourceCodeContext copies, and each writer raises and lowers the
 * tab level around its chained calls.
 */
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Entity.Node;

namespace VelroLor.Grammar.Entity.CSharp.Writer
{
	/// <summary>
	/// Every member is static. OutputHistoryMapClassFile is the public entry point, and only the
	/// ALDENOR and secured text writers are protected; all other members are private helpers that
	/// GenerateSource reaches through BuildMap.
	/// </summary>
	public class EntityFrameworkHistoryMapWriter
	{
		public static void OutputHistoryMapClassFile( SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
		{
			// The separators are hard-coded backslashes. For example, OutputPath C:\out,
			// LibraryFolderName Sales and entity Order give
			// C:\out\Library\Sales\Repository\EFConfiguration\OrderHistoryMap.cs.
			string historyMapFilePath = string.Format( "{0}\\Library\\{1}\\Repository\\EFConfiguration\\{2}HistoryMap.cs",
				sourceCodeContext.OutputPath, entityDeclarationNode.LibraryFolderName, entityDeclarationNode.EntityQualifiedNameNode.Name );

			// The whole file is built in memory first, so if generation throws, FileWriter.Write
			// is never called for this entity.
			string historyMapFileContent = GenerateSource( sourceCodeContext, entityDeclarationNode );

			FileWriter.Write( historyMapFilePath, historyMapFileContent );
		}

		/// <summary>
		/// Maps each ALDENOR file property to its RelativeFilePath member under a column named after
		/// the variable itself. A declaration "Contract" in entity "Order" yields ".Property(
		/// orderHistory =&gt; orderHistory.Contract.RelativeFilePath )" with column "Contract". The
		/// chain is terminated with ';' only by the HasColumnName line, so that line must stay
		/// last.
		/// </summary>
		protected static void WriteMappingForALDENORFileProperties( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
		{
			SourceCodeContext readOnlyPropertySourceCodeContext = sourceCodeContext.CreateCopy();
			foreach( VariableDeclarationNode aldenorFileDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.ALDENORFileDeclarationNodes )
			{
				// The blank line comes before each statement, so an entity with no ALDENOR file
				// declarations adds no output at all, not even spacing.
				cSharpOutput.WriteLine();

				cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + "modelBuilder.Entity<Model.{0}History>()",
					entityDeclarationNode.EntityQualifiedNameNode.Name );
				// The chained calls sit one tab deeper than the modelBuilder line. The DecreaseTab
				// at the end of the iteration undoes this, so each new statement starts back at
				// the method-body depth.
				readOnlyPropertySourceCodeContext.IncreaseTab();

				cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".Property( {0}History => {0}History.{1}.RelativeFilePath )",
					entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), aldenorFileDeclarationNode.VariableName );

				// A required declaration gets no nullability call. An optional one places
				// IsOptional between Property and HasColumnName, which keeps HasColumnName as the
				// terminating call.
				if( aldenorFileDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional )
				{
					cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".IsOptional()" );
				}

				cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".HasColumnName( \"{0}\" );", aldenorFileDeclarationNode.VariableName );

				readOnlyPropertySourceCodeContext.DecreaseTab();
			}
		}

		/// <summary>
		/// Same shape as the ALDENOR file mapping, but it targets EncryptedTextValue. The stored column
		/// carries the plain variable name, not the member name.
		/// </summary>
		protected static void WriteMappingForSecuredTextProperties( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
		{
			SourceCodeContext readOnlyPropertySourceCodeContext = sourceCodeContext.CreateCopy();
			// This runs right after the ALDENOR loop in BuildMap. An entity without secured text
			// declarations writes nothing here.
			foreach( VariableDeclarationNode securedTextDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.SecuredTextDeclarationNodes )
			{
				cSharpOutput.WriteLine();

				cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + "modelBuilder.Entity<Model.{0}History>()",
					entityDeclarationNode.EntityQualifiedNameNode.Name );
				// This is paired with the DecreaseTab at the end of the iteration. If either is
				// dropped, the depth drifts by one tab for every secured text variable.
				readOnlyPropertySourceCodeContext.IncreaseTab();

				cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".Property( {0}History => {0}History.{1}.EncryptedTextValue )",
					entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), securedTextDeclarationNode.VariableName );

				if( securedTextDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional )
				{
					cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".IsOptional()" );
				}

				cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".HasColumnName( \"{0}\" );", securedTextDeclarationNode.VariableName );

				readOnlyPropertySourceCodeContext.DecreaseTab();
			}
		}

		private static string GenerateSource( SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
		{
			// Every writer below appends to this single StringWriter, so the order of the calls is
			// the order of the text in the generated file.
			StringWriter cSharpOutput = new StringWriter();

			WriteUsingSection( cSharpOutput );

			WriteNamespace( cSharpOutput, entityDeclarationNode.EntityQualifiedNameNode.Namespace );

			WriteClassDeclaration( cSharpOutput, sourceCodeContext, entityDeclarationNode );

			// The copy is raised two tabs, one for the namespace body and one for the class body,
			// so the BuildMap signature is indented one level inside the class opener, which
			// WriteClassDeclaration writes at one tab.
			SourceCodeContext sourceCodeContextForClassBody = sourceCodeContext.CreateCopy();
			sourceCodeContextForClassBody.IncreaseTab();
			sourceCodeContextForClassBody.IncreaseTab();

			WriteBuildMapMethod( cSharpOutput, sourceCodeContextForClassBody, entityDeclarationNode );

			// This is given the original context, not the two-tab copy, because it adds its own
			// single tab to line up with the class opener.
			WriteClassClosingBrace( cSharpOutput, sourceCodeContext );

			WriteNamespaceClosingBrace( cSharpOutput );

			return cSharpOutput.ToString();
		}

		/// <summary>
		/// System.Data.Entity supplies DbModelBuilder, which the BuildMap signature uses. The same
		/// three usings are written for every entity, whatever its declarations contain.
		/// </summary>
		private static void WriteUsingSection( TextWriter cSharpOutput )
		{
			cSharpOutput.WriteLine( "using System;" );
			cSharpOutput.WriteLine( "using System.ComponentModel.DataAnnotations.Schema;" );
			cSharpOutput.WriteLine( "using System.Data.Entity;" );
			cSharpOutput.WriteLine();
		}

		private static void WriteNamespace( StringWriter cSharpOutput, string entityNamespace )
		{
			// The doubled brace is the string.Format escape for a literal '{', so namespace Shop
			// yields "namespace Shop.Repository.EFConfiguration {". This line has no indentation,
			// and the matching brace comes from WriteNamespaceClosingBrace.
			cSharpOutput.WriteLine( "namespace {0}.Repository.EFConfiguration {{", entityNamespace );
		}

		private static void WriteClassDeclaration( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
		{
			// The tab is added on a context created here, so the class opener is indented one
			// level from the context passed in, inside the namespace.
			SourceCodeContext codeContext = sourceCodeContext.CreateCopy();
			codeContext.IncreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "internal class {0}HistoryMap {{", entityDeclarationNode.EntityQualifiedNameNode.Name );
		}

		/// <summary>
		/// The mapping steps run in a set order. Table, key and event link come first, along with
		/// currency, decimal and date columns. Then sequences, ALDENOR files, secured text, the
		/// required audit fields, and finally the ignored properties. Each step writes complete,
		/// ';'-terminated statements, so one step can be reordered relative to another without
		/// breaking the syntax.
		/// </summary>
		private static void WriteBuildMapMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
		{
			// No format arguments follow this text, so its trailing '{' is written as is. Braces
			// are doubled only in calls that pass format arguments, as in WriteNamespace and
			// WriteClassDeclaration.
			cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "internal static void BuildMap( DbModelBuilder modelBuilder ) {" );

			SourceCodeContext sourceCodeContextForMethodBody = sourceCodeContext.CreateCopy();
			// The method body is one tab deeper than the signature. Every writer below receives
			// this same context, so all top-level modelBuilder lines line up.
			sourceCodeContextForMethodBody.IncreaseTab();

			WriteNonDerivedEntityMapping( cSharpOutput, sourceCodeContextForMethodBody, entityDeclarationNode );
			WriteMappingForSequenceProperties( cSharpOutput, sourceCodeContextForMethodBody, entityDeclarationNode );
			WriteMappingForALDENORFileProperties( cSharpOutput, sourceCodeContextForMethodBody, entityDeclarationNode );
			WriteMappingForSecuredTextProperties( cSharpOutput, sourceCodeContextForMethodBody, entityDeclarationNode );
			// The audit fields and ignores take only the entity name, because the member names
			// they emit are fixed and do not come from the declaration body.
			WriteRequiredProperties( cSharpOutput, sourceCodeContextForMethodBody, entityDeclarationNode.EntityQualifiedNameNode.Name );

			WriteIgnoreForEntityHistoryProperties( cSharpOutput, sourceCodeContextForMethodBody, entityDeclarationNode.EntityQualifiedNameNode.Name );

			// This closes BuildMap at the signature's depth. The blank line separates it from the
			// class brace written afterwards.
			cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();
		}

		private static void WriteNonDerivedEntityMapping( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
		{
			// Each writer holds the builder variable name in a local string, and it must match the
			// parameter name written in the BuildMap signature.
			string modelBuilderName = "modelBuilder";

			// The first statement maps the history type to a table named after the entity plus
			// "History", in the entity's schema. For example, Order in schema sales gives
			// .ToTable( "OrderHistory", "sales" );.
			cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + modelBuilderName + ".Entity<Model.{0}History>()", entityDeclarationNode.EntityQualifiedNameNode.Name );

			SourceCodeContext nonDerivedEntityMapCodeContext = sourceCodeContext.CreateCopy();
			nonDerivedEntityMapCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( nonDerivedEntityMapCodeContext.CurrentIndentationAmount ) + ".ToTable( \"{0}History\", \"{1}\" );",
				entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.EntityQualifiedNameNode.SchemaName );
			nonDerivedEntityMapCodeContext.DecreaseTab();

			cSharpOutput.WriteLine();
			cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + modelBuilderName + ".Entity<Model.{0}History>()", entityDeclarationNode.EntityQualifiedNameNode.Name );
			nonDerivedEntityMapCodeContext.IncreaseTab();
			// This string is concatenated, not formatted, so its '{' needs no escaping. The
			// anonymous type with Id and Version forms a composite key: one history row for each
			// Id and Version pair.
			string hasKeyString = @".HasKey( " + entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() + "History => new {";
			cSharpOutput.WriteLine( "".PadLeft( nonDerivedEntityMapCodeContext.CurrentIndentationAmount ) + hasKeyString );
			nonDerivedEntityMapCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( nonDerivedEntityMapCodeContext.CurrentIndentationAmount ) + "{0}History.Id,", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );
			cSharpOutput.WriteLine( "".PadLeft( nonDerivedEntityMapCodeContext.CurrentIndentationAmount ) + "{0}History.Version", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );
			nonDerivedEntityMapCodeContext.DecreaseTab();
			// The closing "} )" is written one tab shallower than the key members, at the depth of
			// the .HasKey line. The statement continues with the relationship calls below, and
			// only WillCascadeOnDelete carries the ';'.
			cSharpOutput.WriteLine( "".PadLeft( nonDerivedEntityMapCodeContext.CurrentIndentationAmount ) + "} )" );

			// Each history row must reference an EventRegistration through EventRegistrationId.
			// WithMany() with no argument declares no collection on the other side, and cascade
			// delete is turned off, so the database does not remove history rows along with their
			// registration.
			cSharpOutput.WriteLine( "".PadLeft( nonDerivedEntityMapCodeContext.CurrentIndentationAmount ) + ".HasRequired( {0}History => {0}History.EventRegistration )", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );
			cSharpOutput.WriteLine( "".PadLeft( nonDerivedEntityMapCodeContext.CurrentIndentationAmount ) + ".WithMany()" );
			cSharpOutput.WriteLine( "".PadLeft( nonDerivedEntityMapCodeContext.CurrentIndentationAmount ) + ".HasForeignKey( {0}History => {0}History.EventRegistrationId )", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );
			cSharpOutput.WriteLine( "".PadLeft( nonDerivedEntityMapCodeContext.CurrentIndentationAmount ) + ".WillCascadeOnDelete( false );" );
			cSharpOutput.WriteLine();
			// After this DecreaseTab the copy is back at the method-body depth, which is the depth
			// the type-specific writers below expect for their modelBuilder lines.
			nonDerivedEntityMapCodeContext.DecreaseTab();

			// These five writers run in this order, and each one writes nothing when its
			// declaration list is empty.
			WriteMappingForCurrencyProperties( cSharpOutput, nonDerivedEntityMapCodeContext, entityDeclarationNode );
			WriteMappingForDecimalProperties( cSharpOutput, nonDerivedEntityMapCodeContext, entityDeclarationNode );
			WriteMappingForNullableDateProperties( cSharpOutput, nonDerivedEntityMapCodeContext, entityDeclarationNode );
			WriteMappingForNullableIntegerProperties( cSharpOutput, nonDerivedEntityMapCodeContext, entityDeclarationNode );
			WriteMappingForDateProperties( cSharpOutput, nonDerivedEntityMapCodeContext, entityDeclarationNode );
		}

		private static void WriteMappingForDecimalProperties( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
		{
			SourceCodeContext readOnlyPropertySourceCodeContext = sourceCodeContext.CreateCopy();
			string modelBuilderName = "modelBuilder";
			foreach( VariableDeclarationNode decimalVariableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.DecimalVariableDeclarationNodes )
			{
				cSharpOutput.WriteLine();

				// This line uses the caller's context, while the chained calls use the copy. The
				// two share a depth because the copy is raised only between the IncreaseTab and
				// DecreaseTab of each iteration.
				cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + modelBuilderName + ".Entity<Model.{0}History>()",
				entityDeclarationNode.EntityQualifiedNameNode.Name );
				readOnlyPropertySourceCodeContext.IncreaseTab();

				// An optional decimal maps its RawDecimal member under a column named after the
				// variable. A required decimal maps the variable itself and sets no column name.
				// For example, optional Rate gives .Property( …Rate.RawDecimal
				// ).IsOptional().HasColumnName( "Rate" ).
				if( decimalVariableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional )
				{
					cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".Property( {0}History => {0}History.{1}.RawDecimal )",
						entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), decimalVariableDeclarationNode.VariableName );
					cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".IsOptional()" );
					cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".HasColumnName( \"{0}\" )", decimalVariableDeclarationNode.VariableName );
				}
				else
				{
					cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".Property( {0}History => {0}History.{1} )",
						entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), decimalVariableDeclarationNode.VariableName );
				}
				// Both branches end with this call, which carries the ';'. In Entity Framework,
				// HasPrecision( 18, 10 ) means 18 digits in total, 10 of them after the decimal
				// point.
				cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".HasPrecision( 18, 10 );" );
				readOnlyPropertySourceCodeContext.DecreaseTab();
			}
		}

		private static void WriteMappingForNullableIntegerProperties( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
		{
			SourceCodeContext readOnlyPropertySourceCodeContext = sourceCodeContext.CreateCopy();
			string modelBuilderName = "modelBuilder";
			// Every entry here maps its RawInteger member and is marked optional without checking
			// MarkedAsOptional. The column is named after the variable.
			foreach( VariableDeclarationNode nullableIntegerVariableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.NullableIntegerVariableDeclarationNodes )
			{
				cSharpOutput.WriteLine();

				cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + modelBuilderName + ".Entity<Model.{0}History>()",
				entityDeclarationNode.EntityQualifiedNameNode.Name );
				readOnlyPropertySourceCodeContext.IncreaseTab();

				cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".Property( {0}History => {0}History.{1}.RawInteger )",
					entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), nullableIntegerVariableDeclarationNode.VariableName );

				cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".IsOptional()" );
				cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".HasColumnName( \"{0}\" );", nullableIntegerVariableDeclarationNode.VariableName );
				readOnlyPropertySourceCodeContext.DecreaseTab();
			}
		}

		private static void WriteMappingForNullableDateProperties( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
		{
			SourceCodeContext readOnlyPropertySourceCodeContext = sourceCodeContext.CreateCopy();
			string modelBuilderName = "modelBuilder";
			// Each entry maps its RawDate member as an optional column, named after the variable,
			// with the SQL Server type datetime2 instead of the default datetime.
			foreach( VariableDeclarationNode nullableDateVariableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.NullableDateVariableDeclarationNodes )
			{
				cSharpOutput.WriteLine();

				cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + modelBuilderName + ".Entity<Model.{0}History>()",
				entityDeclarationNode.EntityQualifiedNameNode.Name );
				readOnlyPropertySourceCodeContext.IncreaseTab();

				cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".Property( {0}History => {0}History.{1}.RawDate )",
					entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), nullableDateVariableDeclarationNode.VariableName );

				cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".IsOptional()" );
				cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".HasColumnType( \"datetime2\" )" );
				cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".HasColumnName( \"{0}\" );", nullableDateVariableDeclarationNode.VariableName );
				readOnlyPropertySourceCodeContext.DecreaseTab();
			}
		}

		private static void WriteMappingForDateProperties( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
		{
			SourceCodeContext readOnlyPropertySourceCodeContext = sourceCodeContext.CreateCopy();
			string modelBuilderName = "modelBuilder";
			// This selects declarations whose data type name is exactly "Date" and that are not
			// marked optional, so optional declarations of that type produce no statement here.
			foreach( VariableDeclarationNode variableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Where( vdn => vdn.VariableDataTypeQualifiedNameNode.Name == "Date" && !vdn.VariableDataTypeQualifiedNameNode.MarkedAsOptional ) )
			{
				cSharpOutput.WriteLine();

				cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + modelBuilderName + ".Entity<Model.{0}History>()",
				entityDeclarationNode.EntityQualifiedNameNode.Name );
				readOnlyPropertySourceCodeContext.IncreaseTab();

				// A required date maps the variable itself rather than a Raw member, but still
				// forces the datetime2 column type and a column named after the variable.
				cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".Property( {0}History => {0}History.{1} )",
					entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), variableDeclarationNode.VariableName );

				cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".HasColumnType( \"datetime2\" )" );
				cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".HasColumnName( \"{0}\" );", variableDeclarationNode.VariableName );
				readOnlyPropertySourceCodeContext.DecreaseTab();

			}
		}

		private static void WriteMappingForCurrencyProperties( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
		{
			SourceCodeContext readOnlyPropertySourceCodeContext = sourceCodeContext.CreateCopy();
			string modelBuilderName = "modelBuilder";
			// Each currency variable produces two statements: its amount and its currency
			// reference.
			foreach( VariableDeclarationNode currencyVariableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.CurrencyVariableDeclarationNodes )
			{
				cSharpOutput.WriteLine();

				cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + modelBuilderName + ".Entity<Model.{0}History>()",
				entityDeclarationNode.EntityQualifiedNameNode.Name );
				readOnlyPropertySourceCodeContext.IncreaseTab();

				// Both branches write the same RawDecimal Property line, and the optional one only
				// adds IsOptional. HasPrecision( 22, 6 ) below applies in either case.
				if( currencyVariableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional )
				{
					cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".Property( {0}History => {0}History.{1}.RawDecimal )",
						entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), currencyVariableDeclarationNode.VariableName );

					cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".IsOptional()" );
				}
				else
				{
					cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".Property( {0}History => {0}History.{1}.RawDecimal )",
						entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), currencyVariableDeclarationNode.VariableName );
				}

				cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".HasPrecision( 22, 6 )" );
				cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".HasColumnName( \"{0}\" );", currencyVariableDeclarationNode.VariableName );

				readOnlyPropertySourceCodeContext.DecreaseTab();

				// The second statement maps the currency's Id member to a companion column. For
				// example, variable Price yields the columns "Price" and
				// "PriceCurrencyDefinitionId".
				cSharpOutput.WriteLine();
				cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + modelBuilderName + ".Entity<Model.{0}History>()",
				entityDeclarationNode.EntityQualifiedNameNode.Name );
				readOnlyPropertySourceCodeContext.IncreaseTab();

				cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".Property( {0}History => {0}History.{1}.Id )",
					entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), currencyVariableDeclarationNode.VariableName );
				cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".HasColumnName( \"{0}CurrencyDefinitionId\" );", currencyVariableDeclarationNode.VariableName );
				readOnlyPropertySourceCodeContext.DecreaseTab();
			}
		}

		private static void WriteMappingForSequenceProperties( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
		{
			SourceCodeContext readOnlyPropertySourceCodeContext = sourceCodeContext.CreateCopy();
			string modelBuilderName = "modelBuilder";
			// Each sequence variable's SequenceValue member is mapped to a column named after the
			// variable. Unlike the other per-variable loops, a blank line is also written after
			// each statement.
			foreach( VariableDeclarationNode sequenceVariableDeclrationNode in entityDeclarationNode.EntityDeclarationBodyNode.SequenceVariableDeclrationNodes )
			{
				cSharpOutput.WriteLine();

				cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + modelBuilderName + ".Entity<Model.{0}History>()",
				entityDeclarationNode.EntityQualifiedNameNode.Name );
				readOnlyPropertySourceCodeContext.IncreaseTab();

				cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".Property( {0}History => {0}History.{1}.SequenceValue )",
					entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), sequenceVariableDeclrationNode.VariableName );

				if( sequenceVariableDeclrationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional )
				{
					cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".IsOptional()" );
				}

				cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".HasColumnName( \"{0}\" );", sequenceVariableDeclrationNode.VariableName );
				readOnlyPropertySourceCodeContext.DecreaseTab();

				cSharpOutput.WriteLine();
			}
		}

		/// <summary>
		/// These three statements mark ObjectId, Operation and TimeStamp as required for every
		/// history entity. The member names are fixed, and each statement is followed by a blank
		/// line rather than preceded by one.
		/// </summary>
		private static void WriteRequiredProperties( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName )
		{
			SourceCodeContext readOnlyPropertySourceCodeContext = sourceCodeContext.CreateCopy();
			cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + "modelBuilder.Entity<Model.{0}History>()", entityName );
			readOnlyPropertySourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".Property( {0}History => {0}History.ObjectId )",
				entityName.ToCamelCase() );
			cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".IsRequired();" );
			readOnlyPropertySourceCodeContext.DecreaseTab();

			cSharpOutput.WriteLine();

			// After the DecreaseTab above, the copy is back at the method-body depth, so this
			// modelBuilder line lines up with the previous one.
			cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + "modelBuilder.Entity<Model.{0}History>()", entityName );
			readOnlyPropertySourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".Property( {0}History => {0}History.Operation )",
				entityName.ToCamelCase() );
			cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".IsRequired();" );
			readOnlyPropertySourceCodeContext.DecreaseTab();

			cSharpOutput.WriteLine();

			cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + "modelBuilder.Entity<Model.{0}History>()", entityName );
			readOnlyPropertySourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".Property( {0}History => {0}History.TimeStamp )",
				entityName.ToCamelCase() );
			cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertySourceCodeContext.CurrentIndentationAmount ) + ".IsRequired();" );
			readOnlyPropertySourceCodeContext.DecreaseTab();

			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// These properties are excluded from the mapped model, so Entity Framework creates no
		/// columns for them. The two calls run after every other mapping step in BuildMap.
		/// </summary>
		private static void WriteIgnoreForEntityHistoryProperties( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName )
		{
			WritePropertyIgnore( cSharpOutput, sourceCodeContext, entityName, "AsOfEventRegistrationId" );
			WritePropertyIgnore( cSharpOutput, sourceCodeContext, entityName, "InMemoryState" );
		}

		private static void WritePropertyIgnore( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName, string propertyName )
		{
			cSharpOutput.WriteLine();
			string modelBuilderName = "modelBuilder";
			// Each ignore is a two-line statement after a blank line: the modelBuilder line at the
			// body depth, then .Ignore with the camel-cased entity name plus "History" as the
			// lambda parameter, ending with ';'.
			cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + modelBuilderName + ".Entity<Model.{0}History>()", entityName );

			SourceCodeContext readOnlyPropertyIgnoreCodeContext = sourceCodeContext.CreateCopy();
			readOnlyPropertyIgnoreCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( readOnlyPropertyIgnoreCodeContext.CurrentIndentationAmount ) + ".Ignore( {0}History => {0}History.{1} );",
				entityName.ToCamelCase(), propertyName );
			readOnlyPropertyIgnoreCodeContext.DecreaseTab();
		}

		private static void WriteClassClosingBrace( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext )
		{
			// The class depth is recomputed as one tab beyond the context that GenerateSource
			// received, the same way WriteClassDeclaration does it, so the brace lines up with the
			// class opener.
			SourceCodeContext codeContext = sourceCodeContext.CreateCopy();
			codeContext.IncreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "}" );
		}

		private static void WriteNamespaceClosingBrace( TextWriter cSharpOutput )
		{
			// The namespace brace is written at column zero, matching WriteNamespace, and it is
			// the last text in the generated file.
			cSharpOutput.WriteLine( "}" );
		}


	}
}
