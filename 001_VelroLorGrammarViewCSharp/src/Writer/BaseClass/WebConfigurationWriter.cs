/*
 * Emits the C# source for a configuration class derived from SystemConfiguration, with a single
 * static instance and a getter for the custom-errors setting. OutputClass writes it to the Web
 * project's Utility folder rather than the Library tree that the other writers use. GenerateSource
 * builds the text in a StringWriter and indents each line with a copied context's indentation
 * amount.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

using System.IO;

namespace VelroLor.Grammar.View.CSharp.Writer.BaseClass {
    public class WebConfigurationWriter {
        public static void OutputClass( SourceCodeContext sourceCodeContext ) {
            // No project name appears in this path: for OutputPath "C:\out" the file is
            // C:\out\Web\Utility\WebConfiguration.cs.
            var fileName = $"{sourceCodeContext.OutputPath}\\Web\\Utility\\WebConfiguration.cs";
            var generatedSource = GenerateSource( sourceCodeContext );

            FileWriter.Write( fileName, generatedSource );
        }

        private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
            var stringWriter = new StringWriter();
            var writerSourceCodeContext = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Configuration;" );
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Utility;" );
            stringWriter.WriteLine();
            // The namespace is ProjectName.View.Utility even though the file sits under
            // Web\Utility.
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "namespace {0}.View.Utility {{", writerSourceCodeContext.Project.ProjectName );
            writerSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "public class WebConfiguration : SystemConfiguration {" );
            writerSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "public static WebConfiguration Instance { get; private set; }" );
            stringWriter.WriteLine();
            // The emitted static constructor runs once, before the type is first used, so Instance
            // is set before any caller can read it.
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "static WebConfiguration() {" );
            writerSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "Instance = new WebConfiguration();" );
            writerSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "public string GetCustomErrors() {" );
            writerSourceCodeContext.IncreaseTab();
            // The emitted getter reads the setting stored under the key "CustomErrors" through
            // AppSettings.Instance.
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "return AppSettings.Instance.GetSettingString( \"CustomErrors\" );" );
            writerSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "}" );
            // These two braces close the class and then the namespace.
            writerSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "}" );
            writerSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "}" );

            return stringWriter.ToString();
        }
    }
}
