/*
 * Generates the C# source of a shared REST client base for one project and writes it to disk.
 * OutputClass picks the target path and passes the whole context to GenerateSource, which builds
 * the text line by line in memory and returns it. The generated file holds an interface and an
 * abstract class implementing it, both inside a RestServiceReference namespace. That class lazily
 * builds and caches JSON converters and serializer settings, builds Basic and API key credentials
 * from configured security definitions, and leaves the base URL lookup to subclasses. Conditional
 * blocks in the output pick Newtonsoft.Json under NET472 and System.Text.Json under NET5_0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Writer.BaseClass
{
    /// <summary>
    /// Stateless code generator: both methods are static and all working state lives in locals, so
    /// it can be called once per project without setup.
    /// </summary>
    public class RestProjectClientWriter
    {
        /// <summary>
        /// Entry point: computes the output path from the context, generates the text, then writes
        /// it, so the file is written only after generation has finished without throwing.
        /// </summary>
        public static void OutputClass( SourceCodeContext sourceCodeContext )
        {
            // The path is built with literal backslashes and the project name used twice. For
            // OutputPath "gen" and ProjectName "Orders" it gives
            // "gen\Library\Orders\RestServiceReference\OrdersRestClient.cs".
            var outputFile = string.Format( "{0}\\Library\\{1}\\RestServiceReference\\{1}RestClient.cs", sourceCodeContext.OutputPath, sourceCodeContext.Project.ProjectName );

            var classCode = GenerateSource( sourceCodeContext );

            // FileWriter.Write receives the complete text in one call; the generated class name
            // matches the file name because both come from ProjectName.
            FileWriter.Write( outputFile, classCode );
        }

        /// <summary>
        /// Builds the whole generated file as one string. Indentation is tracked on a context
        /// object and turned into leading spaces on every line, so each IncreaseTab must be matched
        /// by a DecreaseTab before the closing brace of that block is written.
        /// </summary>
        private static string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            // StringWriter collects the lines in memory; WriteLine appends the platform newline
            // after each one.
            var sw = new StringWriter();

            // All IncreaseTab and DecreaseTab calls below go to the object returned by CreateCopy,
            // not to the context passed in. The passed context is still read directly for
            // Project.ProjectName.
            var newContext = sourceCodeContext.CreateCopy();
            // "".PadLeft(n) yields n spaces, so each emitted line starts with as many spaces as
            // CurrentIndentationAmount holds at that moment; for n = 0 the line is unindented.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "using Configuration;" );
            sw.WriteLine();
            // This WriteLine overload treats the first string as a format string, so {0} becomes
            // the project name; "Orders" gives "using Orders.Security;".
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "using {0}.Security;", sourceCodeContext.Project.ProjectName );
            sw.WriteLine();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "using System;" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "using System.Linq;" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "using System.Text;" );
            // Preprocessor directives are emitted as plain text with the current indentation; C#
            // allows whitespace before #. A build defining neither NET472 nor NET5_0 gets no JSON
            // using directive at all.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "#if NET472" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "using Newtonsoft.Json;" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "#elif NET5_0" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "using System.Text.Json;" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "using System.Text.Json.Serialization;" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "#endif" );
            sw.WriteLine();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "using VelroLor.Core.Configuration;" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "using VelroLor.Core.Configuration.Model;" );
            sw.WriteLine();
            // Doubled braces are format escapes: "{{" emits a single "{", so "Orders" produces
            // "namespace Orders.RestServiceReference {".
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "namespace {0}.RestServiceReference {{", sourceCodeContext.Project.ProjectName );
            // First indentation level; it is undone at the very end, just before the namespace's
            // closing brace.
            newContext.IncreaseTab();

            // The generated interface exposes the serializer configuration, the six converter
            // properties, the two credential lookups and GetBaseUrl. The abstract class below must
            // keep the same member names and signatures or the generated code will not compile.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "public interface I{0}RestClient {{", sourceCodeContext.Project.ProjectName );
            newContext.IncreaseTab();
            // The interface exposes JsonSerializerSettings under NET472 and JsonSerializerOptions
            // under NET5_0; the class below mirrors this split exactly.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "#if NET472" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "JsonSerializerSettings JsonSerializerSettings { get; }" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "#elif NET5_0" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "JsonSerializerOptions JsonSerializerOptions { get; }" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "#endif" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "YesNoQuestionJsonConverter YesNoQuestionJsonConverter { get; }" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "CurrencyJsonConverter CurrencyJsonConverter { get; }" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "NullableCurrencyJsonConverter NullableCurrencyJsonConverter { get; }" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "NullableDateJsonConverter NullableDateJsonConverter { get; }" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "NullableDecimalJsonConverter NullableDecimalJsonConverter { get; }" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "NullableIntegerJsonConverter NullableIntegerJsonConverter { get; }" );
            // Both credential members follow the Try pattern: a bool result plus an out value, so
            // callers can test for a missing definition without catching exceptions.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "bool TryGetBasicSecurityString( string serviceReferenceName, string basicSecurityDefinitionName, out string basicSecurityString );" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "bool TryGetApiKeySecurityDto( string serviceReferenceName, string apiKeySecurityDefinitionName, out ApiKeySecurityDto apiKeySecurityDto );" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "string GetBaseUrl( string serviceAddressName );" );
            // Closes the interface block; the class starts again at namespace-body indentation.
            newContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();
            // The class is emitted as abstract because GetBaseUrl is left abstract; the name
            // "Orders" yields OrdersRestClient implementing IOrdersRestClient.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "public abstract class {0}RestClient : I{0}RestClient {{", sourceCodeContext.Project.ProjectName );
            newContext.IncreaseTab();
            // Backing fields start as null and are filled on first access by the matching
            // properties below.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "#if NET472" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "private JsonSerializerSettings _jsonSerializerSettings;" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "#elif NET5_0" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "private JsonSerializerOptions _jsonSerializerOptions;" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "#endif" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "private YesNoQuestionJsonConverter _yesNoQuestionJsonConverter;" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "private CurrencyJsonConverter _currencyJsonConverter;" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "private NullableCurrencyJsonConverter _nullableCurrencyJsonConverter;" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "private NullableDateJsonConverter _nullableDateJsonConverter;" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "private NullableDecimalJsonConverter _nullableDecimalJsonConverter;" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "private NullableIntegerJsonConverter _nullableIntegerJsonConverter;" );
            sw.WriteLine();

            // The NET472 and NET5_0 branches repeat the same structure; any change to one usually
            // has to be made to the other so both targets behave alike.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "#if NET472" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// <summary>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "///" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// Returns JsonSerializerSettings" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "///" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// </summary>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "public JsonSerializerSettings JsonSerializerSettings {" );
            newContext.IncreaseTab();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "get {" );
            newContext.IncreaseTab();
            // Lazy creation: the first get builds the settings and stores them in the field, and
            // later calls return that same instance, so converters added later through
            // AddConverter persist.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "return _jsonSerializerSettings ?? ( _jsonSerializerSettings = new JsonSerializerSettings {" );
            newContext.IncreaseTab();
            // Null-valued members are left out when serializing under Newtonsoft.Json.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "NullValueHandling = NullValueHandling.Ignore," );
            // The collection initializer reads the converter properties, so building the settings
            // also creates and caches those four converters. The same instances are then shared
            // between the settings and the public properties.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "Converters = {" );
            newContext.IncreaseTab();
            // Only four converters are registered by default; CurrencyJsonConverter and
            // NullableCurrencyJsonConverter are exposed as properties but are not in this list, so
            // callers wanting them must add them with AddConverter.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "YesNoQuestionJsonConverter," );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "NullableDateJsonConverter," );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "NullableDecimalJsonConverter," );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "NullableIntegerJsonConverter" );
            newContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "}" );
            newContext.DecreaseTab();
            // Closes the object initializer and the parenthesised assignment together, which is
            // why the line reads "} );".
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "} );" );
            newContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "}" );
            newContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "}" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "#elif NET5_0" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// <summary>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "///" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// Returns JsonSerializerSettings" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "///" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// </summary>" );
            // NET5_0 counterpart of the settings property, built on System.Text.Json's
            // JsonSerializerOptions with the same lazy caching pattern.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "public JsonSerializerOptions JsonSerializerOptions {" );
            newContext.IncreaseTab();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "get {" );
            newContext.IncreaseTab();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "return _jsonSerializerOptions ?? ( _jsonSerializerOptions = new JsonSerializerOptions {" );
            newContext.IncreaseTab();
            // IgnoreNullValues = true is the System.Text.Json setting that matches
            // NullValueHandling.Ignore in the NET472 branch.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "IgnoreNullValues = true," );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "Converters = {" );
            newContext.IncreaseTab();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "YesNoQuestionJsonConverter," );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "NullableDateJsonConverter," );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "NullableDecimalJsonConverter," );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "NullableIntegerJsonConverter" );
            newContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "}" );
            newContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "} );" );
            newContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "}" );
            newContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "}" );
            // Closes the conditional started before the NET472 settings property; every property
            // after this is emitted for all targets.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "#endif" );
            sw.WriteLine();

            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// <summary>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// " );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// Returns YesNoQuestionJsonConverter" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// " );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// </summary>" );
            // Each converter property below uses the same "field ?? (field = new ...)" pattern:
            // one instance per client object, created on first read.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "public YesNoQuestionJsonConverter YesNoQuestionJsonConverter {" );
            newContext.IncreaseTab();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "get { return _yesNoQuestionJsonConverter ?? ( _yesNoQuestionJsonConverter = new YesNoQuestionJsonConverter() ); }" );
            newContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();

            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// <summary>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// " );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// Returns CurrencyJsonConverter" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// " );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// </summary>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "public CurrencyJsonConverter CurrencyJsonConverter {" );
            newContext.IncreaseTab();
            // The currency converter exists only through this property and whatever code adds it;
            // the default settings never reference it.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "get { return _currencyJsonConverter ?? ( _currencyJsonConverter = new CurrencyJsonConverter() ); }" );
            newContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();

            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// <summary>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// " );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// Returns NullableCurrencyJsonConverter" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// " );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// </summary>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "public NullableCurrencyJsonConverter NullableCurrencyJsonConverter {" );
            newContext.IncreaseTab();
            // Like CurrencyJsonConverter, this one is created only when read or added explicitly.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "get { return _nullableCurrencyJsonConverter ?? ( _nullableCurrencyJsonConverter = new NullableCurrencyJsonConverter() ); }" );
            newContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();

            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// <summary>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// " );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// Returns NullableDateJsonConverter" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// " );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// </summary>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "public NullableDateJsonConverter NullableDateJsonConverter {" );
            newContext.IncreaseTab();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "get { return _nullableDateJsonConverter ?? ( _nullableDateJsonConverter = new NullableDateJsonConverter() ); }" );
            newContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();

            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// <summary>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// " );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// Returns NullableDecimalJsonConverter" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// " );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// </summary>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "public NullableDecimalJsonConverter NullableDecimalJsonConverter {" );
            newContext.IncreaseTab();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "get { return _nullableDecimalJsonConverter ?? ( _nullableDecimalJsonConverter = new NullableDecimalJsonConverter() ); }" );
            newContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();

            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// <summary>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// " );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// Returns NullableIntegerJsonConverter" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// " );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// </summary>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "public NullableIntegerJsonConverter NullableIntegerJsonConverter {" );
            newContext.IncreaseTab();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "get { return _nullableIntegerJsonConverter ?? ( _nullableIntegerJsonConverter = new NullableIntegerJsonConverter() ); }" );
            newContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();

            // The doc comment is written into the output for the abstract member that follows.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// <summary>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "///" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// The get base url." );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "///" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// </summary>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// <param name=\"serviceAddressName\"> The service address name. </param>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// <returns>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// The <see cref=\"string\"/>." );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// </returns>" );
            // Concrete subclasses decide how a service address name maps to a base URL; nothing in
            // the generated base class calls it.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "public abstract string GetBaseUrl( string serviceAddressName );" );
            sw.WriteLine();

            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// <summary>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "///" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// Get the basic security base64 encoded string." );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "///" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// </summary>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// <param name=\"serviceReferenceName\"> The service Reference Name.  </param>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// <param name=\"basicSecurityDefinitionName\"> The basic security definition Name.  </param>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// <param name=\"basicSecurityString\"> The basic security string. </param>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// <returns>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// The base64 encoded basic security string." );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// </returns>" );
            // Builds an HTTP Basic authorization value from the named security definition of the
            // named REST service, returning false when either name finds nothing.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "public bool TryGetBasicSecurityString( string serviceReferenceName, string basicSecurityDefinitionName, out string basicSecurityString ) {" );
            newContext.IncreaseTab();
            // Both Try methods share GetSecurityDefinition, so the lookup rules (null service,
            // duplicate names) apply to each of them.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "var securityDefinition = GetSecurityDefinition( serviceReferenceName, basicSecurityDefinitionName );" );
            sw.WriteLine();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "if ( securityDefinition != null ) {" );
            newContext.IncreaseTab();
            // Joins user name and password with a colon, the form Basic authentication expects
            // before encoding.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "var stringToEncode = string.Format( \"{0}:{1}\", securityDefinition.Username, securityDefinition.Password );" );
            // Encodes the joined text as UTF-8, Base64-encodes the bytes and prefixes "Basic ".
            // For user name "u" and password "p": "u:p" gives "dTpw", so the result is "Basic
            // dTpw".
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "basicSecurityString = string.Format( \"Basic {0}\", Convert.ToBase64String( Encoding.UTF8.GetBytes( stringToEncode ) ) );" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "return true;" );
            newContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();
            // An out parameter must be assigned on every path; the miss path sets an empty string,
            // not null, so callers that ignore the bool still get a non-null value.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "basicSecurityString = string.Empty;" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "return false;" );
            newContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();

            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// <summary>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "///" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// Get the api key security dto." );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "///" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// </summary>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// <param name=\"serviceReferenceName\"> The service reference name.  </param>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// <param name=\"apiKeySecurityDefinitionName\"> The api key security definition name.  </param>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// <param name=\"apiKeySecurityDto\"> The api Key Security Dto. </param>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// <returns>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// The <see cref=\"string\"/>." );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// </returns>" );
            // Same lookup as the Basic variant, but the found definition is wrapped in an
            // ApiKeySecurityDto instead of being encoded.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "public bool TryGetApiKeySecurityDto( string serviceReferenceName, string apiKeySecurityDefinitionName, out ApiKeySecurityDto apiKeySecurityDto ) {" );
            newContext.IncreaseTab();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "var securityDefinition = GetSecurityDefinition( serviceReferenceName, apiKeySecurityDefinitionName );" );
            sw.WriteLine();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "if ( securityDefinition != null ) {" );
            newContext.IncreaseTab();
            // The DTO is built from the whole RestSecurityConfiguration; which of its fields are
            // used is decided by that type's constructor.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "apiKeySecurityDto = new ApiKeySecurityDto( securityDefinition );" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "return true;" );
            newContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();
            // Unlike the Basic variant, the miss path returns null here, so callers must check the
            // bool before using the DTO.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "apiKeySecurityDto = null;" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "return false;" );
            newContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();

            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// <summary>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// Add converter to JsonSettings." );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// </summary>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// <param name=\"jsonConverter\">" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// The json converter to add." );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// </param>" );
            // JsonConverter resolves to Newtonsoft.Json's type under NET472 and to
            // System.Text.Json.Serialization's type under NET5_0, matching the using directives
            // emitted at the top.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "public void AddConverter( JsonConverter jsonConverter ) {" );
            newContext.IncreaseTab();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "#if NET472" );
            // Going through the property instead of the field forces the settings to exist first,
            // so adding before any serialization still registers alongside the four default
            // converters.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "JsonSerializerSettings.Converters.Add( jsonConverter );" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "#elif NET5_0" );
            // System.Text.Json locks JsonSerializerOptions once they have been used for
            // serialization, after which adding a converter throws, so this should run before the
            // first request that serializes.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "JsonSerializerOptions.Converters.Add( jsonConverter );" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "#endif" );
            newContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();

            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// <summary>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// Remove converter from JsonSettings." );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// </summary>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// <param name=\"jsonConverter\">" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// The json converter to remove." );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// </param>" );
            // Mirrors AddConverter; passing a converter that is not in the collection has no
            // effect, because the bool returned by Remove is discarded.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "public void RemoveConverter( JsonConverter jsonConverter ) {" );
            newContext.IncreaseTab();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "#if NET472" );
            // To drop one of the default converters, pass the instance from its property, since
            // those are the exact objects the settings hold.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "JsonSerializerSettings.Converters.Remove( jsonConverter );" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "#elif NET5_0" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "JsonSerializerOptions.Converters.Remove( jsonConverter );" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "#endif" );
            newContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();

            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// <summary>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "///" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// The get security definition element." );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "///" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// </summary>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// <param name=\"serviceReferenceName\"> The service reference name. </param>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// <param name=\"securityDefinitionName\"> The security definition name. </param>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// <returns>" );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// The <see cref=\"RestSecurityConfiguration\"/>." );
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "/// </returns>" );
            // Private helper for both Try methods: finds the REST service in the application
            // settings, then the security definition with the given name inside it.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "private RestSecurityConfiguration GetSecurityDefinition( string serviceReferenceName, string securityDefinitionName ) {" );
            newContext.IncreaseTab();
            // GetRestService is called on the AppSettings singleton; its result may be null when
            // no service has that name, and the next line handles that.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "var restServiceReference = AppSettings.Instance.GetRestService( serviceReferenceName );" );
            // The "?." returns null when the service is missing. SingleOrDefault returns null when
            // no definition matches and throws InvalidOperationException when two or more share
            // the name. The == comparison is ordinal and case-sensitive.
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "return restServiceReference?.SecurityDefinitions.SingleOrDefault( securityDefinition => securityDefinition.Name == securityDefinitionName );" );
            newContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "}" );

            // Closes the abstract class; this DecreaseTab balances the one made when the class
            // opened.
            newContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "}" );

            // Last DecreaseTab, returning the copied context to its starting level before the
            // namespace's closing brace.
            newContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( newContext.CurrentIndentationAmount ) + "}" );

            // Returns all accumulated text as one string for OutputClass to write.
            return sw.ToString();
        }
    }
}
