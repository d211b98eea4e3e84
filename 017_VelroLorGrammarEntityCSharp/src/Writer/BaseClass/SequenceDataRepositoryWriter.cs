/*
 * Generates a SequenceDataRepository class that hands out per-table sequence numbers from a
 * SequenceData database table, and writes it to the project's Repository folder. OutputClass
 * builds the path and writes the text GenerateSource returns. The generated class derives from
 * EntityRepository and sits in the VelroLor.Core.Common.Repository namespace, so it imports the
 * project's Model and Repository namespaces to reach SequenceData. Its single method,
 * GetSequenceValue, runs one parameterized SQL batch that increments or creates the table's
 * counter and reads it back.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;
using System;
using System.IO;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass {
    public class SequenceDataRepositoryWriter {
        public static void OutputClass( SourceCodeContext sourceCodeContext ) {
            var fileName = string.Format( "{0}\\Library\\{1}\\Repository\\SequenceDataRepository.cs",
                                          sourceCodeContext.OutputPath,
                                          sourceCodeContext.Project.ProjectName
                                        );

            var fileContents = GenerateSource( sourceCodeContext );

            FileWriter.Write( fileName, fileContents );
        }

        private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
            StringWriter output = new StringWriter();

            // Indentation is tracked on this copy; the six IncreaseTab calls below are each
            // balanced by a DecreaseTab.
            SourceCodeContext context = sourceCodeContext.CreateCopy();

            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"using System;" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"using System.Data.SqlClient;" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"using System.Linq;" );
            output.WriteLine();
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"using VelroLor.Core.Repository;" );
            output.WriteLine();
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"using {0}.Model;", sourceCodeContext.Project.ProjectName );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"using {0}.Repository;", sourceCodeContext.Project.ProjectName );
            output.WriteLine();
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"namespace VelroLor.Core.Common.Repository {" );

            context.IncreaseTab();

            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"public class SequenceDataRepository : EntityRepository {" );

            context.IncreaseTab();

            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"public static SequenceData GetSequenceValue( string tableName ) {" );

            context.IncreaseTab();

            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"// Query modified to remove initial select" );
            // In these verbatim lines a doubled quote writes one quote mark, so each line emits a
            // C# string fragment such as "BEGIN TRANSACTION " +; the trailing space inside every
            // fragment keeps SQL keywords apart once the fragments are concatenated.
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"const string sql_query_format =" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"""SET TRANSACTION ISOLATION LEVEL SERIALIZABLE "" +" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"""BEGIN TRANSACTION "" +" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"""DECLARE @sequencevalue INT "" +" );
            // The table name reaches SQL only through the bound @tableNameParameter, not through
            // string formatting.
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"""DECLARE @tablename VARCHAR(MAX) = @tableNameParameter "" +" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"""SET @sequencevalue = 1 "" +");
            // MERGE raises SequenceValue by one when a row for the table exists and otherwise
            // inserts it with 1: the first call for Orders stores and returns 1, the next returns
            // 2. The batch runs under SERIALIZABLE isolation inside an explicit transaction.
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"""MERGE SequenceData "" +" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"""USING (SELECT @tablename AS TableName, @sequencevalue AS SequenceValue) AS t2 ON SequenceData.TableName = t2.TableName "" +" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"""WHEN MATCHED "" +" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"""    THEN UPDATE SET SequenceData.SequenceValue = SequenceData.SequenceValue + 1 "" +");
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"""WHEN NOT MATCHED "" +" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"""    THEN INSERT VALUES(@tablename, @sequencevalue ); "" +" );
            // The SELECT returns the row just written; the generated code calls Single() on the
            // result, so it expects exactly one row, which matches TableName being the entity key
            // in the generated mapping.
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"""SELECT * FROM SequenceData WHERE TableName = @tablename "" +" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"""SET TRANSACTION ISOLATION LEVEL READ COMMITTED "" +" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"""IF @@ERROR = 0 "" +" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"""COMMIT TRANSACTION; "" +" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"""ELSE "" +" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"""ROLLBACK TRANSACTION; "";" );
            output.WriteLine();
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"SequenceData sequenceData;" );
            // When RepositoryStatus.QueriesAllowed is false the database is not touched and the
            // returned SequenceData carries only the table name, with SequenceValue left unset.
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"if( RepositoryStatus.QueriesAllowed ) {" );

            context.IncreaseTab();

            // A null table name is bound as an empty string; the offline branch below keeps the
            // name as passed, including null.
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"var tableNameParameter = new SqlParameter( ""@tableNameParameter"", tableName ?? string.Empty );" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"sequenceData = DbContextManager.GetThreadSafeContext().Database.SqlQuery<SequenceData>( sql_query_format, tableNameParameter ).Single();" );

            context.DecreaseTab();

            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"}" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"else {" );

            context.IncreaseTab();

            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"sequenceData = new SequenceData {" );

            context.IncreaseTab();

            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"TableName = tableName" );

            context.DecreaseTab();

            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"};" );

            context.DecreaseTab();

            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"}" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"return sequenceData;" );

            context.DecreaseTab();

            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"}" );

            context.DecreaseTab();

            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"}" );

            context.DecreaseTab();

            // Closes the namespace at the caller's starting indentation.
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"}" );

            return output.ToString();
        }
    }
}
