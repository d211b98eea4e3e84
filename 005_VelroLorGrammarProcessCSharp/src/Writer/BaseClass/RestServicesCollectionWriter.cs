/*
 * Generates the C# source for RestServicesCollection, a ConfigurationElementCollection holding
 * RestServiceElement entries, and writes it to Library\Configuration\RestServicesCollection.cs
 * under the context's output path. The generated class overrides CreateNewElement and
 * GetElementKey, which the configuration framework calls as it reads each entry. It also adds
 * GetElement for lookup by name. GenerateSource builds the text in a StringWriter, indenting each
 * line by the copied context's CurrentIndentationAmount and adjusting it with IncreaseTab and
 * DecreaseTab around every brace.
 */
using System.IO;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Process.CSharp.Writer.BaseClass {

    public class RestServicesCollectionWriter {

        public static void OutputClass( SourceCodeContext sourceCodeContext ) {
            var outputFile = $"{sourceCodeContext.OutputPath}\\Library\\Configuration\\RestServicesCollection.cs";
            var content = GenerateSource( sourceCodeContext );
            FileWriter.Write( outputFile, content );
        }

        private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
            var sb = new StringWriter();
            // The StringWriter is created before the context copy here; the order does not matter
            // because neither uses the other. All indentation changes go through srcCtx, with five
            // IncreaseTab calls matched by five DecreaseTab calls.
            var srcCtx = sourceCodeContext.CreateCopy();

            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "using System.Configuration;" );
            sb.WriteLine();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "namespace Configuration {" );
            srcCtx.IncreaseTab();

            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// <summary>" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "///" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// Rest services configuration collection." );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "///" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// </summary>" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "public class RestServicesCollection : ConfigurationElementCollection {" );
            srcCtx.IncreaseTab();

            sb.WriteLine();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// <summary>" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "///" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// Create new rest service element." );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "///" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// </summary>" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// <returns>" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// A new instance of security definition element." );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// </returns>" );
            // CreateNewElement turns each restService entry into an object; returning
            // RestServiceElement ties this collection to the class the element writer generates.
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "protected override ConfigurationElement CreateNewElement() {" );
            srcCtx.IncreaseTab();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "return new RestServiceElement();" );
            srcCtx.DecreaseTab();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "}" );
            sb.WriteLine();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// <summary>" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "///" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// The get element key." );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "///" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// </summary>" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// <param name=\"element\"> The element. </param>" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// <returns>" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// The <see cref=\"object\"/>." );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// </returns>" );
            // GetElementKey keys every element by its Name, the required name attribute, so
            // GetElement below finds an entry by the same string; for an entry whose name is
            // orders, the key is "orders".
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "protected override object GetElementKey( ConfigurationElement element ) {" );
            srcCtx.IncreaseTab();
            // The direct cast assumes every element came from CreateNewElement; any other
            // ConfigurationElement type would throw InvalidCastException.
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "var restServiceElement = ( RestServiceElement )element;" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "return restServiceElement.Name;" );
            srcCtx.DecreaseTab();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "}" );

            sb.WriteLine();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// <summary>" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "///" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// Get rest service element." );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "///" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// </summary>" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// <param name=\"serviceReferenceName\"> The service Reference Name. </param>" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// <returns>" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// The <see cref=\"RestServiceElement\"/>." );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// </returns>" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "public RestServiceElement GetElement( string serviceReferenceName ) {" );
            srcCtx.IncreaseTab();
            // BaseGet looks up by the key that GetElementKey produced, so serviceReferenceName has
            // to equal a name attribute value from the configuration.
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "return (RestServiceElement) BaseGet( serviceReferenceName );" );
            srcCtx.DecreaseTab();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "}" );
            // These last two steps close the class and the namespace; no empty line is written
            // after the final brace.
            srcCtx.DecreaseTab();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "}" );
            srcCtx.DecreaseTab();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "}" );

            return sb.ToString();
        }
    }
}
