/*
 * Writes a generated C# source file that declares a configuration element collection holding
 * SecurityDefinitionElement entries keyed by their Name. OutputClass passes the text from
 * GenerateSource to FileWriter.Write, at a path under the context's output folder next to the
 * element class written by SecurityDefinitionElementWriter. GenerateSource builds the text in a
 * StringWriter with the same indentation scheme: each line is prefixed by spaces from the current
 * indentation amount, and paired IncreaseTab and DecreaseTab calls surround each brace block. The
 * generated collection compiles only together with the generated element class, because it
 * constructs that type, casts to it and reads its Name.
 */
using System.IO;

using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Process.CSharp.Writer.BaseClass {
    public class SecurityDefinitionsCollectionWriter {
        public static void OutputClass(SourceCodeContext sourceCodeContext) {
            // Same folder as SecurityDefinitionElement.cs; both generated types are declared in
            // namespace Configuration, so the collection refers to the element class without
            // another using directive.
            string outputFileName = string.Format("{0}\\Library\\Configuration\\SecurityDefinitionsCollection.cs", sourceCodeContext.OutputPath);
            string writtenCode = GenerateSource(sourceCodeContext);
            FileWriter.Write(outputFileName, writtenCode);
        }

        private static string GenerateSource(SourceCodeContext sourceCodeContext) {
            // Indentation changes below are applied to the object returned by CreateCopy rather
            // than to the context passed in.
            var context = sourceCodeContext.CreateCopy();
            var outputStream = new StringWriter();

            // add using directives
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "using System.Configuration;");
            outputStream.WriteLine();

            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "namespace Configuration {");
            context.IncreaseTab();

            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// <summary>");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// The security definitions collection.");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// </summary>");
            // ConfigurationElementCollection is abstract and requires the two overrides generated
            // next: one creates an empty element while the section is read, and the other yields
            // the key for each element.
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public class SecurityDefinitionsCollection : ConfigurationElementCollection {");
            context.IncreaseTab();

            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// <summary>");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// The create new element.");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// </summary>");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// <returns>");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// The <see cref=\"ConfigurationElement\"/>.");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// </returns>");
            // The generated factory returns the companion element type, so each child entry in the
            // config section is parsed as a SecurityDefinitionElement with its five attributes.
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "protected override ConfigurationElement CreateNewElement() {");
            context.IncreaseTab();
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return new SecurityDefinitionElement();");
            context.DecreaseTab();
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            outputStream.WriteLine();

            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// <summary>");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// The get element key.");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// </summary>");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// <param name=\"element\"> The element. </param>");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// <returns>");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// The <see cref=\"object\"/>.");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// </returns>");
            // The key is the Name property, backed by the required name attribute; GetElement
            // below looks entries up by that same value.
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "protected override object GetElementKey( ConfigurationElement element ) {");
            context.IncreaseTab();
            // The cast relies on the elements having been created by CreateNewElement above.
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "var securityDefinitionElement = ( SecurityDefinitionElement ) element;");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return securityDefinitionElement.Name;");
            context.DecreaseTab();
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            outputStream.WriteLine();

            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// <summary>");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// Get security definition element.");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// </summary>");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// <param name=\"securityDefinitionName\"> The security Definition Name. </param>");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// <returns>");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// The <see cref=\"SecurityDefinitionElement\"/>.");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// </returns>");
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public SecurityDefinitionElement GetElement( string securityDefinitionName ) {");
            context.IncreaseTab();
            // BaseGet with an object key returns null when no element has that key, so GetElement
            // returns null for an unknown name instead of throwing.
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return ( SecurityDefinitionElement ) BaseGet( securityDefinitionName );");
            context.DecreaseTab();
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            // The two closing steps undo the class and namespace levels in that order, returning
            // to the starting indentation before each closing brace.
            context.DecreaseTab();
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            context.DecreaseTab();
            outputStream.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            // Returns the whole generated file text; the caller OutputClass does the writing.
            return outputStream.ToString();
        }
    }
}
