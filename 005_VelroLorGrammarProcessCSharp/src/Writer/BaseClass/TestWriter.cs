/*
 * Generates the C# source of a helper class named Test, placed in the project's Utility namespace,
 * and writes it to a Test.cs file under the output path. OutputClass builds the target path and
 * passes the text from GenerateSource to FileWriter.Write. GenerateSource writes the file line by
 * line into a StringWriter and prefixes each line with as many spaces as the context copy's
 * current indentation. Every IncreaseTab is paired with a later DecreaseTab, so blocks nest and
 * the last closing brace returns to the starting level. The emitted class keeps named assertions
 * in a dictionary, derives all-true, all-false and inconclusive states from their Result values,
 * and renders itself as XML.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Process.CSharp.Writer.BaseClass {
 public class TestWriter {
  /// <summary>
  /// Entry point: computes the destination path from the context, then writes the generated text
  /// there in a single call.
  /// </summary>
  public static void OutputClass( SourceCodeContext sourceCodeContext ) {
   // The verbatim string keeps the backslashes literal, so an OutputPath of C:\out and a
   // ProjectName of Demo give C:\out\Library\Demo\Utility\Test.cs.
   var sourceFileName = string.Format( @"{0}\Library\{1}\Utility\Test.cs", sourceCodeContext.OutputPath,
                                       sourceCodeContext.Project.ProjectName );
   var source = GenerateSource( sourceCodeContext );
   FileWriter.Write( sourceFileName, source );
  }

  /// <summary>
  /// Builds the whole generated file as one string, so nothing reaches disk until OutputClass
  /// passes the result on.
  /// </summary>
  private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
   var output = new StringWriter();
   // All the IncreaseTab and DecreaseTab calls below go through the object that CreateCopy
   // returns, not through the parameter passed in.
   var sourceCodeContextCopy = sourceCodeContext.CreateCopy();

   // PadLeft on an empty string yields exactly CurrentIndentationAmount spaces, which is how every
   // emitted line gets its indentation; the using lines are written at the starting level.
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using System;" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using System.IO;" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using System.Linq;" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using System.Text;" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using System.Xml;" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using System.Xml.Serialization;" );
   // A blank line separates the using block from the namespace declaration in the generated file.
   output.WriteLine();

   // This is the only WriteLine here that takes a format argument, so {0} becomes the project name
   // and the doubled brace becomes a single literal brace; adding arguments to any other call
   // would require doubling the braces in its text too.
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "namespace {0}.Utility {{",
                     sourceCodeContextCopy.Project.ProjectName );
   // The first IncreaseTab opens the namespace level; its matching DecreaseTab is the last one
   // before the final brace.
   sourceCodeContextCopy.IncreaseTab();

   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public class Test {" );
   // The second level is the class body, which every member below is written into.
   sourceCodeContextCopy.IncreaseTab();

   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// Contains boolean expressions" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
   // The emitted field maps an expression name to its assertion; it is readonly and is only
   // assigned in the generated constructor.
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "private readonly Dictionary<string, TestAssertion> _testAssertions;" );
   output.WriteLine();

   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "/// Creates a list of Test Assertions from the testAssertions dictionary" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
   // The emitted property builds a new List from the dictionary values on every read, so adding to
   // or removing from that list does not change the stored assertions.
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "public List<TestAssertion> TestAssertions {" );
   // The getter is indented one level inside the property braces, and the DecreaseTab right after
   // it restores the class level before the closing brace is written.
   sourceCodeContextCopy.IncreaseTab();
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "get { return _testAssertions.Select(entry => entry.Value).ToList(); }" );
   sourceCodeContextCopy.DecreaseTab();
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
   output.WriteLine();

   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "/// Determines if all test assertions are true" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "public bool AreAllTrue {" );
   // Two levels are opened here, one for the property and one for the get block, and both are
   // closed again before the next member.
   sourceCodeContextCopy.IncreaseTab();
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "get {" );
   sourceCodeContextCopy.IncreaseTab();
   // FirstOrDefault on a sequence of KeyValuePair returns a default pair whose Key is null when
   // nothing matches. Dictionary keys can never be null, so a null Key means no assertion has a
   // false Result.
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "var falseEntry = _testAssertions.FirstOrDefault(pair => !pair.Value.Result);" );
   // With an empty dictionary no pair matches, so the emitted AreAllTrue returns true.
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "return falseEntry.Key == null;" );
   sourceCodeContextCopy.DecreaseTab();
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
   sourceCodeContextCopy.DecreaseTab();
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
   output.WriteLine();

   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "/// Determines if all test assertions are false" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "public bool AreAllFalse {" );
   sourceCodeContextCopy.IncreaseTab();
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "get {" );
   sourceCodeContextCopy.IncreaseTab();
   // This mirrors AreAllTrue: a null Key means no assertion has a true Result. An empty dictionary
   // therefore makes AreAllFalse true as well.
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "var trueEntry = _testAssertions.FirstOrDefault(pair => pair.Value.Result);" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "return trueEntry.Key == null;" );
   sourceCodeContextCopy.DecreaseTab();
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
   sourceCodeContextCopy.DecreaseTab();
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
   output.WriteLine();

   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "/// Determines if all test assertions are inconclusive" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "public bool IsInconclusive {" );
   sourceCodeContextCopy.IncreaseTab();
   // Inconclusive means the results are mixed. For example, results true and false give AreAllTrue
   // false and AreAllFalse false, so IsInconclusive is true. An empty dictionary makes both true,
   // so IsInconclusive is false.
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "get { return !AreAllTrue && !AreAllFalse; }" );
   sourceCodeContextCopy.DecreaseTab();
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
   output.WriteLine();

   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "/// Default parameter-less constructor" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
   // The emitted constructor is the only place the readonly dictionary is created, so every other
   // generated member can rely on it being non-null.
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public Test() {" );
   sourceCodeContextCopy.IncreaseTab();
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "_testAssertions = new Dictionary<string, TestAssertion>();" );
   sourceCodeContextCopy.DecreaseTab();
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
   output.WriteLine();

   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// Add a test assertion" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "/// <param name=\"expressionName\"></param>" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "/// <param name=\"expression\"></param>" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "public void Add( string expressionName, TestAssertion expression ) {" );
   sourceCodeContextCopy.IncreaseTab();
   // The emitted Add uses the indexer rather than Dictionary.Add, so adding a name that already
   // exists replaces the earlier assertion instead of throwing. A null name still throws
   // ArgumentNullException.
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "_testAssertions[expressionName] = expression;" );
   sourceCodeContextCopy.DecreaseTab();
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
   output.WriteLine();

   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// Returns a test assertion" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "/// <param name=\"expressionName\"></param>" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <returns></returns>" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "public TestAssertion Get( string expressionName ) {" );
   sourceCodeContextCopy.IncreaseTab();
   // The emitted Get reads through the indexer, so an unknown name throws KeyNotFoundException
   // instead of returning null.
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "return _testAssertions[expressionName];" );
   sourceCodeContextCopy.DecreaseTab();
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
   output.WriteLine();

   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "/// Determines is a single expression is true" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "/// <param name=\"expressionName\"></param>" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "/// <returns value=\"bool\"></returns>" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "public bool IsTrue( string expressionName ) {" );
   sourceCodeContextCopy.IncreaseTab();
   // The emitted IsTrue returns the stored assertion's Result directly, and an unknown name throws
   // KeyNotFoundException just as in Get.
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "return _testAssertions[expressionName].Result;" );
   sourceCodeContextCopy.DecreaseTab();
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
   output.WriteLine();

   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "/// Determines is a single expression is false" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "/// <param name=\"expressionName\"></param>" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "/// <returns value=\"bool\"></returns>" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "public bool IsFalse( string expressionName ) {" );
   sourceCodeContextCopy.IncreaseTab();
   // The emitted IsFalse is the negation of the same lookup, so for a known name IsTrue and
   // IsFalse always disagree.
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "return !_testAssertions[expressionName].Result;" );
   sourceCodeContextCopy.DecreaseTab();
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
   output.WriteLine();

   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "/// Creates a string representation of the Test Object" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <returns></returns>" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "public override string ToString() {" );
   sourceCodeContextCopy.IncreaseTab();
   // The emitted ToString creates an XmlSerializer for the runtime type, so a derived class is
   // serialized with its own members.
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "return SerializeToXml(this, new XmlSerializer(GetType()));" );
   sourceCodeContextCopy.DecreaseTab();
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
   output.WriteLine();

   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "/// Serializes Test Object to an XML string" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "/// <param name=\"entityInstance\"></param>" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "/// <param name=\"typeSpecificXmlSerializer\"></param>" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <returns></returns>" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "protected string SerializeToXml( object entityInstance, XmlSerializer typeSpecificXmlSerializer ) {" );
   sourceCodeContextCopy.IncreaseTab();
   // The emitted code maps an empty prefix to an empty namespace, which keeps XmlSerializer from
   // adding its default xsi and xsd namespace declarations to the root element.
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "var xmlNameSpaces = new XmlSerializerNamespaces();" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "xmlNameSpaces.Add(string.Empty, string.Empty);" );
   output.WriteLine();
   // In the emitted settings, Indent gives line-broken, nested output and OmitXmlDeclaration drops
   // the leading <?xml ...?> line. This object initializer is the only block below class level
   // that is indented without braces of its own.
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "var xmlWriterSettings = new XmlWriterSettings {" );
   sourceCodeContextCopy.IncreaseTab();
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "Indent = true," );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "OmitXmlDeclaration = true" );
   sourceCodeContextCopy.DecreaseTab();
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "};" );
   output.WriteLine();
   // The emitted XmlWriter writes into a StringWriter, so the serialized text can be returned as a
   // string without touching a file.
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "var xmlStringWriter = new StringWriter();" );
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "var xmlWriter = XmlWriter.Create(xmlStringWriter, xmlWriterSettings);" );
   output.WriteLine();
   // The namespaces object from above is passed to Serialize here, so its empty mapping applies to
   // this serialization.
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "typeSpecificXmlSerializer.Serialize(xmlWriter, entityInstance, xmlNameSpaces);" );
   output.WriteLine();
   // The emitted method returns whatever text the StringWriter holds after Serialize returns.
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                     "return xmlStringWriter.ToString();" );
   // These three DecreaseTab calls close, in order, the method body, the class and the namespace.
   // Together they balance the two opening IncreaseTab calls and the one before this method's
   // body.
   sourceCodeContextCopy.DecreaseTab();
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
   sourceCodeContextCopy.DecreaseTab();
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
   sourceCodeContextCopy.DecreaseTab();
   output.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

   // The result is the full generated file as one string; OutputClass hands it to
   // FileWriter.Write.
   return output.ToString();
  }
 }
}
