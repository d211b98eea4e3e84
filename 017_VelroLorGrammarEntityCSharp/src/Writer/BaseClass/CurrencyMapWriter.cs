/*
 * Generates the C# source of an Entity Framework configuration class, CurrencyMap, for the project
 * named in the passed context, and writes it under the output folder. OutputClass builds the
 * target path, asks GenerateSource for the text, then passes both to FileWriter.Write.
 * GenerateSource writes lines into a StringWriter. It takes indentation from the context returned
 * by CreateCopy, stepping in and out of it to nest the namespace, the class and the method.
 */
using System.IO;

using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass
{
    public class CurrencyMapWriter
    {
        public static void OutputClass ( SourceCodeContext sourceCodeContext )
        {
            // The path uses backslash separators and ends in
            // Library\<ProjectName>\Repository\EFConfiguration\CurrencyMap.cs under OutputPath;
            // the namespace emitted below mirrors the Repository.EFConfiguration part.
            string path = string.Format ( "{0}\\Library\\{1}\\Repository\\EFConfiguration\\CurrencyMap.cs",
                                          sourceCodeContext.OutputPath,
                                          sourceCodeContext.Project.ProjectName );

            string source = GenerateSource ( sourceCodeContext );

            FileWriter.Write ( path, source );
        }
        private static string GenerateSource ( SourceCodeContext sourceCodeContext )
        {
            StringWriter                writer             = new StringWriter ();
            SourceCodeContext           newSourceContext   = sourceCodeContext.CreateCopy ();

            writer.WriteLine ( "".PadLeft(newSourceContext.CurrentIndentationAmount) + "using System.Data.Entity;" );
            writer.WriteLine ();
            // Lines given a format argument go through composite formatting, so literal braces in
            // them must be doubled, as on the namespace line; lines with no argument, such as the
            // class and method headers, are written as-is with single braces.
            writer.WriteLine ( "".PadLeft(newSourceContext.CurrentIndentationAmount) + "using {0}.Model;" ,
                               newSourceContext.Project.ProjectName);
            writer.WriteLine ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "namespace {0}.Repository.EFConfiguration {{" ,
                               newSourceContext.Project.ProjectName );
            newSourceContext.IncreaseTab ();

            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "internal class CurrencyMap {");
            newSourceContext.IncreaseTab();

            writer.WriteLine ("".PadLeft(newSourceContext.CurrentIndentationAmount) + "internal static void BuildMap( DbModelBuilder modelBuilder ) {");
            newSourceContext.IncreaseTab();

            // Each ComplexType<Currency>() statement tells the generated model builder to leave
            // one property out of the mapping. The .Ignore continuation is indented one step and
            // the step is undone straight after, so all four statements start at the same level.
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "modelBuilder.ComplexType<Currency>()" );
            newSourceContext.IncreaseTab ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + ".Ignore( currency => currency.Code );" );
            newSourceContext.DecreaseTab ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "modelBuilder.ComplexType<Currency>()" );
            newSourceContext.IncreaseTab ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + ".Ignore( currency => currency.NumberOfDecimalPlaces );" );
            newSourceContext.DecreaseTab ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "modelBuilder.ComplexType<Currency>()" );
            newSourceContext.IncreaseTab ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + ".Ignore( currency => currency.Symbol );" );
            newSourceContext.DecreaseTab ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "modelBuilder.ComplexType<Currency>()" );
            newSourceContext.IncreaseTab ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + ".Ignore( currency => currency.RoundedDecimal );" );
            newSourceContext.DecreaseTab ();

            // These three decrease-then-close pairs undo the increases made after the namespace,
            // class and method headers, closing the method, then the class, then the namespace; an
            // unmatched step added above would misalign every closing brace.
            newSourceContext.DecreaseTab();
            writer.WriteLine("".PadLeft(newSourceContext.CurrentIndentationAmount) + "}");

            newSourceContext.DecreaseTab();
            writer.WriteLine("".PadLeft(newSourceContext.CurrentIndentationAmount) + "}");

            newSourceContext.DecreaseTab ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "}" );

            return writer.ToString ();
        }
    }
}
