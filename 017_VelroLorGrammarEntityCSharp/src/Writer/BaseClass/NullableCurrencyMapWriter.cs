/*
 * Generates an Entity Framework NullableCurrencyMap class and writes it to the project's
 * Repository\EFConfiguration folder. Its generated BuildMap method registers NullableCurrency from
 * the project's Model namespace as a complex type. It then excludes Code, NumberOfDecimalPlaces,
 * Symbol and RoundedDecimal from mapping, so those properties get no columns. Indentation is
 * tracked on a copied code context, as in the migrations and repository writers above.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;
using System.IO;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass
{
 public class NullableCurrencyMapWriter
 {
  public static void OutputClass(SourceCodeContext sourceCodeContext)
  {
   var fileName = $"{sourceCodeContext.OutputPath}\\Library\\{sourceCodeContext.Project.ProjectName}\\Repository\\EFConfiguration\\NullableCurrencyMap.cs";

   var source = GenerateSource(sourceCodeContext);

   FileWriter.Write(fileName, source);
  }

  private static string GenerateSource(SourceCodeContext sourceCodeContext)
  {
   var stringWriter = new StringWriter();

   var sourceCodeContextLocal = sourceCodeContext.CreateCopy();

   stringWriter.WriteLine($"{"".PadLeft(sourceCodeContextLocal.CurrentIndentationAmount)}using System.Data.Entity;");
   stringWriter.WriteLine();

   stringWriter.WriteLine($"{"".PadLeft(sourceCodeContextLocal.CurrentIndentationAmount)}using {sourceCodeContextLocal.Project.ProjectName}.Model;");
   stringWriter.WriteLine();

   stringWriter.WriteLine($"{"".PadLeft(sourceCodeContextLocal.CurrentIndentationAmount)}namespace {sourceCodeContextLocal.Project.ProjectName}.Repository.EFConfiguration {{");
   sourceCodeContextLocal.IncreaseTab();

   // The generated class and method are internal, so only code inside the generated assembly can
   // call BuildMap.
   stringWriter.WriteLine($"{"".PadLeft(sourceCodeContextLocal.CurrentIndentationAmount)}internal class NullableCurrencyMap {{");
   sourceCodeContextLocal.IncreaseTab();

   stringWriter.WriteLine($"{"".PadLeft(sourceCodeContextLocal.CurrentIndentationAmount)}internal static void BuildMap( DbModelBuilder modelBuilder ) {{");
   sourceCodeContextLocal.IncreaseTab();

   // The value is 12, the length of the text modelBuilder. Adding it to the indentation puts each
   // .Ignore continuation line under the .ComplexType call above it; with indentation 12, both
   // start at column 24.
   var ignoreColumnName = "modelBuilder".Length;

   // Each excluded property gets its own two-line statement, a ComplexType<NullableCurrency>()
   // call followed by one Ignore. Excluding another property means adding another pair like these.
   stringWriter.WriteLine($"{"".PadLeft(sourceCodeContextLocal.CurrentIndentationAmount)}modelBuilder.ComplexType<NullableCurrency>()");
   stringWriter.WriteLine($"{"".PadLeft(sourceCodeContextLocal.CurrentIndentationAmount + ignoreColumnName)}.Ignore( nullableCurrency => nullableCurrency.Code );");

   stringWriter.WriteLine($"{"".PadLeft(sourceCodeContextLocal.CurrentIndentationAmount)}modelBuilder.ComplexType<NullableCurrency>()");
   stringWriter.WriteLine($"{"".PadLeft(sourceCodeContextLocal.CurrentIndentationAmount + ignoreColumnName)}.Ignore( nullableCurrency => nullableCurrency.NumberOfDecimalPlaces );");

   stringWriter.WriteLine($"{"".PadLeft(sourceCodeContextLocal.CurrentIndentationAmount)}modelBuilder.ComplexType<NullableCurrency>()");
   stringWriter.WriteLine($"{"".PadLeft(sourceCodeContextLocal.CurrentIndentationAmount + ignoreColumnName)}.Ignore( nullableCurrency => nullableCurrency.Symbol );");

   stringWriter.WriteLine($"{"".PadLeft(sourceCodeContextLocal.CurrentIndentationAmount)}modelBuilder.ComplexType<NullableCurrency>()");
   stringWriter.WriteLine($"{"".PadLeft(sourceCodeContextLocal.CurrentIndentationAmount + ignoreColumnName)}.Ignore( nullableCurrency => nullableCurrency.RoundedDecimal );");
   
   
   // Three DecreaseTab and brace pairs close BuildMap, the class and the namespace, in that order.
   sourceCodeContextLocal.DecreaseTab();
   stringWriter.WriteLine($"{"".PadLeft(sourceCodeContextLocal.CurrentIndentationAmount)}}}");

   sourceCodeContextLocal.DecreaseTab();
   stringWriter.WriteLine($"{"".PadLeft(sourceCodeContextLocal.CurrentIndentationAmount)}}}");

   sourceCodeContextLocal.DecreaseTab();
   stringWriter.WriteLine($"{"".PadLeft(sourceCodeContextLocal.CurrentIndentationAmount)}}}");

   return stringWriter.ToString();
  }
 }
}
