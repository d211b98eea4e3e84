/*
 * Generates the C# source text of a configuration class named Settings, derived from
 * SystemConfiguration, and saves it as Library\Configuration\Settings.cs under the context's
 * output path. OutputClass builds the target path, asks GenerateSource for the text, and hands
 * both to FileWriter. GenerateSource emits the text one line at a time, and each line is prefixed
 * with spaces taken from a writer context's current indentation. Every IncreaseTab there is
 * matched by a DecreaseTab, so each closing brace lines up with its opening line. The emitted
 * class creates a single static Instance, loads the rest service section in its constructor, and
 * offers lookups for settings, rest services and base URLs.
 */
namespace VelroLor.Grammar.Process.CSharp.Writer.BaseClass {
   using System.IO;

   using VelroLor.Grammar.Common.CodeContext;
   using VelroLor.Grammar.Common.Utility;

   /// <summary>Writes the configuration settings class.</summary>
   public class SettingsWriter {
      /// <summary>Outputs the class.</summary>
      /// <param name="sourceCodeContext">Context for the source code.</param>
      public static void OutputClass(SourceCodeContext sourceCodeContext) {
         // The path is assembled with literal backslash separators appended to OutputPath, so an
         // OutputPath of C:\out gives C:\out\Library\Configuration\Settings.cs.
         var targetPath = $"{sourceCodeContext.OutputPath}\\Library\\Configuration\\Settings.cs";
         // The whole class is generated in memory first, so only the finished text is handed to
         // FileWriter in one call.
         var sourceCode = GenerateSource(sourceCodeContext);
         FileWriter.Write(targetPath, sourceCode);
      }

      /// <summary>Generates the source.</summary>
      /// <param name="sourceCodeContext">Context for the source code.</param>
      /// <returns>A string.</returns>
      private static string GenerateSource(SourceCodeContext sourceCodeContext) {
         // All indentation changes below are made on the object returned by CreateCopy, not on
         // sourceCodeContext directly.
         var writerContext = sourceCodeContext.CreateCopy();
         var sourceWriter = new StringWriter();
         // "".PadLeft(n) yields a string of n spaces, so with a CurrentIndentationAmount of 3 this
         // line is written as three spaces followed by the using directive.
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "using VelroLor.Core.Common.Model;");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "using VelroLor.Core.Utility;");
         sourceWriter.WriteLine();
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "namespace Configuration {");
         // The indentation is raised after the namespace line, so that the class and its members
         // are emitted one level deeper than the namespace declaration.
         writerContext.IncreaseTab();
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// <summary>");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "///");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// A class used to access configuration settings.");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "///");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// </summary>");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "public class Settings : SystemConfiguration {");
         // This raises the indentation for the class body; the matching DecreaseTab happens only
         // after the last member, just before the class's closing brace is written.
         writerContext.IncreaseTab();
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// <summary>");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "///");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// Gets the instance.");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "///");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// </summary>");
         // The emitted Instance property has a private setter and is assigned only by the emitted
         // static constructor, so callers of the generated class read one shared object.
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "public static Settings Instance { get; private set; }");
         sourceWriter.WriteLine();
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// <summary>");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "///");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// Gets the rest service section.");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "///");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// </summary>");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "public RestServiceSection RestServiceSection { get; private set; }");
         sourceWriter.WriteLine();
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// <summary");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// >");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// Initializes static members of the <see cref=\"Settings\"/> class.");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "///");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// </summary>");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "static Settings() {");
         // Indentation rises for the body of the static constructor and falls again before its
         // closing brace, the same pairing that each emitted method below follows.
         writerContext.IncreaseTab();
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "Instance = new Settings();");
         writerContext.DecreaseTab();
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "}");
         sourceWriter.WriteLine();
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// <summary>");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "///");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// Initializes a new instance of the <see cref=\"Settings\"/> class.");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "///");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// </summary>");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "public Settings() {");
         writerContext.IncreaseTab();
         // In the emitted constructor, the section named restServiceConfiguration is read through
         // the inherited GetConfigurationSection and cast explicitly. A null result still casts,
         // but an object of another type would throw InvalidCastException when a Settings is
         // constructed, which includes the static constructor's creation of Instance.
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "RestServiceSection = ( RestServiceSection ) GetConfigurationSection( \"restServiceConfiguration\" );");
         writerContext.DecreaseTab();
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "}");
         sourceWriter.WriteLine();
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// <summary>");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "///");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// Get YesNoQuestion from settings..");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "///");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// </summary>");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// <param name=\"name\"> The name. </param>");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// <returns>");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// The <see cref=\"YesNoQuestion\"/>.");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// </returns>");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "public YesNoQuestion GetSettingYesNoQuestion( string name ) {");
         writerContext.IncreaseTab();
         // The emitted method passes the name straight through to the inherited GetSettingBoolean
         // and returns its result as the YesNoQuestion return value.
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "return GetSettingBoolean( name );");
         writerContext.DecreaseTab();
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "}");
         sourceWriter.WriteLine();
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// <summary>");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "///");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// Get the rest service element by the given name.");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "///");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// </summary>");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// <param name=\"serviceName\"> The service name. </param>");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// <returns>");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// The <see cref=\"RestServiceElement\"/>.");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// </returns>");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "public RestServiceElement GetRestService( string serviceName ) {");
         writerContext.IncreaseTab();
         // The emitted lookup reads through the static Instance rather than the current object, so
         // it always uses the section loaded by the singleton, even when called on another
         // Settings object.
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "return Instance.RestServiceSection.RestServices.GetElement( serviceName );");
         writerContext.DecreaseTab();
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "}");
         sourceWriter.WriteLine();
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// <summary>");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "///");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// Get the rest service base url.");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "///");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// </summary>");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// <param name=\"serviceName\"> The service name.  </param>");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// <param name=\"serviceAddressName\"> The service Address Name. </param>");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// <returns>");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// The <see cref=\"string\"/>.");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "/// </returns>");
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "public string GetRestServiceBaseUrl( string serviceName, string serviceAddressName ) {");
         writerContext.IncreaseTab();
         // The emitted base URL lookup first resolves the service by name through GetRestService,
         // and only then looks up the named address inside that service.
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "var restService = GetRestService( serviceName );");
         // The emitted condition relies on && short-circuiting, so ServiceAddresses is read only
         // when a service was found, and GetElement is reached only when both values are non-null.
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "if ( restService != null && restService.ServiceAddresses != null ) {");
         writerContext.IncreaseTab();
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "var serviceAddressElement = restService.ServiceAddresses.GetElement( serviceAddressName );");
         // Three nested levels are open here: the method body, the outer if and this inner if, and
         // the DecreaseTab calls below close them from the innermost level outward.
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "if ( serviceAddressElement != null ) {");
         writerContext.IncreaseTab();
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "return serviceAddressElement.BaseUrl;");
         writerContext.DecreaseTab();
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "}");
         writerContext.DecreaseTab();
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "}");
         sourceWriter.WriteLine();
         // The emitted method falls through to an empty string whenever the service is missing,
         // its address collection is null, or no address matches serviceAddressName. Callers of
         // the generated code therefore get string.Empty, not null, when nothing is found.
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "return string.Empty;");
         writerContext.DecreaseTab();
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "}");
         // This DecreaseTab steps back out of the class body, so that the brace after it closes
         // the Settings class at the class declaration's indentation.
         writerContext.DecreaseTab();
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "}");
         // The final DecreaseTab returns to the starting indentation for the namespace's closing
         // brace, which leaves the copied context at the level it had when it was created.
         writerContext.DecreaseTab();
         sourceWriter.WriteLine("".PadLeft(writerContext.CurrentIndentationAmount) + "}");
         sourceWriter.WriteLine();
         // The collected text, ending with one blank line, is returned to OutputClass.
         return sourceWriter.ToString();
      }
   }
}
