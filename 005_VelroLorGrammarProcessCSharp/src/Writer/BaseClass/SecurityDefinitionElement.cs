/*
 * Writes a generated C# source file that declares a System.Configuration element class with five
 * string properties read from config attributes. OutputClass picks the target path under the
 * context's output folder, asks GenerateSource for the text and passes both to FileWriter.Write.
 * GenerateSource writes the text line by line into a StringWriter. It prefixes each line with
 * spaces from the context's current indentation amount, and raises or lowers that amount with
 * IncreaseTab and DecreaseTab as each brace opens or closes. Every IncreaseTab here is matched by
 * a DecreaseTab, so the generated text ends at the indentation it started with.
 */
using System.IO;

using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Process.CSharp.Writer.BaseClass {
    /// <summary>
    /// Generator for the element class that the generated SecurityDefinitionsCollection creates,
    /// casts to and keys by its Name property.
    /// </summary>
    public class SecurityDefinitionElementWriter {
        /// <summary>
        /// The target path is OutputPath followed by
        /// Library\Configuration\SecurityDefinitionElement.cs, joined with backslashes, so an
        /// OutputPath of C:\out yields C:\out\Library\Configuration\SecurityDefinitionElement.cs;
        /// the whole file text is built in memory before the single write.
        /// </summary>
        public static void OutputClass(SourceCodeContext sourceCodeContext) {
            string outputFileName = string.Format("{0}\\Library\\Configuration\\SecurityDefinitionElement.cs", sourceCodeContext.OutputPath);
            string writtenCode = GenerateSource(sourceCodeContext);
            FileWriter.Write(outputFileName, writtenCode);
        }

        /// <summary>
        /// Returns the complete generated file as one string and writes nothing to disk itself.
        /// </summary>
        private static string GenerateSource(SourceCodeContext sourceCodeContext) {
            // All indentation changes below are applied to the object returned by CreateCopy
            // rather than to the context passed in.
            var context = sourceCodeContext.CreateCopy();
            // The StringWriter gathers the lines in memory, each ended by the newline that
            // WriteLine appends, and ToString at the end returns them as one text.
            var outputStream = new StringWriter();

            // add using directives
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "using System.Configuration;");
            outputStream.WriteLine();

            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "namespace Configuration {");
            // From here the class doc comment and declaration are written one step deeper than the
            // namespace line.
            context.IncreaseTab();

            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// <summary>");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// The security definition element.");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// </summary>");
            // The generated class derives from ConfigurationElement, so the configuration system
            // fills its properties from the XML attributes named in each ConfigurationProperty.
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public class SecurityDefinitionElement : ConfigurationElement {");
            context.IncreaseTab();

            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// <summary>");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// Gets or sets the name.");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// </summary>");
            // The key in ConfigurationProperty must match the indexer key used in the getter and
            // setter, or the property reads a different entry; name is the only property marked
            // required, so loading a config element without a name attribute fails.
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "[ConfigurationProperty( \"name\", IsRequired = true )]");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public string Name {");
            // The property body opens one level deeper, and the accessor bodies one more, so the
            // return line sits four steps below the starting level: namespace, class, property,
            // accessor.
            context.IncreaseTab();

            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "get {");
            context.IncreaseTab();
            // The ConfigurationElement indexer returns object, hence the cast to string in the
            // generated getter.
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return ( string ) this[\"name\"];");
            context.DecreaseTab();
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "set {");
            context.IncreaseTab();
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "this[\"name\"] = value;");
            context.DecreaseTab();
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");
            // Pairs with the IncreaseTab after the property header, so the closing property brace
            // lines up with the property declaration.
            context.DecreaseTab();
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");
            // A blank line separates generated members; the same attribute, header, get, set and
            // close pattern repeats for each remaining property.
            outputStream.WriteLine();

            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// <summary>");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// Gets or sets the api key.");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// </summary>");
            // apiKey is optional, so a config element may omit it without a load error.
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "[ConfigurationProperty( \"apiKey\", IsRequired = false )]");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public string ApiKey {");
            context.IncreaseTab();

            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "get {");
            context.IncreaseTab();
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return ( string ) this[\"apiKey\"];");
            context.DecreaseTab();
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "set {");
            context.IncreaseTab();
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "this[\"apiKey\"] = value;");
            context.DecreaseTab();
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");
            context.DecreaseTab();
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");
            outputStream.WriteLine();

            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// <summary>");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// Gets or sets the parameter name.");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// </summary>");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "[ConfigurationProperty( \"parameterName\", IsRequired = false )]");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public string ParameterName {");
            context.IncreaseTab();

            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "get {");
            context.IncreaseTab();
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return ( string )this[\"parameterName\"];");
            context.DecreaseTab();
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "set {");
            context.IncreaseTab();
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "this[\"parameterName\"] = value;");
            context.DecreaseTab();
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");
            context.DecreaseTab();
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");
            outputStream.WriteLine();

            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// <summary>");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// Gets or sets the username.");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// </summary>");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "[ConfigurationProperty( \"username\", IsRequired = false )]");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public string Username {");
            context.IncreaseTab();

            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "get {");
            context.IncreaseTab();
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return ( string ) this[\"username\"];");
            context.DecreaseTab();
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "set {");
            context.IncreaseTab();
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "this[\"username\"] = value;");
            context.DecreaseTab();
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");
            context.DecreaseTab();
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");
            outputStream.WriteLine();

            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// <summary>");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// Gets or sets the password.");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// </summary>");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "[ConfigurationProperty( \"password\", IsRequired = false )]");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public string Password {");
            context.IncreaseTab();

            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "get {");
            context.IncreaseTab();
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return ( string ) this[\"password\"];");
            context.DecreaseTab();
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "set {");
            context.IncreaseTab();
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "this[\"password\"] = value;");
            context.DecreaseTab();
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");
            context.DecreaseTab();
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");
            // This DecreaseTab leaves the class body, so the next brace closes the generated class
            // at the class declaration's level.
            context.DecreaseTab();
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            // The last DecreaseTab pairs with the one after the namespace line, bringing the
            // closing namespace brace back to the starting indentation.
            context.DecreaseTab();
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            // Because every line went through WriteLine, the returned text ends with a newline.
            return outputStream.ToString();
        }
    }
}
