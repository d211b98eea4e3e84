/*
 * Generates the C# source for a JsonUtility helper class in a generated client library and writes
 * it to disk. OutputClass builds the target file path, asks GenerateSource for the text, and
 * passes both to FileWriter.Write. GenerateSource writes line by line into a StringWriter. It
 * indents through the context returned by CreateCopy rather than the one passed in, raising and
 * lowering the tab level as it opens and closes the namespace, class and each method. Every
 * emitted helper takes the project's RestClient and wraps its body in #if NET472 / #elif NET5_0,
 * so the generated file uses Newtonsoft.Json on one target and System.Text.Json on the other.
 */
using System;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.DataTransfer.CSharp.Writer.BaseClass;

/// <summary>
/// Has no state of its own; both methods are static and depend only on the SourceCodeContext handed
/// to them.
/// </summary>
public class JsonUtilityWriter
{
    /// <summary>
    /// Entry point for this writer: it produces exactly one file, JsonUtility.cs, for the project
    /// held in the context.
    /// </summary>
    public static void OutputClass(SourceCodeContext sourceCodeContext)
    {
        string serviceClientPath;

        // The parts are joined with literal backslashes, so with OutputPath "C:\out" and
        // ProjectName "Shop" the file goes to
        // "C:\out\Library\Shop\RestServiceReference\JsonUtility.cs".
        serviceClientPath = $"{sourceCodeContext.OutputPath}\\Library\\{sourceCodeContext.Project.ProjectName}\\RestServiceReference\\JsonUtility.cs";
        // The whole file text is built in memory first and written in a single call afterwards.
        string sourceCode = GenerateSource( sourceCodeContext );
        FileWriter.Write( serviceClientPath, sourceCode );
    }
    /// <summary>
    /// Returns the complete source text. Each emitted line is prefixed with
    /// "".PadLeft(CurrentIndentationAmount), which is that many spaces, so indentation depends
    /// entirely on the IncreaseTab/DecreaseTab calls made before each line. These calls must stay
    /// balanced: three levels are opened (namespace, class, method) and all of them are closed
    /// before the method returns.
    /// </summary>
    static string GenerateSource(SourceCodeContext sourceCodeContext)
    {
        System.IO.StringWriter sw = new System.IO.StringWriter();
        // Indentation changes in this method go through this copy rather than through the context
        // supplied by OutputClass.
        SourceCodeContext sourceCodeContextCopy = sourceCodeContext.CreateCopy();
        string projectName = sourceCodeContextCopy.Project.ProjectName;
        // The ToCamelCase form is used only for the RestClient parameter name ({1} in the
        // templates). The type name ({0}) keeps ProjectName exactly as given.
        var lowerCaseStartCamelCaseProjectName = sourceCodeContextCopy.Project.ProjectName.ToCamelCase();
        // The using lines are written at whatever indentation the context starts with, because no
        // IncreaseTab has been called yet.
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "using System;" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "using System.Collections.Generic;" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "using System.Linq;" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "using System.Text;" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "using System.Threading.Tasks;" );
        sw.WriteLine();
        // These preprocessor lines are emitted as text, so the choice between Newtonsoft.Json and
        // System.Text.Json is made when the generated file is compiled, not here.
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#if NET472" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "using Newtonsoft.Json;" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "using Newtonsoft.Json.Linq;" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#elif NET5_0" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "using System.Text.Json;" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "using System.Text.Json.Serialization;" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#endif" );
        sw.WriteLine();
        // This overload of WriteLine treats the string as a composite format, and {0} is replaced
        // with the project name.
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "using {0}.Process;", sourceCodeContextCopy.Project.ProjectName );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "using VelroLor.Core.Utility;" );
        sw.WriteLine();
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "using {0}.RestServiceReference;", projectName );
        sw.WriteLine();
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "namespace {0}.RestServiceReference {{", projectName );
        // The tab level is raised after the namespace line, so the class declaration sits one
        // level deeper.
        sourceCodeContextCopy.IncreaseTab();

        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "public class JsonUtility {" );
        sourceCodeContextCopy.IncreaseTab();

        // The generated method takes its serializer configuration from the RestClient instance
        // passed in. The NET472 branch uses its JsonSerializerSettings and the NET5_0 branch uses
        // its JsonSerializerOptions, so both targets serialize with whatever the client defines.
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "public static string SerializeObject( {0}RestClient {1}RestClient, object objectToSerialize ) {{", projectName, lowerCaseStartCamelCaseProjectName );
        sourceCodeContextCopy.IncreaseTab();
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#if NET472" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "return JsonConvert.SerializeObject( objectToSerialize, {0}RestClient.JsonSerializerSettings );", lowerCaseStartCamelCaseProjectName );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#elif NET5_0" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "return JsonSerializer.Serialize( objectToSerialize, {0}RestClient.JsonSerializerOptions );", lowerCaseStartCamelCaseProjectName );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#endif" );
        // The tab level is lowered before the closing brace is written, so the brace lines up with
        // the method signature rather than with the body.
        sourceCodeContextCopy.DecreaseTab();
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "}" );
        sw.WriteLine();

        // The constraint limits single-object deserialization to ALDENORSerializer types.
        // Primitive results go through the dedicated methods further down instead.
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "public static T DeserializeObject<T>( {0}RestClient {1}RestClient, string responseData ) where T : ALDENORSerializer {{", projectName, lowerCaseStartCamelCaseProjectName );
        // Same layout as SerializeObject: open the body, write both conditional branches, then
        // lower the tab level and close the method.
        sourceCodeContextCopy.IncreaseTab();
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#if NET472" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "return JsonConvert.DeserializeObject<T>( responseData, {0}RestClient.JsonSerializerSettings );", lowerCaseStartCamelCaseProjectName );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#elif NET5_0" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "return JsonSerializer.Deserialize<T>( responseData, {0}RestClient.JsonSerializerOptions );", lowerCaseStartCamelCaseProjectName );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#endif" );
        sourceCodeContextCopy.DecreaseTab();
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "}" );
        sw.WriteLine();

        // List form of DeserializeObject: the JSON is read as List<T> with the same T constraint
        // and the client's serializer configuration.
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "public static List<T> DeserializeObjects<T>( {0}RestClient {1}RestClient, string responseData ) where T : ALDENORSerializer {{", projectName, lowerCaseStartCamelCaseProjectName );
        sourceCodeContextCopy.IncreaseTab();
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#if NET472" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "return JsonConvert.DeserializeObject<List<T>>( responseData, {0}RestClient.JsonSerializerSettings );", lowerCaseStartCamelCaseProjectName );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#elif NET5_0" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "return JsonSerializer.Deserialize<List<T>>( responseData, {0}RestClient.JsonSerializerOptions );", lowerCaseStartCamelCaseProjectName );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#endif" );
        sourceCodeContextCopy.DecreaseTab();
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "}" );
        sw.WriteLine();
            
        // Uses the same two deserialize calls as DeserializeObject, but T is constrained to
        // ServiceProcessOutputs instead of ALDENORSerializer.
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "public static T DeserializeOutputs<T>( {0}RestClient {1}RestClient, string responseData ) where T : ServiceProcessOutputs {{", projectName, lowerCaseStartCamelCaseProjectName );
        sourceCodeContextCopy.IncreaseTab();
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#if NET472" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "return JsonConvert.DeserializeObject<T>( responseData, {0}RestClient.JsonSerializerSettings );", lowerCaseStartCamelCaseProjectName );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#elif NET5_0" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "return JsonSerializer.Deserialize<T>( responseData, {0}RestClient.JsonSerializerOptions );", lowerCaseStartCamelCaseProjectName );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#endif" );
        sourceCodeContextCopy.DecreaseTab();
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "}" );
        sw.WriteLine();

        // From here on, the primitive helpers differ between branches: the NET472 line calls
        // JsonConvert without the client's JsonSerializerSettings, while the NET5_0 line still
        // passes the client's JsonSerializerOptions.
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "public static string DeserializeString( {0}RestClient {1}RestClient, string responseData ) {{", projectName, lowerCaseStartCamelCaseProjectName );
        sourceCodeContextCopy.IncreaseTab();
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#if NET472" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "return JsonConvert.DeserializeObject<string>( responseData );" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#elif NET5_0" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "return JsonSerializer.Deserialize<string>( responseData, {0}RestClient.JsonSerializerOptions );", lowerCaseStartCamelCaseProjectName );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#endif" );
        sourceCodeContextCopy.DecreaseTab();
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "}" );
        sw.WriteLine();

        // Reads a JSON array of strings into List<string>, with the same split between the two
        // targets as DeserializeString.
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "public static List<string> DeserializeStrings( {0}RestClient {1}RestClient, string responseData ) {{", projectName, lowerCaseStartCamelCaseProjectName );
        sourceCodeContextCopy.IncreaseTab();
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#if NET472" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "return JsonConvert.DeserializeObject<List<string>>( responseData );" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#elif NET5_0" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "return JsonSerializer.Deserialize<List<string>>( responseData, {0}RestClient.JsonSerializerOptions );", lowerCaseStartCamelCaseProjectName );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#endif" );
        sourceCodeContextCopy.DecreaseTab();
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "}" );
        sw.WriteLine();

        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "public static decimal DeserializeDecimal( {0}RestClient {1}RestClient, string responseData ) {{", projectName, lowerCaseStartCamelCaseProjectName );
        sourceCodeContextCopy.IncreaseTab();
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#if NET472" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "return JsonConvert.DeserializeObject<decimal>( responseData );" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#elif NET5_0" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "return JsonSerializer.Deserialize<decimal>( responseData, {0}RestClient.JsonSerializerOptions );", lowerCaseStartCamelCaseProjectName );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#endif" );
        sourceCodeContextCopy.DecreaseTab();
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "}" );
        sw.WriteLine();

        // Reads a JSON array of numbers into List<decimal>, with the same split between the two
        // targets as the scalar helper.
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "public static List<decimal> DeserializeDecimals( {0}RestClient {1}RestClient, string responseData ) {{", projectName, lowerCaseStartCamelCaseProjectName );
        sourceCodeContextCopy.IncreaseTab();
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#if NET472" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "return JsonConvert.DeserializeObject<List<decimal>>( responseData );" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#elif NET5_0" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "return JsonSerializer.Deserialize<List<decimal>>( responseData, {0}RestClient.JsonSerializerOptions );", lowerCaseStartCamelCaseProjectName );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#endif" );
        sourceCodeContextCopy.DecreaseTab();
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "}" );
        sw.WriteLine();

        // For DateTime values, how dates are written in the response is handled by whichever
        // library the generated file compiles against.
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "public static DateTime DeserializeDateTime( {0}RestClient {1}RestClient, string responseData ) {{", projectName, lowerCaseStartCamelCaseProjectName );
        sourceCodeContextCopy.IncreaseTab();
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#if NET472" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "return JsonConvert.DeserializeObject<DateTime>( responseData );" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#elif NET5_0" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "return JsonSerializer.Deserialize<DateTime>( responseData, {0}RestClient.JsonSerializerOptions );", lowerCaseStartCamelCaseProjectName );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#endif" );
        sourceCodeContextCopy.DecreaseTab();
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "}" );
        sw.WriteLine();

        // List form of DeserializeDateTime, following the same two-branch pattern.
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "public static List<DateTime> DeserializeDateTimes( {0}RestClient {1}RestClient, string responseData ) {{", projectName, lowerCaseStartCamelCaseProjectName );
        sourceCodeContextCopy.IncreaseTab();
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#if NET472" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "return JsonConvert.DeserializeObject<List<DateTime>>( responseData );" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#elif NET5_0" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "return JsonSerializer.Deserialize<List<DateTime>>( responseData, {0}RestClient.JsonSerializerOptions );", lowerCaseStartCamelCaseProjectName );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#endif" );
        sourceCodeContextCopy.DecreaseTab();
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "}" );
        sw.WriteLine();

        // The result is read as int, so the serialization library decides how non-integer or
        // out-of-range numbers are treated.
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "public static int DeserializeInteger( {0}RestClient {1}RestClient, string responseData ) {{", projectName, lowerCaseStartCamelCaseProjectName );
        sourceCodeContextCopy.IncreaseTab();
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#if NET472" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "return JsonConvert.DeserializeObject<int>( responseData );" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#elif NET5_0" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "return JsonSerializer.Deserialize<int>( responseData, {0}RestClient.JsonSerializerOptions );", lowerCaseStartCamelCaseProjectName );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#endif" );
        sourceCodeContextCopy.DecreaseTab();
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "}" );
        sw.WriteLine();

        // This is the last emitted method: unlike the others, it is followed directly by the
        // closing of the class and namespace, with no blank line after it.
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "public static List<int> DeserializeIntegers( {0}RestClient {1}RestClient, string responseData ) {{", projectName, lowerCaseStartCamelCaseProjectName );
        sourceCodeContextCopy.IncreaseTab();
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#if NET472" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "return JsonConvert.DeserializeObject<List<int>>( responseData );" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#elif NET5_0" );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "return JsonSerializer.Deserialize<List<int>>( responseData, {0}RestClient.JsonSerializerOptions );", lowerCaseStartCamelCaseProjectName );
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "#endif" );
        // The first of three DecreaseTab calls that undo the three levels opened earlier (method,
        // class, namespace), each one made just before the brace it aligns.
        sourceCodeContextCopy.DecreaseTab();
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "}" );
        // Closes the JsonUtility class at the level of its declaration.
        sourceCodeContextCopy.DecreaseTab();
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "}" );
        // Closes the namespace, which brings the indentation back to its starting amount, the same
        // level used for the using lines.
        sourceCodeContextCopy.DecreaseTab();
        sw.WriteLine( "".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "}" );
        sw.WriteLine();
        // Returns the accumulated text; the StringWriter is not reused after this.
        return sw.ToString();
    } //End of GenerateSource
}
