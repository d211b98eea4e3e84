/*
 * Generates an empty marker interface, IRenravelGrpcService, for the target project and writes it
 * to Library\<project>\Service\GrpcService\IRenravelGrpcService.cs. OutputClass composes the path,
 * gets the text from GenerateSource and passes both to FileWriter.Write. GenerateSource writes a
 * protobuf-net using directive, an assembly-level CompatibilityLevel attribute, and a namespace
 * containing the interface, changing indentation only on a copy of the context.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;
using System.IO;

namespace VelroLor.Grammar.Process.CSharp.Writer.BaseClass
{
    /// <summary>
    ///
    /// Class BaseRenravelGrpcServiceWriter.
    ///
    /// </summary>
    public class BaseRenravelGrpcServiceWriter
    {
        /// <summary>
        ///
        /// Output the class.
        ///
        /// </summary>
        /// <param name="sourceCodeContext"> Context for the source code. </param>
        public static void OutputClass(SourceCodeContext sourceCodeContext)
        {
            // For ProjectName Shop the file lands in Service\GrpcService under Library\Shop, while
            // the namespace written below is Shop.GrpcService, without the Service segment.
            string absoluteFileName = string.Format("{0}\\Library\\{1}\\Service\\GrpcService\\IRenravelGrpcService.cs",
                                                    sourceCodeContext.OutputPath,
                                                    sourceCodeContext.Project.ProjectName);
            string result = GenerateSource(sourceCodeContext);
            FileWriter.Write(absoluteFileName, result);
        }

        /// <summary>
        ///
        /// Generate source.
        ///
        /// </summary>
        /// <param name="sourceCodeContext"> Context for the source code. </param>
        /// <returns> The generated source as a string. </returns>
        private static string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            StringWriter stringWriter = new StringWriter();
            // Indentation changes go to the CreateCopy result, so the context object shared across
            // writers is not the one passed to IncreaseTab and DecreaseTab.
            SourceCodeContext localSourceCodeContext = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) +
                "using ProtoBuf;");
            stringWriter.WriteLine();
            // Written before the namespace because C# requires assembly attributes to follow the
            // using directives and come before any namespace or type declaration. The attribute
            // type comes from the ProtoBuf namespace imported above.
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) +
                "[assembly: CompatibilityLevel(CompatibilityLevel.Level300)]");
            stringWriter.WriteLine();
            // As in the other writers, {0} takes the project name and {{ is an escaped brace, so
            // project Shop yields "namespace Shop.GrpcService {".
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) +
                                   "namespace {0}.GrpcService {{",
                                   localSourceCodeContext.Project.ProjectName);
            // Only one level is opened, since the interface body is written as an empty pair of
            // braces on a single line. The one DecreaseTab below brings the namespace's closing
            // brace back to the starting column.
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// ");
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) +
                "/// The IRenravelGrpcService interface.");
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// ");
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) +
                "public interface IRenravelGrpcService { }");
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "}");

            return stringWriter.ToString();
        }
    }
}
