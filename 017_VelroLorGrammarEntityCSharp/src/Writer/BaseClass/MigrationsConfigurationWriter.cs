/*
 * Generates the Entity Framework migrations Configuration class for the target project and writes
 * it to Library\<project>\Migrations\Configuration.cs. OutputClass builds the path, GenerateSource
 * builds the text with indentation tracked on a copied code context, and FileWriter.Write stores
 * it. The generated class turns on automatic migrations, allows them to lose data and leaves Seed
 * empty.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;
using System.IO;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass
{
 public class MigrationsConfigurationWriter
 {
  public static void OutputClass(SourceCodeContext sourceCodeContext)
  {
   var fileName = $"{sourceCodeContext.OutputPath}\\Library\\{sourceCodeContext.Project.ProjectName}\\Migrations\\Configuration.cs";

   var source = GenerateSource(sourceCodeContext);

   FileWriter.Write(fileName, source);
  }

  private static string GenerateSource( SourceCodeContext sourceCodeContext )
  {
   var stringWriter = new StringWriter();

   var sourceCodeContextLocal = sourceCodeContext.CreateCopy();

   stringWriter.WriteLine($"{"".PadLeft( sourceCodeContextLocal.CurrentIndentationAmount )}using System.Data.Entity.Migrations;");
   stringWriter.WriteLine();

   // Brings the generated project's Repository namespace into scope, so EntityDbContext, the
   // context type being configured, resolves without qualification.
   stringWriter.WriteLine($"{"".PadLeft( sourceCodeContextLocal.CurrentIndentationAmount )}using {sourceCodeContextLocal.Project.ProjectName}.Repository;");
   stringWriter.WriteLine();

   stringWriter.WriteLine($"{"".PadLeft( sourceCodeContextLocal.CurrentIndentationAmount )}namespace {sourceCodeContextLocal.Project.ProjectName}.Migrations {{");
   sourceCodeContextLocal.IncreaseTab();

   // The generic argument binds these migrations to EntityDbContext. Because the class is internal
   // sealed, only code inside the generated assembly can use it.
   stringWriter.WriteLine($"{"".PadLeft( sourceCodeContextLocal.CurrentIndentationAmount )}internal sealed class Configuration : DbMigrationsConfiguration<EntityDbContext> {{");
   sourceCodeContextLocal.IncreaseTab();

   stringWriter.WriteLine($"{"".PadLeft( sourceCodeContextLocal.CurrentIndentationAmount )}public Configuration() {{");
   sourceCodeContextLocal.IncreaseTab();

   stringWriter.WriteLine($"{"".PadLeft( sourceCodeContextLocal.CurrentIndentationAmount )}AutomaticMigrationsEnabled = true;");
   // With both flags set, Entity Framework applies model changes without explicit migration
   // classes and may drop columns or tables along with their data.
   stringWriter.WriteLine($"{"".PadLeft( sourceCodeContextLocal.CurrentIndentationAmount )}AutomaticMigrationDataLossAllowed = true;");
   sourceCodeContextLocal.DecreaseTab();

   stringWriter.WriteLine($"{"".PadLeft( sourceCodeContextLocal.CurrentIndentationAmount )}}}");
   stringWriter.WriteLine();

   // The doubled braces produce an empty {} body on this same line, so no tab change is needed
   // around it.
   stringWriter.WriteLine($"{"".PadLeft( sourceCodeContextLocal.CurrentIndentationAmount )}protected override void Seed( EntityDbContext context ) {{}}");
   // Closes the class and then the namespace. Each DecreaseTab comes before its brace so the brace
   // lines up with its opening line.
   sourceCodeContextLocal.DecreaseTab();

   stringWriter.WriteLine($"{"".PadLeft( sourceCodeContextLocal.CurrentIndentationAmount )}}}");

   sourceCodeContextLocal.DecreaseTab();
   stringWriter.WriteLine($"{"".PadLeft( sourceCodeContextLocal.CurrentIndentationAmount )}}}");

   return stringWriter.ToString();
  }
 }
}
