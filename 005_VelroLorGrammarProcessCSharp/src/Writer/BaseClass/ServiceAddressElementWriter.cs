/*
 * Generates the C# source for a configuration element class derived from System.Configuration's
 * ConfigurationElement, with required string properties Name and BaseUrl. It writes that source to
 * Library\Configuration\ServiceAddressElement.cs under the output path. OutputClass builds the
 * path, GenerateSource produces the text, and FileWriter.Write receives both. GenerateSource pads
 * each line with CurrentIndentationAmount spaces and brackets each block with IncreaseTab and
 * DecreaseTab on a copy of the context. The Name property it emits is the key that the generated
 * ServiceAddressCollection returns from GetElementKey.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Process.CSharp.Writer.BaseClass
{
    public class ServiceAddressElementWriter
    {
        /// <summary>
        /// Outputs the service address element class.
        /// </summary>
        /// <param name="sourceCodeContext"> The source code context. </param>
        public static void OutputClass ( SourceCodeContext sourceCodeContext )
        {
            // The backslashes stay literal in this verbatim string, giving a fixed Windows-style
            // path under OutputPath.
            var fileName = $@"{sourceCodeContext.OutputPath}\Library\Configuration\ServiceAddressElement.cs";

            var sourceCode = GenerateSource( sourceCodeContext );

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
            // Indentation changes below apply to the object returned by CreateCopy, not to the
            // sourceCodeContext argument.
            var sourceContext = sourceCodeContext.CreateCopy();

            var writer = new StringWriter();


            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "using System.Configuration;" );

            writer.WriteLine();

            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "namespace Configuration {" );
            // Counted from the starting amount, the namespace is at 0 steps, the class at 1, each
            // property at 2, get and set at 3, and accessor bodies at 4; each IncreaseTab is
            // undone before its closing brace.
            sourceContext.IncreaseTab();

            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "/// <summary>" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "/// The service address element." );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "/// </summary>" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "public class ServiceAddressElement : ConfigurationElement {" );
            sourceContext.IncreaseTab();

            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "/// <summary>" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "/// Gets or sets the name." );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "/// </summary>" );
            // With IsRequired = true, the configuration system reports an error when an element
            // lacks the name attribute; the key "name" here must match the indexer key used in the
            // getter and setter.
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "[ConfigurationProperty(\"name\", IsRequired = true)]" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "public string Name {" );
            sourceContext.IncreaseTab();
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "get {" );
            sourceContext.IncreaseTab();
            // The getter reads through the ConfigurationElement indexer with the attribute's key
            // and casts the stored value to string.
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "return (string)this[\"name\"];" );
            sourceContext.DecreaseTab();
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "}" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "set {" );
            sourceContext.IncreaseTab();
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "this[\"name\"] = value;" );
            sourceContext.DecreaseTab();
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "}" );
            sourceContext.DecreaseTab();
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "}" );
            writer.WriteLine();

            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "/// <summary>" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "/// Gets or sets the base url." );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "/// </summary>" );
            // BaseUrl follows the same pattern as Name, so the three uses of "baseUrl" in the
            // attribute, getter and setter must stay identical.
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "[ConfigurationProperty(\"baseUrl\", IsRequired = true)]" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "public string BaseUrl {" );
            sourceContext.IncreaseTab();
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "get {" );
            sourceContext.IncreaseTab();
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "return (string)this[\"baseUrl\"];" );
            sourceContext.DecreaseTab();
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "}" );
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "set {" );
            sourceContext.IncreaseTab();
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "this[\"baseUrl\"] = value;" );
            sourceContext.DecreaseTab();
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "}" );
            sourceContext.DecreaseTab();
            writer.WriteLine( "".PadLeft( sourceContext.CurrentIndentationAmount ) + "}" );
            // The last two DecreaseTab calls close the class and then the namespace, bringing the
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
