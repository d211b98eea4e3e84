/*
 * Generates the source of an IntersectionTableEntryRepository class and writes it into the
 * generated project's Repository folder. OutputClass builds the target path, takes the text from
 * GenerateSource and passes both to FileWriter.Write. The generated ReverseIntersectionTableEntry
 * method runs the opposite SQL statement to the one recorded in an intersection-table entry. A
 * recorded Delete is answered with an INSERT, and a recorded Insert with a DELETE, both run
 * through EntityDbContext.ExecuteDirectSql.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass
{
 public class IntersectionTableEntryRepositoryWriter
 {
  public static void OutputClass( SourceCodeContext sourceCodeContext )
  {
   // Path parts are joined with backslashes, so OutputPath out and project Shop give
   // out\Library\Shop\Repository\IntersectionTableEntryRepository.cs.
   var fileName = $"{sourceCodeContext.OutputPath}\\Library\\{sourceCodeContext.Project.ProjectName}\\Repository\\IntersectionTableEntryRepository.cs";

   var source = GenerateSource( sourceCodeContext );

   FileWriter.Write( fileName, source );
  }

  private static string GenerateSource( SourceCodeContext sourceCodeContext )
  {
   var stringWriter = new StringWriter();

   // Every IncreaseTab and DecreaseTab below acts on the object returned by CreateCopy, not on
   // sourceCodeContext itself. Each output line is prefixed with as many spaces as
   // CurrentIndentationAmount holds at the moment that line is written.
   var sourceCodeContextLocal = sourceCodeContext.CreateCopy();

   stringWriter.WriteLine($"{"".PadLeft( sourceCodeContextLocal.CurrentIndentationAmount )}using VelroLor.Core.Event;");
   stringWriter.WriteLine();

   // Inside these interpolated strings, {{ and }} emit a single literal brace, so this line ends
   // the generated namespace header with {. Each IncreaseTab after an opening brace is paired with
   // a DecreaseTab before its closing brace.
   stringWriter.WriteLine($"{"".PadLeft( sourceCodeContextLocal.CurrentIndentationAmount )}namespace {sourceCodeContextLocal.Project.ProjectName}.Repository {{");
   sourceCodeContextLocal.IncreaseTab();

   stringWriter.WriteLine($"{"".PadLeft( sourceCodeContextLocal.CurrentIndentationAmount )}public class IntersectionTableEntryRepository {{");
   sourceCodeContextLocal.IncreaseTab();

   stringWriter.WriteLine($"{"".PadLeft( sourceCodeContextLocal.CurrentIndentationAmount )}public static void ReverseIntersectionTableEntry( IntersectionTableEntry intersectionTableEntry ) {{");
   sourceCodeContextLocal.IncreaseTab();

   // The generated switch compares Operation with the exact strings Delete and Insert. Any other
   // value matches no case, so nothing is executed.
   stringWriter.WriteLine($"{"".PadLeft( sourceCodeContextLocal.CurrentIndentationAmount )}switch( intersectionTableEntry.Operation ) {{");
   sourceCodeContextLocal.IncreaseTab();

   stringWriter.WriteLine($"{"".PadLeft( sourceCodeContextLocal.CurrentIndentationAmount )}case \"Delete\":");
   sourceCodeContextLocal.IncreaseTab();

   stringWriter.WriteLine($"{"".PadLeft( sourceCodeContextLocal.CurrentIndentationAmount )}// Create Insert Statement");
   // Doubled braces leave {0} to {4} as placeholders in the generated string.Format. The arguments
   // are ordered table, left name, left value, right name, right value, so the names are {1} and
   // {3} and the values are {2} and {4}. With table T, A = 1 and B = 2, the statement is INSERT
   // INTO T (A, B) VALUES(1, 2);
   stringWriter.WriteLine($"{"".PadLeft( sourceCodeContextLocal.CurrentIndentationAmount )}var insertStatement = string.Format( \"INSERT INTO {{0}} ({{1}}, {{3}}) VALUES({{2}}, {{4}});\", intersectionTableEntry.TableName, intersectionTableEntry.LeftColumnName, intersectionTableEntry.LeftColumnValue, intersectionTableEntry.RightColumnName, intersectionTableEntry.RightColumnValue );");
   stringWriter.WriteLine();

   stringWriter.WriteLine($"{"".PadLeft( sourceCodeContextLocal.CurrentIndentationAmount )}// Execute Insert Statement");
   stringWriter.WriteLine($"{"".PadLeft( sourceCodeContextLocal.CurrentIndentationAmount )}EntityDbContext.ExecuteDirectSql( insertStatement );");
   stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextLocal.CurrentIndentationAmount )}break;" );
   sourceCodeContextLocal.DecreaseTab();

   stringWriter.WriteLine($"{"".PadLeft( sourceCodeContextLocal.CurrentIndentationAmount )}case \"Insert\":");
   sourceCodeContextLocal.IncreaseTab();

   stringWriter.WriteLine($"{"".PadLeft( sourceCodeContextLocal.CurrentIndentationAmount )}// Create Delete Statement");
   // Uses the same argument order as the INSERT, so the same entry yields DELETE FROM T WHERE A =
   // 1 AND B = 2;
   stringWriter.WriteLine($"{"".PadLeft( sourceCodeContextLocal.CurrentIndentationAmount )}var deleteStatement = string.Format( \"DELETE FROM {{0}} WHERE {{1}} = {{2}} AND {{3}} = {{4}};\", intersectionTableEntry.TableName, intersectionTableEntry.LeftColumnName, intersectionTableEntry.LeftColumnValue, intersectionTableEntry.RightColumnName, intersectionTableEntry.RightColumnValue );");
   stringWriter.WriteLine();

   stringWriter.WriteLine($"{"".PadLeft( sourceCodeContextLocal.CurrentIndentationAmount )}// Execute Delete Statement");
   stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextLocal.CurrentIndentationAmount )}EntityDbContext.ExecuteDirectSql( deleteStatement );" );
   stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextLocal.CurrentIndentationAmount )}break;" );
   sourceCodeContextLocal.DecreaseTab();

   // Undoes the IncreaseTab made after the switch header. The four brace lines that follow close
   // the switch, the method, the class and the namespace, in that order.
   sourceCodeContextLocal.DecreaseTab();
   stringWriter.WriteLine($"{"".PadLeft( sourceCodeContextLocal.CurrentIndentationAmount )}}}");

   sourceCodeContextLocal.DecreaseTab();
   stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextLocal.CurrentIndentationAmount )}}}" );

   sourceCodeContextLocal.DecreaseTab();
   stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextLocal.CurrentIndentationAmount )}}}" );

   sourceCodeContextLocal.DecreaseTab();
   stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextLocal.CurrentIndentationAmount )}}}" );

   return stringWriter.ToString();
  }
 }
}
