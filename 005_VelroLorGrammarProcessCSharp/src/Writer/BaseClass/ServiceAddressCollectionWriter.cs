/*
 * Generates the C# source for a configuration collection class derived from System.Configuration's
 * ConfigurationElementCollection and writes it to
 * Library\Configuration\ServiceAddressCollection.cs under the output path. OutputClass builds the
 * path, asks GenerateSource for the text and passes both to FileWriter.Write. GenerateSource
 * builds the text one line at a time in a StringWriter. It pads each line with
 * CurrentIndentationAmount spaces and raises or lowers that amount with IncreaseTab and
 * DecreaseTab around each brace block. The emitted collection creates and looks up
 * ServiceAddressElement objects, the class produced by ServiceAddressElementWriter, keyed by their
 * Name.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Process.CSharp.Writer.BaseClass
{
    public class ServiceAddressCollectionWriter
    {
        /// <summary>
        /// Outputs the service address collection class.
        /// </summary>
        /// <param name="sourceCodeContext"> The source code context. </param>
        public static void OutputClass ( SourceCodeContext sourceCodeContext )
        {
            // The verbatim interpolated string keeps the backslashes literal, so the path uses
            // Windows separators after OutputPath; the file name is fixed, so repeated calls with
            // the same OutputPath target the same file.
            var fileName = $@"{sourceCodeContext.OutputPath}\Library\Configuration\ServiceAddressCollection.cs";

            var sourceCode = GenerateSource( sourceCodeContext );

            // FileWriter.Write is reached only after GenerateSource has returned the whole text,
            // so an exception during generation means this method writes nothing.
            FileWriter.Write( fileName, sourceCode );
        }

        #region Private Methods

        /// <summary>
        /// Generates the source.
        /// </summary>
        /// <param name="sourceCodeContext"> The source code context. </param>
        /// <returns> The <see cref="string" />. </returns>
        private static string GenerateSource ( SourceCodeContext sourceCodeContext )
        {
            // Every IncreaseTab and DecreaseTab below acts on the object returned by CreateCopy,
            // not on the sourceCodeContext argument; its starting CurrentIndentationAmount sets
            // the left margin of the generated file.
            var sourceContext = sourceCodeContext.CreateCopy();

            var writer = new StringWriter();

            // "".PadLeft(n) yields a string of n spaces, which is how each generated line gets its
            // indentation; a negative amount would make PadLeft throw ArgumentOutOfRangeException.
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "using System.Configuration;" );

            writer.WriteLine();

            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "namespace Configuration {" );
            // Each IncreaseTab is paired with a DecreaseTab before its closing brace is written,
            // so every "}" lines up with the line that opened the block; counted from the starting
            // amount, the namespace sits at 0 steps, the class at 1, method signatures at 2 and
            // method bodies at 3.
            sourceContext.IncreaseTab();

            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "/// <summary>" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "/// The service address collection." );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "/// </summary>" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "public class ServiceAddressCollection : ConfigurationElementCollection {" );
            sourceContext.IncreaseTab();
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "/// <summary>" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "/// The create new element." );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "/// </summary>" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "/// <returns>" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "/// The <see cref=\"ConfigurationElement\"/>." );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "/// </returns>" );
            // The configuration system calls CreateNewElement for an empty element when it reads
            // each entry of the collection, so it must return the element type this collection
            // holds.
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "protected override ConfigurationElement CreateNewElement() {" );
            sourceContext.IncreaseTab();
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "return new ServiceAddressElement();" );
            sourceContext.DecreaseTab();
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "}" );
            writer.WriteLine();
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "/// <summary>" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "/// The get element key." );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "/// </summary>" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "/// <param name=\"element\"> The element. </param>" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "/// <returns>" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "/// The <see cref=\"object\"/>." );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "/// </returns>" );
            // The generated GetElementKey casts to ServiceAddressElement and returns its Name, so
            // entries are identified by the required name attribute; any other element type makes
            // the cast throw InvalidCastException.
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "protected override object GetElementKey( ConfigurationElement element ) {" );
            sourceContext.IncreaseTab();
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "var serviceAddressElement = ( ServiceAddressElement )element;" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "return serviceAddressElement.Name;" );
            sourceContext.DecreaseTab();
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "}" );
            writer.WriteLine();
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "/// <summary>" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "/// The get element." );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "/// </summary>" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "/// <param name=\"serviceAddressName\"> The service address name. </param>" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "/// <returns>" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "/// The <see cref=\"ServiceAddressElement\"/>." );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "/// </returns>" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "public ServiceAddressElement GetElement( string serviceAddressName ) {" );
            sourceContext.IncreaseTab();
            // BaseGet returns null when no element has the given key, so the generated GetElement
            // returns null for an unknown service address name rather than throwing.
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "return ( ServiceAddressElement )BaseGet( serviceAddressName );" );
            sourceContext.DecreaseTab();
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "}" );
            // These two DecreaseTab calls close the class and then the namespace, bringing the
            // indentation back to its starting amount.
            sourceContext.DecreaseTab();
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "}" );
            sourceContext.DecreaseTab();
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "}" );
            writer.WriteLine();

            // The final WriteLine leaves the returned text ending with an empty line.
            return writer.ToString();
        }

        #endregion Private Methods
    }
}
