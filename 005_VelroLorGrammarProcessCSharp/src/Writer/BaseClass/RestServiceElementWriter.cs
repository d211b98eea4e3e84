/*
 * Generates the C# source text for a RestServiceElement configuration class and writes it to
 * Library\Configuration\RestServiceElement.cs under the context's output path. OutputClass builds
 * the path, asks GenerateSource for the text and passes both to FileWriter.Write. GenerateSource
 * writes the using line, the namespace, the class and its three properties into a StringWriter one
 * line at a time. Each line is prefixed with spaces counted by CurrentIndentationAmount, and
 * IncreaseTab and DecreaseTab move that amount around every brace that opens or closes.
 */
using System.IO;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Process.CSharp.Writer.BaseClass {

    public class RestServiceElementWriter {

        /// <summary>
        /// The path is joined with backslash separators, so with OutputPath C:\gen the file is
        /// C:\gen\Library\Configuration\RestServiceElement.cs; the whole text is built before the
        /// write starts.
        /// </summary>
        public static void OutputClass( SourceCodeContext sourceCodeContext ) {
            var outputFile = $"{sourceCodeContext.OutputPath}\\Library\\Configuration\\RestServiceElement.cs";
            var content = GenerateSource( sourceCodeContext );
            FileWriter.Write( outputFile, content );
        }

        private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
            // Every IncreaseTab and DecreaseTab below goes through srcCtx, the object CreateCopy
            // returns; sourceCodeContext itself is read only here.
            var srcCtx = sourceCodeContext.CreateCopy();

            // Each WriteLine appends the line plus the writer's newline, and the indentation comes
            // from padding an empty string to CurrentIndentationAmount spaces.
            var sb = new StringWriter();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "using System.Configuration;" );
            sb.WriteLine();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "namespace Configuration {" );
            // Levels nest from the starting level 0: the class sits one step in, its properties
            // two, get and set three and their bodies four; eleven IncreaseTab calls are matched
            // by eleven DecreaseTab calls, so the level ends where it began.
            srcCtx.IncreaseTab();

            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// <summary>" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "///" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// Security definition configuration element." );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "///" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// </summary>" );
            // As a ConfigurationElement subclass, the generated class reads and writes its values
            // through the base indexer, keyed by the name in each ConfigurationProperty attribute.
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "public class RestServiceElement : ConfigurationElement {" );
            srcCtx.IncreaseTab();

            sb.WriteLine();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// <summary>" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "///" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// Gets or sets the name." );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "///" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// </summary>" );
            // IsRequired = true makes the configuration system report an error for an entry with
            // no name attribute; the collection writer uses this Name as each element's key.
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "[ConfigurationProperty( \"name\", IsRequired = true )]" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "public string Name {" );
            srcCtx.IncreaseTab();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "get {" );
            srcCtx.IncreaseTab();
            // This getter uses this[...] and the other properties use base[...]; the generated
            // class declares no indexer, so both reach the same ConfigurationElement indexer.
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "return ( string ) this[\"name\"];" );
            srcCtx.DecreaseTab();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "}" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "set {" );
            srcCtx.IncreaseTab();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "this[\"name\"] = value;" );
            srcCtx.DecreaseTab();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "}" );
            // This undoes the IncreaseTab made after the property header, so the closing brace
            // lines up with public string Name.
            srcCtx.DecreaseTab();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "}" );

            sb.WriteLine();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// <summary>" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "///" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// Gets or sets the security definitions." );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "///" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// </summary>" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "[ConfigurationProperty( \"securityDefinitions\" )]" );
            // AddItemName sets the child tag, so entries inside securityDefinitions are written as
            // securityDefinition elements instead of the default add.
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "[ConfigurationCollection( typeof( SecurityDefinitionsCollection ), AddItemName = \"securityDefinition\" )]" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "public SecurityDefinitionsCollection SecurityDefinitions {" );
            srcCtx.IncreaseTab();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "get {" );
            srcCtx.IncreaseTab();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "return ( SecurityDefinitionsCollection ) base[\"securityDefinitions\"];" );
            srcCtx.DecreaseTab();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "}" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "set {" );
            srcCtx.IncreaseTab();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "base[\"securityDefinitions\"] = value;" );
            srcCtx.DecreaseTab();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "}" );
            srcCtx.DecreaseTab();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "}" );

            sb.WriteLine();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// <summary>" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "///" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// Gets or sets the service addresses." );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "///" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "/// </summary>" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "[ConfigurationProperty(\"serviceAddresses\")]" );
            // Uses the same pattern as securityDefinitions: entries are serviceAddress elements,
            // and the property value is cast to ServiceAddressCollection on read.
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "[ConfigurationCollection( typeof(ServiceAddressCollection), AddItemName = \"serviceAddress\")]" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "public ServiceAddressCollection ServiceAddresses {" );
            srcCtx.IncreaseTab();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "get {" );
            srcCtx.IncreaseTab();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "return ( ServiceAddressCollection )base[\"serviceAddresses\"];" );
            srcCtx.DecreaseTab();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "}" );
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "set {" );
            srcCtx.IncreaseTab();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "base[\"serviceAddresses\"] = value;" );
            srcCtx.DecreaseTab();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "}" );
            srcCtx.DecreaseTab();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "}" );
            // These last two steps close the class and then the namespace, returning the level to
            // its start before the trailing empty line.
            srcCtx.DecreaseTab();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "}" );
            srcCtx.DecreaseTab();
            sb.WriteLine( "".PadLeft( srcCtx.CurrentIndentationAmount ) + "}" );
            sb.WriteLine();

            return sb.ToString();
        }
    }
}
