/*
 * Generates the C# source of a repository class for a read-only entity from its parsed declaration
 * node, and writes it to a file under the output path. GenerateSource emits the using directives,
 * the namespace and the class, then appends four members in a fixed order: the materializer,
 * GetDbSet, ExecuteComplexQuery and QueryAll. Indentation is tracked through SourceCodeContext
 * objects; each writer takes a copy and pairs every IncreaseTab with a DecreaseTab so braces line
 * up. The SELECT list built by GetQueryColumnNames names the same columns that
 * WriteMaterializerFieldAssignment reads with dbRecord.Field, and the two switches must change
 * together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Entity.Node;

namespace VelroLor.Grammar.Entity.CSharp.Writer
{
    /// <summary>
    /// Stateless writer: every member is static and all state travels in the SourceCodeContext
    /// argument and the local StringWriter.
    /// </summary>
    public class ReadOnlyEntityRepositoryWriter
    {
        /// <summary>
        /// Entry point: derives the target path, builds the whole class text in memory, and hands
        /// it to FileWriter in one call.
        /// </summary>
        public static void OutputRepositoryClassFile(
            SourceCodeContext sourceCodeContext,
            ReadOnlyEntityDeclarationNode readOnlyEntityDeclarationNode )
        {
            // The format uses literal backslash separators. For example, an OutputPath of C:\out,
            // a library name of Lib and an entity Customer give
            // C:\out\Library\Lib\Repository\CustomerRepository.cs.
            var repositoryFileName = string.Format( 
                "{0}\\Library\\{1}\\Repository\\{2}Repository.cs", 
                sourceCodeContext.OutputPath, 
                readOnlyEntityDeclarationNode.QualifiedNameNode.GetLibraryName( 
                    sourceCodeContext.Build.IsImplementation ),
                readOnlyEntityDeclarationNode.QualifiedNameNode.Name );
            
            // The source is built completely before any file call, so a failure while generating
            // leaves the write unattempted.
            var repositorySource = GenerateSource( sourceCodeContext, readOnlyEntityDeclarationNode );

            FileWriter.Write( repositoryFileName, repositorySource );
        }

        private static string GenerateSource(
            SourceCodeContext sourceCodeContext,
            ReadOnlyEntityDeclarationNode readOnlyEntityDeclarationNode )
        {
            var source = new StringWriter();

            // "".PadLeft(n) yields n spaces, which is how every emitted line gets its indentation;
            // the using block sits at the context's current level.
            source.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Linq;" );
            source.WriteLine();

            source.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System;" );
            source.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Data.Entity;" );
            source.WriteLine();

            source.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Utility;" );
            source.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Data;" );
            source.WriteLine();

            // The Model namespace comes from the project name, while the repository namespace
            // below comes from the entity's qualified name.
            source.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}.Model;",
                sourceCodeContext.Project.ProjectName );
            source.WriteLine();

            source.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
                              "using Microsoft.Data.Extensions;" );
            source.WriteLine();

            // Inside string.Format, "{{" is an escape for one literal brace, so the emitted line
            // ends in a single "{".
            source.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "namespace {0}.Repository {{",
                readOnlyEntityDeclarationNode.QualifiedNameNode.Namespace );

            // Tab changes go to this copy, so the caller's context keeps its indentation. The
            // first IncreaseTab indents the class inside the namespace, and the second indents the
            // members inside the class.
            var workingContext = sourceCodeContext.CreateCopy();
            workingContext.IncreaseTab();

            source.WriteLine( "".PadLeft( workingContext.CurrentIndentationAmount ) + "public class {0}Repository {{",
                readOnlyEntityDeclarationNode.QualifiedNameNode.Name );
            workingContext.IncreaseTab();

            source.WriteLine();

            // Member order is cosmetic for C#, but the generated methods depend on one another:
            // QueryAll and ExecuteComplexQuery call GetCustomMaterializer, and the materializer is
            // given GetDbSet.
            WriteMaterializerDeclaration( source, workingContext, readOnlyEntityDeclarationNode );

            WriteGetDbSetMethod( source, workingContext, readOnlyEntityDeclarationNode.QualifiedNameNode.DbSetName,
                readOnlyEntityDeclarationNode.QualifiedNameNode.Name );

            WriteExecuteComplexQueryMethod( source, workingContext,
                readOnlyEntityDeclarationNode.QualifiedNameNode.Name );

            WriteQueryAllMethod( source, workingContext, readOnlyEntityDeclarationNode );

            // Each DecreaseTab undoes one earlier IncreaseTab, so the class brace and then the
            // namespace brace close at their opening levels.
            workingContext.DecreaseTab();
            source.WriteLine( "".PadLeft( workingContext.CurrentIndentationAmount ) + "}" );

            workingContext.DecreaseTab();
            source.WriteLine( "".PadLeft( workingContext.CurrentIndentationAmount ) + "}" );

            return source.ToString();
        }

        /// <summary>
        /// Emits an accessor that returns a named DbSet property of the thread-safe context. For
        /// dbSetName Customers and entity Customer it writes "internal static
        /// DbSet&lt;Model.Customer&gt; GetDbSet() {" and "return
        /// DbContextManager.GetThreadSafeContext().Customers;".
        /// </summary>
        private static void WriteGetDbSetMethod( StringWriter stringWriter, SourceCodeContext sourceCodeContext,
            string dbSetName, string entityName )
        {
            var workingContext = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine( "".PadLeft( workingContext.CurrentIndentationAmount ) +
                                    "internal static DbSet<Model.{0}> GetDbSet() {{",
                entityName );

            // The body is indented one tab and restored before the closing brace, so the brace
            // aligns with the method header.
            workingContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( workingContext.CurrentIndentationAmount ) +
                                    "return DbContextManager.GetThreadSafeContext().{0};", dbSetName );
            workingContext.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( workingContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Emits QueryAll, which wraps the declared query in a derived table and returns a
        /// CustomIQueryAble over a CustomSqlDbQueryProvider built from that SQL and the
        /// materializer. As the last member, it writes no trailing blank line.
        /// </summary>
        private static void WriteQueryAllMethod( StringWriter stringWriter, SourceCodeContext sourceCodeContext,
            ReadOnlyEntityDeclarationNode readOnlyEntityDeclarationNode )
        {
            var workingContext = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine( "".PadLeft( workingContext.CurrentIndentationAmount ) +
                                    "public static IQueryable<Model.{0}> QueryAll() {{",
                readOnlyEntityDeclarationNode.QualifiedNameNode.Name );

            workingContext.IncreaseTab();

            // The initializer is a chain of string literals joined with +, which C# folds at
            // compile time, so declaring it const stays valid however many lines the query has.
            stringWriter.WriteLine( "".PadLeft( workingContext.CurrentIndentationAmount ) + "const string sql_query = {0};",
                ConstructQueryString( readOnlyEntityDeclarationNode ) );

            stringWriter.WriteLine( "".PadLeft( workingContext.CurrentIndentationAmount ) +
                                    "var provider = new CustomSqlDbQueryProvider<Model.{0}>( GetCustomMaterializer(), sql_query );",
                readOnlyEntityDeclarationNode.QualifiedNameNode.Name );

            stringWriter.WriteLine( "".PadLeft( workingContext.CurrentIndentationAmount ) +
                                    "return new CustomIQueryAble<Model.{0}>( provider );",
                readOnlyEntityDeclarationNode.QualifiedNameNode.Name );

            workingContext.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( workingContext.CurrentIndentationAmount ) + "}" );
        }

        /// <summary>
        /// Builds C# source text (quotes and + operators included), not the SQL itself. For a Text
        /// variable Name, a Currency variable Price and an inner line "SELECT * FROM Items", the
        /// emitted literals join at runtime to "SELECT [Name], [Price], [PriceCurrencyDefinitionId]
        /// FROM ( SELECT * FROM Items) Results".
        /// </summary>
        private static string ConstructQueryString( ReadOnlyEntityDeclarationNode readOnlyEntityDeclarationNode )
        {
            // The StartQuery and EndQuery markers are passed to the Remove extension and the
            // remaining text is trimmed before it is split into lines.
            var removedQueryQualifier = readOnlyEntityDeclarationNode.QueryString.Remove( "StartQuery" ).Remove( "EndQuery" ).Trim();

            // The leading quote opens the first C# string literal of the generated const.
            var source = "\"SELECT";
            foreach ( var masterVariableDeclarationNode in readOnlyEntityDeclarationNode.ReadOnlyEntityDeclarationBodyNode
                .MasterVariableDeclarationNodes )
            {
                // Column names are bracketed so the outer SELECT picks each column the materializer
                // reads by name from the derived table.
                foreach ( var columnName in GetQueryColumnNames( masterVariableDeclarationNode ) )
                    source += string.Format( " [{0}],", columnName );
            }

            // The comma after the final column is trimmed. With an empty column list the result
            // is just "SELECT" followed by the FROM clause.
            source = source.TrimEnd( ',' );

            // Closes the first literal and continues the expression on a new emitted line with
            // "+". Every literal starts with a space so the joined SQL keeps its tokens apart.
            source += "\"\r\n+ \" FROM (\" \r\n+ ";

            source += ConstructInnerQuery( removedQueryQualifier );

            // Closes the derived table and names it Results; T-SQL requires an alias on a subquery
            // in FROM. The trailing "+ " left by ConstructInnerQuery joins onto this literal.
            source += "\") Results\"";

            return source;
        }

        /// <summary>
        /// Maps one variable to the result columns it needs, by data type name. Scalar types use
        /// the variable name, Currency adds a second column, and other types are references, which
        /// the default branch resolves.
        /// </summary>
        private static IEnumerable<string> GetQueryColumnNames( VariableDeclarationNode variableDeclarationNode )
        {
            switch ( variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name )
            {
                case "Text":
                case "Decimal":
                case "Integer":
                case "Date":
                case "Sequence":
                case "Timestamp":
                    return new[] { variableDeclarationNode.VariableName };
                case "Currency":
                    return new[]
                    {
                        variableDeclarationNode.VariableName,
                        variableDeclarationNode.VariableName + "CurrencyDefinitionId"
                    };
                // Child list and child entity references contribute no column. Otherwise the
                // checks run in the order optional, then parent reference, then plain reference,
                // the same order as the default branch of WriteMaterializerFieldAssignment. For
                // example, an optional reference Owner gives OwnerId.
                default:
                    if ( variableDeclarationNode.IsAChildListReference ||
                         variableDeclarationNode.IsAChildEntityReference )
                        return new string[0];
                    if ( variableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional )
                        return new[] { variableDeclarationNode.VariableName + "Id" };
                    if ( variableDeclarationNode.IsReferenceToTheParentEntity )
                        return new[] { variableDeclarationNode.NameOfParentId };
                    return new[] { variableDeclarationNode.VariableName + "Id" };
            }
        }

        /// <summary>
        /// Turns each line of the query into its own quoted literal followed by CRLF and "+ ", so
        /// the generated source keeps the query's line layout.
        /// </summary>
        private static string ConstructInnerQuery( string queryString )
        {
            // Splitting on "\n" alone leaves a "\r" at the end of CRLF lines; the Trim below
            // removes it along with the indentation. An empty query still yields one element and
            // so one literal holding a single space.
            var queryStringLinesSplit = Regex.Split( queryString, "\n" );

            var source = string.Empty;

            foreach ( var queryStringLine in queryStringLinesSplit )
            {
                var query = queryStringLine.Trim();
                query = string.Format( "\" {0}\"\r\n+ ", query );
                source += query;
            }

            return source;
        }

        /// <summary>
        /// Emits GetCustomMaterializer, whose body is "return new Materializer&lt;Model.X&gt;(
        /// dbRecord =&gt; new Model.X( true ) { ...assignments... }, GetDbSet );" spread over
        /// several lines.
        /// </summary>
        private static void WriteMaterializerDeclaration( TextWriter cSharpOutput,
            SourceCodeContext sourceCodeContext,
            ReadOnlyEntityDeclarationNode readOnlyEntityDeclarationNode )
        {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
                                    "internal static Materializer<Model.{0}> GetCustomMaterializer() {{",
                readOnlyEntityDeclarationNode.QualifiedNameNode.Name );

            var workingContext = sourceCodeContext.CreateCopy();
            workingContext.IncreaseTab();

            cSharpOutput.Write( "".PadLeft( workingContext.CurrentIndentationAmount ) +
                                "return new Materializer<Model.{0}>( ",
                readOnlyEntityDeclarationNode.QualifiedNameNode.Name );

            // Write followed by WriteLine keeps "dbRecord =>" on the same emitted line as the
            // constructor call.
            cSharpOutput.WriteLine( "dbRecord =>" );

            workingContext.IncreaseTab();

            var newline = "new Model." +
                          readOnlyEntityDeclarationNode.QualifiedNameNode.Name + "( true ) {";

            cSharpOutput.WriteLine( "".PadLeft( workingContext.CurrentIndentationAmount ) + newline );

            // This decrease and the increase after it cancel out, so the assignments are indented
            // at the same level as the "new Model" line.
            workingContext.DecreaseTab();
            workingContext.IncreaseTab();

            // Entries that QueryBuilder.VariableDeclarationNodeComparer treats as equal are
            // written once. C# rejects an object initializer that assigns the same member twice.
            foreach ( var masterVariableDeclarationNode in readOnlyEntityDeclarationNode
                .ReadOnlyEntityDeclarationBodyNode
                .MasterVariableDeclarationNodes.Distinct( QueryBuilder.VariableDeclarationNodeComparer ).ToList() )
                WriteMaterializerFieldAssignment( cSharpOutput, workingContext, masterVariableDeclarationNode );

            workingContext.DecreaseTab();
            // Every assignment ends with a comma, which C# allows before the closing brace of an
            // initializer. The "}," ends the lambda argument so GetDbSet can follow as the second
            // argument.
            cSharpOutput.WriteLine( "".PadLeft( workingContext.CurrentIndentationAmount ) + "}," );

            workingContext.IncreaseTab();

            // GetDbSet is passed as a method group, not called, so the Materializer gets the
            // delegate.
            cSharpOutput.Write( "".PadLeft( workingContext.CurrentIndentationAmount ) + "GetDbSet" );
            cSharpOutput.WriteLine();

            workingContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( workingContext.CurrentIndentationAmount ) + ");" );

            // Uses the caller's context, not the working copy, so the closing brace aligns with
            // the method header.
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Writes one initializer entry for a variable, reading each column by the same name that
        /// GetQueryColumnNames put in the SELECT list. Each branch pairs its IncreaseTab with a
        /// DecreaseTab on the shared context, so the caller's indentation is unchanged after
        /// return.
        /// </summary>
        private static void WriteMaterializerFieldAssignment( TextWriter cSharpOutput,
            SourceCodeContext sourceCodeContext,
            VariableDeclarationNode variableDeclarationNode )
        {
            switch ( variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name )
            {
                // Text has no optional form here; both cases read a string, which can hold a
                // database null.
                case "Text":
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
                                            "{0} = dbRecord.Field<string>( \"{0}\" ),",
                        variableDeclarationNode.VariableName );
                    break;
                // An optional decimal is wrapped in NullableDecimal with a decimal? read, and a
                // required one is read as decimal. For an optional Price this emits "Price = new
                // NullableDecimal {", then "RawDecimal = dbRecord.Field<decimal?>( \"Price\" )",
                // then "},".
                case "Decimal":
                    if ( variableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional )
                    {
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
                                                "{0} = new NullableDecimal {{",
                            variableDeclarationNode.VariableName );

                        sourceCodeContext.IncreaseTab();

                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
                                                "RawDecimal = dbRecord.Field<decimal?>( \"{0}\" )",
                            variableDeclarationNode.VariableName );

                        sourceCodeContext.DecreaseTab();

                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount - 1 ) + "}," );
                    }
                    else
                    {
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
                                                "{0} = dbRecord.Field<decimal>( \"{0}\" ),",
                            variableDeclarationNode.VariableName );
                    }

                    break;
                // Same pattern as Decimal, using NullableInteger with int? for optional variables
                // and plain int otherwise.
                case "Integer":
                    if ( variableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional )
                    {
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
                                                "{0} = new NullableInteger {{",
                            variableDeclarationNode.VariableName );

                        sourceCodeContext.IncreaseTab();

                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
                                                "RawInteger = dbRecord.Field<int?>( \"{0}\" )",
                            variableDeclarationNode.VariableName );

                        sourceCodeContext.DecreaseTab();

                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount - 1 ) + "}," );
                    }
                    else
                    {
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
                                                "{0} = dbRecord.Field<int>( \"{0}\" ),",
                            variableDeclarationNode.VariableName );
                    }

                    break;
                // Same pattern again, with NullableDate and DateTime? for optional variables and
                // DateTime otherwise.
                case "Date":
                    if ( variableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional )
                    {
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
                                                "{0} = new NullableDate {{",
                            variableDeclarationNode.VariableName );

                        sourceCodeContext.IncreaseTab();

                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
                                                "RawDate = dbRecord.Field<DateTime?>( \"{0}\" )",
                            variableDeclarationNode.VariableName );

                        sourceCodeContext.DecreaseTab();

                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount - 1 ) + "}," );
                    }
                    else
                    {
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
                                                "{0} = dbRecord.Field<DateTime>( \"{0}\" ),",
                            variableDeclarationNode.VariableName );
                    }

                    break;
                // Reads two columns, the amount under the variable name and the Id under
                // <Name>CurrencyDefinitionId, matching the pair GetQueryColumnNames selects. Even
                // when optional, the Id is read as a non-null int; only RawDecimal becomes
                // decimal?.
                case "Currency":
                    if ( variableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional )
                    {
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
                                                "{0} = new NullableCurrency {{",
                            variableDeclarationNode.VariableName );

                        sourceCodeContext.IncreaseTab();

                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
                                                "Id = dbRecord.Field<int>( \"{0}CurrencyDefinitionId\" ),",
                            variableDeclarationNode.VariableName );

                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
                                                "RawDecimal = dbRecord.Field<decimal?>( \"{0}\" ),",
                            variableDeclarationNode.VariableName );

                        sourceCodeContext.DecreaseTab();

                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount - 1 ) + "}," );
                    }
                    else
                    {
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
                                                "{0} = new Currency {{",
                            variableDeclarationNode.VariableName );

                        sourceCodeContext.IncreaseTab();

                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
                                                "Id = dbRecord.Field<int>( \"{0}CurrencyDefinitionId\" ),",
                            variableDeclarationNode.VariableName );

                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
                                                "RawDecimal = dbRecord.Field<decimal>( \"{0}\" ),",
                            variableDeclarationNode.VariableName );

                        sourceCodeContext.DecreaseTab();

                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount - 1 ) + "}," );
                    }

                    break;
                // The integer column is wrapped in a Sequence object through its SequenceValue
                // member rather than assigned directly.
                case "Sequence":
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
                                            "{0} = new Sequence {{",
                        variableDeclarationNode.VariableName );
                    sourceCodeContext.IncreaseTab();

                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
                                            "SequenceValue = dbRecord.Field<int>( \"{0}\" ),",
                        variableDeclarationNode.VariableName );

                    sourceCodeContext.DecreaseTab();
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount - 1 ) + "}," );
                    break;
                // A Timestamp is read as a raw byte array under the variable name.
                case "Timestamp":
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
                                            "{0} = dbRecord.Field<byte[]>( \"{0}\" ),",
                        variableDeclarationNode.VariableName );
                    break;
                // The else clauses bind to the inner if, so child list and child entity references
                // emit nothing, matching their empty column list. A parent reference uses
                // NameOfParentId as both member and column, and other references read <Name>Id.
                default:
                    if ( !variableDeclarationNode.IsAChildListReference &&
                         !variableDeclarationNode.IsAChildEntityReference )
                        if ( variableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional )
                            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
                                                    "{0}Id = dbRecord.Field<int?>( \"{0}Id\" ),",
                                variableDeclarationNode.VariableName );
                        else if ( variableDeclarationNode.IsReferenceToTheParentEntity )
                            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
                                                    "{0} = dbRecord.Field<int>( \"{0}\" ),",
                                variableDeclarationNode.NameOfParentId );
                        else
                            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
                                                    "{0}Id = dbRecord.Field<int>( \"{0}Id\" ),",
                                variableDeclarationNode.VariableName );
                    break;
            }
        }

        /// <summary>
        /// Emits ExecuteComplexQuery, which shares the materializer with QueryAll but takes its SQL
        /// from complexQuery.GetQueryText() at runtime. That text must return the columns the
        /// materializer reads by name.
        /// </summary>
        private static void WriteExecuteComplexQueryMethod( StringWriter stringWriter,
            SourceCodeContext sourceCodeContext,
            string entityName )
        {
            // Tabs are changed on a copy, and the increase and decrease are balanced so the
            // closing brace matches the header's indentation.
            var workingContext = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine( "".PadLeft( workingContext.CurrentIndentationAmount ) +
                                    "public static IQueryable<Model.{0}> ExecuteComplexQuery( ComplexQuery complexQuery ) {{",
                entityName );

            workingContext.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( workingContext.CurrentIndentationAmount ) +
                                    "var provider = new CustomSqlDbQueryProvider<Model.{0}>( GetCustomMaterializer(), complexQuery.GetQueryText() );",
                entityName );

            stringWriter.WriteLine( "".PadLeft( workingContext.CurrentIndentationAmount ) +
                                    "return new CustomIQueryAble<Model.{0}>( provider );",
                entityName );

            workingContext.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( workingContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
        }
    }
}
