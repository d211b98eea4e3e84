/*
 * Generates the C# source for RestServiceSection, a ConfigurationSection whose restServices
 * property holds the RestServicesCollection generated next to it, and writes it to
 * Library\Configuration\RestServiceSection.cs under the context's output path. OutputClass builds
 * the path and writes the text that GenerateSource assembles line by line in a StringWriter. Each
 * line is indented with spaces counted by the copied context's CurrentIndentationAmount.
 */
using System.IO;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Process.CSharp.Writer.BaseClass {

    public class RestServiceSectionWriter {

        public static void OutputClass( SourceCodeContext sourceCodeContext ) {
            var outputFile = $"{sourceCodeContext.OutputPath}\\Library\\Configuration\\RestServiceSection.cs";
            var content = GenerateSource( sourceCodeContext );
            FileWriter.Write( outputFile, content );
        }

        private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
            // Indentation changes are made only on srcCtx, the CreateCopy result; five IncreaseTab
            // calls are matched by five DecreaseTab calls, so the level ends where it started.
            var srcCtx = sourceCodeContext.CreateCopy();

            var sb = new StringWriter();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "using System.Configuration;" );
            sb.WriteLine();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "namespace Configuration {" );
            srcCtx.IncreaseTab();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// <summary>" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "///" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// Rest service configuration section." );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "///" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// </summary>" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "public class RestServiceSection : ConfigurationSection {" );
            srcCtx.IncreaseTab();

            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// <summary>" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "///" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// Gets or sets the restServices." );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "///" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// </summary>" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "[ConfigurationProperty( \"restServices\" )]" );
            // The restServices element holds the collection, and AddItemName makes each entry a
            // restService element, which the collection's CreateNewElement turns into a
            // RestServiceElement.
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "[ConfigurationCollection( typeof( RestServicesCollection ), AddItemName = \"restService\" )]" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "public RestServicesCollection RestServices {" );
            srcCtx.IncreaseTab();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "get {" );
            srcCtx.IncreaseTab();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "return ( RestServicesCollection )base[\"restServices\"];" );
            srcCtx.DecreaseTab();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "}" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "set {" );
            srcCtx.IncreaseTab();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "base[\"restServices\"] = value;" );
            srcCtx.DecreaseTab();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "}" );
            srcCtx.DecreaseTab();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "}" );
            // These last two steps close the class and the namespace; unlike the element writer,
            // this writer adds no empty line after the final brace.
            srcCtx.DecreaseTab();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "}" );
            srcCtx.DecreaseTab();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "}" );

            return sb.ToString();
        }
    }
}
