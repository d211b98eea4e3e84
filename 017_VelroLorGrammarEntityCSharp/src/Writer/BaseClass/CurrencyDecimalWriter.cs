/*
 * Generates the C# source of an abstract CurrencyDecimal model class for one project and writes it
 * to that project's Model folder. OutputClass builds the target path from the context, asks
 * GenerateSource for the text, then hands both to FileWriter. GenerateSource emits the class one
 * line at a time into a StringWriter. Each line is prefixed with spaces from the context's current
 * indentation, which is raised and lowered around every block it opens and closes. The emitted
 * class pairs an unrounded decimal with a currency definition whose minor units decide rounding.
 * Comparison, equality, hashing, text and XML output are all based on the rounded amount.
 */
using System.IO;
using VelroLor.Grammar;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Entity;
using VelroLor.Grammar.Entity.CSharp;
using VelroLor.Grammar.Entity.CSharp.Writer;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass
{
    /// <summary>
    /// Holds only the two static methods and keeps no state between calls, so each OutputClass call
    /// regenerates the whole file from the context it is given.
    /// </summary>
    public class CurrencyDecimalWriter
    {
        /// <summary>
        /// Builds the path with hard-coded backslash separators and no checks on the segments; for
        /// OutputPath "C:\gen" and ProjectName "Billing" it becomes
        /// "C:\gen\Library\Billing\Model\CurrencyDecimal.cs". The namespace emitted in the source
        /// uses the same ProjectName, so the folder and the namespace stay in step.
        /// </summary>
        public static void OutputClass( SourceCodeContext sourceCodeContext ) {
            var outputFullPath = $"{sourceCodeContext.OutputPath}\\Library\\{sourceCodeContext.Project.ProjectName}\\Model\\CurrencyDecimal.cs";
            // The source is built completely in memory before the write, so an exception while
            // generating means FileWriter.Write is never reached by this call.
            string sourceCode = GenerateSource( sourceCodeContext );

            // FileWriter receives the finished text and the path; the generator itself opens no
            // file.
            FileWriter.Write( outputFullPath, sourceCode );
        }

        /// <summary>
        /// Returns the whole file as one string. Each emitted line is "".PadLeft(n) followed by the
        /// code, that is n spaces and then the text. IncreaseTab and DecreaseTab change n, and
        /// every IncreaseTab below has a matching DecreaseTab, so the last closing brace is written
        /// at the indentation the copy started with.
        /// </summary>
        private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
            StringWriter stringWriter = new StringWriter();

            // All of the IncreaseTab and DecreaseTab calls below are made on the object CreateCopy
            // returns, not on the context passed in to this method.
            var localSourceCodeContext = sourceCodeContext.CreateCopy();

            // Namespace Specification
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "using System;" );
            // These usings are written at the starting indentation, before any IncreaseTab, so in
            // the generated file they sit outside the namespace block.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "using System.Globalization;" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "using System.IO;" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "using System.Text;" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "using System.Xml;" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "using System.Xml.Serialization;" );
            stringWriter.WriteLine();
            // The blank lines divide the usings into system, configuration and VelroLor groups in
            // the generated file.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "using Configuration;" );
            stringWriter.WriteLine();
            // The generated class names CurrencyDefinition, SystemConfiguration and AppSettings
            // without qualifiers, so each of them has to resolve through the usings written here
            // or through the generated namespace.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Configuration;" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Common.Model;" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Utility;" );
            stringWriter.WriteLine();

            // Namespace Block
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "namespace {0}.Model {{", localSourceCodeContext.Project.ProjectName );
            // Everything written from here until the final two DecreaseTab calls is one level
            // deeper, inside the namespace.
            localSourceCodeContext.IncreaseTab();

            // No format argument is passed on this line, so the single brace is written as it
            // stands; adding an argument here or on any later line would require doubling every
            // brace in that literal. The class is abstract and declares ICloneable, which leaves
            // Clone to the concrete subclasses.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public abstract class CurrencyDecimal : ICloneable, IComparable<CurrencyDecimal> {");
            localSourceCodeContext.IncreaseTab();

            // Private Fields / Properties
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "// Internal VelroLor.Core.Common.CurrencyDefinition instance" );
            // The definition is private and is replaced only through
            // RefreshInternalCurrencyDefinitionInstance. The Id and Code getters read straight
            // from it, so both depend on a definition having been loaded.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "private CurrencyDefinition _currencyDefinition;" );
            // Public and settable, but every refresh overwrites it with the definition's
            // MinorUnits; a value set by hand lasts only until the next Id or Code assignment.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public int NumberOfDecimalPlaces { get; set; }" );
            stringWriter.WriteLine();
            // XmlIgnore keeps the unrounded amount out of the XML, and the amount travels as
            // RoundedDecimal instead. A round trip therefore stores the rounded figure: RawDecimal
            // 10.456 with two places comes back as 10.46.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "[XmlIgnore]" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public decimal RawDecimal { get; set; }" );
            stringWriter.WriteLine();

            // The /// lines are plain string literals to this generator and are copied verbatim
            // into the generated file, so any change to their wording or cref targets is made in
            // these literals.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///     <para>" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///     Retrieves the" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///     <see cref=\"HistoryMaterializer.Model.CurrencyDecimal.Id\" /> value of" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///     the <see langword=\"internal\" />" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///     </para>" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///     <para>VelroLor.Core.Common.CurrencyDefinition instance</para>" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // Id is an int view of the loaded definition: reading it returns that definition's Id,
            // and writing it replaces the definition.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public int Id {" );
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "get { return _currencyDefinition.Id; }" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "set {" );
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "// Due to the DMU defaulting the foreign key to 0, an exception must me thrown because of" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "// bad data in the database." );
            // A zero Id is refused with an exception before anything is loaded, so the current
            // definition, Symbol and NumberOfDecimalPlaces stay as they were.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "if ( value == 0 ) {" );
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "throw new ApplicationException( \"Error: Nullable currency Id cannot be zero.\" );" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
            // Build.GenerateRepository decides at generation time what the Id setter loads. When
            // it is true, the emitted setter calls CurrencyDefinition.Load with the given Id. When
            // it is false, the setter switches to CurrencyDefinition.USD, so every non-zero Id
            // produces that same definition.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "RefreshInternalCurrencyDefinitionInstance( " + (localSourceCodeContext.Build.GenerateRepository ? "CurrencyDefinition.Load( value )" : "CurrencyDefinition.USD") + " );" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///     <para>" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///         <para>" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///         Retrieves the" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///         <see cref=\"HistoryMaterializer.Model.CurrencyDecimal.Symbol\" />" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///         </para>" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///         <para>value of the <see langword=\"internal\" /></para>" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///     </para>" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///     <para>VelroLor.Core.Common.CurrencyDefinition instance</para>" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // Symbol is a plain auto-property rather than a view of the definition.
            // RefreshInternalCurrencyDefinitionInstance copies the definition's symbol into it,
            // and a later direct assignment changes only this copy.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public string Symbol { get; set; }" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///     <para>Used to \"load\" the <see langword=\"internal\" /></para>" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///     <para>" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///     VelroLor.Core.Common.CurrencyDefinition instance and used to" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///     retrieve the" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///     <see cref=\"HistoryMaterializer.Model.CurrencyDecimal.Code\" /> value" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///     of the <see langword=\"internal\" /> VelroLor.Core.Currency" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///     instance" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///     </para>" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // Reading Code returns the loaded definition's code. Assigning it looks up a
            // definition through CurrencyDefinition.FindByCode and then refreshes Symbol and
            // NumberOfDecimalPlaces from the result. This setter is also the path the constructors
            // take through RetrieveSystemCurrencyCode.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public string Code {" );
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "get { return _currencyDefinition.Code; }" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "// Use the provided Code value to populate the internal VelroLor.Core.Common.CurrencyDefinition instance" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "set { RefreshInternalCurrencyDefinitionInstance( CurrencyDefinition.FindByCode( value ) ); }" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
            // Rounds on every read and never stores the result. MidpointRounding.AwayFromZero
            // moves an exact halfway value outward in magnitude. With two places, 2.345 gives 2.35
            // and -2.345 gives -2.35, where the default banker's rounding would give 2.34; with
            // zero places, 2.5 gives 3.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public decimal RoundedDecimal {" );
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "get { return Math.Round( RawDecimal, NumberOfDecimalPlaces, MidpointRounding.AwayFromZero ); }" );
            // XmlSerializer writes only public properties that have both get and set, so this
            // setter keeps RoundedDecimal in the XML. A value read back into it is stored in
            // RawDecimal, which the getter rounds again.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "set { RawDecimal = value; }" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );

            // Constructors
            stringWriter.WriteLine();
            // Both constructors call RetrieveSystemCurrencyCode, which assigns Code and, through
            // it, loads the configured currency. A new instance therefore has its Symbol and
            // NumberOfDecimalPlaces set before any caller code runs.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public CurrencyDecimal() {" );
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "RetrieveSystemCurrencyCode();" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );

            stringWriter.WriteLine();
            // The amount is stored unrounded, and rounding to the currency's places happens only
            // when RoundedDecimal is read. Swapping these two statements would give the same
            // result.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public CurrencyDecimal( decimal decimalAmount ) {" );
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "RawDecimal = decimalAmount;" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "RetrieveSystemCurrencyCode();" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );

            // ICloneable Implementation
            stringWriter.WriteLine();
            // The #region and #endregion lines only group members in the generated file and have
            // no effect on how it compiles.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "#region ICloneable Implementation" );
            stringWriter.WriteLine();
            // Declared abstract, so each concrete subclass decides how a copy is made.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public abstract object Clone();" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "#endregion" );

            // IComparable Implementation
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "#region IComparable Implementation" );
            stringWriter.WriteLine();
            // Orders by the rounded amounts only; the currencies are never compared. With two
            // places, 1.004 and 1.0 both round to 1.00 and compare as 0, while 1.005 rounds to
            // 1.01 and compares above both.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public int CompareTo( CurrencyDecimal comparisonCurrency ) {" );
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return decimal.Compare( RoundedDecimal, comparisonCurrency.RoundedDecimal );" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "#endregion" );

            // Object.System Overrides
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public override string ToString() {" );
            localSourceCodeContext.IncreaseTab();
            // InvariantCulture keeps a period as the decimal separator whatever the current
            // culture is, so 2.345 at two places always prints as "2.35".
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return RoundedDecimal.ToString( CultureInfo.InvariantCulture );" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );

            // Private Methods
            stringWriter.WriteLine();
            // This is the only method that assigns _currencyDefinition. Symbol and
            // NumberOfDecimalPlaces are copied from the new definition right after, so they always
            // match it. For a definition whose MinorUnits is 0, RoundedDecimal then turns 1234.56
            // into 1235.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "private void RefreshInternalCurrencyDefinitionInstance( CurrencyDefinition currencyDefinition ) {" );
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "_currencyDefinition = currencyDefinition;" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "// Copy values from internal Currency instance" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "Symbol = _currencyDefinition.Symbol;" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "NumberOfDecimalPlaces = _currencyDefinition.MinorUnits;" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
            // Reads the "CurrencyCode" setting and assigns it to Code. Which configuration source
            // is used depends on the target framework symbol when the generated file is compiled:
            // NET472 uses SystemConfiguration and NET5_0 uses AppSettings. With neither symbol
            // defined the body compiles empty, no currency is loaded and NumberOfDecimalPlaces
            // stays 0.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "protected void RetrieveSystemCurrencyCode() {" );
            localSourceCodeContext.IncreaseTab();
            // The directives are written with the same indentation as code; C# allows whitespace
            // before a preprocessor directive, so the indented lines still compile.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "#if NET472" );
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "Code = SystemConfiguration.Instance.GetSettingString( \"CurrencyCode\" );" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "#elif NET5_0" );
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "Code = AppSettings.Instance.GetSettingString( \"CurrencyCode\" );" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "#endif" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );

            stringWriter.WriteLine();
            // The methods in this region take the serializer as a parameter, so the base class
            // never has to know the concrete subclass it is reading or writing.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "#region XmlSerialization Support" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// Deserializes any Entity from the Entity's serialized XML" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"serializedXml\">" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// Serialized XML version of the Entity" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// </param>" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"typeSpecificXmlSerializer\">" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// XML Serializer capable of deserializing the Entity" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// </param>" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <returns>" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// An object instance deserialized from the serialized XML" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// </returns>" );
            // Static so it can be called without an instance. The caller supplies a serializer
            // built for the concrete type and casts the returned object. The string is turned into
            // UTF-8 bytes and read back through a MemoryStream, so the XML is parsed from bytes
            // rather than from the string directly.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public static object DeserializeFromXml( string serializedXml, XmlSerializer typeSpecificXmlSerializer ) {" );
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "// Convert the XML string into a byte array" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "var memoryStream = new MemoryStream( StringToUtf8ByteArray( serializedXml ) );" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "// Return the object deserialized from the byte array" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return typeSpecificXmlSerializer.Deserialize( memoryStream );" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
            // Writes any instance as XML text through the serializer the subclass passes in, and
            // returns the text collected by the StringWriter.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "protected string SerializeToXml( object entityInstance, XmlSerializer typeSpecificXmlSerializer ) {" );
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "var xmlNameSpaces = new XmlSerializerNamespaces();" );
            // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding its
            // xmlns:xsi and xmlns:xsd attributes to the root element.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "xmlNameSpaces.Add( string.Empty, string.Empty );" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "var xmlWriterSettings = new XmlWriterSettings {" );
            localSourceCodeContext.IncreaseTab();
            // With Indent and OmitXmlDeclaration set, the output is nested, line-broken XML that
            // starts directly with the root element and has no leading <?xml ... ?> line.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "Indent = true," );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "OmitXmlDeclaration = true" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "};" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "var xmlStringWriter = new StringWriter();" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "var xmlWriter = XmlWriter.Create( xmlStringWriter, xmlWriterSettings );" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "typeSpecificXmlSerializer.Serialize( xmlWriter, entityInstance, xmlNameSpaces );" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return xmlStringWriter.ToString();" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// Converts the Source <see cref=\"String\" /> into UTF8" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <see cref=\"Byte\" /> array" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"sourceString\">" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <see cref=\"String\" /> to convert into a UTF8 encoded" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <see langword=\"byte\" /> array" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// </param>" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <returns>" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// A UTF8 <see langword=\"byte\" /> array" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// </returns>" );
            // Used by DeserializeFromXml to turn the XML text into the bytes the MemoryStream
            // reads.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "private static byte[] StringToUtf8ByteArray( string sourceString ) {" );
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "// Use the UTF8 encoding to convert the string into a byte array" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "var encoding = new UTF8Encoding();" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "var byteArray = encoding.GetBytes( sourceString );" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "// Return the byte array" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return byteArray;" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "#endregion" );
            
            // Equality Implementation
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "#region Equality Support" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public override bool Equals( object obj ) {" );
            localSourceCodeContext.IncreaseTab();
            // The type test rejects null and any other type before the cast, then hands over to
            // the typed overload below.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return obj is CurrencyDecimal && Equals( ( CurrencyDecimal ) obj );" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
            // Equality uses the same rounded amounts as CompareTo, so two instances in different
            // currencies are equal whenever their rounded figures match; with two places, 3.141
            // and 3.14 are equal.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public bool Equals( CurrencyDecimal comparisonCurrency ) {" );
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "if ( ReferenceEquals( comparisonCurrency, null ) ) {" );
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return false;" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();            
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return RoundedDecimal == comparisonCurrency.RoundedDecimal;" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public override int GetHashCode() {" );
            localSourceCodeContext.IncreaseTab();
            // Hashes the rounded value that Equals compares, so two equal instances give the same
            // hash code.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return RoundedDecimal.GetHashCode();" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
            // A null left operand is equal only to a null right operand. Otherwise Equals decides,
            // and it returns false when the right operand is null.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public static bool operator ==( CurrencyDecimal leftOperand, CurrencyDecimal rightOperand ) {" );
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "if ( ReferenceEquals( leftOperand, null ) ) {" );
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return ReferenceEquals( rightOperand, null );" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();            
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return leftOperand.Equals( rightOperand );" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public static bool operator !=( CurrencyDecimal leftOperand, CurrencyDecimal rightOperand ) {" );
            localSourceCodeContext.IncreaseTab();
            // This test goes through the == operator above. For a non-null left operand it ends in
            // Equals with null and returns false, so only a null left operand takes this branch.
            // There the result is true unless the right operand is also null.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "if ( leftOperand == null ) {" );
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return !ReferenceEquals( rightOperand, null );" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();            
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return !leftOperand.Equals( rightOperand );" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "#endregion" );

            // These two DecreaseTab calls undo the two made after the namespace and class lines,
            // so the closing braces line up with the lines that opened them.
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );

            // Returns everything written, with each line ended by the newline that WriteLine adds.
            return stringWriter.ToString();
        }
    }
}
