/*
 * Generates the C# source of the ALDENORFile model class and writes it to disk. OutputClass builds
 * a fixed output path from the context's OutputPath, asks GenerateSource for the text, and passes
 * both to FileWriter.Write. GenerateSource writes the class line by line into a StringWriter. Each
 * line is prefixed with spaces counted from a private copy of the context, whose indentation is
 * raised and lowered around every braced block. The emitted class combines a lazily loaded,
 * change-tracked content property backed by ALDENORFileRepository with XML helpers whose output
 * and parsing both centre on RelativeFilePath.
 */
using System.IO;

using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass
{
    /// <summary>
    /// Holds no fields; both members are static, and any state used while generating lives in
    /// locals of GenerateSource.
    /// </summary>
    public class ALDENORFileWriter
    {
        /// <summary>
        /// Generation and file output run in that order. The source text is fully built in memory
        /// before FileWriter.Write is reached, so an exception inside GenerateSource ends the call
        /// before any write is attempted.
        /// </summary>
        public static void OutputClass( SourceCodeContext sourceCodeContext )
        {
            // The generated class always lands at this fixed location under the output root, so
            // rerunning the plugin overwrites the previous ALDENORFile.cs.
            string outputPath = $"{sourceCodeContext.OutputPath}\\Library\\VelroLor.Core\\Model\\ALDENORFile.cs";
            string source = GenerateSource( sourceCodeContext );

            // The path is OutputPath with backslash-separated segments appended by plain string
            // interpolation. For example, an OutputPath of out gives
            // out\Library\VelroLor.Core\Model\ALDENORFile.cs.
            FileWriter.Write( outputPath, source );
        }

        /// <summary>
        /// Builds the complete text of ALDENORFile.cs. Every IncreaseTab is matched by a DecreaseTab
        /// before the matching closing brace is written. Removing or reordering one pair shifts the
        /// indentation of everything after it.
        /// </summary>
        private static string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            // Collects the whole generated file, and its ToString at the end is the return value.
            // WriteLine ends each line with Environment.NewLine, so the generated file uses the
            // line ending of the platform the generator runs on.
            var stringWriter = new StringWriter();

            // Create a copy of the Source Code Context, this way this object can use the indentation levels
            // without them affecting the base context
            var localContext = sourceCodeContext.CreateCopy();
            
            // Every emitted line is an empty string padded to CurrentIndentationAmount spaces,
            // followed by the text. PadLeft throws ArgumentOutOfRangeException for a negative
            // count, so the level must never drop below zero through an extra DecreaseTab.
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "using System;" );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "using System.IO;" );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "using System.Text;" );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "using System.Xml;" );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "using System.Xml.Serialization;" );
            stringWriter.WriteLine();

            // The JSON serializer namespace is chosen at compile time of the generated code,
            // depending on the target framework

            // The using lines inside the conditional block are indented manually for readability
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "#if NET472" );
            // Raises the level only for this branch's single using line and lowers it before the
            // next directive, so #if, #elif and #endif all stay at the outer level.
            localContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "using Newtonsoft.Json;" );
            localContext.DecreaseTab();
            // The JsonIgnore attribute on Base64Content further down resolves through whichever of
            // these two namespaces the active branch brings in.
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "#elif NET5_0" );
            localContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "using System.Text.Json.Serialization;" );
            localContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "#endif" );
            stringWriter.WriteLine();

            // ALDENORFileRepository and RepositoryStatus are referenced unqualified in the
            // generated class, so they must resolve through this using or through the enclosing
            // namespace.
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "using VelroLor.Core.Repository;" );
            stringWriter.WriteLine();

            // Opening the namespace raises the level once, and opening the class raises it once
            // more. Members are therefore written two steps in, method bodies three, and the body
            // of the getter's if block five. The two matching DecreaseTab calls sit at the very
            // end of the method.
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "namespace VelroLor.Core.Model {" );
            localContext.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "public class ALDENORFile {" );
            localContext.IncreaseTab();

            // The parameterless constructor always goes through the initializing path, so a plain
            // new ALDENORFile() gets a fresh Guid string as its RelativeFilePath.
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "public ALDENORFile() : this( false ) {}" );
            stringWriter.WriteLine();

            // Passing true skips the Guid assignment and leaves RelativeFilePath null until
            // something sets it. Passing false behaves exactly like the parameterless constructor.
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "public ALDENORFile( bool skipInitialization ) {" );
            localContext.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( !skipInitialization ) {" );
            localContext.IncreaseTab();

            // Guid.ToString() produces the hyphenated 36-character form, so a new instance gets a
            // path with no folder or extension. The repository Read and Delete calls later use
            // that same text as their key.
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "RelativeFilePath = Guid.NewGuid().ToString();" );

            localContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

            localContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            // Used when the path is already known, as when CreateInstanceFromXmlNode rebuilds an
            // instance from XML. No Guid is generated on this path.
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "public ALDENORFile( string relativeFilePath ) {" );
            localContext.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "RelativeFilePath = relativeFilePath;" );

            localContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            // RelativeFilePath is the only one of these properties that XmlSerializer writes,
            // because it serializes public read/write members and the others are internal or
            // private. It is also the key passed to the repository Read and Delete calls.
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "public string RelativeFilePath { get; set; }" );
            stringWriter.WriteLine();

            // The Base64Content setter sets HasChanges to true when the value differs. Nothing in
            // the generated class sets it back to false.
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "internal bool HasChanges { get; set; }" );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "internal int NextVersionNumber { get; set; }" );
            stringWriter.WriteLine();

            // Backing store for Base64Content. Null or empty means the content has not been loaded
            // yet, which is what triggers the repository read in the getter.
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "private string _base64Content { get; set; }" );
            stringWriter.WriteLine();
            
            // The content is only read from the repository while queries are allowed

            // The [XmlIgnore] prevents the serialized XML from containing the data that was loaded from
            // the File

            // GetContent/SetContent give tests access to the internal content property

            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "[XmlIgnore, JsonIgnore]" );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "internal string Base64Content {" );
            localContext.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "get {" );
            localContext.IncreaseTab();

            // On a new instance _base64Content is null, so the first get with queries allowed
            // reads the repository by RelativeFilePath and caches the result; later gets return
            // the cached string. With queries disallowed the getter returns null without reading,
            // and if the repository returns an empty string, every get reads again.
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( string.IsNullOrEmpty( _base64Content ) && RepositoryStatus.QueriesAllowed ) {" );
            localContext.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "_base64Content = ALDENORFileRepository.Read( RelativeFilePath );" );

            localContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "return _base64Content;" );

            localContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "set {" );
            localContext.IncreaseTab();

            // The comparison runs before the assignment, so HasChanges only turns true for a
            // different value. Assigning the same string leaves HasChanges as it was.
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( _base64Content != value ) {" );
            localContext.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "HasChanges = true;" );

            localContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "_base64Content = value;" );
            // This check runs on every set, including a set that did not change the value. It only
            // adds the instance when the repository does not already report it as existing.
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( !ALDENORFileRepository.DoesFileExist( this ) ) {" );
            localContext.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "ALDENORFileRepository.AddFile( this );" );

            localContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

            localContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

            localContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            // Removes by RelativeFilePath only. The in-memory instance, its cached content and
            // HasChanges stay as they are.
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "public void Delete() {" );
            localContext.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "ALDENORFileRepository.Delete( RelativeFilePath );" );

            localContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "#region XmlSerialization Support" );
            stringWriter.WriteLine();
            
            // The XML serialization helpers are implemented manually since the XmlSerializer needs
            // the type of the class in its constructor

            // Write XML To String ////////////////////////////////////////////////////////////////////////
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "public override string ToString() {" );
            localContext.IncreaseTab();

            // GetType() rather than typeof(ALDENORFile) is used, so a derived type is serialized with
            // its own members.
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "return SerializeToXml( this, new XmlSerializer( GetType() ) );" );

            localContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            // Load From Serialized XML String ////////////////////////////////////////////////////////////
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// Deserializes any Entity from the Entity's serialized XML" );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// <param name=\"serializedXml\">Serialized XML version of the Entity</param>" );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// <param name=\"typeSpecificXmlSerializer\">XML Serializer capable of deserializing the Entity</param>" );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// <returns>An object instance deserialized from the serialized XML</returns>" );
            // The caller supplies a serializer built for the concrete type and must cast the
            // returned object. The XML string is turned into UTF-8 bytes and read back through a
            // MemoryStream. A null string fails in the encoder with ArgumentNullException before
            // the serializer runs.
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "public static object DeserializeFromXml( string serializedXml, XmlSerializer typeSpecificXmlSerializer ) {" );
            localContext.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// Convert the XML string into a byte array" );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var memoryStream = new MemoryStream( StringToUtf8ByteArray( serializedXml ) );" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// Return the object deserialized from the byte array" );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "return typeSpecificXmlSerializer.Deserialize( memoryStream );" );

            localContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            // Serialize To XML ///////////////////////////////////////////////////////////////////////////
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "protected string SerializeToXml( object entityInstance, XmlSerializer typeSpecificXmlSerializer ) {" );
            localContext.IncreaseTab();

            // Mapping the empty prefix to the empty namespace keeps XmlSerializer from adding its
            // default xsi and xsd namespace declarations to the root element.
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var xmlNameSpaces = new XmlSerializerNamespaces();" );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "xmlNameSpaces.Add( string.Empty, string.Empty );" );
            stringWriter.WriteLine();

            // Indent spreads the output across lines, and OmitXmlDeclaration drops the leading XML
            // declaration, so the returned text starts directly with the root element.
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var xmlWriterSettings = new XmlWriterSettings {" );
            localContext.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "Indent = true," );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "OmitXmlDeclaration = true" );

            localContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "};" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var xmlStringWriter = new StringWriter();" );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var xmlWriter = XmlWriter.Create( xmlStringWriter, xmlWriterSettings );" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "typeSpecificXmlSerializer.Serialize( xmlWriter, entityInstance, xmlNameSpaces );" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "return xmlStringWriter.ToString();" );

            localContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            // Converts the source string into a UTF8 formatted byte array ////////////////////////////////
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// Converts the Source String into UTF8 Byte array" );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// <param name=\"sourceString\">String to convert into a UTF8 encoded byte array</param>" );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// <returns>A UTF8 byte array</returns>" );
            // GetBytes does not prepend a byte order mark, so the stream given to Deserialize
            // starts with the first character of the XML. An empty string gives an empty array.
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "private static Byte[] StringToUtf8ByteArray( String sourceString ) {" );
            localContext.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// Use the UTF8 encoding to convert the string into a byte array" );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var encoding = new UTF8Encoding();" );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var byteArray = encoding.GetBytes( sourceString );" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// Return the byte array" );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "return byteArray;" );

            localContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "#endregion" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "#region Xml Support" );
            stringWriter.WriteLine();

            // Expects the owner element, not the ALDENORFile element itself. A null owner, or one
            // with no child nodes, yields null; otherwise only the first child is parsed and any
            // further children are ignored.
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "public static ALDENORFile LoadFromXmlNode( XmlNode serializedOwnerXmlNode ) {" );
            localContext.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if( serializedOwnerXmlNode == null || serializedOwnerXmlNode.ChildNodes.Count == 0 ) {" );
            localContext.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "return null;" );

            localContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "return CreateInstanceFromXmlNode( serializedOwnerXmlNode.FirstChild );" );

            localContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            // A node whose RelativeFilePath child contains docs/a.bin yields new
            // ALDENORFile("docs/a.bin"). A missing RelativeFilePath child, or one with empty text,
            // falls back to the parameterless constructor, which assigns a fresh Guid string
            // instead.
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "private static ALDENORFile CreateInstanceFromXmlNode( XmlNode serializedOwnerXmlNode ) {" );
            localContext.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var relativeFilePath = string.Empty;" );
            // SelectSingleNode with a bare name looks only at direct child elements named
            // RelativeFilePath, and the first match wins when there are several. The same query
            // runs twice: once to test for the node and once to read its text.
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if( serializedOwnerXmlNode.SelectSingleNode( \"RelativeFilePath\" ) != null ) {" );
            localContext.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "relativeFilePath = serializedOwnerXmlNode.SelectSingleNode( \"RelativeFilePath\" ).InnerText;" );

            localContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if( relativeFilePath == string.Empty ) {" );
            localContext.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "return new ALDENORFile();" );

            localContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "return new ALDENORFile( relativeFilePath );" );

            localContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "#endregion" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "#region Unit Test Support" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// Originally Content was a public property but during testing Entity Framework attempted to create" );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// a column for this property therefore I needed to make it internal.  That being said I needed to create" );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// helper methods in order to get/set Content for testing purposes only." );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// <returns></returns>" );
            // GetContent goes through the Base64Content getter, so calling it can trigger the lazy
            // repository read. SetContent goes through the setter, so it can set HasChanges and
            // register the instance with the repository.
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "public string GetContent() {" );
            localContext.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "return Base64Content;" );

            localContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "public void SetContent( string content ) {" );
            localContext.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "Base64Content = content;" );

            localContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "#endregion" );

            // These two decreases undo the class and namespace increases from the top. Because
            // every pair above is balanced, the level ends back where the copy started.
            localContext.DecreaseTab();
            
            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

            localContext.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
            
            // GenerateSource does not write to disk itself. OutputClass is its only caller and
            // performs the write.
            return stringWriter.ToString();
        }
    }
}
